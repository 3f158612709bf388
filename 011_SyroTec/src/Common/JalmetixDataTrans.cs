/*
 * Translates study status codes between their numeric form and the labels shown to users, and
 * holds a study row model for display. Numeric codes are mostly single bits. GetStatusFromID maps
 * a code to its label, and GetStatusIDAsInt maps every label it produces back to the same code.
 * Status strings pass through GetStatusIdFromString before the lookup, so a stored decimal such as
 * "32" shows as "Pending". StudyView setters normalise values as they are assigned:
 * caret-separated names become comma-separated, Status also fills StatusDisplay, and LinkedOrders
 * also fills ShowedOrder.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace SyroTec.Common
{
    public class JalmetixDataTrans
    {

        /// <summary>
        /// Codes for which UnReadStatus reports true, looked up by membership only. Both the empty
        /// code 0 and Cleared count as unread, and a caller can leave out Reading with
        /// excludeReading.
        /// </summary>
        public static uint[] unreadIDs = 
        { 
            0x00000000, // any status
            0x00000001, // reading
            0x00000020, // pending
            0x20000000, // STAT
            0x80000000, // clear
        };

        /// <summary>
        /// Codes accepted by ClearedStatus: no status (0) and Cleared (0x80000000).
        /// </summary>
        public static uint[] clearedIDs = { 0x00000000, 0x80000000 };

        /// <summary>
        /// Parses the text as a number first, so a label such as "Pending" gives an empty string
        /// rather than a lookup. Example: "64" parses to 0x40 and returns "In Progress".
        /// </summary>
        public static string GetStatusFromID(string actionstatus)
        {
            uint id;
            if (GetStatusIdFromString(actionstatus, out id))
                return GetStatusFromID(id);

            // Empty, null or non-numeric input ends here.
            return "";
        }

        /// <summary>
        /// Only exact codes match. A bit combination such as 0x21 (Reading plus Pending) falls to
        /// the default and shows as empty, the same as 0.
        /// </summary>
        public static string GetStatusFromID(uint uiStatus)
        {
            string strStatus = "";

          
            switch (uiStatus)
            {
                case 0x00000000:
                    strStatus = "";
                    break;
                case 0x00000001:
                    strStatus = "Reading";
                    break;
                case 0x00000002:
                    strStatus = "Read";
                    break;
                case 0x00000004:
                    strStatus = "Rpt Created";
                    break;
                case 0x00000008:
                    strStatus = "Rpt Signed"; 
                    break;
                case 0x00000010:
                    strStatus = "Rpt Delivered";
                    break;
                case 0x00000020:
                    strStatus = "Pending";
                    break;
                case 0x00000040:
                    strStatus = "In Progress";
                    break;
                case 0x20000000:

                    strStatus = "STAT";
                    break;
                case 0x40000000:

                    strStatus = "Retrieving";
                    break;
                case 0x80000000:
                    strStatus = "Cleared";
                    break;
                case 0x00000080:
                    strStatus = "Untouched";
                    break;
                case 0x00000100:
                    strStatus = "Edited";
                    break;
                case 0x00000400:
                    strStatus = "To be Confirmed";
                    break;
                case 0x00000200:
                    strStatus = "Confirmed";
                    break;
                // 0x10000000 shows literally as "??". GetStatusIDAsInt maps "??" back only on an
                // exact, case-sensitive match.
                case 0x10000000:
                    strStatus = "??";
                    break;
                default:
                    strStatus = "";
                    break;

            }

            return strStatus;

        }

        /// <summary>
        /// Drops the success flag. Text that parses as neither int nor uint yields 0, the same
        /// value as no status, so the two cases look alike to the caller.
        /// </summary>
        public static uint GetStatusIdFromString(string StatusId)
        {
            uint id;
            GetStatusIdFromString(StatusId, out id);
            return id;
        }

        /// <summary>
        /// Tries a signed parse first. "-2147483648" parses as an int, and the cast reinterprets it
        /// as 0x80000000 (Cleared). Text above Int32.MaxValue, such as "2147483648" written by
        /// GetStatusID for Cleared, fails the int parse and succeeds as a uint on the second try.
        /// </summary>
        public static bool GetStatusIdFromString(string StatusId, out uint uiStatusId)
        {
            int id;
            bool parsed = Int32.TryParse(StatusId, out id);
            if (parsed)
            {
                // Reinterprets the bits: -1 becomes 0xFFFFFFFF, which matches no status and shows
                // as empty.
                uiStatusId = (uint)id;
            }
            else
            {
                uiStatusId = 0;
                parsed = UInt32.TryParse(StatusId, out uiStatusId);
            }
            // True when either parse succeeded; uiStatusId is 0 whenever this is false.
            return parsed;
        }

        //StatusID
        public static string GetStatusID(string Status)
        {
            // Returns the code in decimal, so "Cleared" becomes "2147483648" and an unknown label
            // becomes "0".
            return GetStatusIDAsInt(Status).ToString();
        }

        //StatusID
        public static uint GetStatusIDAsInt(string Status)
        {
            // Starts at 0, so any label not matched below, including different wording or inner
            // spacing, returns no status.
            uint uiStatus = 0;
            // Trimming lets " Pending " match; a null Status throws here.
            string strStatus = Status.Trim();
            if (strStatus.Equals(""))
            {
                uiStatus = 0;
            }
            else if (strStatus.Equals("Reading", StringComparison.CurrentCultureIgnoreCase))
            {
                // Label comparisons ignore case in the current culture, so "reading" and "READING"
                // both give 1.
                uiStatus = 1;
            }
            else if (strStatus.Equals("Read", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 2;
            }
            else if (strStatus.Equals("Rpt Created", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 4;
            }
            else if (strStatus.Equals("Rpt Signed", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 8;
            }
            else if (strStatus.Equals("Rpt Delivered", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 16;
            }
            else if (strStatus.Equals("Pending", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 32;
            }
            else if (strStatus.Equals("In Progress", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 64;
            }
            else if (strStatus.Equals("STAT", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x20000000;
            }
            else if (strStatus.Equals("Retrieving", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x40000000;
            }
            else if (strStatus.Equals("Cleared", StringComparison.CurrentCultureIgnoreCase) ||
                      strStatus.Equals("Clear Status", StringComparison.CurrentCultureIgnoreCase))
            {
                // Two spellings, "Cleared" and "Clear Status", both map to the cleared bit.
                uiStatus = 0x80000000;
            }
            else if (strStatus.Equals("Untouched", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x00000080;
            }
            else if (strStatus.Equals("Edited", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x00000100;
            }
            else if (strStatus.Equals("To be Confirmed", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x00000400;
            }
            else if (strStatus.Equals("Confirmed", StringComparison.CurrentCultureIgnoreCase))
            {
                uiStatus = 0x00000200;
            }
            else if (strStatus.Equals("??"))
            {
                uiStatus = 0x10000000;
            }

            return uiStatus;

        }

        /// <summary>
        /// With excludeReading set, Reading (1) counts as read even though it is in unreadIDs;
        /// every other code is looked up in the array. Example: UnReadStatus(1) is true,
        /// UnReadStatus(1, true) is false, UnReadStatus(0x20) is true.
        /// </summary>
        public static bool UnReadStatus(uint uiStatus, bool excludeReading = false)
        {
            if (uiStatus == 0x00000001 && excludeReading)
                return false;

            return unreadIDs.Contains(uiStatus);
        }

        /// <summary>
        /// True only for exactly 0 or 0x80000000; Cleared combined with another bit does not match.
        /// </summary>
        public static bool ClearedStatus(uint uiStatus)
        {
            return clearedIDs.Contains(uiStatus);
        }

        /// <summary>
        /// Display model for one study row. Setters transform values on assignment, so getters
        /// return the stored, converted form, and reading a value back never undoes the conversion.
        /// </summary>
        public class StudyView
        {

            /// <summary>
            /// Status, StatusDisplay and Patient start as empty strings; the other fields stay null
            /// until their setters run.
            /// </summary>
            string m_status = "";
            string m_StatusDisplay = "";
            string m_Patient = "";
            string m_Sex;
            string m_ProcedureDesc;
            string m_Physician;

            string m_firstname;
            string m_lastname;
            string m_middleinitial;

            string m_ReadPhysician;
            string m_location;
            string m_diagnosis;

            string m_LinkedOrders;
            string m_Notes1;
            string m_Notes2;
            string m_ShowedOrder;
            string m_modality;
            string m_OtherName;
            string m_OnlineStatus;
            string m_CreatedDate;

            public string Status
            {
                get
                {
                    return m_status;
                }
                set
                {
                    // The raw value is kept while StatusDisplay gets its label. A stored decimal
                    // "8" yields "Rpt Signed"; null, empty or non-numeric text yields an empty
                    // label.
                    m_status = string.IsNullOrEmpty(value) ? string.Empty : value;
                    m_StatusDisplay = JalmetixDataTrans.GetStatusFromID(value);
                }
            }

            public string Modality
            {
                get
                {
                    return m_modality;
                }
                set
                {
                    // Only the exact, case-sensitive value "EKG" is rewritten, to "ECG".
                    m_modality = value.Equals("EKG") ? "ECG" : value;
                }
            
            }

            /// <summary>
            /// Read-only; only the Status setter changes it.
            /// </summary>
            public string StatusDisplay
            {
                get
                {
                    return m_StatusDisplay;
                }
            }

            public string Patient
            {
                get
                {
                    return m_Patient;
                }
                set
                {
                    // Carets become a comma and a space, so "LAST^FIRST" is stored as "LAST,
                    // FIRST". The same rule applies to the name, description, location and
                    // diagnosis setters below.
                    m_Patient = Functions.ConvertToUnicode(value).Replace("^", ", ");       // needed to put a comma after patient name
                }
            }

            public string OtherName
            {
                get
                {
                    return m_OtherName;
                }
                set
                {
                    m_OtherName = Functions.ConvertToUnicode(value).Replace("^", ", ");       // needed to put a comma after patient name
                }
            }

            

            public string OnlineStatus
            {
                get
                {
                    return m_OnlineStatus;

                }
                set
                {
                    // Null or empty stores "0", so the getter never returns null once the setter
                    // has run.
                    m_OnlineStatus = string.IsNullOrEmpty(value) ? "0" : value;
                }
            }

            public string Sex
            {
                get
                {
                    return m_Sex;
                }
                set
                {
                    // Stores whatever Settings.settings.GetSexLetter returns for the raw value.
                    m_Sex = Settings.settings.GetSexLetter(value);
                }
            }

            public string ProcedureDesc
            {
                get
                {
                    return m_ProcedureDesc;
                }
                set
                {
                    m_ProcedureDesc = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }

            public string Physician
            {
                get
                {
                    return m_Physician;
                }
                set
                {
                    m_Physician = Functions.ConvertToUnicode(value).Replace("^", ", ");      // needed to put a comma after physician name
                }
            }



            public string firstname
            {
                get
                {
                    return m_firstname;
                }
                set
                {
                    m_firstname = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }
            public string lastname
            {
                get
                {
                    return m_lastname;
                }
                set
                {
                    m_lastname = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }
            public string middleinitial
            {
                get
                {
                    return m_middleinitial;
                }
                set
                {
                    m_middleinitial = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }
            public string ReadPhysician
            {
                get
                {
                    return m_ReadPhysician;
                }
                set
                {
                    m_ReadPhysician = Functions.ConvertToUnicode(value).Replace("^", ", ");       // needed to put a comma after physician name
                }
            }

            public string location
            {
                get
                {
                    return m_location;
                }
                set
                {
                    m_location = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }
            public string diagnosis
            {
                get
                {
                    return m_diagnosis;
                }
                set
                {
                    m_diagnosis = Functions.ConvertToUnicode(value).Replace("^", ", ");
                }
            }
            public string LinkedOrders
            {
                get
                {
                    return m_LinkedOrders;
                }
                set
                {
                    // Always keeps the raw list; ShowedOrder is derived only here.
                    m_LinkedOrders = value;
                    // With the count option off, ShowedOrder mirrors the raw list.
                    if (!Settings.settings.IsShowNumOrders)
                    {
                        m_ShowedOrder = value;
                    }
                    else if (!string.IsNullOrEmpty(value))
                    {
                        // Counts non-empty entries between pipes: "A|B||C" gives 3 and shows "3
                        // Orders", while "A" shows "1 Order". With the option on, a null or empty
                        // value, or one made only of pipes, leaves ShowedOrder holding its
                        // previous value.
                        int num = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length;
                        if (num > 0)
                        {
                            m_ShowedOrder = (num == 1) ? "1 Order" : num.ToString() + " Orders";
                        }
                    }
                }
            }

            public string Notes1
            {
                get
                {
                    return m_Notes1;
                }
                set
                {
                    // Notes get only the Unicode conversion; their carets are kept.
                    m_Notes1 = Functions.ConvertToUnicode(value);
                }
            }

            public string Notes2
            {
                get
                {
                    return m_Notes2;
                }
                set
                {
                    m_Notes2 = Functions.ConvertToUnicode(value);
                }
            }

            /// <summary>
            /// Read-only; set only through LinkedOrders.
            /// </summary>
            public string ShowedOrder
            {
                get
                {
                    return m_ShowedOrder;
                }
            }

            public string CreatedDate
            {
                get
                {
                    return m_CreatedDate; 
                }
                set
                {
                   
                    // Null or empty stores the current local time as text. Otherwise the value is
                    // parsed with current-culture rules and converted to local time, and a value
                    // with no offset or Kind is treated as UTC. Unparseable text throws
                    // FormatException.
                    m_CreatedDate = (string.IsNullOrEmpty(value)) ? DateTime.Now.ToString() : Convert.ToDateTime(value).ToLocalTime().ToString(); // created date shown as local date
                }
            }
          

        }
    }
}
