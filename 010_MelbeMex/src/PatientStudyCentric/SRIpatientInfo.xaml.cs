/*
 * A WPF dialog that edits the patient details held on an SrExchange and, in OB fetal mode, the
 * pregnancy dates. The exchange constructor stores the exchange, study and signed flag and sets
 * which quality and edit-order controls are shown. Window_Loaded copies exchange values into the
 * controls, wires the value-changed handlers and builds the custom header fields. Changes to
 * height, weight or unit recompute BSA and BMI as the user types. btnOK_Click writes everything
 * back to the exchange, derives gestational age and dates, and raises PatientInfoChanged,
 * PluralityChanged and CloseEvent according to the triggerBSAOverride and comboQualityChanged
 * flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZTable;
using SyroTec;
using Settings = SyroTec.Settings;
using SyroTec.Common;
using SRExchange;
using Infragistics;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using MelbeMex.User_Control;
using MelbeMex.OrderCentric;
using static ZTable.OB.GAMethodStrings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for SRIpatientInfo.xaml
    /// </summary>
    public partial class SRIpatientInfo : Window
    {
        #region Private Fields
        /// <summary>
        /// The shared exchange that every loaded and saved value lives on; edits are applied to it
        /// in place, not returned.
        /// </summary>
        SrExchange _srExch;
        /// <summary>
        /// Stays false while combounit.ItemsSource is assigned, so combounit_SelectionChanged
        /// ignores selection events raised during that assignment.
        /// </summary>
        Boolean _isLoaded = false;
        /// <summary>
        /// When true in OB mode, Window_Loaded disables the plurality box.
        /// </summary>
        Boolean _isSigned = false;
        /// <summary>
        /// Invoked only from btnOK_Click, after Close; Cancel does not raise it.
        /// </summary>
        public Action CloseEvent;
        /// <summary>
        /// Raised on OK only when the quality selection changed or triggerBSAOverride is set.
        /// </summary>
        public Action PatientInfoChanged;
        /// <summary>
        /// Raised on OK only in obFlatMode when the parsed plurality differs from the stored one.
        /// </summary>
        public Action PluralityChanged;
        /// <summary>
        /// Built in Window_Loaded in the same order as _srExch.customHdrs, so entry i is saved to
        /// customHdrVals[i] on OK.
        /// </summary>
        private List<Control> customHdrs;
        #endregion

        /// <summary>
        /// Set by edits to height, weight, BSA, LMP or modality EDD, and cleared at the end of
        /// loading and on Cancel; callers can read it after the dialog closes.
        /// </summary>
        public Boolean triggerBSAOverride { get; private set; }
        private Boolean comboQualityChanged { get; set; }
        private StudyClass studyClass = null;
        /// <summary>
        /// Working BSA seeded from the exchange; it is written back on OK only when it is nonzero
        /// and differs from the stored value.
        /// </summary>
        public double BSA = 0;

        #region Constructor
        /// <summary>
        /// Sets the owner before InitializeComponent. On its own it leaves _srExch null, while
        /// Window_Loaded and OK both need the exchange constructor.
        /// </summary>
        public SRIpatientInfo(Window owner = null)
        {
            Owner = owner;
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the base constructor first so the named controls exist before their visibility
        /// is set.
        /// </summary>
        public SRIpatientInfo(SrExchange srExch, StudyClass stdyClass,Boolean signedReport, Window owner = null):this(owner)
        {
            _srExch = srExch;
            BSA = _srExch.BSA;
            studyClass = stdyClass;
            _isSigned = signedReport;

            // The quality combo appears only when SQUL has exactly one report group, which is the
            // group comboQuality_SelectionChanged reads as rptGroups[0].
            if (_srExch.SQUL != null && _srExch.SQUL.rptGroups != null && _srExch.SQUL.rptGroups.Count == 1)
            {
                comboQuality.Visibility = Visibility.Visible;
                lblQuality.Visibility = Visibility.Visible;
                SRIquality quality = new SRIquality(srExch.SQUL);
                comboQuality.DataContext = quality;
            }
            else
            {
                comboQuality.Visibility = Visibility.Collapsed;
                lblQuality.Visibility = Visibility.Collapsed;
            }
            // The edit-order button is shown only when EditOrder is on and the study has a
            // non-empty order number.
            if (srExch.SSettings.EditOrder)
            {
                this.tbrEditOrder.Visibility = !string.IsNullOrEmpty(studyClass.order) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.tbrEditOrder.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Event Handler

        private void tbrEditOrder_Click(object sender, RoutedEventArgs e)
        {
            // Builds an Order from the study's order number, accession and owner and opens
            // frmEditOrder modally; nothing from that dialog is read back here.
            Order stdyEntryOrder = new Order() { OrderNumber = this.studyClass.order, AccessionNumber = this.studyClass.Accession, Owner = this.studyClass.Owner };
            frmEditOrder ord = new frmEditOrder(stdyEntryOrder, false, true);
            ord.ShowDialog();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A failed parse leaves the exchange value untouched, so an emptied height or weight
            // box keeps the previous stored value.
            double dVal = 0;

            if (this.BSA != 0 && _srExch.BSA != this.BSA)
            {
                _srExch.BSA = this.BSA;
            }

            // Index 1 means Imperial; any other index, including -1, is stored as SI.
            _srExch.isUnitInImperial = combounit.SelectedIndex == 1 ? true : false;

            if (double.TryParse(txtheight.Text, out dVal))
                _srExch.patientHeight = dVal;

            if (double.TryParse(txtweight.Text, out dVal))
                _srExch.patientWeight = dVal;

            int iVal = 0;
            if (int.TryParse(txtheartrate.Text, out iVal))
                _srExch.patientHRate = iVal;

            // '#', '^' and '|' become spaces in free-text fields, e.g. "120/80^sitting" is stored
            // as "120/80 sitting".
            _srExch.patientBP = txtBP.Text.Replace("#", " ").Replace("^", " ").Replace("|", " ");

            // When a pick list was supplied at load, the combo replaces the text box, so its text
            // is copied into the text box first and the text box alone is saved.
            if (cbloc.Visibility == Visibility.Visible)
            {
                txtloc.Text = cbloc.Text;
            }
            _srExch.patientLocation = txtloc.Text.Replace("#", " ").Replace("^", " ").Replace("|", " ");

            if (cbtech.Visibility == Visibility.Visible)
            {
                txttech.Text = cbtech.Text;
            }
            _srExch.technician = txttech.Text.Replace("#", " ").Replace("^", " ").Replace("|", " ");

            if (cborderphys.Visibility == Visibility.Visible)
            {
                txtorderphys.Text = cborderphys.Text;
            }
            _srExch.orderPhys = txtorderphys.Text.Replace("#", " ").Replace("^", " ").Replace("|", " ");

            Boolean pluralChanged = false;
            if (_srExch.IsOBFetalMode())
            {
                if (int.TryParse(txtPlurality.Text, out iVal))
                {
                    // Compared before the assignment below, so it reflects whether the value
                    // actually changed.
                    pluralChanged = _srExch.SPSettings.obFlatMode && (_srExch.plurality != iVal);
                    _srExch.plurality = iVal;
                }
                    
                // Set on every OK in OB mode, even when the plurality text did not parse or is
                // unchanged.
                _srExch.pluralityUserOverride = true;

                // Recomputed when the LMP changed or GA by LMP was never set. GA is days from LMP
                // to study date, e.g. an LMP 70 days before the study gives GAbyLMP 70. A cleared
                // LMP leaves GAbyLMP as it was, and a null enableOBCalculation counts as enabled.
                if(_srExch.LMP != xamLMP.SelectedDate || !_srExch.GAbyLMP.HasValue )
                {
                    _srExch.LMP = xamLMP.SelectedDate;
                    triggerBSAOverride = true;
                    if (_srExch.LMP.HasValue)
                    {
                        if (!_srExch.enableOBCalculation.HasValue || _srExch.enableOBCalculation.Value)
                        {
                            TimeSpan diffDate = this.studyClass.StudyDateTime.Subtract(_srExch.LMP.Value);
                            _srExch.GAbyLMP = (float)diffDate.TotalDays;
                        }
                    }
                }

                _srExch.EDDbyLMP = xamEDDLMP.SelectedDate;
                // An empty EDD-by-LMP picker is filled from OB.CalEDD when an LMP exists.
                if (!_srExch.EDDbyLMP.HasValue && _srExch.LMP.HasValue)
                {
                    _srExch.EDDbyLMP = OB.CalEDD(_srExch.LMP);
                }

                _srExch.ETD = xamETD.SelectedDate;
                // With neither radio button checked the type is unknown. Window_Loaded checks
                // neither for that type, so it round-trips.
                if (this.rb_ETDDay3.IsChecked.HasValue && this.rb_ETDDay3.IsChecked.Value)
                {
                    _srExch.ETDtype = ETDType.Day3;
                }
                else if (this.rb_ETDDay5.IsChecked.HasValue && this.rb_ETDDay5.IsChecked.Value)
                {
                    _srExch.ETDtype = ETDType.Day5;
                }
                else
                {
                    _srExch.ETDtype = ETDType.unknown;
                }

                // GA by modality counts back 280 days from the EDD. An EDD 100 days after the
                // study gives a gaDate 180 days before it, so GAbyModality is 180.
                if (_srExch.EDDbyModality != xamEDD.SelectedDate || !_srExch.GAbyModality.HasValue )
                {
                    _srExch.EDDbyModality = xamEDD.SelectedDate;
                    triggerBSAOverride = true;
                    if (_srExch.EDDbyModality.HasValue)
                    {
                        if (!_srExch.enableOBCalculation.HasValue || _srExch.enableOBCalculation.Value)
                        {
                            DateTime gaDate = _srExch.EDDbyModality.Value.AddDays(-280);
                            TimeSpan diffDate = this.studyClass.StudyDateTime.Subtract(gaDate);
                            _srExch.GAbyModality = (float)diffDate.TotalDays;
                        }
                    }
                }

                if(_srExch.IsOBX())
                {
                    // The static factory state is cleared and a new factory created before
                    // _Instance is asked for the measurement hash of the current OB data.
                    OBXChartFactory.Clear();
                    OBXChartFactory OBChartFA = new OBXChartFactory(SyroTec.Settings.settings.Hhandle.GetHandle);
                    Hashtable obxGraphData = OBXChartFactory._Instance.GetMeasurementHash(_srExch.currentOBDD);
                    _srExch.SetOBXGraphable(obxGraphData);
                }
            }

            // With prefCalculateBSA on, the computed BSA overwrites the value written above,
            // including a BSA typed by hand.
            if (_srExch.prefCalculateBSA)
            {
                _srExch.BSA = SrCalc.CalcBSA(_srExch);
            }

            if (_srExch.SPSettings.ShowAcctNumber)
            {
                String acctInfo = txtAcctInfo.Text.Replace("#", " ").Replace("^", " ").Replace("|", " ");
                // Account text is cleaned like the other fields and cut to its first 32
                // characters.
                if (acctInfo.Length > 32)
                {
                    _srExch.AcctNumber = acctInfo.Substring(0, 32);
                }
                else
                {
                    _srExch.AcctNumber = acctInfo;
                }
            }

            // Relies on customHdrs having been built at load. A control that is neither type would
            // store an empty string.
            for (int i = 0 ;i < customHdrs.Count; i++)
            {
                String hdrVal = string.Empty;
                if (customHdrs[i] is textboxWithClear)
                {
                    hdrVal = (customHdrs[i] as textboxWithClear).Text;
                }
                else if (customHdrs[i] is ComboBox)
                {
                    hdrVal = (customHdrs[i] as ComboBox).Text;
                }
                _srExch.customHdrVals[i] = hdrVal;
            }
            // If the following flags are used by other callers, please adjust the 
            // condition of the followed if statement
            if (comboQualityChanged || triggerBSAOverride)
            {
                PatientInfoChanged?.Invoke();
            }


            if(pluralChanged)
            {
                this.PluralityChanged?.Invoke(); 
            }

            // The window closes before CloseEvent runs.
            this.Close();    

            if(CloseEvent!=null)
                 CloseEvent.Invoke();
        }

        /// <summary>
        /// Only the flag is reset. A quality selection or unit change already applied to the
        /// exchange by the selection handlers stays applied.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            triggerBSAOverride = false;
            this.Close();
        }

        /// <summary>
        /// Reads the value between the first '[' and the first ']' of the item text, trimmed, e.g.
        /// "Good [ Q2 ]" gives "Q2". It marks the matching sub-entry of the first entry as selected
        /// and clears the others. With no match nothing changes and the flag stays false.
        /// </summary>
        private void comboQuality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ComboBox combo_vol = sender as ComboBox;
            String cb_Text = combo_vol.SelectedItem.ToString();

            int af_Idx0 = cb_Text.IndexOf("[");
            int bf_Idx0 = cb_Text.IndexOf("]");

            string get_val = cb_Text.Substring(af_Idx0 + 1, bf_Idx0 - af_Idx0 - 1).Trim();

            //go through rptGroup
            RptSection order = _srExch.SQUL;

            if (order.rptGroups != null)
            {
                RptGroup group_qua = order.rptGroups[0];
                if (group_qua.rptEntries != null)
                {
                    RptEntry entry_qua = ((RptEntry)group_qua.rptEntries[0]);
                    foreach (RptSubEntry subEntry_qua in entry_qua.rptSubEntries)
                    {
                        if (subEntry_qua.rptText.Equals(get_val))
                        {
                            if (subEntry_qua.selected == false)
                            {
                                subEntry_qua.selected = true;
                            }
                            foreach (RptSubEntry other_qua in entry_qua.rptSubEntries)
                            {
                                if (other_qua != subEntry_qua && other_qua.selected)
                                    other_qua.selected = false;
                            }


                            this.comboQualityChanged = true;
                            

                            return;
                        }
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The OB group is hidden outside OB fetal mode. A signed report keeps it visible but
            // locks plurality.
            if (!_srExch.IsOBFetalMode())
            {
                this.obGrp.Visibility = Visibility.Collapsed;
            }
            else
            {
                if(_isSigned)
                {
                    txtPlurality.IsEnabled = false;
                }
                
            }

            _isLoaded = false;
            this.combounit.ItemsSource = Settings.settings.UNIT_FORMAT;
            _isLoaded = true;


            // A zero value is shown as an empty box here and for height, weight, heart rate and
            // BMI.
            txtBSA.Text = this.BSA != 0? this.BSA.ToString() : string.Empty;

            txtheight.Text = _srExch.patientHeight != 0 ? _srExch.patientHeight.ToString() : string.Empty;
            txtweight.Text = _srExch.patientWeight != 0 ? _srExch.patientWeight.ToString() : string.Empty;
            txtheartrate.Text = _srExch.patientHRate != 0 ? _srExch.patientHRate.ToString() : string.Empty;
            txtBP.Text = _srExch.patientBP;
            txtloc.Text = _srExch.patientLocation;
            // A non-null pick list swaps the text box for a combo holding the same text; the same
            // pattern applies to technician and ordering physician.
            if(_srExch.patientLocationList != null)
            {
                txtloc.Visibility = Visibility.Collapsed;
                cbloc.Visibility = Visibility.Visible;
                cbloc.ItemsSource = _srExch.patientLocationList;
                cbloc.Text = _srExch.patientLocation;
            }
            txttech.Text = _srExch.technician;
            if(_srExch.technicianList != null)
            {
                txttech.Visibility = Visibility.Collapsed;
                cbtech.Visibility = Visibility.Visible;
                cbtech.ItemsSource = _srExch.technicianList;
                cbtech.Text = _srExch.technician;
            }
            txtorderphys.Text = _srExch.orderPhys;
            if (_srExch.orderPhysList != null)
            {
                txtorderphys.Visibility = Visibility.Collapsed;
                cborderphys.Visibility = Visibility.Visible;
                cborderphys.ItemsSource = _srExch.orderPhysList;
                cborderphys.Text = _srExch.orderPhys;
            }
            txtBMI.Text = _srExch.BMI != 0 ? _srExch.BMI.ToString() : string.Empty;

            txtPlurality.Text = _srExch.plurality.ToString();

            xamLMP.SelectedDate = _srExch.LMP;
            xamETD.SelectedDate = _srExch.ETD;
            // ETDType.unknown leaves both radio buttons unchecked, which OK maps back to unknown.
            if (_srExch.ETDtype == ETDType.Day3)
            {
                this.rb_ETDDay3.IsChecked = true;
            }
            else if (_srExch.ETDtype == ETDType.Day5)
            {
                this.rb_ETDDay5.IsChecked = true;
            }

            xamEDDLMP.SelectedDate = _srExch.EDDbyLMP;
            xamEDD.SelectedDate = _srExch.EDDbyModality;

            // When this changes the selection, combounit_SelectionChanged runs with _isLoaded
            // true, sets the unit labels and calls weightHeight_ValueChangedEvent, which sets
            // triggerBSAOverride.
            if(_srExch.isUnitInImperial)
            {
                combounit.SelectedIndex = 1;
            }
            else
            {
                combounit.SelectedIndex = 0;
            }

            if (_srExch.SPSettings.ShowAcctNumber)
            {
                txtAcctInfo.Visibility = System.Windows.Visibility.Visible;
                lblAcctInfo.Visibility = System.Windows.Visibility.Visible;
                txtAcctInfo.Text = _srExch.AcctNumber;
            }
            else
            {
                txtAcctInfo.Visibility = System.Windows.Visibility.Collapsed;
                lblAcctInfo.Visibility = System.Windows.Visibility.Collapsed;
            }

            // BMI is derived from height and weight, so its box cannot be typed in.
            txtBMI.textArea.IsReadOnly = true;

            txtheight.ValueChangedEvent = this.weightHeight_ValueChangedEvent;
            txtweight.ValueChangedEvent = this.weightHeight_ValueChangedEvent;

            txtBSA.ValueChangedEvent = this.BSA_ValueChangedEvent;

            // Cleared here because the unit selection above can already have set it during
            // loading.
            triggerBSAOverride = false;

            // Add Custom Header considering 2 columns with 1 Label and one Textbox or one Combobox per column
            customHdrs = new List<Control>();
            // Each header adds a label and an input, four children per grid row. idx is the
            // label's child index: 0 gives row 0 column 0, 2 gives row 0 column 1, and 4 gives row
            // 1 column 0. (iRow*2)+iCol recovers the header's position, so idx 4 maps to value 2.
            // A null value list yields a text box; otherwise a combo uses that list.
            foreach (String srCustomHdr in _srExch.customHdrs)
            {
                Label lbl = new Label();
                lbl.Content = srCustomHdr;
                lbl.Style = (Style)FindResource("fieldLabelStyle");
                lbl.HorizontalAlignment = HorizontalAlignment.Left;
                int idx = customHdrGrid.Children.Add(lbl);
                int iRow = idx / 4;
                int iCol = ((idx - (iRow * 4))) / 2; // maximum 2 column

                Grid.SetColumn(lbl, iCol);
                Grid.SetRow(lbl, iRow);

                Control ctr = null;
                if (_srExch.customHdrValList[(iRow * 2) + iCol] == null)
                {
                    textboxWithClear customTxt = new textboxWithClear();
                    ctr = customTxt;
                    customTxt.Style = txtloc.Style;
                    customTxt.Width = txtloc.Width;
                    customTxt.HorizontalAlignment = txtloc.HorizontalAlignment;
                    customTxt.Text = _srExch.customHdrVals[(iRow * 2) + iCol];
                }
                else
                {
                    ComboBox customCombo = new ComboBox();
                    ctr = customCombo;
                    customCombo.Style = cbloc.Style;
                    customCombo.Width = cbloc.Width;
                    customCombo.HorizontalAlignment = cbloc.HorizontalAlignment;
                    customCombo.IsEditable = cbloc.IsEditable;
                    customCombo.IsReadOnly = cbloc.IsReadOnly;
                    customCombo.ItemsSource = _srExch.customHdrValList[(iRow * 2) + iCol];
                    customCombo.Text = _srExch.customHdrVals[(iRow * 2) + iCol];
                }
                customHdrGrid.Children.Add(ctr);
                Grid.SetColumn(ctr, iCol);
                Grid.SetRow(ctr, iRow);
                customHdrs.Add(ctr);
 
                // A new auto-height row is added whenever a label starts a row, that is, when its
                // index is a multiple of 4.
                if (idx % 4 == 0)
                {
                    RowDefinition rowDef = new RowDefinition();
                    rowDef.Height = GridLength.Auto;
                    customHdrGrid.RowDefinitions.Add(rowDef);
                }
            }
            // With no custom headers, no rows were added and the grid is hidden.
            if (customHdrGrid.RowDefinitions.Count == 0)
            {
                customHdrGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marks an override even when the masked text does not parse; BSA changes only on a
        /// successful parse.
        /// </summary>
        private void BSA_ValueChangedEvent(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            this.triggerBSAOverride = true;
            double bsaVal = 0;
            if (double.TryParse(txtBSA.maskedText.Text, out bsaVal))
                this.BSA = bsaVal;
        }

        /// <summary>
        /// The flag is set on every call, but BSA and BMI are recomputed only when both height and
        /// weight parse.
        /// </summary>
        private void weightHeight_ValueChangedEvent(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            triggerBSAOverride = true;

            double height = 0;
            if (!double.TryParse(txtheight.Text, out height))
                return;

            double weight = 0;
            if (!double.TryParse(txtweight.Text, out weight))
                return;

            Boolean isImperial = combounit.SelectedIndex == 1 ? true : false;

            // Calculate BSA
            if (_srExch.prefCalculateBSA)
            {
                // BSA is recomputed only when prefCalculateBSA is on; BMI is always recomputed.
                this.BSA = SrCalc.CalcBSAWithUnits(height, weight, isImperial, _srExch.GetBSAType());
                txtBSA.Text = BSA != 0 ? this.BSA.ToString() : string.Empty;
            }
            // Calculate BMI
            double BMI = SrCalc.GetBMI(height, weight, isImperial);
            txtBMI.Text = BMI != 0 ? BMI.ToString() : string.Empty;
        }

        private void combounit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips events raised while ItemsSource is being assigned in Window_Loaded.
            if (!_isLoaded)
            {
                return;
            }
            if (combounit.SelectedIndex == 1)
            {
                // Labels are chosen by string ID according to the selected index.
                lblheight.Content = Functions.GetString(331);
                lblweight.Content = Functions.GetString(327);
            }
            else
            {
                lblheight.Content = Functions.GetString(330);
                lblweight.Content = Functions.GetString(326);
            }

            String selItem = ((ComboBox)sender).SelectedItem.ToString();
            String from = combounit.Text;
            String to = selItem;
            // isUnitInImperial changes here only for an exact "SI" to "Imperial" pair or its
            // reverse; OK sets it again from the selected index.
            if (from.Equals("SI") && to.Equals("Imperial"))
            {
                _srExch.isUnitInImperial = true;
            }
            else if (from.Equals("Imperial") && to.Equals("SI"))
            {
                _srExch.isUnitInImperial = false;
            }

            // Boxes are refilled with the stored exchange values as they are, and BSA and BMI are
            // redisplayed.
            if (_srExch.patientHeight > 0)
            {
                txtheight.maskedText.Text = _srExch.patientHeight.ToString();
            }
            if (_srExch.patientWeight > 0)
            {
                txtweight.maskedText.Text = _srExch.patientWeight.ToString();
            }
            if (this.BSA != 0)
            {
                txtBSA.Text = this.BSA.ToString();
            }
            if (_srExch.BMI != 0)
            {
                txtBMI.Text = _srExch.BMI.ToString();
            }
            // Called directly with null arguments, which the handler does not use, to recompute
            // BSA and BMI for the new unit; this also sets triggerBSAOverride.
            weightHeight_ValueChangedEvent(null, null);
        }
        #endregion
    }
}
