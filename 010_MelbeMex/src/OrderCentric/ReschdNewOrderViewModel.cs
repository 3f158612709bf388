using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Data of the new order / reschedule form: the order being edited (a copy of the one
    /// given), the lists of its drop panels (patients, procedures, physicians, ICD codes,
    /// insurers, predefined reasons/diagnoses/notes/alerts), the patient's notes, alerts,
    /// insurers and documents, and the resources of the order's modality.
    /// </summary>
    public class ReschdNewOrderViewModel
    {
        public Order Order { get; set; }

        /// <summary>
        /// The list the open drop panel shows: Patient, Procedure, RefPhy1, RefPhy2, ICD9,
        /// Insurance, REASON, DIAG, NOTE or ALERT.
        /// </summary>
        public string Type { get; set; }

        public Physician RefPhysician { get; set; }

        public Insurance Insurance { get; set; }

        public string LastOrderNum { get; set; }

        public string LastAcctNum { get; set; }

        /// <summary>
        /// Appended to the ordering provider field (OBR-16) of new orders, e.g. the degree or
        /// assigning authority components; PCLayout.ini [OrderConfiguration] OBR16Suffix.
        /// </summary>
        public string OBR16Sufix { get; set; }

        public ObservableCollection<Order> listPatient = new ObservableCollection<Order>();
        public ObservableCollection<Procedure> listProcedure = new ObservableCollection<Procedure>();
        public ObservableCollection<Physician> listRefPhy = new ObservableCollection<Physician>();
        public ObservableCollection<ICD9> listICD9 = new ObservableCollection<ICD9>();
        public ObservableCollection<Insurance> listInsurance = new ObservableCollection<Insurance>();
        public ObservableCollection<Insurance> listOrderIns = new ObservableCollection<Insurance>();
        public ObservableCollection<Reason> listReason = new ObservableCollection<Reason>();
        public ObservableCollection<Diagnosis> listDiagn = new ObservableCollection<Diagnosis>();
        public ObservableCollection<Note> listNote = new ObservableCollection<Note>();
        public ObservableCollection<Alert> listAlert = new ObservableCollection<Alert>();
        public ObservableCollection<string> listPatNote = new ObservableCollection<string>();
        public ObservableCollection<string> listPatAlert = new ObservableCollection<string>();
        public ObservableCollection<Document> listPatientDoc = new ObservableCollection<Document>();
        public ObservableCollection<Document> listStudyDoc = new ObservableCollection<Document>();
        public ObservableCollection<string> listResourceName = new ObservableCollection<string>();
        public ObservableNodeList ICD9NodeList = new ObservableNodeList();

        public ReschdNewOrderViewModel(Order order, bool isNewOrder, bool isFromScheduler, bool isFromSchedulerReschedule)
        {
            Order = new Order();
            if (order != null)
            {
                foreach (string column in Order.Columns)
                    Order[column] = order[column];
                Order.Status = order.Status;
            }
            Type = string.Empty;
            RefPhysician = new Physician();
            Insurance = new Insurance();
            OBR16Sufix = ReadWriteINIfile.ReadString("OrderConfiguration", "OBR16Suffix", settings.INIPath + "PCLayout.ini") ?? string.Empty;
            if (isNewOrder)
            {
                if (string.IsNullOrEmpty(Order.Owner))
                    Order.Owner = OrdersData.m_Owner;
                if (!isFromScheduler || string.IsNullOrEmpty(Order.Birthdate))
                    Order.DtBirthdate = DateTime.Now.Date;
                Order.StatusID = "0";
                GetAutoNumbers();
            }
            else
            {
                SplitToList(Order.PatientComments, listPatNote);
                SplitToList(Order.MedicalAlerts, listPatAlert);
                foreach (string insurer in (Order.Insurance ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    listOrderIns.Add(new Insurance { Insurer = insurer });
                foreach (string code in (Order.IcdCodes ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    ICD9NodeList.Add(new Node(code, OrdersData.GetICD9DescByCode(code)) { IsSelected = true });
            }
            foreach (List<string> row in OrdersData.GetResources(Order.Modality))
                listResourceName.Add(row[0]);
        }

        private static void SplitToList(string value, ObservableCollection<string> list)
        {
            foreach (string item in (value ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                list.Add(item);
        }

        /// <summary>
        /// A new study instance UID: the UUID-derived root 2.25 followed by a fresh UUID as one
        /// decimal number and the modality's number (its place in the order modality list, from
        /// 1; 0 for another modality), e.g. 2.25.3349...17.6 for US.
        /// </summary>
        public static string GenerateInstanceUID(string modality)
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            Array.Resize(ref bytes, bytes.Length + 1);
            BigInteger uuid = new BigInteger(bytes);
            int index = settings.ORDERMODALITY.IndexOf(modality ?? "") + 1;
            return "2.25." + uuid.ToString() + "." + index.ToString();
        }

        /// <summary>
        /// Takes the next order and accession numbers of the order's owner (one past the last
        /// ones kept in the Counts table) and puts them on the order; LastOrderNum/LastAcctNum
        /// hold them until the order is stored.
        /// </summary>
        public void GetAutoNumbers()
        {
            OrdersData.m_Owner = Order.Owner;
            List<string> counts = OrdersData.GetCounts(Order.Owner);
            long lastOrder = 0;
            long lastAcct = 0;
            if (counts != null)
            {
                long.TryParse(counts[0], out lastOrder);
                long.TryParse(counts[1], out lastAcct);
            }
            LastOrderNum = (lastOrder + 1).ToString();
            LastAcctNum = (lastAcct + 1).ToString();
            Order.OrderNumber = LastOrderNum;
            Order.AccessionNumber = LastAcctNum;
        }

        /// <summary>
        /// Gives the order a new MRN (one past the owner's last) and, the patient being new,
        /// clears the patient's documents.
        /// </summary>
        public void GetAutoMRN()
        {
            List<string> counts = OrdersData.GetCounts(Order.Owner);
            long lastMRN = 0;
            if (counts != null)
                long.TryParse(counts[3], out lastMRN);
            Order.MRN = (lastMRN + 1).ToString();
            OrdersData.UpdateCountsLastMRN(Order.Owner, Order.MRN);
            listPatientDoc.Clear();
        }

        /// <summary>
        /// Fills the list of a drop panel: physicians (RefPhy1/RefPhy2) by name, insurers by
        /// name, ICD codes by code, or a predefined list (REASON, DIAG, NOTE, ALERT) by text.
        /// </summary>
        public void LoadDropPanelList(string type, string search)
        {
            Type = type;
            if (type.Equals("RefPhy1") || type.Equals("RefPhy2"))
                listRefPhy = OrdersData.GetPhysicians(search);
            else if (type.Equals("Insurance"))
                listInsurance = OrdersData.GetInsurances(search);
            else if (type.Equals("ICD9"))
                LoadDropPanelList(type, search, "");
            else
                LoadPreDefList(type, search);
        }

        /// <summary>
        /// Fills the ICD code list by code and description.
        /// </summary>
        public void LoadDropPanelList(string type, string code, string desc)
        {
            Type = type;
            listICD9 = OrdersData.GetICD9s(code, desc);
        }

        public void LoadPreDefList(string type, string search)
        {
            Type = type;
            List<string> items = OrdersData.GetPreDefs(type, search);
            if (type.Equals("REASON"))
                listReason = new ObservableCollection<Reason>(items.Select(x => new Reason { Exam_Reason = x }));
            else if (type.Equals("DIAG"))
                listDiagn = new ObservableCollection<Diagnosis>(items.Select(x => new Diagnosis { Indicating_Diagnosis = x }));
            else if (type.Equals("NOTE"))
                listNote = new ObservableCollection<Note>(items.Select(x => new Note { Patient_Note = x }));
            else if (type.Equals("ALERT"))
                listAlert = new ObservableCollection<Alert>(items.Select(x => new Alert { Patient_Alert = x }));
        }

        /// <summary>
        /// Patients by MRN, last and first name, or procedures by code, description and modality.
        /// </summary>
        public void LoadPatProcDropPanelList(string type, string first, string second, string third)
        {
            Type = type;
            if (type.Equals("Patient"))
                listPatient = OrdersData.GetPatients(first, second, third);
            else if (type.Equals("Procedure"))
                listProcedure = OrdersData.GetProcedures(first, second, third);
        }

        /// <summary>
        /// Puts the physician on the order as referring (RefPhy1) or second (RefPhy2) physician.
        /// </summary>
        public void CopyPhysicianInfo(string type, Physician physician)
        {
            if (type.Equals("RefPhy1"))
            {
                Order.ReferringPhysician = physician.Name;
                Order.ReferringNPI = physician.NPI;
            }
            else if (type.Equals("RefPhy2"))
            {
                Order.RequestingPhysician = physician.Name;
                Order.SecondPhysician = physician.Name;
                Order.SecondNPI = physician.NPI;
            }
        }

        public void SetPatNoteAlertStr()
        {
            Order.PatientComments = ComposeListToStr(listPatNote);
            Order.MedicalAlerts = ComposeListToStr(listPatAlert);
        }

        public string ComposeListToStr(IEnumerable<string> list)
        {
            return string.Join("|", list.ToArray());
        }

        public string ComposeInsuranceListToStr()
        {
            return string.Join("|", listOrderIns.Select(x => x.Insurer).ToArray());
        }

        public string ComposeICD9ListToStr()
        {
            return string.Join("|", ICD9NodeList.Select(x => x.ID).ToArray());
        }
    }
}
