/*
 * Lets the user edit up to twenty report diagnosis codes, the modality filter and whether signing
 * is required, then saves them into the shared report layout settings. On load, a fresh
 * DiagCodeModel becomes the DataContext, so the twenty key and value boxes bind to its numbered
 * properties. Saving reads those properties back by name through reflection and checks for
 * duplicate keys before anything is written. Only once every check passes are the pairs, modality
 * and sign choice stored, and then the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

#region JalmetixImports
using SyroTec.Common; 
#endregion

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReportDiagCode.xaml
    /// </summary>
    public partial class frmReportDiagCode : Window
    {
        /// <summary>
        /// Replaced in btnSave_Click by the dictionary from ReportDiagCode, so the saved pairs are
        /// written into that settings dictionary rather than a local one.
        /// </summary>
        private Dictionary<string, string> code;
        DiagCodeModel diagcode;
        /// <summary>
        /// Maximum characters accepted by each of the twenty key boxes set in the Loaded handler.
        /// </summary>
        int codelength = 64;
        public frmReportDiagCode()
        {
            InitializeComponent();
            code = new Dictionary<string, string>();
        }
        /// <summary>
        /// Allows user to move window by dragging mouse on background
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Any exception from DragMove, for example when the button is already released, is
            // swallowed so a click never breaks the window.
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch { }
        }
        private void frmReportDiagCode_Loaded(object sender, RoutedEventArgs e)
        {
            key1.textArea.MaxLength = key2.textArea.MaxLength = key3.textArea.MaxLength = codelength;
            key4.textArea.MaxLength = key5.textArea.MaxLength = key6.textArea.MaxLength = codelength;
            key7.textArea.MaxLength = key8.textArea.MaxLength = key9.textArea.MaxLength = codelength;
            key10.textArea.MaxLength = key11.textArea.MaxLength = key12.textArea.MaxLength = codelength;
            key13.textArea.MaxLength = key14.textArea.MaxLength = key15.textArea.MaxLength = codelength;
            key16.textArea.MaxLength = key17.textArea.MaxLength = key18.textArea.MaxLength = codelength;
            key19.textArea.MaxLength = key20.textArea.MaxLength = codelength;
            // A new model is built on every load, so the boxes start from whatever the model's
            // constructor provides.
            diagcode = new DiagCodeModel();
            DataContext = diagcode;
            // An empty setting shows the full modality list from settings. Otherwise the stored
            // value must parse as an unsigned 64-bit number, and non-numeric text makes
            // Convert.ToUInt64 throw.
            if (string.IsNullOrEmpty(MelbeMex.AppClass.PCLayoutINI.Report.Instance.modality_mandatory))
                m_dcModality.SetModalityList(SyroTec.Settings.settings.MODALITYLIST);
            else
                m_dcModality.SetModalityList(SyroTec.Utils.JalmetixQRC_Patients.GetModalityListFromValue(Convert.ToUInt64(MelbeMex.AppClass.PCLayoutINI.Report.Instance.modality_mandatory)));
            // The two radio buttons mirror one flag: sign when it is true, save when it is false.
            rdSign.IsChecked = MelbeMex.AppClass.PCLayoutINI.Report.Instance.isSign_mandatory;
            rdSave.IsChecked = !MelbeMex.AppClass.PCLayoutINI.Report.Instance.isSign_mandatory;
        }
        #region Events
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            code = MelbeMex.AppClass.PCLayoutINI.Report.Instance.ReportDiagCode;
            List<string> keylist = new List<string>();//to check duplicate key in textbox
            string dupKeyMsg = SyroTec.Common.Functions.GetString("resDupKeyErr");
            List<Tuple<System.Reflection.PropertyInfo, System.Reflection.PropertyInfo>> listKVPair = new List<Tuple<System.Reflection.PropertyInfo, System.Reflection.PropertyInfo>>();

            Type type = typeof(DiagCodeModel);
            string strPrefix = "diagCodeKey";
            string strVPrefix = "diagkeyvalue";
            string strBiPrefix = "diagCodeIni";
            string strValue = "";
            System.Reflection.PropertyInfo prop = null;
            System.Reflection.PropertyInfo pValue = null;
            System.Reflection.PropertyInfo pBindValue = null;
            object Keyobj = null;
            object Valueobj = null;
            // Indices 1 to 20 require DiagCodeModel to expose diagCodeKey, diagkeyvalue and
            // diagCodeIni properties numbered 1 to 20. A missing name leaves GetProperty null and
            // makes the next GetValue call throw.
            for (int i = 1; i < 21; i++)
            {

                prop = type.GetProperty(strPrefix + i.ToString());
                pValue = type.GetProperty(strVPrefix + i.ToString());
                pBindValue = type.GetProperty(strBiPrefix + i.ToString());
                Keyobj = prop.GetValue(diagcode, null);
                strValue = (Keyobj == null) ? "" : Keyobj.ToString();
                // The first empty key is added to keylist, and later empty keys are skipped, so
                // blanks never count as duplicates. With keys "A", "B", "A", the third one shows
                // the error and returns before anything is saved.
                if (!keylist.Contains(strValue))
                    keylist.Add(strValue);
                else if (!string.IsNullOrEmpty(strValue))
                {
                    new frmDialog(dupKeyMsg).ShowDialog();
                    return;
                }
                // The key text is only used for the duplicate check. The pair stored later is the
                // diagCodeIni value paired with the diagkeyvalue value.
                listKVPair.Add(new Tuple<System.Reflection.PropertyInfo, System.Reflection.PropertyInfo>(pBindValue, pValue));
            }
            //add or update
            foreach (Tuple<System.Reflection.PropertyInfo, System.Reflection.PropertyInfo> item in listKVPair)
            {
                Keyobj = item.Item1.GetValue(diagcode, null);
                Valueobj = item.Item2.GetValue(diagcode, null);
                // The indexer adds a new entry or overwrites an existing one, so when two
                // diagCodeIni values are equal the higher index wins. A null value in either
                // property makes ToString throw.
                code[Keyobj.ToString()] = Valueobj.ToString();
            }
            // Stored as the numeric string that frmReportDiagCode_Loaded parses back with
            // Convert.ToUInt64.
            MelbeMex.AppClass.PCLayoutINI.Report.Instance.modality_mandatory = m_dcModality.iModalityList.ToString();
            MelbeMex.AppClass.PCLayoutINI.Report.Instance.isSign_mandatory = (bool)rdSign.IsChecked;
            this.Close();
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
