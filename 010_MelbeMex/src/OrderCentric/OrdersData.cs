using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SyroTec.Common;
using SyroTec.Settings;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Reads and writes the order database (patient data source) through the server handle and
    /// the SQL helpers: orders, patients, procedures, physicians, ICD codes, insurers, the
    /// predefined reason/diagnosis/note/alert lists, resources and the order number counters.
    /// Values go to the helpers as quoted parameters (SQL.SqlValue), never pasted into a clause.
    /// </summary>
    public static class OrdersData
    {
        /// <summary>
        /// The owner (location) of the order being edited; the lookups of physicians, patients,
        /// insurers and resources are limited to it.
        /// </summary>
        public static string m_Owner = string.Empty;

        private const string DSN = "prdatabase";
        private const string ORDERS = "Orders";

        private static readonly string[] PatientCols = new string[] { "MRN", "LastName", "FirstName", "MiddleInitial", "Birthdate", "Sex", "WeightKg", "HeightCm", "SSN", "FullName", "OtherPatientName" };
        private static readonly string[] PhysicianCols = new string[] { "LastName", "FirstName", "MiddleInitial", "NPI", "Specialty", "Phone", "Fax", "Email" };
        private static readonly string[] InsuranceCols = new string[] { "InsuranceKey", "Insurer", "Address", "City", "State", "Zip", "Phone", "Authorization" };
        private static readonly string[] ProcedureCols = new string[] { "ProcedureCode", "ProcedureDesc", "DurationMins", "Modality" };

        /// <summary>
        /// Table and column of each predefined list, by the type the forms name.
        /// </summary>
        private static readonly Dictionary<string, string[]> PreDefTables = new Dictionary<string, string[]>
        {
            { "REASON", new string[] { "ExamReasons", "Exam_Reason" } },
            { "DIAG", new string[] { "IndicatingDiagnoses", "Indicating_Diagnosis" } },
            { "NOTE", new string[] { "PatientNotes", "Patient_Note" } },
            { "ALERT", new string[] { "PatientAlerts", "Patient_Alert" } }
        };

        private static string Like(string value)
        {
            return SQL.SqlValue("%" + (value ?? string.Empty) + "%");
        }

        private static List<List<string>> Select(string table, string[] cols, string[] whereCols, string[] whereVals, string where = "", string orderBy = "", string top = "")
        {
            return SQL.Select_Stmt_Ext(new string[] { table }, DSN, cols, whereCols, whereVals, orderBy, top, where) ?? new List<List<string>>();
        }

        private static int Count(string table, string[] whereCols, string[] whereVals, string where = "")
        {
            return SQL.Select_Stmt_Count(new string[] { table }, DSN, whereCols, whereVals, where);
        }

        private static bool Insert(string table, string[] cols, string[] vals)
        {
            string err;
            bool ok = SQL.Insert_Stmt(table, DSN, cols, vals, out err);
            if (!ok)
                SyroTec.Logger.Instance.WriteToLogInformation("OrdersData insert into " + table + " failed: " + err);
            return ok;
        }

        private static bool Update(string table, string[] cols, string[] vals, string[] whereCols, string[] whereVals)
        {
            string err;
            bool ok = SQL.Update_Stmt(table, DSN, cols, vals, whereCols, whereVals, out err);
            if (!ok)
                SyroTec.Logger.Instance.WriteToLogInformation("OrdersData update of " + table + " failed: " + err);
            return ok;
        }

        private static bool Delete(string table, string[] whereCols, string[] whereVals)
        {
            string err = string.Empty;
            return SQL.Delete_Stmt(table, DSN, whereCols, whereVals, ref err);
        }

        #region Orders

        /// <summary>
        /// An order from one row read with Order.Columns; the change flags are cleared.
        /// </summary>
        public static Order ToOrder(List<string> row)
        {
            Order order = new Order();
            for (int i = 0; i < Order.Columns.Length && i < row.Count; i++)
                order[Order.Columns[i]] = row[i];
            order.IsOrderChanged = false;
            order.IsExamCodeChanged = false;
            order.IsProcedureChanged = false;
            return order;
        }

        /// <summary>
        /// The order's values of the given columns as SQL parameters (numbers unquoted).
        /// </summary>
        public static string[] OrderValues(Order order, string[] cols)
        {
            return cols.Select(c => Array.IndexOf(Order.NumericColumns, c) >= 0 ? SQL.SqlNumber(order[c]) : SQL.SqlValue(order[c])).ToArray();
        }

        /// <summary>
        /// Column names as the statements name them (Priority bracketed).
        /// </summary>
        public static string[] SqlColumns(string[] cols)
        {
            return cols.Select(c => c == "Priority" ? "[Priority]" : c).ToArray();
        }

        private static string[] OrderKeyCols = new string[] { "Owner", "OrderNumber", "AccessionNumber" };

        /// <summary>
        /// The first order matching the where clause, or null when none does.
        /// </summary>
        public static Order GetOrder(string where)
        {
            List<List<string>> rows = Select(ORDERS, SqlColumns(Order.Columns), new string[0], new string[0], where, "", "TOP 1");
            if (rows.Count == 0)
                return null;
            return WithStatus(ToOrder(rows[0]));
        }

        /// <summary>
        /// Sets the status text of the order's status ID, leaving the change flags clear.
        /// </summary>
        private static Order WithStatus(Order order)
        {
            if (OrderView.m_odStatus == null)
                OrderView.SetOrderStatus();
            order.Status = OrderView.m_odStatus.GetDesc(order.StatusID);
            order.IsOrderChanged = false;
            return order;
        }

        /// <summary>
        /// The orders matching the where clause, sorted by orderBy (a column list; null sorts by
        /// the scheduled start). cnt caps the number read when above 0 and returns the number read.
        /// </summary>
        public static BindingList<Order> GetOrders(string where, string orderBy, ref int cnt)
        {
            string top = cnt > 0 ? "TOP " + cnt.ToString() : "";
            List<List<string>> rows = Select(ORDERS, SqlColumns(Order.Columns), new string[0], new string[0], where, "ORDER BY " + (orderBy ?? "SchedProcStepStartDate DESC"), top);
            BindingList<Order> orders = new BindingList<Order>();
            foreach (List<string> row in rows)
                orders.Add(WithStatus(ToOrder(row)));
            cnt = orders.Count;
            return orders;
        }

        public static bool IsDuplicateOrderExist(string owner, string orderNumber, string accessionNumber)
        {
            return Count(ORDERS, new string[] { "Owner" }, new string[] { SQL.SqlValue(owner) },
                SQL.Clause("(OrderNumber = {0} OR AccessionNumber = {1})", orderNumber, accessionNumber)) > 0;
        }

        public static bool InsertNewOrder(Order order)
        {
            return Insert(ORDERS, SqlColumns(Order.Columns), OrderValues(order, Order.Columns));
        }

        /// <summary>
        /// Writes every column of the edited order to the row found by its original owner, order
        /// number and accession number.
        /// </summary>
        public static bool UpdateEditOrder(Order order, string orderNumber, string accessionNumber, string owner)
        {
            return Update(ORDERS, SqlColumns(Order.Columns), OrderValues(order, Order.Columns), OrderKeyCols,
                new string[] { SQL.SqlValue(owner), SQL.SqlValue(orderNumber), SQL.SqlValue(accessionNumber) });
        }

        /// <summary>
        /// Writes the schedule, status and the rest of the order, keeping its owner, order number
        /// and accession number.
        /// </summary>
        public static bool UpdateRescheduleOrder(Order order)
        {
            string[] cols = Order.Columns.Where(c => Array.IndexOf(OrderKeyCols, c) < 0).ToArray();
            return Update(ORDERS, SqlColumns(cols), OrderValues(order, cols), OrderKeyCols,
                new string[] { SQL.SqlValue(order.Owner), SQL.SqlValue(order.OrderNumber), SQL.SqlValue(order.AccessionNumber) });
        }

        /// <summary>
        /// True when another order of the patient overlaps start..end; accessions lists them,
        /// comma separated.
        /// </summary>
        public static bool OrderScheduleTimeConflict(string owner, string mrn, DateTime start, DateTime end, ref string accessions)
        {
            List<List<string>> rows = Select(ORDERS, new string[] { "AccessionNumber" }, new string[] { "Owner", "MRN" }, new string[] { SQL.SqlValue(owner), SQL.SqlValue(mrn) },
                SQL.Clause("SchedProcStepStartDate < {0} AND SchedProcStepEndDate > {1}", end.ToString("yyyy-MM-dd HH:mm:ss"), start.ToString("yyyy-MM-dd HH:mm:ss")));
            accessions = string.Join(", ", rows.Select(r => r[0]).ToArray());
            return rows.Count > 0;
        }

        /// <summary>
        /// Sets the owner's last order and accession numbers and their date in the Counts table
        /// (the owner's row is added on its first order).
        /// </summary>
        public static bool UpdateCountsLastDateNumbers(string lastOrderNum, string lastAcctNum, string date)
        {
            return SaveCounts(m_Owner, new string[] { "LastOrderNum", "LastAcctNum", "LastDate" }, new string[] { SQL.SqlValue(lastOrderNum), SQL.SqlValue(lastAcctNum), SQL.SqlValue(date) });
        }

        private static bool SaveCounts(string owner, string[] cols, string[] vals)
        {
            if (Count("Counts", new string[] { "Owner" }, new string[] { SQL.SqlValue(owner) }) > 0)
                return Update("Counts", cols, vals, new string[] { "Owner" }, new string[] { SQL.SqlValue(owner) });
            return Insert("Counts", cols.Concat(new string[] { "Owner" }).ToArray(), vals.Concat(new string[] { SQL.SqlValue(owner) }).ToArray());
        }

        /// <summary>
        /// The owner's last order number, accession number and their date from the Counts table;
        /// null when the owner has no row.
        /// </summary>
        public static List<string> GetCounts(string owner)
        {
            List<List<string>> rows = Select("Counts", new string[] { "LastOrderNum", "LastAcctNum", "LastDate", "LastMRN" }, new string[] { "Owner" }, new string[] { SQL.SqlValue(owner) });
            return rows.Count > 0 ? rows[0] : null;
        }

        public static bool UpdateCountsLastMRN(string owner, string lastMRN)
        {
            return SaveCounts(owner, new string[] { "LastMRN" }, new string[] { SQL.SqlValue(lastMRN) });
        }

        /// <summary>
        /// The order statuses of the OrderStatus table: ID and text.
        /// </summary>
        public static List<List<string>> GetOrderStatus()
        {
            return Select("OrderStatus", new string[] { "StatusID", "Description" }, new string[0], new string[0], "", "ORDER BY StatusID");
        }

        #endregion

        #region Patients and studies

        private static string PatientKey(string owner, string mrn)
        {
            return SQL.SqlValue(owner + "~" + mrn);
        }

        private static string[] PatientValues(Order order)
        {
            // The patient table keeps the sex as a number and the names comma separated.
            int sex = settings.GetSexInt(order.Sex);
            return new string[]
            {
                SQL.SqlValue(order.MRN), SQL.SqlValue(order.LastName), SQL.SqlValue(order.FirstName), SQL.SqlValue(order.MiddleInitial), SQL.SqlValue(order.Birthdate),
                sex == -99 ? "NULL" : sex.ToString(), SQL.SqlNumber(order.WeightKg), SQL.SqlNumber(order.HeightCm), SQL.SqlValue(order.AltPatientID),
                SQL.SqlValue(order.LastName + ", " + order.FirstName + (order.MiddleInitial == "" ? "" : ", " + order.MiddleInitial)),
                SQL.SqlValue(order.OtherName.Replace('^', ','))
            };
        }

        /// <summary>
        /// "Patient": an MRN of the order's owner exists; "Procedure": an exam code exists.
        /// </summary>
        public static bool IsDuplicateDBRecordExist(string type, string value)
        {
            if (type.Equals("Patient"))
                return Count("Patient", new string[] { "Owner", "MRN" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(value) }) > 0;
            if (type.Equals("Procedure"))
                return Count("Procedures", new string[] { "ProcedureCode" }, new string[] { SQL.SqlValue(value) }) > 0;
            return false;
        }

        /// <summary>
        /// Whether the MRN is new, belongs to a patient with this sex and birth date, or to a
        /// patient with other demographics.
        /// </summary>
        public static OrderView.PatientExistStatus IsDuplicatePatientRecordExist(string type, string mrn, string sex, DateTime birthdate)
        {
            List<List<string>> rows = Select(type, new string[] { "Sex", "Birthdate" }, new string[] { "Owner", "MRN" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(mrn) });
            if (rows.Count == 0)
                return OrderView.PatientExistStatus.NOT_EXIST;
            DateTime dob;
            if (settings.GetSexLetter(rows[0][0]) == settings.GetSexLetter(sex) && DateTime.TryParse(rows[0][1], out dob) && dob.Date == birthdate.Date)
                return OrderView.PatientExistStatus.PATIENT_EXIST;
            return OrderView.PatientExistStatus.PATIENT_DIFFERENT;
        }

        public static bool InsertNewPatient(Order order)
        {
            List<string> cols = new List<string>(PatientCols);
            List<string> vals = new List<string>(PatientValues(order));
            cols.AddRange(new string[] { "Owner", "PatientKey", "RegistrationDate" });
            vals.AddRange(new string[] { SQL.SqlValue(order.Owner), PatientKey(order.Owner, order.MRN), SQL.SqlValue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) });
            return Insert("Patient", cols.ToArray(), vals.ToArray());
        }

        /// <summary>
        /// Writes the order's demographics to the patient found by the order's owner and mrn.
        /// </summary>
        public static bool UpdatePatient(Order order, string mrn)
        {
            return Update("Patient", PatientCols, PatientValues(order), new string[] { "PatientKey" }, new string[] { PatientKey(order.Owner, mrn) });
        }

        /// <summary>
        /// Patients of m_Owner whose MRN, last and first name start with the texts given, as orders
        /// holding only the demographics.
        /// </summary>
        public static ObservableCollection<Order> GetPatients(string mrn, string lastName, string firstName)
        {
            List<List<string>> rows = Select("Patient", PatientCols, new string[] { "Owner", "MRN", "LastName", "FirstName" },
                new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue((mrn ?? "") + "%"), SQL.SqlValue((lastName ?? "") + "%"), SQL.SqlValue((firstName ?? "") + "%") }, "", "ORDER BY LastName");
            ObservableCollection<Order> patients = new ObservableCollection<Order>();
            foreach (List<string> row in rows)
            {
                Order patient = new Order();
                patient.MRN = row[0];
                patient.LastName = row[1];
                patient.FirstName = row[2];
                patient.MiddleInitial = row[3];
                patient.Birthdate = row[4];
                patient.Sex = settings.GetSexLetter(row[5]);
                patient.WeightKg = row[6];
                patient.HeightCm = row[7];
                patient.AltPatientID = row[8];
                patients.Add(patient);
            }
            return patients;
        }

        public static bool StudiesExistForPatient(string mrn, string owner)
        {
            return Count("Study", new string[] { "Owner", "MRN" }, new string[] { SQL.SqlValue(owner), SQL.SqlValue(mrn) }) > 0;
        }

        /// <summary>
        /// Creates the study of an order whose images are ready: its UID, patient, accession,
        /// exam code and description, modality, the given status and source.
        /// </summary>
        public static bool AddStudy(Order order, string owner, uint status, string source)
        {
            string[] cols = new string[] { "InstanceUID", "Owner", "MRN", "PatientKey", "AccessionNumber", "LinkedOrders", "StudyDate", "Modality", "ExamCode", "Description", "StatusID", "Source", "ModifiedDate" };
            string[] vals = new string[]
            {
                SQL.SqlValue(order.StudyInstanceUID), SQL.SqlValue(owner), SQL.SqlValue(order.MRN), PatientKey(owner, order.MRN), SQL.SqlValue(order.AccessionNumber),
                SQL.SqlValue(order.OrderNumber), SQL.SqlValue(order.DtSchedProcStepStartDate.ToString("yyyy-MM-dd HH:mm:ss")), SQL.SqlValue(order.Modality),
                SQL.SqlValue(order.SchedProcStepID), SQL.SqlValue(order.SchedProcStepDescription), status.ToString(), SQL.SqlValue(source),
                SQL.SqlValue(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"))
            };
            return Insert("Study", cols, vals);
        }

        #endregion

        #region Procedures

        public static ObservableCollection<Procedure> GetProcedures(string code, string desc, string modality)
        {
            List<string> whereCols = new List<string> { "ProcedureCode", "ProcedureDesc" };
            List<string> whereVals = new List<string> { Like(code), Like(desc) };
            if (!string.IsNullOrEmpty(modality))
            {
                whereCols.Add("Modality");
                whereVals.Add(SQL.SqlValue(modality));
            }
            ObservableCollection<Procedure> list = new ObservableCollection<Procedure>();
            foreach (List<string> row in Select("Procedures", ProcedureCols, whereCols.ToArray(), whereVals.ToArray(), "", "ORDER BY ProcedureCode"))
                list.Add(new Procedure { ProcedureCode = row[0], ProcedureDesc = row[1], DurationMins = row[2], Modality = row[3] });
            return list;
        }

        public static bool InsertNewProcedure(Order order)
        {
            int hours = 0;
            int mins = 0;
            int.TryParse(order.Hours, out hours);
            int.TryParse(order.Minutes, out mins);
            return Insert("Procedures", ProcedureCols, new string[] { SQL.SqlValue(order.SchedProcStepID), SQL.SqlValue(order.SchedProcStepDescription), (hours * 60 + mins).ToString(), SQL.SqlValue(order.Modality) });
        }

        /// <summary>
        /// Writes the order's exam code description, duration and modality to the procedure of
        /// its exam code.
        /// </summary>
        public static bool UpdateProcedure(Order order)
        {
            int hours = 0;
            int mins = 0;
            int.TryParse(order.Hours, out hours);
            int.TryParse(order.Minutes, out mins);
            return Update("Procedures", new string[] { "ProcedureDesc", "DurationMins", "Modality" }, new string[] { SQL.SqlValue(order.SchedProcStepDescription), (hours * 60 + mins).ToString(), SQL.SqlValue(order.Modality) },
                new string[] { "ProcedureCode" }, new string[] { SQL.SqlValue(order.SchedProcStepID) });
        }

        public static bool DeleteProcedure(string code)
        {
            return Delete("Procedures", new string[] { "ProcedureCode" }, new string[] { SQL.SqlValue(code) });
        }

        #endregion

        #region Physicians

        private static Physician ToPhysician(List<string> row)
        {
            return new Physician { LastName = row[0], FirstName = row[1], MI = row[2], NPI = row[3], Specialty = row[4], Phone = row[5], Fax = row[6], Email = row[7] };
        }

        /// <summary>
        /// The physicians of m_Owner whose last name starts with the last name of search (a name
        /// such as "Doe, John" or "Doe").
        /// </summary>
        public static ObservableCollection<Physician> GetPhysicians(string search)
        {
            Physician name = new Physician(search);
            ObservableCollection<Physician> list = new ObservableCollection<Physician>();
            foreach (List<string> row in Select("Physician", PhysicianCols, new string[] { "Owner", "LastName" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(name.LastName + "%") }, "", "ORDER BY LastName"))
                list.Add(ToPhysician(row));
            return list;
        }

        /// <summary>
        /// The name of the physician with this NPI, "" when there is none.
        /// </summary>
        public static string GetSecondRefPhy(string npi)
        {
            if (string.IsNullOrEmpty(npi))
                return string.Empty;
            List<List<string>> rows = Select("Physician", PhysicianCols, new string[] { "Owner", "NPI" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(npi) });
            return rows.Count > 0 ? ToPhysician(rows[0]).Name : string.Empty;
        }

        /// <summary>
        /// Renames the physician with this NPI to name ("Last, First MI").
        /// </summary>
        public static bool UpdateSecondRef(string name, string npi)
        {
            Physician physician = new Physician(name);
            return Update("Physician", new string[] { "LastName", "FirstName", "MiddleInitial" }, new string[] { SQL.SqlValue(physician.LastName), SQL.SqlValue(physician.FirstName), SQL.SqlValue(physician.MI) },
                new string[] { "Owner", "NPI" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(npi) });
        }

        /// <summary>
        /// True when the owner already has a physician with this NPI; name returns that
        /// physician's name.
        /// </summary>
        public static bool IsDuplicateRefPhyExist(string npi, string owner, ref string name)
        {
            List<List<string>> rows = Select("Physician", PhysicianCols, new string[] { "Owner", "NPI" }, new string[] { SQL.SqlValue(owner), SQL.SqlValue(npi) });
            if (rows.Count == 0)
                return false;
            name = ToPhysician(rows[0]).Name;
            return true;
        }

        public static bool InsertNewRefPhy(Physician physician)
        {
            List<string> cols = new List<string>(PhysicianCols);
            cols.Add("Owner");
            return Insert("Physician", cols.ToArray(), new string[]
            {
                SQL.SqlValue(physician.LastName), SQL.SqlValue(physician.FirstName), SQL.SqlValue(physician.MI), SQL.SqlValue(physician.NPI), SQL.SqlValue(physician.Specialty),
                SQL.SqlValue(physician.Phone), SQL.SqlValue(physician.Fax), SQL.SqlValue(physician.Email), SQL.SqlValue(m_Owner)
            });
        }

        #endregion

        #region ICD codes

        public static ObservableCollection<ICD9> GetICD9s(string code, string desc)
        {
            ObservableCollection<ICD9> list = new ObservableCollection<ICD9>();
            foreach (List<string> row in Select("ICD9", new string[] { "Code", "Description" }, new string[] { "Code", "Description" }, new string[] { SQL.SqlValue((code ?? "") + "%"), Like(desc) }, "", "ORDER BY Code"))
                list.Add(new ICD9(row[0], row[1], false));
            return list;
        }

        public static string GetICD9DescByCode(string code)
        {
            List<List<string>> rows = Select("ICD9", new string[] { "Description" }, new string[] { "Code" }, new string[] { SQL.SqlValue(code) });
            return rows.Count > 0 ? rows[0][0] : string.Empty;
        }

        public static bool IsDuplicateICD9CodeExist(string code)
        {
            return Count("ICD9", new string[] { "Code" }, new string[] { SQL.SqlValue(code.Trim()) }) > 0;
        }

        public static bool InsertNewICD9(string code, string desc)
        {
            return Insert("ICD9", new string[] { "Code", "Description" }, new string[] { SQL.SqlValue(code), SQL.SqlValue(desc) });
        }

        public static bool UpdateICD9(string code, string desc)
        {
            return Update("ICD9", new string[] { "Description" }, new string[] { SQL.SqlValue(desc) }, new string[] { "Code" }, new string[] { SQL.SqlValue(code) });
        }

        public static bool DeleteICD9(string code)
        {
            return Delete("ICD9", new string[] { "Code" }, new string[] { SQL.SqlValue(code) });
        }

        #endregion

        #region Predefined lists

        /// <summary>
        /// The entries of a predefined list (REASON, DIAG, NOTE, ALERT) containing search.
        /// </summary>
        public static List<string> GetPreDefs(string type, string search)
        {
            string[] table = PreDefTables[type];
            return Select(table[0], new string[] { table[1] }, new string[] { table[1] }, new string[] { Like(search) }, "", "ORDER BY " + table[1]).Select(r => r[0]).ToList();
        }

        public static bool InsertNewPreDefs(string type, string text)
        {
            string[] table = PreDefTables[type];
            return Insert(table[0], new string[] { table[1] }, new string[] { SQL.SqlValue(text) });
        }

        public static bool UpdatePreDefs(string type, string oldText, string text)
        {
            string[] table = PreDefTables[type];
            return Update(table[0], new string[] { table[1] }, new string[] { SQL.SqlValue(text) }, new string[] { table[1] }, new string[] { SQL.SqlValue(oldText) });
        }

        public static bool DeletePreDefs(string type, string text)
        {
            string[] table = PreDefTables[type];
            return Delete(table[0], new string[] { table[1] }, new string[] { SQL.SqlValue(text) });
        }

        #endregion

        #region Insurance

        public static ObservableCollection<Insurance> GetInsurances(string search)
        {
            ObservableCollection<Insurance> list = new ObservableCollection<Insurance>();
            foreach (List<string> row in Select("Insurance", InsuranceCols, new string[] { "Owner", "Insurer" }, new string[] { SQL.SqlValue(m_Owner), Like(search) }, "", "ORDER BY Insurer"))
                list.Add(new Insurance { InsuranceKey = row[0], Insurer = row[1], Address = row[2], City = row[3], State = row[4], Zip = row[5], Phone = row[6], Authorization = row[7] });
            return list;
        }

        private static string[] InsuranceValues(Insurance insurance)
        {
            return new string[] { SQL.SqlValue(insurance.InsuranceKey), SQL.SqlValue(insurance.Insurer), SQL.SqlValue(insurance.Address), SQL.SqlValue(insurance.City), SQL.SqlValue(insurance.State), SQL.SqlValue(insurance.Zip), SQL.SqlValue(insurance.Phone), SQL.SqlValue(insurance.Authorization) };
        }

        /// <summary>
        /// Stores a new insurer under a new key (owner~insurer) and sets the key on it.
        /// </summary>
        public static bool InsertNewInsurance(Insurance insurance)
        {
            insurance.InsuranceKey = m_Owner + "~" + insurance.Insurer.Trim();
            List<string> cols = new List<string>(InsuranceCols);
            List<string> vals = new List<string>(InsuranceValues(insurance));
            cols.Add("Owner");
            vals.Add(SQL.SqlValue(m_Owner));
            return Insert("Insurance", cols.ToArray(), vals.ToArray());
        }

        public static bool UpdateInsurance(Insurance insurance)
        {
            string[] cols = InsuranceCols.Skip(1).ToArray();
            return Update("Insurance", cols, InsuranceValues(insurance).Skip(1).ToArray(), new string[] { "InsuranceKey" }, new string[] { SQL.SqlValue(insurance.InsuranceKey) });
        }

        public static bool DeleteInsurance(Insurance insurance)
        {
            return Delete("Insurance", new string[] { "InsuranceKey" }, new string[] { SQL.SqlValue(insurance.InsuranceKey) });
        }

        #endregion

        #region Resources

        private static readonly string[] Weekdays = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

        /// <summary>
        /// The resources (scheduled station AE titles) of a modality for m_Owner; all of the
        /// owner's when modality is empty. Each row: resource, modality, description, precision
        /// (minutes) and the working hours Sunday..Saturday ("HH:MM-HH:MM,...").
        /// </summary>
        public static List<List<string>> GetResources(string modality)
        {
            List<string> cols = new List<string> { "Resource", "Modality", "Description", "Precision" };
            cols.AddRange(Weekdays);
            List<string> whereCols = new List<string> { "Owner" };
            List<string> whereVals = new List<string> { SQL.SqlValue(m_Owner) };
            if (!string.IsNullOrEmpty(modality))
            {
                whereCols.Add("Modality");
                whereVals.Add(SQL.SqlValue(modality));
            }
            return Select("Resources", cols.ToArray(), whereCols.ToArray(), whereVals.ToArray(), "", "ORDER BY Resource");
        }

        /// <summary>
        /// The working hours of a resource on a weekday ("Monday"...), e.g. "08:00-12:00,13:00-17:00";
        /// "" when the resource does not work that day.
        /// </summary>
        public static string GetWorkHourFromResource(string resource, string owner, string dayOfWeek)
        {
            List<List<string>> rows = Select("Resources", new string[] { dayOfWeek }, new string[] { "Owner", "Resource" }, new string[] { SQL.SqlValue(owner), SQL.SqlValue(resource) });
            return rows.Count > 0 ? rows[0][0] : string.Empty;
        }

        /// <summary>
        /// Inserts or (isNew false) updates a resource; hours holds the seven weekdays' working
        /// hours, Sunday first.
        /// </summary>
        public static bool SaveResource(bool isNew, string resource, string modality, string description, string precision, List<string> hours)
        {
            List<string> cols = new List<string> { "Modality", "Description", "Precision" };
            cols.AddRange(Weekdays);
            List<string> vals = new List<string> { SQL.SqlValue(modality), SQL.SqlValue(description), SQL.SqlValue(precision) };
            vals.AddRange(hours.Select(h => SQL.SqlValue(h)));
            if (!isNew)
                return Update("Resources", cols.ToArray(), vals.ToArray(), new string[] { "Owner", "Resource" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(resource) });
            cols.AddRange(new string[] { "Owner", "Resource" });
            vals.AddRange(new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(resource) });
            return Insert("Resources", cols.ToArray(), vals.ToArray());
        }

        public static bool DeleteResource(string resource)
        {
            return Delete("Resources", new string[] { "Owner", "Resource" }, new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(resource) });
        }

        /// <summary>
        /// The order modalities for the scheduler's modality combo, the given one checked.
        /// </summary>
        public static ObservableNodeList GetModList(string modality)
        {
            return ConvertListToNodeList.ConvertToObservableNodeList(settings.ORDERMODALITY, modality);
        }

        /// <summary>
        /// The scheduled orders of the resources of a modality on a date (rows of Order.Columns),
        /// with the extra where clause given (starting with " AND ").
        /// </summary>
        public static List<Order> GetScheduledOrders(string modality, DateTime date, int days, string condition)
        {
            string where = SQL.Clause("Modality = {0} AND SchedProcStepStartDate >= {1} AND SchedProcStepStartDate < {2}",
                modality, date.Date.ToString("yyyy-MM-dd HH:mm:ss"), date.Date.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss")) + (condition ?? "");
            return Select(ORDERS, SqlColumns(Order.Columns), new string[] { "Owner" }, new string[] { SQL.SqlValue(m_Owner) }, where).Select(r => ToOrder(r)).ToList();
        }

        #endregion
    }
}
