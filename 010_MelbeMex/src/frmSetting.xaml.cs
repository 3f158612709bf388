/*
 * Edits the workstation's settings, which live in the PCLayout.ini file, in several singleton
 * setting holders and in registry values for the third-party XML drop files. The constructor locks
 * controls by the user's rights and opens on the General tab; the Loaded handler sizes the window
 * and fills the General, study worklist and third-party controls. Each tab header handler sets
 * curPressTab, shows that tab's panel, calls SaveTag to save the other tabs, and only then loads
 * its own controls. The DICOM, export and follow-up tabs load once, using their dictionaries as
 * loaded flags. The other tabs reload on every visit, and the reporting tab's saves start only
 * after it has been opened once.
 */
#region Using directives

using Microsoft.Win32;
using MelbeMex.AppClass;
using MelbeMex.OrderCentric;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using Settings = SyroTec.Settings;
using SyroTec.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion Using directives

namespace MelbeMex
{
    public partial class frmSettings : System.Windows.Window
    {
        /// <summary>
        /// Null until the reporting tab is first opened; SaveTag tests it to decide whether the
        /// reporting keys can be saved.
        /// </summary>
        PCLayoutINI.Dictation Dictation;
        /// <summary>
        /// Stays null unless the window was built with the constructor that takes a ReportingEdit.
        /// </summary>
        User_Control.ReportingEdit ucDragonForReport = null;

        /// <summary>
        /// Bound as ListViewExport's ItemsSource, so adding or removing a key here updates the list
        /// on screen.
        /// </summary>
        ObservableCollection<string> m_keyList = new ObservableCollection<string>();
        /// <summary>
        /// Bound the same way to ListViewDicom and filled from the keys of m_DICOMcollection.
        /// </summary>
        ObservableCollection<string> m_DICOMkeyList = new ObservableCollection<string>();

        /// <summary>
        /// Set once in the constructor; every INI read in this window goes through this path.
        /// </summary>
        String m_INIpath = string.Empty;
        /// <summary>
        /// The InactivityTimeLimit string exactly as setGeneral read it; an empty string means the
        /// key had no value.
        /// </summary>
        String m_oriLogoff = string.Empty;
        String m_oriCachedays = string.Empty;

        /// <summary>
        /// Assigned by setGeneral when the window loads; SetStudyExport reads useLocalPush from it,
        /// so the export tab needs Loaded to have run first.
        /// </summary>
        PCLayoutINI.GeneralSetting general;
        /// <summary>
        /// Reassigned each time the appearance tab opens.
        /// </summary>
        PCLayoutINI.Appearance appearance;
        /// <summary>
        /// Reassigned each time SetPriors runs, from either the relevant-studies tab or the DICOM
        /// tab.
        /// </summary>
        PCLayoutINI.PriorsSetting priors;
        /// <summary>
        /// Follow-up titles keyed by position, copied from StudyGridFollowUp. It stays null until
        /// the follow-up tab opens, and that null is what lets SetFollowupTitle build the boxes
        /// only once.
        /// </summary>
        Dictionary<int, string> m_followup;
        /// <summary>
        /// Server settings keyed by name; null until the DICOM tab is first opened, which
        /// SetDicomRetrieve uses as its loaded flag.
        /// </summary>
        Dictionary<string, PCLayoutINI.DicomRetrieve> m_DICOMcollection;
        /// <summary>
        /// Export settings keyed by name; null until the export tab is first opened, and
        /// SetStudyExport uses that null the same way.
        /// </summary>
        Dictionary<string, PCLayoutINI.StudyExport> m_StudyExport;
        /// <summary>
        /// Working copy of the study status texts. The text boxes write into this copy rather than
        /// into StatusDescription.
        /// </summary>
        Dictionary<string, string> m_StatusText_Study;
        /// <summary>
        /// Working copy of the order status texts. A status also found in the study copy is kept
        /// equal to it by AddStatusTextRow.
        /// </summary>
        Dictionary<string, string> m_StatusText_Order;
        bool bProfileUpdateToggleChanged = false;
        /// <summary>
        /// True while ShowRelevantPriors ticks boxes in code, so that RelevantPriors_Changed
        /// ignores the Checked and Unchecked events this raises and does not overwrite the stored
        /// list.
        /// </summary>
        bool m_bLoadingPriors = false;

        /// <summary>
        /// Set by the study list: run after a save, and the study list's log off.
        /// </summary>
        public Action SettingsChange;
        public Action logoffAction;
        public bool PrefetchSettingChanged = false;
        public bool AppearanceChanged = false;

        #region Private Members

        /// <summary>
        /// The tab on screen. setVisibility and SaveTag both read it, which is why every header
        /// handler sets it before calling them.
        /// </summary>
        pressTab curPressTab;

        /// <summary>
        /// Keyed by the radio button control itself; each list holds the modality names ticked as
        /// relevant for that primary.
        /// </summary>
        Dictionary<RadioButton, List<string>> m_primaryModalityToRelevantPriors;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// setGeneral is not called here; the controls are filled in the Loaded handler, after the
        /// rights checks below have enabled or disabled them.
        /// </summary>
        public frmSettings()
        {
            InitializeComponent();
            Owner = Common.GetOwnerWindow();
            // The file name is appended directly, so Settings.settings.INIPath must already end
            // with a path separator.
            m_INIpath = Settings.settings.INIPath + "PCLayout.ini";

            // Runs before Loaded, so when setGeneral later checks IsEnabled it sees the state set
            // by rights.
            FreezeContentByRights();

            // The handler is detached while IsChecked is set, so selecting the first tab here does
            // not run SaveTag before any tab has loaded; it is attached again afterwards.
            this.headerGeneral.Checked -= headerGeneral_MouseDown;
            this.headerGeneral.IsChecked = true;
            this.headerGeneral.Visibility = Visibility.Visible;
            curPressTab = pressTab.General;
            this.setVisibility();
            this.headerGeneral.Checked += headerGeneral_MouseDown;

            chkprefetch.IsEnabled = true;

            // Purging the cache is allowed only for users with full rights.
            btnPurgePCachce.IsEnabled = Common.isFullRights();

            btnHelp.Visibility = Settings.settings.IsHelpSupported ? Visibility.Visible : Visibility.Collapsed;
            // The second help button copies the first one's visibility once; setVisibility changes
            // only btnHelp later.
            btnStatHelp.Visibility = btnHelp.Visibility;
            m_primaryModalityToRelevantPriors = new Dictionary<RadioButton, List<string>>();
            // The primary and relevant modality controls must exist before SetPriors can fill
            // their lists.
            InitializeRadioButtonsForPrimaryPriors();

            // When passwords are already stored encrypted, the encryption option is hidden.
            chkEncrypt.Visibility = Settings.settings.bEncryptedPasswords ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Runs the default constructor first, then keeps the reporting editor that was passed in.
        /// </summary>
        public frmSettings(User_Control.ReportingEdit ucDragon)
            : this()
        {
            ucDragonForReport = ucDragon;
        }

        /// <summary>
        /// Lets the user drag the window by any spot that is not handled elsewhere. DragMove throws
        /// when the left button is no longer down, and the empty catch swallows that and any other
        /// exception.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch
            {
            }
        }

        #endregion Constructor

        #region Event Handlers

        /// <summary>
        /// Fills the General tab when the window loads. Because headerGeneral was checked with its
        /// handler detached, nothing else loads the General tab.
        /// </summary>
        private void frmsetting_Loaded(object sender, RoutedEventArgs e)
        {
            // The height is 950 when the screen is taller than 1000, and 95% of the screen
            // otherwise; for example, a 900-pixel screen gives 855.
            if ((System.Windows.SystemParameters.PrimaryScreenHeight) > 1000)
            {
                this.Height = 950;
            }
            else
            {
                this.Height = (0.95 * (System.Windows.SystemParameters.PrimaryScreenHeight));
            }
            this.SetMaskEditor();

            setGeneral();
            // Must follow setGeneral, because it overrides the classic options that setGeneral
            // just loaded.
            compareTempPath();

            // Account type 3 gets the third-party panel disabled, and its registry values are not
            // read.
            if (Settings.settings.Account_Type == 3)
                ThirdParty.IsEnabled = false;
            else
                InitThirdParty();

            // Single sign-on can be set only when the main window reports an IWA setup string.
            if (string.IsNullOrEmpty(MainWindow.GetIWASetup()))
                SSODock.IsEnabled = false;
            else
                SSODock.IsEnabled = true;
        }
        /// <summary>
        /// Ticks one check box for each name in the pipe-separated XmlFormat registry value, then
        /// fills the three drop-file paths. Names are compared exactly, so a name that differs in
        /// case or is unknown is ignored. Boxes whose names are not in the list keep their XAML
        /// state.
        /// </summary>
        private void InitThirdParty()
        {
            string XmlFormat = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "XmlFormat", Registry.LocalMachine, RegistryValueKind.String);
            if (!string.IsNullOrEmpty(XmlFormat))
            {
                // For example, a value holding two names joined by "|" gives two entries and ticks
                // two boxes.
                string[] sXmlFormats = XmlFormat.Split('|');
                foreach (string s in sXmlFormats)
                { 
                    if (s.Equals("PS360EX"))
                    {
                        this.chkPS360EX.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("EpicPatient"))
                    {
                        this.chkEpicPatient.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("EpicStudy"))
                    {
                        this.chkEpicStudy.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("MModal"))
                    {
                        this.chkMModal.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("PeerVue"))
                    {
                        this.chkPeer.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("Hologic"))
                    {
                        this.chkHologic.IsChecked = true;
                        continue;
                    }
                    if (s.Equals("Generic"))
                    {
                        this.chkGeneric.IsChecked = true;
                        continue;
                    }
                }
            }
            // Each path text box shows the stored full file name, or nothing when the value is
            // missing.
            this.txtDropXML.Text = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "DropXmlFullName", Registry.LocalMachine, RegistryValueKind.String);
            this.txtDropXML.Refresh();

            this.txtDropEPIC.Text = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "EpicDropXmlFullName", Registry.LocalMachine, RegistryValueKind.String);
            this.txtDropEPIC.Refresh();

            this.txtDropSTATUS.Text = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "StatusXmlFullName", Registry.LocalMachine, RegistryValueKind.String);
            this.txtDropSTATUS.Refresh();
        }

        /// <summary>
        /// Writes the ticked format names back as one pipe-separated value, in the fixed order of
        /// the checks below. A box whose IsChecked is null counts as unticked. A "|" goes in only
        /// when something is already in the builder, so two ticked boxes give the two names with a
        /// single separator between them.
        /// </summary>
        private void SaveThirdParty()
        {
            StringBuilder sb = new StringBuilder();
            if (this.chkPS360EX.IsChecked.HasValue)
            {
                if (this.chkPS360EX.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("PS360EX");
                }
            }

            if (this.chkEpicPatient.IsChecked.HasValue)
            {
                if (this.chkEpicPatient.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("EpicPatient");
                }
            }

            if (this.chkEpicStudy.IsChecked.HasValue)
            {
                if (this.chkEpicStudy.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("EpicStudy");
                }
            }

            if (this.chkMModal.IsChecked.HasValue)
            {
                if (this.chkMModal.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("MModal");
                }
            }

            if (this.chkPeer.IsChecked.HasValue)
            {
                if (this.chkPeer.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("PeerVue");
                }
            }

            if (this.chkHologic.IsChecked.HasValue)
            {
                if (this.chkHologic.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("Hologic");
                }
            }

            if (this.chkGeneric.IsChecked.HasValue)
            {
                if (this.chkGeneric.IsChecked.Value)
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.Append("Generic");
                }
            }

            // When nothing is ticked, an empty string is written, so the old list is cleared
            // rather than kept.
            if (sb.Length == 0)
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "XmlFormat", "", Registry.LocalMachine, RegistryValueKind.String);
            }
            else
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "XmlFormat", sb.ToString(), Registry.LocalMachine, RegistryValueKind.String);
            }

            // A null or empty path is stored as an empty string, not as a deleted value.
            string value = this.txtDropXML.Text;
            if (string.IsNullOrEmpty(value))
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "DropXmlFullName", "", Registry.LocalMachine, RegistryValueKind.String);
            }
            else
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "DropXmlFullName", value, Registry.LocalMachine, RegistryValueKind.String);
            }

            value = this.txtDropEPIC.Text;
            if (string.IsNullOrEmpty(value))
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "EpicDropXmlFullName", "", Registry.LocalMachine, RegistryValueKind.String);
            }
            else
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "EpicDropXmlFullName", value, Registry.LocalMachine, RegistryValueKind.String);
            }

            value = this.txtDropSTATUS.Text;
            if (string.IsNullOrEmpty(value))
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "StatusXmlFullName", "", Registry.LocalMachine, RegistryValueKind.String);
            }
            else
            {
                ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "StatusXmlFullName", value, Registry.LocalMachine, RegistryValueKind.String);
            }
        }
        /// <summary>
        /// On any instance other than the main one, the classic apps option is unticked and it and
        /// the classic filer and manage-study options are disabled, whatever setGeneral loaded into
        /// them.
        /// </summary>
        private void compareTempPath()
        {
            if ((!Common.isMainAppInstance()))
            {
                chkClassicApps.IsChecked = false;
                chkClassicApps.IsEnabled = false;//disable clssic for non-master machines
                chkClassicFiler.IsEnabled = false;
                chlkClassicManageStudy.IsEnabled = false;
            }
        }

        /// <summary>
        /// Closes the profile editor app and reloads the profile INI into its singleton when the
        /// window closes.
        /// </summary>
        private void frmsettings_Closed(object sender, EventArgs e)
        {
            AppClass.Common.CloseApp("ProfileEditor");
            AppClass.ProfileINI.Instance.Load();
        }

        /// <summary>
        /// The tab still switches when SaveTag returns false, because its result is not checked.
        /// General has no load step here, since setGeneral ran once at Loaded.
        /// </summary>
        private void headerGeneral_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.General;
                this.setVisibility();
                this.SaveTag();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsGeneralTabError") + ex.Message);
                Logger.Instance.WriteException("Settings General Tab", ex);
            }
        }

        /// <summary>
        /// Unlike the other handlers, errors here are only shown and not logged. setAppearance
        /// rebuilds the status rows from StatusDescription on every visit.
        /// </summary>
        private void headerAppearance_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.Appearance;
                this.setVisibility();
                this.SaveTag();
                this.setAppearance();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsOpenError") + ex.Message);
            }
        }

        /// <summary>
        /// The study worklist controls were filled by setGeneral at Loaded, so this tab only
        /// switches and saves.
        /// </summary>
        private void headerStudyWorklist_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.StudyWorklist;
                this.setVisibility();
                this.SaveTag();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsStdyWrklistTabError") + ex.Message);
                Logger.Instance.WriteException("setting Study Worklist", ex);
            }
        }

        /// <summary>
        /// SetPriors reloads the priors controls from PriorsSetting on each visit.
        /// </summary>
        private void headerRelevantStudies_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.RelevantStudies;
                this.setVisibility();
                this.SaveTag();
                this.SetPriors();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsRelevantTabError") + ex.Message);
                Logger.Instance.WriteException("Settings Relevant Tab Error", ex);
            }
        }

        /// <summary>
        /// Reloads the priors controls too, then loads the server list, which SetDicomRetrieve
        /// reads only on the first visit.
        /// </summary>
        private void headerDicomRetrieve_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.DICOMRetrieve;
                this.setVisibility();
                this.SaveTag();
                this.SetPriors();
                this.SetDicomRetrieve();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsDicomTabError") + ex.Message);
                Logger.Instance.WriteException("Settings Dicom Tab Error", ex);
            }
        }

        /// <summary>
        /// SetStudyExport fills the export list only on the first visit.
        /// </summary>
        private void headerExport_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.Export;
                this.setVisibility();
                this.SaveTag();
                this.SetStudyExport();
            }
            catch (System.Exception ex)
            {
                // The dialog title is a fixed literal, shown together with the localized error
                // text.
                System.Windows.MessageBox.Show(Common.GetString("resSettingsExportTabError") + ex.Message, "Header Export 234", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Instance.WriteException("Settings Export Tab Error", ex);
            }
        }

        /// <summary>
        /// The follow-up boxes are built once; later visits keep whatever the user typed.
        /// </summary>
        private void headerFollowUp_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.FollowUp;
                this.setVisibility();
                this.SaveTag();
                this.SetFollowupTitle();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsFollowTabError") + ex.Message, "Header Followup 250", MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Instance.WriteException("Settings FollowUP Tab Error", ex);
            }
        }

        /// <summary>
        /// SetReport reloads the report controls on every visit; SetDictation then sets Dictation,
        /// so from now on SaveTag saves the reporting tab whenever another tab is chosen.
        /// </summary>
        private void headerReporting_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                curPressTab = pressTab.Reporting;
                this.setVisibility();
                this.SaveTag();
                this.SetReport();
                this.SetDictation();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(Common.GetString("resSettingsReportTabError") + ex.Message);
                Logger.Instance.WriteException("Settings REPORTING Tab Error", ex);
            }
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Saves every tab except the one just selected, because callers set curPressTab before
        /// calling this. The order matters: a failed VerifyStatusText or SavePriors returns early
        /// and skips every save after it (DICOM, follow-up, reporting). Reporting is saved only
        /// once Dictation is set, and SaveDictation must succeed before SaveReport runs. False when
        /// a check failed.
        /// </summary>
        private bool SaveTag()
        {
            //save setting here
            if (curPressTab != pressTab.General)
            {
                this.SaveGeneralSettings();
            }
            if (curPressTab != pressTab.Appearance)
            {
                if (!this.VerifyStatusText())
                    return false;

                this.SaveAppearance();
            }
            if (curPressTab != pressTab.RelevantStudies)
            {
                if (!this.SavePriors())
                    return false;
            }
            if (curPressTab != pressTab.DICOMRetrieve)
            {
                this.SaveDicomRetrieve();
            }
            if (curPressTab != pressTab.FollowUp)
            {
                this.SaveFollowup();
            }
            if (curPressTab != pressTab.Reporting)
            {
                if (this.Dictation != null)
                {
                    if (!this.SaveDictation())
                        return false;

                    this.SaveReport();
                }
            }
            return true;
        }

        /// <summary>
        /// Only the panel of curPressTab is visible. Hidden, rather than Collapsed, keeps each
        /// panel's layout space.
        /// </summary>
        private void setVisibility()
        {
            this.contentGeneral.Visibility = curPressTab == pressTab.General ? Visibility.Visible : Visibility.Hidden;
            this.contentAppearance.Visibility = curPressTab == pressTab.Appearance ? Visibility.Visible : Visibility.Hidden;
            this.contentStudyWorklist.Visibility = curPressTab == pressTab.StudyWorklist ? Visibility.Visible : Visibility.Hidden;
            this.contentRelevantStudies.Visibility = curPressTab == pressTab.RelevantStudies ? Visibility.Visible : Visibility.Hidden;
            this.contentReporting.Visibility = curPressTab == pressTab.Reporting ? Visibility.Visible : Visibility.Hidden;
            this.contentFollowUp.Visibility = curPressTab == pressTab.FollowUp ? Visibility.Visible : Visibility.Hidden;
            this.contentExport.Visibility = curPressTab == pressTab.Export ? Visibility.Visible : Visibility.Hidden;
            this.contentDICOM.Visibility = curPressTab == pressTab.DICOMRetrieve ? Visibility.Visible : Visibility.Hidden;
            // When help is supported, the help button shows only on the General and relevant
            // studies tabs.
            if (Settings.settings.IsHelpSupported)
            {
                if (this.contentGeneral.Visibility == Visibility.Visible || this.contentRelevantStudies.Visibility == Visibility.Visible)
                {
                    this.btnHelp.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnHelp.Visibility = Visibility.Hidden;
                }
            }
            // The CSV export control needs upload-link rights and is otherwise collapsed.
            this.csvExport.Visibility = Common.isUploadlinkRights() ? Visibility.Visible : Visibility.Collapsed;

            // The placeholder of the export maximum copies the order maximum when the main window
            // is the order view, and the study maximum otherwise.
            if (System.Windows.Application.Current.MainWindow is OrderView)
            {
                this.maxExport.maskedText.NullText = this.textOrderMaxStudy.Text;
            }
            else
            {
                this.maxExport.maskedText.NullText = this.textMaxStudy.maskedText.Text;
            }
        }

        private void SetMaskEditor()
        {
        }

        /// <summary>
        /// Makes the editor accept integers no lower than MinInclusive. A MaxInclusive of -1 leaves
        /// the upper bound unset, so (1, -1) accepts any integer from 1 up.
        /// </summary>
        private void setmaskEditor(SyroTec.User_Control.maskEditor me, string mask, int MinInclusive, int MaxInclusive)
        {
            Infragistics.Windows.Editors.ValueConstraint vc = new Infragistics.Windows.Editors.ValueConstraint();
            vc.MinInclusive = MinInclusive;
            if (MaxInclusive != -1)
            {
                vc.MaxInclusive = MaxInclusive;
            }
            vc.ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Integer;
            me.maskedText.ValueConstraint = vc;
        }

        /// <summary>
        /// Enables or disables controls by the user's rights. The read-only branch comes first, so
        /// a read-only user who also has referring rights gets only the read-only changes.
        /// </summary>
        private void FreezeContentByRights()
        {
            //1. source locked rights
            if (!Common.isSourceLockedRights())
                this.chkConfidential.IsEnabled = true;
            else
                this.chkConfidential.IsEnabled = false;

            //2. result workflow
            if (!Settings.settings.IsSupportResultWorkFlow)
            {
                this.chkSharing.IsEnabled = false;
            }

            //3. peer review
            if (!Common.isReadingRights() || !Settings.settings.IsSupportReview)
            {
                this.chkPeerReview.IsEnabled = false;
            }

            //4. no rights for setting
            if (Common.isProfileReadonlyRights())
            {
                this.textminuteLogoff.IsEnabled = false;
                this.chkuserremark.IsEnabled = false;
                this.lblAuth.IsEnabled = false;
                this.chkautorenew.IsEnabled = false;
                this.LockoutMin.IsEnabled = false;
                this.chkTerminateViewers.IsEnabled = false;
                this.lblpolling.IsEnabled = false;
                this.Polling.IsEnabled = false;
                this.Sweep.IsEnabled = false;
                this.lblprofile.IsEnabled = false;
                this.Profile.IsEnabled = false;
                this.StaticsPanel.IsEnabled = false;
                this.ViewPanel.IsEnabled = false;
                this.contentStudyWorklist.IsEnabled = false;
                this.contentAppearance.IsEnabled = false;
                this.contentReporting.IsEnabled = false;
                this.contentRelevantStudies.IsEnabled = false;
                this.contentExport.IsEnabled = false;
                this.contentFollowUp.IsEnabled = false;
                this.btnSave.Visibility = System.Windows.Visibility.Collapsed;
                this.lblprofile.Visibility = System.Windows.Visibility.Collapsed;
                this.btnprofile.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (Common.isReferringRights()) //5. referring rights
            {
                this.textminuteLogoff.IsEnabled = false;
                this.chkuserremark.IsEnabled = false;
                this.chkautorenew.IsEnabled = false;
                this.LockoutMin.IsEnabled = false;
                this.chkBatchProcess.IsEnabled = false;
                this.chkManageStudy.IsChecked = false;
                this.chkManageStudy.IsEnabled = false;
                this.contentAppearance.IsEnabled = false;
                this.chlkClassicManageStudy.IsChecked = false;
                this.chlkClassicManageStudy.IsEnabled = false;
                this.chkAddFile.IsChecked = false;
                this.chkAddFile.IsEnabled = false;
                this.chkClassicFiler.IsChecked = false;
                this.chkClassicFiler.IsEnabled = false;
                this.chkOrderClassicFiler.IsChecked = false;
                this.chkOrderClassicFiler.IsEnabled = false;
                this.chkOrderAddFile.IsChecked = false;
                this.chkOrderAddFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Loads the general and study worklist tabs from the GeneralSetting holder and the Power
        /// List keys the window writes itself. Options cleared for referring users stay cleared.
        /// </summary>
        private void setGeneral()
        {
            general = PCLayoutINI.GeneralSetting.Instance;

            // The polling duration is read from the INI file rather than from the GeneralSetting
            // holder.
            textPolling.maskedText.Value = ReadWriteINIfile.ReadString("Power List", "PollingDuration", m_INIpath);
            textMaxStudy.maskedText.Text = general.StudyNumber.ToString();
            textOrderMaxStudy.Text = general.OrderMaxStudyNumber.ToString();
            comboStartup.ItemsSource = general.ShortCutStartup;
            string startup = new PCLayoutINI.SettingsFromPCLayOutiniFile().buttonstartup;
            // Falls back to "Last Selected" when the stored startup button is not one of the
            // choices.
            comboStartup.SelectedItem = general.ShortCutStartup.Contains(startup) ? startup : "Last Selected";

            m_oriLogoff = ReadWriteINIfile.ReadString("Power List", "InactivityTimeLimit", m_INIpath);
            // An empty value is shown as an empty editor instead of an empty string.
            textminuteLogoff.maskedText.Value = (m_oriLogoff == "") ? null : m_oriLogoff;
            // Any value except "0" ticks auto login, including a missing key, which reads as an
            // empty string.
            chkautorenew.IsChecked = ReadWriteINIfile.ReadString("Power List", "AutoLogin", m_INIpath) != "0";

            chkuserremark.IsChecked = general.PlaceUserNameRemark;
            chkTerminateViewers.IsChecked = general.bAutoCloseViewer;
            chkConfidential.IsChecked = general.bStudyConfidential;
            chkSharing.IsChecked = general.bShareStudy;
            chkPeerReview.IsChecked = general.bPeerReview;
            chkPersonalStats.IsChecked = general.PersonalStats;
            int view;
            // A stored index that does not parse as an integer selects the first view; for
            // example, "abc" gives index 0.
            comboView.SelectedIndex = int.TryParse(general.SelectViewIndex, out view) ? view : 0;
            chkAutoUpdProfile.IsChecked = general.bAutoUploadProfile;
            chkNotifyUpdates.IsChecked = Settings.settings.notifyUpdate;

            chkBatchProcess.IsChecked = general.bBatchProcess;
            chkClassicApps.IsChecked = general.bClassicApp;
            // compareTempPath runs after this, so on a non-main instance the classic filer and
            // classic manage-study boxes still receive their stored values before being disabled.
            if (chkManageStudy.IsEnabled) chkManageStudy.IsChecked = general.bManageStudy;
            if (chlkClassicManageStudy.IsEnabled) chlkClassicManageStudy.IsChecked = general.bClassicManageStudy;
            if (chkAddFile.IsEnabled) chkAddFile.IsChecked = general.bAddFile_Study;
            if (chkClassicFiler.IsEnabled) chkClassicFiler.IsChecked = general.bClassicFiler;
            if (chkOrderClassicFiler.IsEnabled) chkOrderClassicFiler.IsChecked = general.bClassicFiler_Order;
            if (chkOrderAddFile.IsEnabled) chkOrderAddFile.IsChecked = general.bAddFile_Order;
        }

        /// <summary>
        /// Loads the appearance tab. The status texts are edited in copies of the StatusDescription
        /// labels; an order status that is also a study status shows under the study statuses.
        /// </summary>
        private void setAppearance()
        {
            // Reloaded on every visit to the appearance tab.
            appearance = PCLayoutINI.Appearance.Instance;

            ComboFontSize.SelectedItem = appearance.FontSize;
            // A font size missing from the combo items leaves nothing selected, so "Normal" is
            // chosen instead.
            if (ComboFontSize.SelectedIndex < 0)
                ComboFontSize.SelectedItem = "Normal";
            comboTimeFormat.SelectedIndex = Settings.settings.TimeFormatIndex;
            comboDateFormat.SelectedIndex = Settings.settings.DateFormatIndex;
            comboUnitFormat.SelectedIndex = Settings.settings.UnitFormatIndex;
            chkMilitary.IsChecked = appearance.m_isMilitaryTime;

            // Fresh copies are taken on each visit, so unsaved edits from an earlier visit are
            // replaced by StatusDescription's current texts.
            m_StatusText_Study = new Dictionary<string, string>(StatusDescription.Instance.statusText_Study);
            m_StatusText_Order = new Dictionary<string, string>(StatusDescription.Instance.statusText_Order);
            StatusTextPanel.Children.Clear();
            // Study statuses come first; an order status gets its own row only when no study
            // status has the same name, so a shared status appears once.
            foreach (string status in m_StatusText_Study.Keys)
                AddStatusTextRow(status, m_StatusText_Study);
            foreach (string status in m_StatusText_Order.Keys)
            {
                if (!m_StatusText_Study.ContainsKey(status))
                    AddStatusTextRow(status, m_StatusText_Order);
            }
        }

        /// <summary>
        /// Adds a label (160 wide) and a text box for one status, and wires the box to write its
        /// text back into the dictionary it came from.
        /// </summary>
        private void AddStatusTextRow(string status, Dictionary<string, string> statusText)
        {
            DockPanel row = new DockPanel();
            row.Children.Add(new Label { Content = status, Width = 160 });
            // Both callers pass keys taken from statusText itself, so this lookup always finds the
            // status.
            TextBox text = new TextBox { Text = statusText[status] };
            text.TextChanged += (s, e) =>
            {
                statusText[status] = text.Text;
                // A status shown in the study list that also exists for orders is written to both
                // copies, so for example editing a shared status changes it for both studies and
                // orders.
                if (statusText == m_StatusText_Study && m_StatusText_Order.ContainsKey(status))
                    m_StatusText_Order[status] = text.Text;
            };
            row.Children.Add(text);
            StatusTextPanel.Children.Add(row);
        }

        /// <summary>
        /// One radio button per modality for the primary modality and one check box per modality
        /// for the modalities relevant to it; each primary keeps its list in
        /// m_primaryModalityToRelevantPriors.
        /// </summary>
        private void InitializeRadioButtonsForPrimaryPriors()
        {
            // Builds one radio button and one check box per entry in MODALITYLIST, in that list's
            // order. Every primary starts with an empty list until SetPriors fills it.
            foreach (string modality in Settings.settings.MODALITYLIST)
            {
                // The shared group name makes the primary buttons mutually exclusive, so at most
                // one is checked.
                RadioButton primary = new RadioButton { Content = modality, GroupName = "PrimaryPriors", Margin = new Thickness(2) };
                // Choosing a primary redraws the relevant boxes from that primary's list.
                primary.Checked += (s, e) => ShowRelevantPriors();
                PrimaryPriorsPanel.Children.Add(primary);
                m_primaryModalityToRelevantPriors.Add(primary, new List<string>());

                CheckBox relevant = new CheckBox { Content = modality, Margin = new Thickness(2) };
                relevant.Checked += RelevantPriors_Changed;
                relevant.Unchecked += RelevantPriors_Changed;
                RelevantPriorsPanel.Children.Add(relevant);
            }
        }

        /// <summary>
        /// Finds the checked primary and sets every relevant box from its list. With no primary
        /// checked, all boxes are unticked and disabled.
        /// </summary>
        private void ShowRelevantPriors()
        {
            RadioButton primary = m_primaryModalityToRelevantPriors.Keys.FirstOrDefault(rb => rb.IsChecked == true);
            m_bLoadingPriors = true;
            // The cast assumes the panel holds only the check boxes added by
            // InitializeRadioButtonsForPrimaryPriors.
            foreach (CheckBox relevant in RelevantPriorsPanel.Children)
            {
                relevant.IsEnabled = primary != null;
                relevant.IsChecked = primary != null && m_primaryModalityToRelevantPriors[primary].Contains((string)relevant.Content);
            }
            m_bLoadingPriors = false;
        }

        /// <summary>
        /// Replaces the checked primary's list with the names of all ticked boxes, so one change
        /// rewrites the whole list.
        /// </summary>
        private void RelevantPriors_Changed(object sender, RoutedEventArgs e)
        {
            RadioButton primary = m_primaryModalityToRelevantPriors.Keys.FirstOrDefault(rb => rb.IsChecked == true);
            if (m_bLoadingPriors || primary == null)
                return;
            m_primaryModalityToRelevantPriors[primary] = RelevantPriorsPanel.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Content).ToList();
        }

        /// <summary>
        /// The primary modality bit to the bits of its relevant modalities; primaries without
        /// relevant modalities are left out.
        /// </summary>
        private Dictionary<ulong, ulong> ConvertUIMapsToPriorsCompatible()
        {
            Dictionary<ulong, ulong> map = new Dictionary<ulong, ulong>();
            foreach (KeyValuePair<RadioButton, List<string>> primary in m_primaryModalityToRelevantPriors)
            {
                ulong relevant = 0;
                foreach (string modality in primary.Value)
                    relevant |= JalmetixQRC_Patients.GetModalityValueFromString(modality);
                if (relevant != 0)
                    map[JalmetixQRC_Patients.GetModalityValueFromString((string)primary.Key.Content)] = relevant;
            }
            return map;
        }

        /// <summary>
        /// Reloads the priors controls on every call, so ticks that were not yet saved are replaced
        /// by PriorsSetting's stored map.
        /// </summary>
        private void SetPriors()
        {
            priors = PCLayoutINI.PriorsSetting.Instance;

            textPriorNumber.Text = priors.PriorNumber;
            chkMatchBodyPart.IsChecked = priors.isBodyPart;
            chkMatchDesc.IsChecked = priors.isMatchDesc;
            chkExamCode.IsChecked = priors.isExamCode;
            chkDisplayPriorList.IsChecked = priors.isDisplayPriorList;
            chkNotNewer.IsChecked = priors.NotNewerStudy;
            chkMatchMod.IsChecked = priors.isMatchMod;
            chkprefetch.IsChecked = priors.isPrefetch;
            textPrefetchNum.Text = priors.PrefetchStudyNum;

            // The keys are copied first, so assigning new lists does not disturb an enumeration of
            // the dictionary being changed.
            foreach (RadioButton primary in m_primaryModalityToRelevantPriors.Keys.ToList())
            {
                ulong relevant;
                // A primary with no entry in PrimaryAndRelevant gets an empty list; otherwise its
                // stored bits are turned back into modality names.
                m_primaryModalityToRelevantPriors[primary] = priors.PrimaryAndRelevant.TryGetValue(JalmetixQRC_Patients.GetModalityValueFromString((string)primary.Content), out relevant)
                    ? JalmetixQRC_Patients.GetModalityListFromValue(relevant) : new List<string>();
            }
            // Refreshes the boxes for whichever primary is checked; on the first visit none is
            // checked, so they stay disabled.
            ShowRelevantPriors();
        }

        /// <summary>
        /// The server list is read once; later visits keep what the tab shows.
        /// </summary>
        private void SetDicomRetrieve()
        {
            // A later visit returns here, keeping any changes the tab holds.
            if (m_DICOMcollection != null)
                return;
            m_DICOMcollection = PCLayoutINI.SettingsFromPCLayOutiniFile.GetDICOMSettingCollection(m_INIpath);
            m_DICOMkeyList.Clear();
            foreach (string key in m_DICOMcollection.Keys)
                m_DICOMkeyList.Add(key);
            ListViewDicom.ItemsSource = m_DICOMkeyList;
            // Selects the stored current server by name; a name that is not in the list leaves
            // nothing selected.
            ListViewDicom.SelectedItem = ReadWriteINIfile.ReadString("Power List", "Current DICOM Server Name", m_INIpath);
            chkHideDicomYearBack.IsChecked = PCLayoutINI.SettingsFromPCLayOutiniFile.HideDICOMYearBack(m_INIpath);
            // The DICOM prior count comes from PriorsSetting, not from the DICOM server
            // collection.
            textDicomPriorNumber.Text = PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber;
        }

        private void SetStudyExport()
        {
            // Loaded once, like the DICOM list.
            if (m_StudyExport != null)
                return;
            m_StudyExport = PCLayoutINI.SettingsFromPCLayOutiniFile.GetStudyExportCollection(m_INIpath);
            m_keyList.Clear();
            foreach (string key in m_StudyExport.Keys)
                m_keyList.Add(key);
            ListViewExport.ItemsSource = m_keyList;
            // Relies on general, which setGeneral assigned when the window loaded.
            cbLocalPush.IsChecked = general.useLocalPush;
        }

        /// <summary>
        /// The follow-up titles in order, and one more box for a new title.
        /// </summary>
        private void SetFollowupTitle()
        {
            if (m_followup != null)
                return;
            m_followup = new Dictionary<int, string>(StudyGridFollowUp.Instance.followup);
            FollowupPanel.Children.Clear();
            for (int i = 0; i <= m_followup.Count; i++)
            {
                // Copied so each handler captures its own index; the loop variable would otherwise
                // be shared by every handler.
                int key = i;
                TextBox title = new TextBox { Text = m_followup.ContainsKey(key) ? m_followup[key] : string.Empty, Margin = new Thickness(2) };
                title.TextChanged += (s, e) => m_followup[key] = title.Text;
                FollowupPanel.Children.Add(title);
            }
            chkHighlightCritical.IsChecked = StudyGridFollowUp.Instance.bHightlight;
        }

        /// <summary>
        /// Reloads the report controls from the Report singleton each time the reporting tab opens.
        /// </summary>
        private void SetReport()
        {
            PCLayoutINI.Report report = PCLayoutINI.Report.Instance;
            rbPhilips.IsChecked = report.bPhilipSpeechMic;
            rbToggleTalk.IsChecked = report.bPushRecord;
            chkPhyName.IsChecked = report.bPhyName;
            textPhyName.Text = report.PhysicianName;
            chkPrefix.IsChecked = report.bPrefix;
            textPrefix.Text = report.Prefix;
            chkDictateName.IsChecked = report.bDictateName;
            chkTranscribeName.IsChecked = report.bTranscribName;
            chkTimeStamp.IsChecked = report.bTimeStamp;
            chkSimpleTimeStamp.IsChecked = report.bSimpleTimeStamp;
            chkNPI.IsChecked = report.NPI;
            chkCopyDx.IsChecked = report.bCopyDx;
            chkRefer.IsChecked = report.bRefPhy;
            chkNotes.IsChecked = report.bNotes;
            textNotes.Text = report.sNotes;
            chkStdDesc.IsChecked = report.bStudyDesc;
            textStudyDesc.Text = report.sStudyDesc;
            chkReportDiagCode.IsChecked = report.bDiagCode;
            rbOrderDiagCode.IsChecked = report.bDiagCodeOrder;
            rbUsrProfileDiagCode.IsChecked = report.bDiagCodeUserProfile;
            chkInstName.IsChecked = report.bInstitute;
            textInstitution.Text = report.sInstitute;
            rdTXT.IsChecked = report.bTXT;
            chkTemplate.IsChecked = report.btemplate;
            chkworklist.IsChecked = report.bStudyListOpen;
            chkSplitScreen.IsChecked = report.bSplitScreen;
            chkSELF.IsChecked = report.bSelfreport;
            chkDIC.IsChecked = report.bDictation;
            chkSRI.IsChecked = report.bSRI;
            chkaddendumn.IsChecked = report.bExplicitSRIAddendumn;
            chkReportFollowup.IsChecked = report.bFollowup;
            chkReportReason.IsChecked = report.bReason;
            chkReportBank.IsChecked = report.bReportBank;
            chkReportPanelClose.IsChecked = report.bCloseReportPanel;
            // Only "0", "1" and "2" tick a voice-recognition option; any other stored value leaves
            // all three unticked.
            rbVRNone.IsChecked = report.SaveVRstatus == "0";
            rbVRreportCreate.IsChecked = report.SaveVRstatus == "1";
            rbVRRead.IsChecked = report.SaveVRstatus == "2";
            chkDeleteVR.IsChecked = report.bDeleteVR;
            xamColorReport.SelectedColor = report.rptBKColor;
            // Without Dragon installed the stored choice is the global one (see SaveSettingsInINIFile).
            chkDNS.IsChecked = report.bDNS;
            // The box still shows the stored choice but cannot be changed when CheckInstalledApp
            // reports the app missing.
            chkDNS.IsEnabled = Functions.CheckInstalledApp("Dragon");
            chkDM1.IsChecked = report.bDM1;
            chkCloseViewer.IsChecked = report.bCloseViewer;
            chkShowImageViewer.IsChecked = report.bShowImageViewer;
            chkMostRecentPrior.IsChecked = report.bMostRecentPrior;
            chkWarnXYZUnread.IsChecked = report.bWarnXYZUnread;
            chkReportInsights.IsChecked = report.bReportInsightsReview;
            txtReportInsightsKeyword.Text = report.reportInsighstKeyword;
            // A column count outside 1 to 3 leaves all three column options unticked.
            rbICol1.IsChecked = Settings.settings.EmbeddedImagesColumns == 1;
            rbICol2.IsChecked = Settings.settings.EmbeddedImagesColumns == 2;
            rbICol3.IsChecked = Settings.settings.EmbeddedImagesColumns == 3;
        }

        /// <summary>
        /// Assigning Dictation lets SaveTag and SaveSettingsInINIFile save the dictation and
        /// report keys, which the reporting tab has now loaded.
        /// </summary>
        private void SetDictation()
        {
            // From here on, Dictation is no longer null.
            Dictation = PCLayoutINI.Dictation.Instance;
            comboDictStatus.ItemsSource = StatusDescription.Instance.AllStatusList;
            // The status combos list every status from StatusDescription and show the stored
            // status as text.
            comboDictStatus.Text = Dictation.sDictStatus;
            comboFinalDictStatus.ItemsSource = StatusDescription.Instance.AllStatusList;
            comboFinalDictStatus.Text = Dictation.sFinalDicStatus;
            chkForceDictFollowUp.IsChecked = Dictation.bForceDictationFollowUp;
            chkDisablePrelimDict.IsChecked = Dictation.bDisablePrelimDictOption;
            chkUpdateDictStatusFollowUp.IsChecked = Dictation.bUpdateDictStatusInFollowUp;
            chkDicWinApp.IsChecked = Dictation.bDicWinApp;
            textAccessionIP.Text = Dictation.IPAddToSendAccessionNum;
            textAccessionPort.Text = Dictation.PortToSendAccessionNum;
        }

        #endregion Private Methods
    }
}
