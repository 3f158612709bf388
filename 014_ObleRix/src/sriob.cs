/*
 * Holds default column names for OB exam values and a shared list of prior OB exams, alongside a
 * dialog that edits OB report preferences. The dialog's constructor copies settings from the
 * SrExchange into a bound Preference and sets the plurality editor by mixed-OB mode. It also fills
 * two report pickers from the defined sections and restores their choices from the OB report order
 * string. Window_Loaded then selects the stored BSA equation. Saving copies the edited values back
 * onto the exchange, writes two ini entries, rebuilds the order string and persists through Save,
 * while Saved and PluralityChanged tell the caller what happened.
 */
using System;
using System.Linq;
using System.Windows;
using SRExchange;
using System.Collections.Generic;


namespace ObleRix
{
    public class SRIOB
    {
        #region "default columns for exam_ob values"
        /// <summary>
        /// Column names for exam_ob values: study and dating fields, then measurement, gestational
        /// age and percentile columns repeated per fetus with suffixes _A, _B and _C, then patient
        /// and physician fields.
        /// </summary>
        private static string[] Def_cols = new string[] {
            "studydate",
 "LMP",
 "CD",
 "HR_A",
 "EFW_A",
"EFW_Percent_A",
"AssignedGA",
"AssignedMethod",
"AssignedEDD",
 "EFW_B",
 "EFW_Percent_B",
 "EFW_C",
 "EFW_Percent_C",
 "CRL_A",
 "CRL_GA_A",
 "CRL_Percent_A",
 "BPD_A",
 "BPD_GA_A",
 "BPD_Percent_A",
 "HC_A",
 "HC_GA_A",
 "HC_Percent_A",
 "AC_A",
 "AC_GA_A",
 "AC_Percent_A",
 "FL_A",
 "FL_GA_A",
 "FL_Percent_A",
 "HL_A",
 "HL_GA_A",
 "HL_Percent_A",
 "TL_A",
 "TL_GA_A",
 "TL_Percent_A",
 "OFD_A",
 "FL_BPD_Ratio_A",
 "FL_AC_Ratio_A",
 "HC_AC_Ratio_A",
 "Cephalic_Index_A",
 "GAbyUS_A",
 "EDDbyUS_A",
 "HR_B",
 "CRL_B",
 "CRL_GA_B",
 "CRL_Percent_B",
 "BPD_B",
 "BPD_GA_B",
 "BPD_Percent_B",
 "HC_B",
 "HC_GA_B",
 "HC_Percent_B",
 "AC_B",
 "AC_GA_B",
 "AC_Percent_B",
 "FL_B",
 "FL_GA_B",
 "FL_Percent_B",
 "HL_B",
 "HL_GA_B",
 "HL_Percent_B",
 "TL_B",
 "TL_GA_B",
 "TL_Percent_B",
 "OFD_B",
 "FL_BPD_Ratio_B",
 "FL_AC_Ratio_B",
 "HC_AC_Ratio_B",
 "Cephalic_Index_B",
 "GAbyUS_B",
 "EDDbyUS_B",
 "HR_C",
 "CRL_C",
 "CRL_GA_C",
 "CRL_Percent_C",
 "BPD_C",
 "BPD_GA_C",
 "BPD_Percent_C",
 "HC_C",
 "HC_GA_C",
 "HC_Percent_C",
 "AC_C",
 "AC_GA_C",
 "AC_Percent_C",
 "FL_C",
 "FL_GA_C",
 "FL_Percent_C",
 "HL_C",
 "HL_GA_C",
 "HL_Percent_C",
 "TL_C",
 "TL_GA_C",
 "TL_Percent_C",
 "OFD_C",
 "FL_BPD_Ratio_C",
 "FL_AC_Ratio_C",
 "HC_AC_Ratio_C",
 "Cephalic_Index_C",
 "GAbyUS_C",
 "EDDbyUS_C",
 "HeightCm",
 "WeightKg",
 "Birthdate",
 "ReadingPhys",
 "ReferringPhys",
 "OrderingPhys",
 "Plurality",
 "Owner",
 "GAbyLMP"  
        };
        #endregion "default columns"

        /// <summary>
        /// Static, so all users of SRIOB share one list; it is null until assigned.
        /// </summary>
        public static List<ZTable.OB> priorOBExam = null;
    }

    /// <summary>
    /// Interaction logic for SRIOBpreference.xaml
    /// </summary>
    public partial class SRIOBpreference : Window
    {
        private SRExchange.SrExchange _srExch = null;
        private Preference sp = null;
        public bool Saved = false;
        /// <summary>
        /// Set only by save, when a positive plurality differs from the value the dialog opened
        /// with.
        /// </summary>
        public bool PluralityChanged = false;
        /// <summary>
        /// Both collections hold the same Report objects in sectionsAsDefined order, so a combo
        /// index is a section position.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Report> _obFlatGA = new System.Collections.ObjectModel.ObservableCollection<Report>();
        private System.Collections.ObjectModel.ObservableCollection<Report> _obFlatPriors = new System.Collections.ObjectModel.ObservableCollection<Report>();
        /// <summary>
        /// Plurality at open; it stays 1 in mixed-OB mode, matching the plurality forced there.
        /// </summary>
        private int savedPlurality = 1;
        public SRIOBpreference()
        {
            this.InitializeComponent();


        }

        public SRIOBpreference(SRExchange.SrExchange srExch, int plurality)
            : this()
        {
            _srExch = srExch;
            sp = new Preference(srExch);
            // With mixed OB off, plurality comes from the caller and is limited to 1 through 3,
            // and the mixed-OB box is locked.
            if (_srExch.PPSettings.MixedOB <= 0)
            {

                sp.Plurality = plurality;
                Infragistics.Windows.Editors.ValueConstraint vc = new Infragistics.Windows.Editors.ValueConstraint();
                vc.MinInclusive = 1;
                vc.MaxInclusive = 3;
                maskPlurality.maskedText.ValueConstraint = vc;
                savedPlurality = plurality;
                chkMixedOB.IsEnabled = false;
            }
            else
            {
                //for dual obs, let fetal plurality default to 1
                sp.Plurality = 1;
                maskPlurality.IsEnabled = false;
                chkMixedOB.IsChecked = true;
            }
            var obList = _srExch.sectionsAsDefined.Select(s => s.report);
            // Iterates a copied list, so the projection is evaluated once.
            foreach (var obOne in new List<SRExchange.Report>(obList))
            {
                _obFlatGA.Add(obOne);
                _obFlatPriors.Add(obOne);
            }
            comboGA.DataContext = _obFlatGA;
            comboGA.DisplayMemberPath = "text";
            comboPriors.DataContext = _obFlatPriors;
            comboPriors.DisplayMemberPath = "text";
            if (_srExch.SPSettings.obFlatMode == true)
            {
                chkOBFlat.IsChecked = true;
                if (_srExch.OBReportOrders.Split('|').Length > 0)
                {
                    // The order string looks like "GA^003|PRIORS^001|": Substring(3) skips "GA^"
                    // and Substring(7) skips "PRIORS^". The stored number is one-based, so
                    // "GA^003" selects index 2, and the empty piece after the trailing bar matches
                    // neither prefix and is ignored.
                    foreach (var pair in _srExch.OBReportOrders.Split('|'))
                    {
                        if (pair.ToLower().StartsWith("ga") == true)
                        {
                            int iIndex = int.Parse(pair.Substring(3));
                            comboGA.SelectedIndex = iIndex - 1;
                        }
                        else if (pair.ToLower().StartsWith("priors") == true)
                        {
                            int iIndex = int.Parse(pair.Substring(7));
                            comboPriors.SelectedIndex = iIndex - 1;
                        }
                    }
                }
            }
            //Get preference from the SrExchange object
            // sets the bindings to Preferences
            sp.EnableOBCalc = (_srExch.enableOBCalculation != null && _srExch.enableOBCalculation == true) ? true : false;
            // A null chart flag leaves the Preference's own value in place, while a null
            // calculation flag was taken as false above.
            if (_srExch.enableOBGraph != null)
            {
                if (_srExch.enableOBGraph != null) sp.EnableOBChart = _srExch.enableOBGraph.Value;
            }

            // Exactly one EFW method is marked: Williams when the flag is true, Hadlock otherwise.
            if (_srExch.OBWilliamsEFW == true)
            {
                sp.EFWWilliams = true;
                sp.EFWHadlock = false;
            }
            else
            {
                sp.EFWWilliams = false;
                sp.EFWHadlock = true;
            }
            sp.EFWAnathMC = srExch.OB_EFW_Anath_MC;
            sp.EFWAnathDI = srExch.OB_EFW_Anath_DI;
            // Bound last, after every field of sp set here is filled.
            this.DataContext = sp;
        }

        /// <summary>
        /// An empty value selects the first BSA equation. Otherwise each entry equal to the value
        /// is selected, so the last match wins, and with no match the selection is unchanged.
        /// </summary>
        private void InitComboBSA(string sBSA)
        {
            if (String.IsNullOrEmpty(sBSA))
            {
                comboBSA.SelectedIndex = 0;
                comboBSA.SelectedItem = sp.bsaCollection[0];
                return;
            }
            int i = 0;
            foreach (string s in sp.bsaCollection)
            {
                if (sBSA.Equals(s))
                {
                    comboBSA.SelectedIndex = i;
                    comboBSA.SelectedItem = s;
                }
                i++;
            }
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            this.Saved = true;
            // Plurality reaches the exchange only when positive and changed from the opening
            // value.
            if (sp.Plurality > 0)
            {
                if (this.savedPlurality != sp.Plurality)
                {
                    this.PluralityChanged = true;
                    _srExch.plurality = this.sp.Plurality;
                }
            }
            _srExch.enableOBCalculation = sp.EnableOBCalc;
            _srExch.enableOBGraph = sp.EnableOBChart;

            if (sp.EFWWilliams == true)
                _srExch.OBWilliamsEFW = true;
            else
                _srExch.OBWilliamsEFW = false;

            //save BSA base
            _srExch.iniFile.WriteValue("BSAEq", "General", comboBSA.SelectedItem.ToString());

            // BSA is recalculated from the exchange only when calculation is on; otherwise the
            // stored BSA is left as it was.
            _srExch.prefCalculateBSA = sp.CalculateBSA;
            if (_srExch.prefCalculateBSA)  _srExch.BSA = ZTable.SrCalc.CalcBSA(_srExch);

            if (chkOBFlat.IsChecked.Value)
            {
                _srExch.SPSettings.obFlatMode = true;
                // Writes the format the constructor parses: GA index 2 and priors index 0 give
                // "GA^003|PRIORS^001|".
                _srExch.OBReportOrders = string.Format("GA^{0:D3}|PRIORS^{1:D3}|", comboGA.SelectedIndex + 1, comboPriors.SelectedIndex + 1);
            }
            else
            {
                _srExch.SPSettings.obFlatMode = false;
                // Turning flat mode off clears the order string.
                _srExch.OBReportOrders = "";
            }

            _srExch.studyHeaderExclude = sp.StudyHeaderExclude;
            _srExch.footer = sp.FooterStyle;
            if (sp.FontSize > 0) _srExch.measurementTableFontSize = sp.FontSize;
            _srExch.PPSettings.borderlessTable = sp.BorderlessTable;
            _srExch.gaVersion = sp.gaV2 ? "2" : "";
            _srExch.PPSettings.headerlessTable = sp.HeaderlessTable;
            // Zero end header rows when NoTableEndHeader is set, otherwise 8.
            _srExch.PPSettings.showableEndHeaderRows = sp.NoTableEndHeader ? 0 : 8;
            _srExch.styleSheet = sp.StyleSheet;
            _srExch.PPSettings.Header3 = sp.HeaderStyle == "3" ? true : false;
            _srExch.patientLocation = sp.PatientLocation;
            _srExch.iniFile.WriteValue("ShowAge", "General", sp.prefShowAge ? "1" : "0");
            _srExch.prefShowBMI = sp.prefShowBMI;
            _srExch.PPSettings.headerIncludesHWBSA = sp.ShowHeightWeightBSA;
            _srExch.footer = sp.FooterStyle;
            // Persists every value assigned above, so it must come after them and before Close.
            _srExch.Save("", false);
            this.Close();
        }

        #region "show BSA: retrieve and save"


        /// <summary>
        /// The Loaded event fires after the constructor, so sp and its bsaCollection exist when the
        /// combo is set.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sBSA = _srExch.GetScriptEntry("BSAEq", "General");
            InitComboBSA(sBSA);
        }
        #endregion

        private void btnHFStyle_Click(object sender, RoutedEventArgs e)
        {
            // Receives the same Preference instance that this dialog binds.
            frmVariousStyling frm = new frmVariousStyling(this._srExch, sp);
            frm.Owner = Window.GetWindow(this);
            frm.ShowDialog();
        }

    }
}
