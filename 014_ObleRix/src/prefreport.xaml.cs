/*
 * Hosts the report-preferences window: the constructor loads a Preference from the exchange
 * object, keeps a cloned snapshot of it and binds the live copy as DataContext, so form edits land
 * in sp. Window_Loaded then fills the logo list from the "ShowLogo" script entry and from server
 * image files, and restores the SRC logo mask. Logo buttons and checkboxes edit sp.logoCollection
 * directly and redraw the combo. Save validates the logo choices, records an undo entry from the
 * snapshot and calls WritePreference. WritePreference copies each value into the exchange's
 * in-memory settings and the INI "General" section, then calls Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using SyroTec.Common;
using System.Windows.Forms;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for prefreport.xaml
    /// </summary>
    public partial class prefReport : Window
    {
        #region Fields

        /// <summary>
        /// Exchange object that every read and write of settings goes through; it stays null when
        /// only the parameterless constructor runs.
        /// </summary>
        SRExchange.SrExchange _srExch;
        /// <summary>
        /// Working preferences bound to the form; nothing reaches the exchange until save calls
        /// WritePreference.
        /// </summary>
        Preference sp;
        /// <summary>
        /// Clone taken right after loading, before any edit, so it holds the values as they were
        /// when the window opened; save hands it to preferencesUndo.
        /// </summary>
        Preference spSaved;
        /// <summary>
        /// Set to true by the save handler so a caller can check it after the window closes.
        /// </summary>
        public bool Saved;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Builds the controls only; _srExch and sp stay null, so handlers that use them need the
        /// other constructor.
        /// </summary>
        public prefReport()
        {
            InitializeComponent();
        }

        public prefReport(SRExchange.SrExchange srExch)
            : this()
        {
            this._srExch = srExch;

            sp = new Preference(srExch);
            // The clone must be taken before DataContext is set, so that the snapshot holds the
            // values as loaded rather than any edits.
            spSaved = (Preference)sp.Clone();

            DataContext = sp;

            // Sectional view forces the measurement table to show, so the hide box is cleared and
            // locked; WritePreference enforces the same rule by writing "0" for
            // HideMeasurementTable.
            if (sp.SectionalView)
            {
                chkHideMeasurement.IsChecked = false;
                chkHideMeasurement.IsEnabled = false;
            }
        }

        #endregion Constructors

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing, so edits held in sp are dropped and the exchange is left
            // unchanged.
            this.Close();
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            Saved = true;

            // Null means logos are off; WritePreference then clears ShowLogo in the INI and sets
            // selectedLogo to null.
            int? logoIndex = null;

            // With both show-logo and SRC logo checked, the mask text is required and must become
            // entry 0 of the logo list.
            if(chkShowlogo.IsChecked == true && chkSRCLogo.IsChecked == true)
            {
                if (string.IsNullOrEmpty(txtSRCLogoMask.Text))
                {
                    SyroTec.Common.frmDialog frmD = new SyroTec.Common.frmDialog("LOGO Mask is required");
                    frmD.ShowDialog();                   
                    return;
                }
                else
                {
                    // The SRC mask always occupies slot 0. Example: items ["a.jpg","b.png"] with
                    // no "$SRC" in item 0 become [mask,"a.jpg","b.png"]; if item 0 already
                    // contains "$SRC" it is overwritten, so the count stays the same.
                    logoIndex = 0;
                    if(comboLogos.Items.Count == 0)
                    {
                        sp.logoCollection.Add(txtSRCLogoMask.Text);
                    }
                    else
                    {
                        if (comboLogos.Items[0].ToString().Contains("$SRC"))
                            sp.logoCollection[0] = txtSRCLogoMask.Text;
                        else
                            sp.logoCollection.Insert(0, txtSRCLogoMask.Text);
                    }
                }
            }
            else
            {
                // SelectedIndex is -1 when nothing is selected; WritePreference then writes
                // neither ShowLogo nor selectedLogo. With show-logo unchecked logoIndex stays
                // null.
                if (chkShowlogo.IsChecked == true)
                    logoIndex = comboLogos.SelectedIndex;
            }

            // Created from the snapshot before anything is written, so the undo entry holds the
            // values from before this save.
            new preferencesUndo(_srExch, spSaved);

            WritePreference(this._srExch, sp, logoIndex);


            this.Close();

        }

        /// <summary>
        /// Static, so it can run without a window. Values go both to exchange fields and settings
        /// objects and to INI keys in "General". Most booleans are stored as "1"/"0", but the
        /// MultiLevel keys use "1" or an empty string. Save is called only after every assignment.
        /// </summary>
        public static void WritePreference(SRExchange.SrExchange srX, Preference pref, int? logoIndex)
        {
            srX.SSettings.AutoExpandFindingsGlobal = pref.ExpandFindings;
            srX.prefCalculateBSA = pref.CalculateBSA;
            // BSA is recalculated only when the option is on; when it is off, the earlier BSA
            // value is kept.
            if (srX.prefCalculateBSA) srX.BSA = ZTable.SrCalc.CalcBSA(srX);


            srX.prefShowBMI = pref.prefShowBMI;
            srX.prefIgnoreToDo = pref.ignoreToDo;


            srX.isUnitInImperial = pref.isUnitInImperial;

            // There are three cases: null clears the logo settings, zero or more stores the index
            // and the list, and a negative index leaves both as they were.
            if (logoIndex.HasValue)
            {
                if (logoIndex.Value >= 0)
                {
                    srX.selectedLogo = logoIndex.Value;
                    // Pipe-joined in the same format InitLogosCombo splits on; for example
                    // ["$SRC…","logo.png"] is stored as "$SRC…|logo.png".
                    string strings = string.Join("|", pref.logoCollection);
                    srX.iniFile.WriteValue("ShowLogo", "General", strings);
                } //else just go to write form control values below.
            }
            else
            {
                srX.selectedLogo = null;
                srX.iniFile.WriteValue("ShowLogo", "General", string.Empty);
            }

            srX.iniFile.WriteValue("NumberedConclusions", "General", pref.prefShowNumberConcl ? "1" : "0");
            srX.iniFile.WriteValue("ShowAge", "General", pref.prefShowAge ? "1" : "0");
            srX.iniFile.WriteValue("HeaderLabelPrelim", "General", pref.prefShowPrelim ? "1" : "0"); //go to file
            srX.iniFile.WriteValue("ParagraphConclusions", "General", pref.ParagraphConclusions ? "1" : "0"); //go to file
            srX.iniFile.WriteValue("SimpleConclusions", "General", pref.prefSimpleConcl ? "1" : "0"); //go to file
            srX.iniFile.WriteValue("findingsectioncopy", "General", pref.findingsectioncopy ? "1" : "0");

            // The conclusion flags were written to the INI just above; assigning them here as well
            // updates the running session without rereading the file.
            srX.PPSettings.NumberedConclusions = pref.prefShowNumberConcl;
            srX.PPSettings.SimpleConclusions = pref.prefSimpleConcl;
            srX.PPSettings.ParagraphConclusions = pref.ParagraphConclusions;

            srX.iniFile.WriteValue("Title", "General", pref.ReportName);
            srX.iniFile.WriteValue("Institution", "General", pref.Institution);
            srX.iniFile.WriteValue("HeaderLine1", "General", pref.InstitutionAddr1);
            srX.iniFile.WriteValue("HeaderLine2", "General", pref.InstitutionAddr2);
            srX.iniFile.WriteValue("HeaderLine3", "General", pref.InstitutionAddr3);

            srX.iniFile.WriteValue("CopyPriorsBtn", "General", (pref.EnableCopyPriors) ? "1" : "0");
            srX.iniFile.WriteValue("MS_NORMAL_RANGE_HEADER_TEXT", "General", pref.NormalRangeText);
            // ExpandFindings was already copied to SSettings.AutoExpandFindingsGlobal at the top;
            // this stores it under the key as spelled.
            srX.iniFile.WriteValue("Defalut_ExpAllRoots", "General", pref.ExpandFindings ? "1" : "0");
            srX.saveExpandToDo(pref.ExpandToDo);

            srX.PPSettings.showCC = pref.prefShowCC;
            srX.PPSettings.headerCC = pref.prefShowHeaderCC;
            srX.title = pref.ReportName;
            srX.institution = pref.Institution;
            srX.headerLine1 = pref.InstitutionAddr1;
            srX.headerLine2 = pref.InstitutionAddr2;
            srX.headerLine3 = pref.InstitutionAddr3;
            srX.SSettings.CopyPriors = pref.EnableCopyPriors;
            srX.SSettings.reqFNDG = pref.RequiredFindings;
            srX.normalRangeText = pref.NormalRangeText;
            srX.SSettings.reqMSMT = pref.RequiredMeasurement;


            srX.SPSettings.signUseTimestamp = pref.signTimestamp;

            srX.SPSettings.sectionalView = pref.SectionalView;
            srX.iniFile.WriteValue("SectionalView", "General", pref.SectionalView ? "1" : "0");
            // Sectional view overrides HideMeasurement: both the INI key and the live flag are
            // forced to false, whatever the checkbox held.
            if (pref.SectionalView)
            {
                srX.iniFile.WriteValue("HideMeasurementTable", "General", "0");
                srX.hideMeasurementTable = false;
            }
            else
            {
                srX.hideMeasurementTable = pref.HideMeasurement;
                srX.iniFile.WriteValue("HideMeasurementTable", "General", (pref.HideMeasurement) ? "1" : "0");
            }
            
            srX.SPSettings.groupMeasurements = pref.GroupMeasure;

            srX.SSettings.showPreferences = pref.ShowPrefBtn;
            srX.iniFile.WriteValue("FullLineBreaks", "General", (pref.FullLineBreaks) ? "1" : "0");
            srX.iniFile.WriteValue("EZIndications", "General", (pref.EZIndications) ? "1" : "0");
            srX.iniFile.WriteValue("EZFindings", "General", (pref.EZFindings) ? "1" : "0");

            srX.iniFile.WriteValue("ExportableTemplate", "General", (pref.Exportable) ? "1" : "0");

            srX.iniFile.WriteValue("EditOrder", "General", (pref.EditOrder) ? "1" : "0");

            // Only the string "3" counts; any other HeaderStyle, including null, gives false and
            // "0".
            srX.PPSettings.Header3 = pref.HeaderStyle == "3" ? true : false;
            srX.iniFile.WriteValue("Header3", "General", pref.HeaderStyle == "3" ? "1" : "0");
            srX.iniFile.WriteValue("EmbedImages", "General", (pref.embedImages) ? "1" : "0");
            srX.PPSettings.embedImages = pref.embedImages;
            srX.iniFile.WriteValue("FlatFNDG", "General", (pref.flatFNDG) ? "1" : "0");
            srX.PPSettings.flatFNDG = pref.flatFNDG;
            srX.PPSettings.fullLineBreaks = pref.FullLineBreaks;
            srX.SSettings.EZIndications = pref.EZIndications;
            srX.SSettings.EZFindings = pref.EZFindings;
            srX.SSettings.ExportableTemplate = pref.Exportable;
            srX.patientLocation = pref.PatientLocation;

            srX.iniFile.WriteValue("ShowPreferences", "General", pref.ShowPrefBtn ? "1" : "0");

            srX.iniFile.WriteValue("IndentedProcedures", "General", pref.prefIndentedProc ? "1" : "0");
            srX.PPSettings.IndentedProcedures = pref.prefIndentedProc;

            srX.iniFile.WriteValue("IndiSentence", "General", pref.indiSentence ? "1" : "0");
            srX.PPSettings.indiSentence = pref.indiSentence;

            // Clamps and writes back into pref. Example: 24 becomes 20 in pref, INI and exchange;
            // 0 or a negative value stores an empty INI value and -1 in memory.
            if (pref.FontSize > 0)
            {
                if (pref.FontSize > 20) pref.FontSize = 20;
                srX.iniFile.WriteValue("MeasurementTableFontSize", "General", pref.FontSize.ToString());
                srX.measurementTableFontSize = pref.FontSize;
            }
            else
            {
                srX.iniFile.WriteValue("MeasurementTableFontSize", "General", "");
                srX.measurementTableFontSize = -1;
            }

            srX.PPSettings.headerIncludesHWBSA = pref.ShowHeightWeightBSA;
            // Stored as "1" or an empty string rather than "1"/"0".
            srX.iniFile.WriteValue("MultiLevelGroupPrint", "General", (pref.MGPrint) ? "1" : "");
            srX.iniFile.WriteValue("MultiLevelCompact", "General", (pref.MGCompact) ? "1" : "");

            srX.iniFile.WriteValue("ShowOrderProvider", "General", pref.showOrderProvider ? "1" : "0");
            srX.iniFile.WriteValue("ShowAccNo", "General", pref.showAccessNum ? "1" : "0");
            srX.iniFile.WriteValue("ShowRefProvider", "General", pref.showRefProvider ? "1" : "0");
            srX.iniFile.WriteValue("NormalToken", "General", pref.NormalToken);


            
            srX.Save("", false);
        }


        /// <summary>
        /// Static, so it is shared by every instance; a pipe-joined copy of the logo list, rebuilt
        /// after remove and browse, and emptied when show-logo is unchecked.
        /// </summary>
        public static string LogoFiles = "";

        /// <summary>
        /// Does nothing when no item is selected. Removing entry 0 when it contains "$SRC" needs
        /// confirmation, and then also clears the SRC checkbox and the mask text.
        /// </summary>
        private void btnDelLogo_Click(object sender, RoutedEventArgs e)
        {
            int i = comboLogos.SelectedIndex;
            bool rmvSrcLogo = false;
            if (i >= 0)
            {
                if (i == 0)
                {
                    if (comboLogos.SelectedItem.ToString().Contains("$SRC"))
                    {
                        SyroTec.Common.frmDialog frmD = new SyroTec.Common.frmDialog("This will remove SRC Logo Mask, OK?", "", false, true, false, "OK", "", "CANCEL");
                        frmD.Title = "Please Confirm";
                        frmD.ShowDialog();
                        if (!frmD.IsOK) return;

                        rmvSrcLogo = true;
                    }
                }

                sp.logoCollection.RemoveAt(i);
                sp.touch("logoCollection");

                // The selection is cleared because the removed index may now point at another item
                // or past the end of the list.
                comboLogos.SelectedIndex = -1;
                comboLogos.SelectedItem = null;
                comboLogos.Items.Refresh();
                LogoFiles = string.Join("|", sp.logoCollection.ToArray());

                if (rmvSrcLogo)
                {
                    chkSRCLogo.IsChecked = false;
                    txtSRCLogoMask.Text = "";
                }
                
            }
        }

        /// <summary>
        /// Lets the user pick several images, skips any file whose extension is not .jpg, .bmp or
        /// .png, warns about large images, copies each accepted file into TEMPPATH and appends its
        /// bare name to the logo list.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            List<string> fileNames = new List<string>();
            OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
            fd.Title = "Please Select Images";
            fd.Filter = "Images (*.bmp;*.jpg;*.png)|*.BMP;*.JPG;*.PNG";
            fd.FilterIndex = 1;
            fd.Multiselect = true;

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sFilePath = "";
                foreach (string f in fd.FileNames)
                {
                    // Lowercased for the extension test; the original path f is used for the name
                    // and the copy.
                    sFilePath = f.ToLower();
                    if (!(sFilePath.EndsWith(".jpg") || sFilePath.EndsWith(".bmp") || sFilePath.EndsWith(".png")))
                    {
                        System.Windows.MessageBox.Show("Only images are allowed for upload", "Not Allowed", MessageBoxButton.OK, MessageBoxImage.Hand);
                        continue;
                    }

                    // A file that fails to load as a bitmap is not rejected; the empty catch lets
                    // it through to be added.
                    try
                    {
                        System.Drawing.Image img = new System.Drawing.Bitmap(sFilePath);
                        // Both limits must be exceeded: 900x80 prompts, while 900x60 does not.
                        if (img.Height > 75 && img.Width > 800)
                        {
                            MessageBoxResult mbr = System.Windows.MessageBox.Show("Warning, this logo image might be too large, Continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (mbr == MessageBoxResult.No)
                                continue;
                        }
                    }
                    catch
                    {

                    }


                    // Takes the text after the last backslash, so "C:\logos\a.png" gives "a.png";
                    // with no backslash x is -1 and the whole string is kept.
                    int x = f.LastIndexOf("\\");
                    string fn = f.Substring(x + 1);
                    fileNames.Add(fn);


                    string fn2 = SyroTec.Settings.settings.TEMPPATH + fn;
                    bool bcopy = true;
                    // The attributes are reset to Normal so that a read-only file can be deleted.
                    // If deletion fails, the copy is skipped, but the name has already been added
                    // to the list.
                    if (System.IO.File.Exists(fn2))
                    {
                        try
                        {
                            System.IO.File.SetAttributes(fn2, System.IO.FileAttributes.Normal);
                            System.IO.File.Delete(fn2);
                        }
                        catch (Exception)
                        {
                            System.Windows.MessageBox.Show("File exists with same name, unable to delete existing file");
                            bcopy = false;
                        }
                    }
                    if (bcopy)
                    {
                        System.IO.File.Copy(f, SyroTec.Settings.settings.TEMPPATH + fn, true);
                    }

                }


                // Names are appended after the existing entries, and duplicates are not filtered.
                sp.logoCollection.AddRange(fileNames);
                LogoFiles = string.Join("|", sp.logoCollection.ToArray());
                sp.touch("logoCollection");
                comboLogos.Items.Refresh();
            }
        }

        /// <summary>
        /// Clears the whole list, so re-checking does not bring the old entries back; logos must be
        /// added again.
        /// </summary>
        private void chkShowlogo_Unchecked(object sender, RoutedEventArgs e)
        {
            btnBrowse.IsEnabled = false;
            btnRemoveLogo.IsEnabled = false;
            sp.logoCollection.Clear();  //notes requests that all logos be added again on check
            comboLogos.SelectedIndex = -1;
            comboLogos.SelectedItem = null;
            comboLogos.Items.Refresh();
            comboLogos.IsEnabled = false;
            chkSRCLogo.IsEnabled = false;
            LogoFiles = string.Empty;
        }

        /// <summary>
        /// Only re-enables the controls; the list is left as it is.
        /// </summary>
        private void chkShowlogo_Checked(object sender, RoutedEventArgs e)
        {
            btnBrowse.IsEnabled = true;
            btnRemoveLogo.IsEnabled = true;
            comboLogos.IsEnabled = true;
            chkSRCLogo.IsEnabled = true;
        }

        /// <summary>
        /// Reads ShowLogo as a pipe list and SelectedLogo as an index, then appends server logos
        /// not already listed. Example: "a.jpg|b.png" with "1" selects b.png. Any exception inside
        /// the block, such as from the index lookup, shows a message and skips adding the server
        /// logos.
        /// </summary>
        private void InitLogosCombo()
        {

            try
            {
                string[] logoArrayExisting = new string[0];
                string showLogo = _srExch.GetScriptEntry("ShowLogo", "General");
                string tempSltdLogo = _srExch.GetScriptEntry("SelectedLogo", "General");
                int sltdLogo = 0;
                if (!string.IsNullOrEmpty(showLogo))
                {
                    chkShowlogo.IsChecked = true;
                    btnBrowse.IsEnabled = true;
                    btnRemoveLogo.IsEnabled = true;
                    if (string.IsNullOrEmpty(tempSltdLogo))
                        sltdLogo = 0;
                    else
                        Int32.TryParse(tempSltdLogo, out sltdLogo);


                    logoArrayExisting = showLogo.Split('|');
                    sp.logoCollection.AddRange(logoArrayExisting);
                    comboLogos.SelectedIndex = sltdLogo;
                    comboLogos.SelectedItem = sp.logoCollection[sltdLogo];
                }
                else
                {
                    chkShowlogo.IsChecked = false;
                    btnBrowse.IsEnabled = false;
                    btnRemoveLogo.IsEnabled = false;
                    comboLogos.IsEnabled = false;
                }

                // Runs in both branches; when ShowLogo is empty, nothing is excluded and every
                // server logo is added.
                List<string> logos = GetOtherLogoNamesFromServer(logoArrayExisting);
                sp.logoCollection.AddRange(logos);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("exception reading ShowLogo, Selected Logo. Please check the INI file", "Error in INI File", MessageBoxButton.OK);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list must be built first so that InitSRCLogo works on a filled form.
            InitLogosCombo();
            InitSRCLogo();
        }

        /// <summary>
        /// Merges server jpg, bmp and png names, drops names already in the list and drops names
        /// starting with "ScImage" and ending in ".jpg"; matching is case-sensitive.
        /// </summary>
        private List<string> GetOtherLogoNamesFromServer(string[] existingLogos)
        {
            List<string> serverLogos = RestoreBackup.GetFilesFromServer("*.jpg");
            List<string> bmpFiles = RestoreBackup.GetFilesFromServer("*.bmp");
            List<string> pngFiles = RestoreBackup.GetFilesFromServer("*.png");
            serverLogos.AddRange(bmpFiles);
            serverLogos.AddRange(pngFiles);

            if (serverLogos == null) return new List<string>();
            if (serverLogos.Count == 0) return serverLogos;

            foreach (string s in existingLogos)
            {
                // Remove deletes only the first matching occurrence.
                if (serverLogos.Contains(s))
                    serverLogos.Remove(s);
            }

            // Matches are collected first and removed afterwards, because removing from
            // serverLogos while looping over it with foreach would throw.
            List<string> tempLogos = new List<string>(); //removing temporary logos from list
            foreach (string s in serverLogos)
            {
                if (s.StartsWith("ScImage") && s.EndsWith(".jpg"))
                {
                    tempLogos.Add(s);
                }
            }
            foreach (string s in tempLogos)
            {
                serverLogos.Remove(s);
            }

            return serverLogos;
        }

        private void chkRequiredFindings_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the same lock as the constructor, but reads the exchange's live
            // sectionalView instead of sp.
            if (_srExch.SPSettings.sectionalView)
            {
                chkHideMeasurement.IsChecked = false;
                chkHideMeasurement.IsEnabled = false;

            }
        }

        /// <summary>
        /// Builds a nullable Int32 constraint from MinInclusive to MaxInclusive, where -1 means no
        /// upper bound, with at most two characters; an invalid entry keeps its previous value.
        /// Example: 8 and 20 accept 8 to 20 or empty.
        /// </summary>
        private void setmaskEditor(SyroTec.User_Control.maskEditor me, int MinInclusive, int MaxInclusive)
        {
            ValueConstraint vc = new ValueConstraint();
            vc.MinInclusive = MinInclusive;
            vc.Nullable = true;
            if (MaxInclusive != -1) vc.MaxInclusive = MaxInclusive;
            vc.ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Int32;
            vc.MaxLength = 2;
            me.maskedText.ValueConstraint = vc;
            me.maskedText.InvalidValueBehavior = Infragistics.Windows.Editors.InvalidValueBehavior.RetainValue;
        }

        private void chkSxnView_Click(object sender, RoutedEventArgs e)
        {
            // Locks or unlocks the hide box based on _srExch.SPSettings.sectionalView.
            if (_srExch.SPSettings.sectionalView)
            {
                chkHideMeasurement.IsChecked = false;
                chkHideMeasurement.IsEnabled = false;

            }
            else
            {
                chkHideMeasurement.IsEnabled = true;
            }
        }

        private void btnHFStyle_Click(object sender, RoutedEventArgs e)
        {
            // OB modes use their own header and footer styling, so this dialog is refused there.
            if (_srExch.SPSettings.obFlatMode || _srExch.IsOBFetalMode())
            {
                SyroTec.Common.frmDialog frmD = new SyroTec.Common.frmDialog("Please Use OB Preferences for header/footer styling");
                frmD.ShowDialog();
                return;
            }
             
            frmVariousStyling f = new frmVariousStyling(_srExch, sp); 
            f.Owner = GetWindow(this);
            f.ShowDialog();

            // On save in the styling dialog, its edits to sp are pushed into the exchange at once,
            // before the main save runs.
            if (f.isSaved)
            {
                _srExch.studyHeaderExclude = sp.StudyHeaderExclude;
                _srExch.footer = sp.FooterStyle;
                // FontSize is applied only when positive; otherwise the exchange keeps its current
                // size.
                if (sp.FontSize > 0)
                {
                    _srExch.measurementTableFontSize = sp.FontSize;
                }
                _srExch.PPSettings.borderlessTable = sp.BorderlessTable;
                _srExch.PPSettings.headerlessTable = sp.HeaderlessTable;
                // NoTableEndHeader true gives 0; false gives 8.
                _srExch.PPSettings.showableEndHeaderRows = sp.NoTableEndHeader ?0:8;
                _srExch.styleSheet = sp.StyleSheet;
            }
        }

        private void chkSRCLogo_Unchecked(object sender, RoutedEventArgs e)
        {
            // The mask can be edited only while the SRC logo box is checked.
            txtSRCLogoMask.IsEnabled = false;
        }

        private void chkSRCLogo_Checked(object sender, RoutedEventArgs e)
        {
            txtSRCLogoMask.IsEnabled = true;
        }

        /// <summary>
        /// Checks the SRC box and fills the mask when the first report logo contains "$SRC". A null
        /// or empty reportLogos array leaves both controls untouched.
        /// </summary>
        private void InitSRCLogo()
        {
            if (_srExch.reportLogos != null && _srExch.reportLogos.Length != 0)
            {
                string logo = _srExch.reportLogos[0];
                if (logo.Contains("$SRC"))
                {
                    chkSRCLogo.IsChecked = true;
                    txtSRCLogoMask.Text = logo;
                    return;
                }
                chkSRCLogo.IsChecked = false;
            }
        }
    }
}
