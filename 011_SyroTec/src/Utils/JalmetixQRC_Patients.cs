/*
 * Turns native patient and study structs into plain string records, and converts between modality
 * codes and a bit-flag value. Patient combines one patient with one study, while Study holds the
 * study fields alone. The two collector classes each append one record per Collect call and always
 * return true, ignoring the app value and record number they receive. The modality helpers share
 * one table of codes to bits, with EKG and ECG both mapped to 0x200. FormatStudyDate renders the
 * numeric date and time strings as text.
 */
using SyroTec;
using static SyroTec.Utils.JalmetixQRC.Structs;
using System;
using System.Collections.Generic;

namespace SyroTec.Utils
{
    public class JalmetixQRC_Patients
    {
        public class Patient
        {
            public String MRN;
            public String ACC;
            public String Modality;
            public String StudyDesc;
            public String Name;
            public String SUID;
            public String Source;
            public String StudyDate;
            public String StudyTime;
            public String accession, linkedorder, Owner;
            public String Firstname, Lastname, MiddleInitial;
            public String DOB, DOB_pretty, Gender;
            public Patient(JalmetixQRC.Structs.PatientStruct p, StudyStruct s)
            {
                Firstname = (p.szFirstName ?? "");
                Lastname = (p.szLastName ?? "");
                MiddleInitial = (p.szMiddleInitial ?? "");
                // The birth date comes from an integer. Only an 8-digit YYYYMMDD value gets the
                // YYYY-MM-DD pretty form; for any other length DOB_pretty stays null.
                DOB = p.iBirthDate.ToString();
                if (DOB.Length == 8)
                {
                    DOB_pretty = DOB.Substring(0, 4) + "-" + DOB.Substring(4, 2) + "-" + DOB.Substring(6, 2);
                }
                // This line needs szGender to be non-null. The next line capitalizes the first
                // letter, so "MALE" becomes "Male" and an empty gender stays empty.
                Gender = p.szGender.ToLower();
                Gender = Gender.Length > 0 ? Gender.Substring(0, 1).ToUpper() + Gender.Substring(1) : Gender;
                // Built from the raw name fields, not the null-safe copies above. The initial and
                // its period are appended right after the first name with no space, so last name
                // Doe, first name John and initial A give "Doe, JohnA.".
                Name = p.szLastName + ", " + p.szFirstName;
                if (!string.IsNullOrEmpty(p.szMiddleInitial)) {
                    Name += p.szMiddleInitial + ".";
                }
                MRN = p.szPatientID;
                ACC = s.szAccessionNumber;
                StudyDesc = s.szProcedureDescEx;
                // Keeps a single code even when several modality bits are set; see
                // GetModalityString.
                Modality = GetModalityString(s.dwModality);
                SUID = s.szInstanceUID;
                Source = s.szSource;
                StudyDate = s.iStudyDate.ToString();
                StudyTime = s.iStudyTime.ToString();
                // ACC keeps the raw accession number, while accession holds it trimmed. The Trim
                // calls need these three study fields to be non-null.
                accession = s.szAccessionNumber.Trim();
                linkedorder = s.szLinkedOrders.Trim();
                Owner = s.szOwner.Trim();
            }
        }
        public class PatientsCollector
        {
            public List<Patient> Patients = new List<Patient>();

            /// <summary>
            /// Appends one Patient for each call and always returns true.
            /// </summary>
            public bool Collect(PatientStruct p, StudyStruct s, byte[] appVal, uint recnum)
            {
                Patients.Add(new Patient(p, s));
                return true;
            }
        }
        /// <summary>
        /// Carries the same study fields as Patient plus the trimmed referring physician, and has
        /// no patient data.
        /// </summary>
        public class Study
        {
            public String ACC;
            public String Modality;
            public String StudyDesc;
            public String SUID;
            public String Source;
            public String StudyDate;
            public String StudyTime;
            public String accession, linkedorder, Owner;
            public String ReferMD;

            public Study(StudyStruct s)
            {
                ACC = s.szAccessionNumber;
                StudyDesc = s.szProcedureDescEx;
                Modality = GetModalityString(s.dwModality);
                SUID = s.szInstanceUID;
                Source = s.szSource;
                StudyDate = s.iStudyDate.ToString();
                StudyTime = s.iStudyTime.ToString();
                accession = s.szAccessionNumber.Trim();
                linkedorder = s.szLinkedOrders.Trim();
                Owner = s.szOwner.Trim();
                ReferMD = s.szRefPhysEx.Trim();
            }
        }
        public class StudyCollector
        {
            public List<Study> Studies = new List<Study>();

            /// <summary>
            /// Same as PatientsCollector.Collect, but for study-only records.
            /// </summary>
            public bool Collect(StudyStruct s, byte[] appVal, uint recnum)
            {
                Studies.Add(new Study(s));
                return true;
            }
        }

        /// <summary>
        /// Turns the date into YYYY-MM-DD and appends a time when one is present. Times "" or "0"
        /// are dropped. A 4-digit time is read as MMSS, so "1234" becomes "00:12:34". A 5-digit
        /// time gets a leading zero, so "93015" becomes "09:30:15". Longer values use the first six
        /// digits, so "143015" becomes "14:30:15". A date shorter than 8 characters, or a 1- to
        /// 3-digit time, makes Substring throw. The catch then returns the raw date and time joined
        /// by a space.
        /// </summary>
        public static String FormatStudyDate(String studyDate, String studyTime)
        {
            try
            {
                String date = studyDate;
                String d = String.Format("{0}-{1}-{2}", date.Substring(0, 4), date.Substring(4, 2), date.Substring(6, 2));
                String time = studyTime == "" || studyTime == "0" ? "" : studyTime;
                String t = "";
                if (time != "")
                {
                    if (time.Length == 4)
                        t = String.Format("00:{0}:{1}", time.Substring(0, 2), time.Substring(2, 2));
                    else if (time.Length == 5)
                        t = String.Format("0{0}:{1}:{2}", time.Substring(0, 1), time.Substring(1, 2), time.Substring(3, 2));
                    else
                        t = String.Format("{0}:{1}:{2}", time.Substring(0, 2), time.Substring(2, 2), time.Substring(4, 2));
                }
                return t != "" ? d + " " + t : d;
            }
            catch (Exception)
            {
                return studyDate.ToString() + " " + studyTime.ToString();
            }
        }
        /// <summary>
        /// ORs the flag of every known code into one value; unknown codes add nothing. For example,
        /// ["CT", "MR"] gives 0x2 | 0x4 = 0x6, and an empty list gives 0.
        /// </summary>
        public static ulong SetModality(List<String> selectedMod)
        {
            ulong val = 0;
            if (selectedMod.Count > 0)
            {
                for (int i = 0; i < selectedMod.Count; i += 1)
                {
                    switch (selectedMod[i])
                    {
                        case "XA": { val |= 0x1; break; }
                        case "CT": { val |= 0x2; break; }
                        case "MR": { val |= 0x4; break; }
                        case "SC": { val |= 0x8; break; }
                        case "CR": { val |= 0x10; break; }
                        case "US": { val |= 0x20; break; }
                        case "NM": { val |= 0x40; break; }
                        case "EKG":
                        case "ECG": { val |= 0x200; break; }
                        case "PT": { val |= 0x400; break; }
                        case "DX": { val |= 0x20000000; break; }
                        case "OT": { val |= 0x200000; break; }
                        case "RF": { val |= 0x400000; break; }
                        case "ES": { val |= 0x8000; break; }
                        case "MG": { val |= 0x40000000; break; }
                    }
                }
            }
            return val;
        }
        /// <summary>
        /// Same table as SetModality for a single code. An unknown code gives 0.
        /// </summary>
        public static ulong GetModalityValueFromString(String selectedMod)
        {
            ulong val = 0;
            switch (selectedMod)
            {
                case "XA": { val = 0x1; break; }
                case "CT": { val = 0x2; break; }
                case "MR": { val = 0x4; break; }
                case "SC": { val = 0x8; break; }
                case "CR": { val = 0x10; break; }
                case "US": { val = 0x20; break; }
                case "NM": { val = 0x40; break; }
                case "EKG":
                case "ECG": { val = 0x200; break; }
                case "PT": { val = 0x400; break; }
                case "DX": { val = 0x20000000; break; }
                case "OT": { val = 0x200000; break; }
                case "RF": { val = 0x400000; break; }
                case "ES": { val = 0x8000; break; }
                case "MG": { val = 0x40000000; break; }
            }
            return val;
        }
        /// <summary>
        /// Lists every known flag set in the value, in ascending bit order. Bit 0x200 always
        /// decodes as "ECG", so "EKG" comes back as "ECG". Unknown bits are ignored, and 0 gives an
        /// empty list.
        /// </summary>
        public static List<String> GetModalityListFromValue(ulong modval)
        {
            List<String> selectedMod = new List<String>();

            if (modval != 0UL)
            {
                if ((modval & 0x1UL) == 0x1UL)
                    selectedMod.Add("XA");
                if ((modval & 0x2UL) == 0x2UL)
                    selectedMod.Add("CT");
                if ((modval & 0x4UL) == 0x4UL)
                    selectedMod.Add("MR");
                if ((modval & 0x8UL) == 0x8UL)
                    selectedMod.Add("SC");
                if ((modval & 0x10UL) == 0x10UL)
                    selectedMod.Add("CR");
                if ((modval & 0x20UL) == 0x20UL)
                    selectedMod.Add("US");
                if ((modval & 0x40UL) == 0x40UL)
                    selectedMod.Add("NM");
                if ((modval & 0x200UL) == 0x200UL)
                    selectedMod.Add("ECG");
                if ((modval & 0x400UL) == 0x400UL)
                    selectedMod.Add("PT");
                if ((modval & 0x8000UL) == 0x8000UL)
                    selectedMod.Add("ES");
                if ((modval & 0x200000UL) == 0x200000UL)
                    selectedMod.Add("OT");
                if ((modval & 0x400000UL) == 0x400000UL)
                    selectedMod.Add("RF");
                if ((modval & 0x20000000UL) == 0x20000000UL)
                    selectedMod.Add("DX");
                if ((modval & 0x40000000UL) == 0x40000000UL)
                    selectedMod.Add("MG");
            }
            return selectedMod;
        }
        /// <summary>
        /// Returns only the lowest known bit's code, so 0x6 gives "CT". A value with no known bit
        /// gives "".
        /// </summary>
        public static String GetModalityString(ulong result)
        {
            if ((result & 0x1UL) == 0x1UL)
                return "XA";
            if ((result & 0x2UL) == 0x2UL)
                return "CT";
            if ((result & 0x4UL) == 0x4UL)
                return "MR";
            if ((result & 0x8UL) == 0x8UL)
                return "SC";
            if ((result & 0x10UL) == 0x10UL)
                return "CR";
            if ((result & 0x20UL) == 0x20UL)
                return "US";
            if ((result & 0x40UL) == 0x40UL)
                return "NM";
            if ((result & 0x200UL) == 0x200UL)
                return "ECG";
            if ((result & 0x400UL) == 0x400UL)
                return "PT";
            if ((result & 0x8000UL) == 0x8000UL)
                return "ES";
            if ((result & 0x200000UL) == 0x200000UL)
                return "OT";
            if ((result & 0x400000UL) == 0x400000UL)
                return "RF";
            if ((result & 0x20000000UL) == 0x20000000UL)
                return "DX";
            if ((result & 0x40000000UL) == 0x40000000UL)
                return "MG";
            return "";
        }


    }

}
