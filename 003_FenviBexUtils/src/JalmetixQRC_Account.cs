/*
 * Reads one user's account record from the native library into a byte buffer sized to the
 * AccountInfo structure, then pins that buffer and marshals it into the structure to fill this
 * object's read-only fields. The constructor is the only code that sets these fields; callers then
 * read them through the getters and check errorcode to learn whether anything was filled. When
 * errorcode is zero or negative, every field keeps its default of zero or an empty string.
 */
using System;
using System.Runtime.InteropServices;

namespace FenviBex.Utils
{
	// account data class

	public class JalmetixQRC_Account
	{
		// class variables not included in the request
		private int m_accountType;
		/// <summary>
		/// Stays empty unless the native record has a non-empty szLinkedOwners string.
		/// </summary>
		private string m_owner = "";

		// variables included in the request
		private int m_iLanguage;
		private int m_iLastPasswordDate;
		private int m_iLastPasswordTime;
		private string m_szFullname = "";
		private uint m_AccountAccess;
		/// <summary>
		/// Stays empty for any account type other than 2, 3 or 5.
		/// </summary>
		private string m_szAccountType = "";
		private int m_distribution;
		private int m_VirtualLink;
		private string m_szReadingGroup = "";
		private string m_VirtualAccountID = "";
		private string m_NPI = "";

		// get variable routines
		public string owner {
			get { return m_owner; }
		}

		public int accountType {
			get { return m_accountType; }
		}

		public int iLanguage {
			get { return m_iLanguage; }
		}

		public int iLastPasswordDate {
			get { return m_iLastPasswordDate; }
		}

		public int iLastPasswordTime {
			get { return m_iLastPasswordTime; }
		}

		public string szFullname {
			get { return m_szFullname; }
		}

		public string szAccountType {
			get { return m_szAccountType; }
		}

		public int iDistribution {
			get { return m_distribution; }
		}

		public int VirtualLink {
			get { return m_VirtualLink; }
		}

		public uint AccountAccess {
			get { return m_AccountAccess; }
		}

		public string szReadingGroup {
			get { return m_szReadingGroup; }
		}

		public string VirtaulAccountID {
			get { return m_VirtualAccountID; }
		}

		public string NPI {
			get { return m_NPI; }
		}

		/// <summary>
		/// Holds the native call's return value; the constructor copies the record only when this
		/// is greater than zero.
		/// </summary>
		public int errorcode = 0;		

		// read the account data object from the native library
		public JalmetixQRC_Account(JalmetixQRC.Handle handle, string username) {
			// Sizing the buffer to the marshalled size of AccountInfo lets PtrToStructure read
			// exactly one record from it.
			int accObjSize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.AccountInfo));

			// init buffer
			var accountBuffer = new byte[accObjSize];

			errorcode = JalmetixQRC.ExternFunctions.pqr_GetAccountInfo(handle.GetHandle, username, accountBuffer);

			if (errorcode > 0) {
				// Pinning keeps the buffer from moving while its address is in use, and the
				// finally block releases the pin even if marshalling throws.
				GCHandle accountPinnedHandle = GCHandle.Alloc(accountBuffer, GCHandleType.Pinned);
				try {
					JalmetixQRC.Structs.AccountInfo tempStructure = (JalmetixQRC.Structs.AccountInfo)Marshal.PtrToStructure(accountPinnedHandle.AddrOfPinnedObject(),
						typeof(JalmetixQRC.Structs.AccountInfo));
					
					m_accountType 			= tempStructure.iAccountType; 
					m_iLanguage 			= tempStructure.iLanguage; 
					m_iLastPasswordDate 	= tempStructure.iLastPasswordDate; 
					m_iLastPasswordTime 	= tempStructure.iLastPasswordTime;
 					m_szFullname 			= tempStructure.szFullname;
					m_distribution 			= tempStructure.iDistribution;
					m_AccountAccess 		= tempStructure.dwAccountAccess;
					m_VirtualLink 			= tempStructure.iVirtualLink;
					m_szReadingGroup 		= tempStructure.szReadingGroup;
					m_VirtualAccountID 		= tempStructure.szVirtualAccountID;
					m_NPI 					= tempStructure.szNPI;

					// Convert type standard to type string
					if (m_accountType == 2) {
						m_szAccountType = "Reading Physician";
					} else if (m_accountType == 3) {
						m_szAccountType = "Referring Physician";
					} else if (m_accountType == 5) {
						m_szAccountType = "Modality Manager";
					}

					// This check keeps m_owner an empty string rather than null when the native
					// string is empty or null.
					if (!String.IsNullOrEmpty(tempStructure.szLinkedOwners)) {
						m_owner = tempStructure.szLinkedOwners;
					}
				}
				finally {
					accountPinnedHandle.Free();
				}
			}
		}	
	}
}
