/*
 * Keeps an order's values as strings in one dictionary keyed by column name. Every named property
 * reaches it through Get and Set, which pass the property's own name by CallerMemberName to the
 * string indexer. That makes the indexer the one place that turns null into "", skips unchanged
 * values, sets the change flags and raises notifications. The Dt properties and the OtherName
 * parts hold nothing of their own: they parse or rebuild the stored strings on each access and
 * write back through the same indexer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// One row of the order table: the patient's demographics as ordered, the scheduled
    /// procedure step, physicians, insurance, ICD codes and status. Every text column is kept
    /// under its column name (Columns); unset columns read as empty. Setting a column to a new
    /// value raises PropertyChanged and sets IsOrderChanged, a new exam code (SchedProcStepID)
    /// also IsExamCodeChanged, and a change of the procedure (code, description, modality,
    /// duration) IsProcedureChanged. The forms clear the flags after loading.
    /// </summary>
    public class Order : INotifyPropertyChanged
    {
        /// <summary>
        /// The columns of the order table, in the order OrdersData reads them.
        /// </summary>
        public static readonly string[] Columns = new string[]
        {
            "OrderNumber", "AccessionNumber", "Owner", "MRN", "AltPatientID", "LastName", "FirstName", "MiddleInitial", "Title",
            "OtherName", "Sex", "Birthdate", "Address", "City", "State", "Zip", "Country", "HomePhone", "WorkPhone", "Email",
            "PregnancyStatus", "WeightKg", "HeightCm", "StudyInstanceUID", "SchedStationAETitle", "SchedProcStepID",
            "SchedProcStepDescription", "SchedProcStepStartDate", "SchedProcStepEndDate", "SchedProcStepLocation", "Modality",
            "Hours", "Minutes", "ReferringPhysician", "ReferringNPI", "RequestingPhysician", "SecondPhysician", "SecondNPI",
            "ReasonForExam", "AdmittingDiagnosis", "Priority", "StatusID", "Source", "VisitID", "StationName", "BillingStatus",
            "InsuranceGroupID", "InsurancePreCert", "InsurancePolicy", "InsuranceGuarantor", "Insurance", "IcdCodes",
            "PatientComments", "MedicalAlerts", "RegistrationDate", "OBR_16_OrderingProvider"
        };

        /// <summary>
        /// The numeric columns (sent unquoted, NULL when empty).
        /// </summary>
        public static readonly string[] NumericColumns = new string[] { "WeightKg", "HeightCm", "StatusID" };

        /// <summary>
        /// Matched by Array.IndexOf with ordinal, case-sensitive equality, so only these exact
        /// spellings set IsProcedureChanged.
        /// </summary>
        private static readonly string[] procedureColumns = new string[] { "SchedProcStepID", "SchedProcStepDescription", "Modality", "Hours", "Minutes" };

        /// <summary>
        /// Holds only the columns that have been assigned. Keys are case-sensitive, and names
        /// outside Columns, such as Status and WeightStr, are stored here alongside the table
        /// columns.
        /// </summary>
        private Dictionary<string, string> m_values = new Dictionary<string, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing in this class sets any of the three flags back to false; each stays true from
        /// the first real change until outside code resets it.
        /// </summary>
        public bool IsOrderChanged { get; set; }

        public bool IsExamCodeChanged { get; set; }

        public bool IsProcedureChanged { get; set; }

        /// <summary>
        /// A column by its name (see Columns); an unset column gives "".
        /// </summary>
        public string this[string column]
        {
            // An unset column, one set to null and one set to "" all read as "".
            get
            {
                string value;
                return m_values.TryGetValue(column, out value) ? value : string.Empty;
            }
            set
            {
                value = value ?? string.Empty;
                // Returns early only when the column is already stored with the same text,
                // compared ordinally, so "Smith" to "SMITH" counts as a change. The first
                // assignment to a column always stores it and sets IsOrderChanged, even for "":
                // new Order { MRN = "" } leaves IsOrderChanged true.
                if (this[column] == value && m_values.ContainsKey(column))
                    return;
                m_values[column] = value;
                IsOrderChanged = true;
                // SchedProcStepID is also in procedureColumns, so a new exam code sets both
                // IsExamCodeChanged and IsProcedureChanged.
                if (column == "SchedProcStepID")
                    IsExamCodeChanged = true;
                if (Array.IndexOf(procedureColumns, column) >= 0)
                    IsProcedureChanged = true;
                // Raised after the flags are set, so a PropertyChanged handler already sees them
                // true.
                OnPropertyChanged(column);
                // The Dt properties are computed from these three strings, so their names are
                // raised too; otherwise controls bound to a Dt property would keep the old date.
                // Setting a Dt property comes back through here and raises both names.
                if (column == "Birthdate" || column == "SchedProcStepStartDate" || column == "SchedProcStepEndDate")
                    OnPropertyChanged("Dt" + column);
            }
        }

        /// <summary>
        /// CallerMemberName fills column with the calling member's name, so each property reads the
        /// column of its own name; renaming a property changes the key it uses.
        /// </summary>
        private string Get([CallerMemberName] string column = null)
        {
            return this[column];
        }

        /// <summary>
        /// Must be called straight from the property's setter: called from another method, that
        /// method's name would become the column key.
        /// </summary>
        private void Set(string value, [CallerMemberName] string column = null)
        {
            this[column] = value;
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Empty or unparsable text gives DateTime.MinValue instead of an exception; TryParse reads
        /// the text by the current culture.
        /// </summary>
        private static DateTime ToDate(string value)
        {
            DateTime date;
            return DateTime.TryParse(value, out date) ? date : DateTime.MinValue;
        }

        /// <summary>
        /// Each property is the dictionary entry of the same name, and these names match the
        /// strings in Columns one for one.
        /// </summary>
        public string OrderNumber { get { return Get(); } set { Set(value); } }
        public string AccessionNumber { get { return Get(); } set { Set(value); } }
        public string Owner { get { return Get(); } set { Set(value); } }
        public string MRN { get { return Get(); } set { Set(value); } }
        public string AltPatientID { get { return Get(); } set { Set(value); } }
        public string LastName { get { return Get(); } set { Set(value); } }
        public string FirstName { get { return Get(); } set { Set(value); } }
        public string MiddleInitial { get { return Get(); } set { Set(value); } }
        public string Title { get { return Get(); } set { Set(value); } }
        public string OtherName { get { return Get(); } set { Set(value); } }
        public string Sex { get { return Get(); } set { Set(value); } }
        public string Birthdate { get { return Get(); } set { Set(value); } }
        public string Address { get { return Get(); } set { Set(value); } }
        public string City { get { return Get(); } set { Set(value); } }
        public string State { get { return Get(); } set { Set(value); } }
        public string Zip { get { return Get(); } set { Set(value); } }
        public string Country { get { return Get(); } set { Set(value); } }
        public string HomePhone { get { return Get(); } set { Set(value); } }
        public string WorkPhone { get { return Get(); } set { Set(value); } }
        public string Email { get { return Get(); } set { Set(value); } }
        public string PregnancyStatus { get { return Get(); } set { Set(value); } }
        public string WeightKg { get { return Get(); } set { Set(value); } }
        public string HeightCm { get { return Get(); } set { Set(value); } }
        public string StudyInstanceUID { get { return Get(); } set { Set(value); } }
        public string SchedStationAETitle { get { return Get(); } set { Set(value); } }
        public string SchedProcStepID { get { return Get(); } set { Set(value); } }
        public string SchedProcStepDescription { get { return Get(); } set { Set(value); } }
        public string SchedProcStepStartDate { get { return Get(); } set { Set(value); } }
        public string SchedProcStepEndDate { get { return Get(); } set { Set(value); } }
        public string SchedProcStepLocation { get { return Get(); } set { Set(value); } }
        public string Modality { get { return Get(); } set { Set(value); } }
        public string Hours { get { return Get(); } set { Set(value); } }
        public string Minutes { get { return Get(); } set { Set(value); } }
        public string ReferringPhysician { get { return Get(); } set { Set(value); } }
        public string ReferringNPI { get { return Get(); } set { Set(value); } }
        public string RequestingPhysician { get { return Get(); } set { Set(value); } }
        public string SecondPhysician { get { return Get(); } set { Set(value); } }
        public string SecondNPI { get { return Get(); } set { Set(value); } }
        public string ReasonForExam { get { return Get(); } set { Set(value); } }
        public string AdmittingDiagnosis { get { return Get(); } set { Set(value); } }
        public string Priority { get { return Get(); } set { Set(value); } }
        public string StatusID { get { return Get(); } set { Set(value); } }
        public string Source { get { return Get(); } set { Set(value); } }
        public string VisitID { get { return Get(); } set { Set(value); } }
        public string StationName { get { return Get(); } set { Set(value); } }
        public string BillingStatus { get { return Get(); } set { Set(value); } }
        public string InsuranceGroupID { get { return Get(); } set { Set(value); } }
        public string InsurancePreCert { get { return Get(); } set { Set(value); } }
        public string InsurancePolicy { get { return Get(); } set { Set(value); } }
        public string InsuranceGuarantor { get { return Get(); } set { Set(value); } }
        public string Insurance { get { return Get(); } set { Set(value); } }
        public string IcdCodes { get { return Get(); } set { Set(value); } }
        public string PatientComments { get { return Get(); } set { Set(value); } }
        public string MedicalAlerts { get { return Get(); } set { Set(value); } }
        public string RegistrationDate { get { return Get(); } set { Set(value); } }
        public string OBR_16_OrderingProvider { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// The status text shown for StatusID (not a column; the forms pick it from the combo).
        /// </summary>
        public string Status { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// The status of the order's study (not a column), as Manage Study fills it for AddFile.
        /// </summary>
        public string StudyStatus { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// Display values of weight and height in the unit the user chose (not columns).
        /// </summary>
        public string WeightStr { get { return Get(); } set { Set(value); } }
        /// <summary>
        /// These four are not table columns, yet a change to Status, StudyStatus, WeightStr or
        /// HeightStr still sets IsOrderChanged, as any key does in the indexer.
        /// </summary>
        public string HeightStr { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// The parts of OtherName ("Last^First^MI").
        /// </summary>
        public string OtherLastName { get { return OtherNamePart(0); } set { SetOtherNamePart(0, value); } }
        /// <summary>
        /// Setting a part raises PropertyChanged only for OtherName, not for the part properties,
        /// since the indexer knows just the column it stores.
        /// </summary>
        public string OtherFirstName { get { return OtherNamePart(1); } set { SetOtherNamePart(1, value); } }
        public string OtherMI { get { return OtherNamePart(2); } set { SetOtherNamePart(2, value); } }

        /// <summary>
        /// Splits on each call; a missing part reads "", so "Doe^Jane" gives "" for index 2, and
        /// parts after the third are not reachable here.
        /// </summary>
        private string OtherNamePart(int index)
        {
            string[] parts = OtherName.Split('^');
            return index < parts.Length ? parts[index] : string.Empty;
        }

        private void SetOtherNamePart(int index, string value)
        {
            // Rebuilds from the first three parts only, so any fourth or later part of OtherName
            // is dropped on the first write through these setters.
            string[] parts = new string[] { OtherNamePart(0), OtherNamePart(1), OtherNamePart(2) };
            parts[index] = value ?? string.Empty;
            // Trailing '^' are trimmed but leading ones kept: setting OtherFirstName to "Jane" on
            // an empty OtherName gives "^Jane", and clearing OtherMI on "Doe^Jane^Q" gives
            // "Doe^Jane".
            OtherName = string.Join("^", parts).TrimEnd('^');
        }

        /// <summary>
        /// Reads DateTime.MinValue for an empty or unparsable Birthdate; the setter stores only the
        /// date, so any time of day given here is lost.
        /// </summary>
        public DateTime DtBirthdate
        {
            get { return ToDate(Birthdate); }
            set { Birthdate = value.ToString("yyyy-MM-dd"); }
        }

        /// <summary>
        /// Stored to the whole second, so milliseconds are dropped; in this custom format ':' is
        /// the current culture's time separator.
        /// </summary>
        public DateTime DtSchedProcStepStartDate
        {
            get { return ToDate(SchedProcStepStartDate); }
            set { SchedProcStepStartDate = value.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public DateTime DtSchedProcStepEndDate
        {
            get { return ToDate(SchedProcStepEndDate); }
            set { SchedProcStepEndDate = value.ToString("yyyy-MM-dd HH:mm:ss"); }
        }
    }
}
