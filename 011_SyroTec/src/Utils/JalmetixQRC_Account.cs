/*
 * Loads one user's account details through the native pqr_GetAccountInfo call and exposes them as
 * read-only properties. The constructor never throws on a failed lookup. Instead, a result of zero
 * or less leaves every field at its default: empty strings, distribution 1 and zero numbers. It
 * also skips the global settings update in that case. On success it copies the struct fields, maps
 * the numeric account type to a display string through Settings, and stores the assigned client
 * value in Settings.settings.serverVersion.
 */
using static SyroTec.Utils.JalmetixQRC;
using static SyroTec.Utils.JalmetixQRC.Structs;
using SyroTec;

namespace SyroTec.Utils
{
    public class JalmetixQRC_Account
    {
        private int m_accountType = 0;
        private string m_owner = "";
        private string m_szFullname = "";
        private string m_szAccountType = "";
        /// <summary>
        /// The default distribution is 1, not 0, and it is kept when the lookup fails.
        /// </summary>
        private int m_distribution = 1;
        private string m_szReadingGroup = "";
        private string m_VirtualAccountID = "";
        private string m_NPI = "";
        private string m_meetingID = "";
        private int m_VirtualLink = 0;
        private uint m_AccountAccess = 0;
        private string m_email = "";
        /// <summary>
        /// Holds the native call's result. Callers must check it themselves; a value above zero
        /// means the fields were filled.
        /// </summary>
        public int errorcode = 0;

        public string owner { get { return m_owner; } }
        public int accountType { get { return m_accountType; } }
        public string MeetingID { get { return m_meetingID; } }
        public string szFullname { get { return m_szFullname; } }
        public string szAccountType { get { return m_szAccountType; } }
        public int iDistribution { get { return m_distribution; } }
        public int VirtualLink { get { return m_VirtualLink; } }
        public uint AccountAccess { get { return m_AccountAccess; } }
        public string szReadingGroup { get { return m_szReadingGroup; } }
        public string VirtualAccountID { get { return m_VirtualAccountID; } }
        public string NPI { get { return m_NPI; } }
        public string Email { get { return m_email; } }

        public JalmetixQRC_Account(Handle handle, string username)
        {
            AccountInfo accInfo = new AccountInfo();
            errorcode = ExternFunctions.pqr_GetAccountInfo(handle.GetHandle, username, ref accInfo);
            if (errorcode <= 0)
            {
                return;
            }
            m_accountType = accInfo.iAccountType;
            m_szFullname = accInfo.szFullname;
            m_distribution = accInfo.iDistribution;
            m_AccountAccess = accInfo.dwAccountAccess;
            m_VirtualLink = accInfo.iVirtualLink;
            m_szReadingGroup = accInfo.szReadingGroup;
            m_VirtualAccountID = accInfo.szVirtualAccountID;
            m_NPI = accInfo.szNPI;
            m_meetingID = accInfo.szMeetingId;
            m_email = accInfo.szEmail;
            m_szAccountType = Settings.settings.AccountTypeString(m_accountType);
            // The owner is replaced only by a non-empty linked-owner string; otherwise it stays
            // "".
            if (!string.IsNullOrEmpty(accInfo.cLinkedOwners))
            {
                m_owner = accInfo.cLinkedOwners;
            }

            // Has a global side effect. Every successful account lookup overwrites the server
            // version in the shared settings.
            Settings.settings.serverVersion = accInfo.iAssignedClient; // Set the system version number for License check
        }
    }

}
