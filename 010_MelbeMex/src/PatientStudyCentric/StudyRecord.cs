using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The study and patient record the Manage Study dialog edits: the study of the list row plus
    /// what the study and patient tables and the referring accounts hold for it. The five referring
    /// slots keep their NPIs '|'-joined in ReferID; slot 1 is the referring physician, slot 2 the
    /// ordering one, slots 3-5 the copies, each found again by its NPI.
    /// </summary>
    [Serializable]
    public class StudyRecord : StudyClass, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string m_OtherName = "", m_SSNalt = "", m_Source = "", m_LinkedOrders = "", m_Followup = "", m_Technologist = "";
        private string m_ReaderID = "", m_ReaderID2 = "", m_ReferID = "", m_OrderPhysician = "", m_Modalities = "", m_Dose = "", m_Note3 = "";
        private string m_Refer1Email = "", m_Refer1Phone = "", m_Refer1Fax = "", m_refer1AcctID = "";
        private string m_Refer2MD = "", m_Refer2Email = "", m_Refer2Phone = "";
        private string m_refer3MD = "", m_Refer3Email = "", m_Refer3Phone = "";
        private string m_refer4MD = "", m_Refer4Email = "", m_Refer4Phone = "";
        private string m_refer5MD = "", m_Refer5Email = "", m_Refer5Phone = "";
        private string m_weight = "", m_height = "", m_WeightStr = "", m_HeightStr = "";
        private string m_patientEmail = "", m_patientPhone = "";
        private DateTime m_FollowupDateTime = DateTime.MinValue;

        public string OtherName { get { return m_OtherName; } set { m_OtherName = value; Changed(); } }
        /// <summary>Alternate patient ID (SSN column).</summary>
        public string SSNalt { get { return m_SSNalt; } set { m_SSNalt = value; Changed(); } }
        public string Source { get { return m_Source; } set { m_Source = value; Changed(); } }
        /// <summary>Accession numbers of the linked orders, ',' separated.</summary>
        public string LinkedOrders { get { return m_LinkedOrders; } set { m_LinkedOrders = value; Changed(); } }
        public string Followup { get { return m_Followup; } set { m_Followup = value; Changed(); } }
        public string Technologist { get { return m_Technologist; } set { m_Technologist = value; Changed(); } }
        public string ReaderID { get { return m_ReaderID; } set { m_ReaderID = value; Changed(); } }
        public string ReaderID2 { get { return m_ReaderID2; } set { m_ReaderID2 = value; Changed(); } }
        public string ReferID { get { return m_ReferID; } set { m_ReferID = value; Changed(); } }
        public string OrderPhysician { get { return m_OrderPhysician; } set { m_OrderPhysician = value; Changed(); } }
        /// <summary>Modalities in the study, '|' separated.</summary>
        public string Modalities { get { return m_Modalities; } set { m_Modalities = value; Changed(); } }
        public string Dose { get { return m_Dose; } set { m_Dose = value; Changed(); } }
        /// <summary>Confidential notes (kept on the server apart from the study row).</summary>
        public string Note3 { get { return m_Note3; } set { m_Note3 = value; Changed(); } }

        public string refer1AcctID { get { return m_refer1AcctID; } set { m_refer1AcctID = value; Changed(); } }
        public string Refer1Email { get { return m_Refer1Email; } set { m_Refer1Email = value; Changed(); } }
        public string Refer1Phone { get { return m_Refer1Phone; } set { m_Refer1Phone = value; Changed(); } }
        public string Refer1Fax { get { return m_Refer1Fax; } set { m_Refer1Fax = value; Changed(); } }
        public string Refer2MD { get { return m_Refer2MD; } set { m_Refer2MD = value; Changed(); } }
        public string Refer2Email { get { return m_Refer2Email; } set { m_Refer2Email = value; Changed(); } }
        public string Refer2Phone { get { return m_Refer2Phone; } set { m_Refer2Phone = value; Changed(); } }
        public string refer3MD { get { return m_refer3MD; } set { m_refer3MD = value; Changed(); } }
        public string Refer3Email { get { return m_Refer3Email; } set { m_Refer3Email = value; Changed(); } }
        public string Refer3Phone { get { return m_Refer3Phone; } set { m_Refer3Phone = value; Changed(); } }
        public string refer4MD { get { return m_refer4MD; } set { m_refer4MD = value; Changed(); } }
        public string Refer4Email { get { return m_Refer4Email; } set { m_Refer4Email = value; Changed(); } }
        public string Refer4Phone { get { return m_Refer4Phone; } set { m_Refer4Phone = value; Changed(); } }
        public string refer5MD { get { return m_refer5MD; } set { m_refer5MD = value; Changed(); } }
        public string Refer5Email { get { return m_Refer5Email; } set { m_Refer5Email = value; Changed(); } }
        public string Refer5Phone { get { return m_Refer5Phone; } set { m_Refer5Phone = value; Changed(); } }

        public string patientEmail { get { return m_patientEmail; } set { m_patientEmail = value; Changed(); } }
        public string patientPhone { get { return m_patientPhone; } set { m_patientPhone = value; Changed(); } }

        /// <summary>Weight in kg and height in cm as stored.</summary>
        public string weight { get { return m_weight; } set { m_weight = value; Changed(); } }
        public string height { get { return m_height; } set { m_height = value; Changed(); } }

        /// <summary>Weight and height in kg / cm; setting them sets weight / height and the shown value.</summary>
        public string WeightKg { get { return m_weight; } set { m_weight = value; m_WeightStr = ToShownWeight(value); Changed(); } }
        public string HeightCM { get { return m_height; } set { m_height = value; m_HeightStr = ToShownHeight(value); Changed(); } }

        /// <summary>
        /// Weight and height as the editors show them: lb / inch with unit format 1, else kg / cm.
        /// Setting them converts back into weight / height.
        /// </summary>
        public string WeightStr
        {
            get { return m_WeightStr; }
            set
            {
                m_WeightStr = value;
                m_weight = string.IsNullOrEmpty(value) || settings.UnitFormatIndex != 1 ? value : Functions.ConvertToKgFromLb(value);
                Changed();
            }
        }

        public string HeightStr
        {
            get { return m_HeightStr; }
            set
            {
                m_HeightStr = value;
                m_height = string.IsNullOrEmpty(value) || settings.UnitFormatIndex != 1 ? value : Functions.ConvertFromInchToCM(value);
                Changed();
            }
        }

        public DateTime FollowupDateTime { get { return m_FollowupDateTime; } set { m_FollowupDateTime = value; Changed(); } }

        /// <summary>The follow-up date as text, empty when there is none.</summary>
        public string Followupdate
        {
            get { return m_FollowupDateTime == DateTime.MinValue ? "" : m_FollowupDateTime.ToString("yyyy-MM-dd"); }
        }

        /// <summary>The study time as the server keys it: HHmmss as a number.</summary>
        public int iStudyTime
        {
            get { return Convert.ToInt32(StudyDateTime.ToString("HHmmss")); }
        }

        public string filepath { get; set; } = "";
        public string ModifiedDate { get; set; } = "";

        /// <summary>Set once the referring / ordering lock was opened: a blank name may then be saved.</summary>
        public bool allowReferMDBlanks { get; set; }
        public bool allowOrderMDBlanks { get; set; }

        public StudyRecord()
        {
        }

        /// <summary>
        /// The study of a study-list row, completed from the server: study and patient tables,
        /// the referring accounts of the NPIs and the confidential notes.
        /// </summary>
        public StudyRecord(DataRow row)
        {
            StudyClass study = DataAdapter.ConvertAsStudyClass(row);
            StudyKey = study.StudyKey;
            studyID = study.studyID;
            UID = study.UID;
            Owner = study.Owner;
            accountID = study.accountID;
            MRN = study.MRN;
            Accession = study.Accession;
            Fullname = study.Fullname;
            Lastname = study.Lastname;
            Firstname = study.Firstname;
            MI = study.MI;
            Sex = study.Sex;
            BirthDate = study.BirthDate;
            SetStudyDateTime(study.StudyDateTime);
            Modality = study.Modality;
            DESC = study.DESC;
            Bodypart = study.Bodypart;
            Examcode = study.Examcode;
            ReadingMD = study.ReadingMD;
            ReferMD = study.ReferMD;
            StatusID = study.StatusID;
            Status = study.Status;
            realstatus = study.realstatus;
            Remarks = study.Remarks;
            Note1 = study.Note1;
            Note2 = study.Note2;
            Reason = study.Reason;
            Diagnosis = study.Diagnosis;
            Location = study.Location;
            Priority = study.Priority;
            Images = study.Images;
            order = study.order;
            Review = study.Review;
            m_LinkedOrders = study.order.Replace('|', ',');
            m_Source = DataAdapter.GetString(row, "Source");
            ModifiedDate = DataAdapter.GetString(row, "ModifiedDate");

            LoadStudy();
            try
            {
                PatientStudyAcct.GetPatient(SQL.SqlValue(Owner + "~" + MRN), this);
            }
            catch (Exception ex)
            {
                // A birth date in another layout stops GetPatient; the list row's values stay.
                SyroTec.Logger.Instance.WriteException("StudyRecord GetPatient", ex);
            }
            m_WeightStr = ToShownWeight(m_weight);
            m_HeightStr = ToShownHeight(m_height);
            LoadPatientContact();
            LoadReferrers();
            LoadConfidentialNotes();
        }

        private static readonly string[] StudyCols = { "FilesPath", "ArchiveInfo", "FollowupDate", "Technologist", "ReferIdEx", "OrderPhysician", "ReaderID", "ReaderID2",
                                                       "Modalities", "Dose", "Images", "SSN", "AccountID" };

        private void LoadStudy()
        {
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Study" }, "prdatabase", StudyCols, new string[] { "Owner", "InstanceUID" },
                new string[] { SQL.SqlValue(Owner), SQL.SqlValue(UID) }, "", "", "");
            if (rows == null || rows.Count == 0)
                return;
            List<string> r = rows[0];
            filepath = r[0];
            m_Followup = Functions.ConvertToUnicode(r[1]);
            DateTime date;
            if (DateTime.TryParse(r[2], out date) && date.Year > 1900)
                m_FollowupDateTime = date;
            m_Technologist = Functions.ConvertToUnicode(r[3]);
            m_ReferID = r[4];
            m_OrderPhysician = r[5];
            m_ReaderID = r[6];
            m_ReaderID2 = r[7];
            m_Modalities = r[8];
            m_Dose = r[9];
            if (string.IsNullOrEmpty(Images))
                Images = r[10];
            m_SSNalt = r[11];
            if (string.IsNullOrEmpty(accountID))
                accountID = r[12];
        }

        /// <summary>
        /// The patient's e-mail and phone, offered by the web link dialog.
        /// </summary>
        private void LoadPatientContact()
        {
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Patient" }, "prdatabase", new string[] { "Email", "HomePhone" }, new string[] { "PatientKey" },
                new string[] { SQL.SqlValue(Owner + "~" + MRN) }, "", "", "");
            if (rows == null || rows.Count == 0)
                return;
            m_patientEmail = rows[0][0];
            m_patientPhone = rows[0][1];
        }

        /// <summary>
        /// Slot 1 is found by the referring name, slots 2-5 by their NPI in ReferID; the ordering
        /// physician is the name of slot 2 unless its account says otherwise.
        /// </summary>
        private void LoadReferrers()
        {
            m_Refer2MD = m_OrderPhysician;
            if (!string.IsNullOrEmpty(ReferMD))
            {
                DataRow acct = FirstAccount(ReferMD, "");
                if (acct != null)
                {
                    m_refer1AcctID = acct["AccountID"].ToString();
                    m_Refer1Email = acct["Email"].ToString();
                    m_Refer1Phone = acct["Telephone"].ToString();
                    m_Refer1Fax = acct["Fax"].ToString();
                }
            }
            string[] npis = m_ReferID.Split('|');
            for (int slot = 2; slot <= 5 && slot <= npis.Length; slot++)
            {
                if (string.IsNullOrEmpty(npis[slot - 1]))
                    continue;
                DataRow acct = FirstAccount("", npis[slot - 1]);
                if (acct == null)
                    continue;
                string name = acct["Name"].ToString(), email = acct["Email"].ToString(), phone = acct["Telephone"].ToString();
                switch (slot)
                {
                    case 2:
                        if (string.IsNullOrEmpty(m_Refer2MD))
                            m_Refer2MD = name;
                        m_Refer2Email = email;
                        m_Refer2Phone = phone;
                        break;
                    case 3:
                        m_refer3MD = name;
                        m_Refer3Email = email;
                        m_Refer3Phone = phone;
                        break;
                    case 4:
                        m_refer4MD = name;
                        m_Refer4Email = email;
                        m_Refer4Phone = phone;
                        break;
                    case 5:
                        m_refer5MD = name;
                        m_Refer5Email = email;
                        m_Refer5Phone = phone;
                        break;
                }
            }
        }

        private DataRow FirstAccount(string name, string npi)
        {
            using (AcctMgrView view = new AcctMgrView(name, Owner, npi))
            {
                if (view.ReferringDV == null || view.ReferringDV.Table.Rows.Count == 0)
                    return null;
                return view.ReferringDV.Table.Rows[0];
            }
        }

        private void LoadConfidentialNotes()
        {
            if (!(settings.Hhandle != null && Functions.QRC_DLL_Has_Method("pqr_PutGetConfidentialNotes")))
                return;
            byte[] buffer = new byte[4096];
            int ret = JalmetixQRC.ExternFunctions.pqr_PutGetConfidentialNotes(settings.Hhandle.GetHandle, Owner, UID, iStudyDate, "GET", buffer, buffer.Length);
            if (ret < 0)
                return;
            string text = Encoding.Default.GetString(buffer);
            int end = text.IndexOf('\0');
            m_Note3 = end >= 0 ? text.Substring(0, end) : text;
        }

        /// <summary>
        /// Takes over the patient part (ID, names, birth date, sex, weight, height, alternate ID)
        /// of another record.
        /// </summary>
        public void CopyPatientInfo(StudyRecord from)
        {
            MRN = from.MRN;
            Lastname = from.Lastname;
            Firstname = from.Firstname;
            MI = from.MI;
            Fullname = from.Fullname;
            OtherName = from.OtherName;
            BirthDate = from.BirthDate;
            Sex = from.Sex;
            WeightKg = from.weight;
            HeightCM = from.height;
            SSNalt = from.SSNalt;
        }

        /// <summary>
        /// True when a field of the Patient row differs from the record as loaded.
        /// </summary>
        public bool PatientChanged(StudyRecord ori)
        {
            return MRN != ori.MRN || Lastname != ori.Lastname || Firstname != ori.Firstname || MI != ori.MI || BirthDate != ori.BirthDate
                || Sex != ori.Sex || weight != ori.weight || height != ori.height || SSNalt != ori.SSNalt || OtherName != ori.OtherName;
        }

        /// <summary>
        /// True when a field the study update writes differs from the record as loaded (the notes
        /// are compared by the dialog).
        /// </summary>
        public bool StudyChanged(StudyRecord ori)
        {
            return StudyDateTime != ori.StudyDateTime || Modality != ori.Modality || DESC != ori.DESC || Accession != ori.Accession || Examcode != ori.Examcode
                || Bodypart != ori.Bodypart || Source != ori.Source || Followup != ori.Followup || FollowupDateTime != ori.FollowupDateTime
                || Diagnosis != ori.Diagnosis || Reason != ori.Reason || Priority != ori.Priority || Location != ori.Location || Images != ori.Images
                || Technologist != ori.Technologist || Status != ori.Status || Remarks != ori.Remarks || ReadingMD != ori.ReadingMD
                || ReaderID != ori.ReaderID || ReaderID2 != ori.ReaderID2 || ReferMD != ori.ReferMD || ReferID != ori.ReferID
                || OrderPhysician != ori.OrderPhysician || LinkedOrders != ori.LinkedOrders || Modalities != ori.Modalities || Dose != ori.Dose
                || weight != ori.weight || height != ori.height || SSNalt != ori.SSNalt || MRN != ori.MRN;
        }

        /// <summary>
        /// True when the contact details of the referring account (slot 1) differ.
        /// </summary>
        public bool ReferrerContactChanged(StudyRecord ori)
        {
            return Refer1Email != ori.Refer1Email || Refer1Phone != ori.Refer1Phone || Refer1Fax != ori.Refer1Fax;
        }

        private static string ToShownWeight(string kg)
        {
            return string.IsNullOrEmpty(kg) || settings.UnitFormatIndex != 1 ? kg : Functions.ConvertToLbFromKg(kg);
        }

        private static string ToShownHeight(string cm)
        {
            return string.IsNullOrEmpty(cm) || settings.UnitFormatIndex != 1 ? cm : Functions.ConvertFromCMtoInch(cm);
        }

        /// <summary>
        /// The fields of the base study class do not notify, so every change refreshes all
        /// bindings of the record.
        /// </summary>
        private void Changed()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
