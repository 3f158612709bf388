/*
 * Shows one study, built from a passed DataRow, in an editable window and saves the user's edits
 * back. The constructors set up the window, the date format and the unit labels. On Loaded, a
 * working StudyRecord is built from the row and bound to the layout, and a deep copy is kept as
 * the baseline. Loaded also arranges the notes, dose and referring controls and adds the study key
 * to the shared locking list. save() copies the unbound values into the working record, compares
 * it with the baseline to decide which tables change, and calls PatientStudyAcct.UpdateTables; it
 * then updates any reconciled order, audits the change and makes the saved record the new
 * baseline. lockStudyBeforeThread and unLockStudyAfterThread must be called as a pair around
 * background work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using SyroTec.Utils;
using System.Globalization;
using System.ComponentModel;
using MelbeMex.OrderCentric;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using MelbeMex.User_Control;
using SyroTec;
using System.Windows.Interop;
using SyroTec.Common;
using SyroTec.Settings;
using Infragistics.Windows.Controls;
using MelbeMex.AppClass;
using System.Data;
using System.Windows.Forms;

using static System.Diagnostics.Debug;
using SP = SyroTec.Settings.settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmViewUpdate.xaml
    /// </summary>
    public partial class frmViewUpdate : System.Windows.Window
    {
        /// <summary>
        /// Baseline deep copy of the study as loaded or last saved. save() compares the working
        /// copy against it, and it is replaced only after a successful save.
        /// </summary>
        private StudyRecord m_ViewUpdate;
        /// <summary>
        /// Working copy that becomes LayoutRoot's DataContext, so bound edits land here directly.
        /// </summary>
        private StudyRecord ViewUpdate;
        /// <summary>
        /// Replaced with a fresh empty record each time navOrders_MouseDown switches the
        /// association target list.
        /// </summary>
        private StudyRecord splitStudy;
        private DataRecord m_ReferRecord;
        private DataRecord m_HighlightRecord;
        private ReferringRecord referRecord;
        private ReferringRecord ori_referRecord;
        private SelectedRecordCollection m_RecordCollection;
        private DataView m_ReferDV;
        private DataView m_SeriesDV;
        private DataView m_StudyLink;
        private DataView m_OrderLink;
        private string[] m_selReadings;
        private bool m_ReferMDExist;
        private bool m_OrderRec;
        private bool m_OrderRecUID;
        private bool m_ReferOK;
        private bool m_OrderRecOwner;
        /// <summary>
        /// Saved by lockStudyBeforeThread and restored by unLockStudyAfterThread, so a background
        /// run leaves it as it found it.
        /// </summary>
        private bool m_IsUnlocked;
        private bool m_bLiteMode;
        private bool m_isOrderStatusOnly;
        private System.Windows.Controls.Label m_ClickedReadingLabel;
        private int m_totalSeriesNumber;
        /// <summary>
        /// Clamped in Loaded to the range 0 to the Source length; for example, a prefix of 5 on the
        /// source "AB" becomes 2.
        /// </summary>
        private int m_SourceLockNumber;
        private ReferEnum SelectReferring;
        /// <summary>
        /// Keys 1 to 5, one per referring slot, filled in Loaded from ReferID split on '|'.
        /// </summary>
        private Dictionary<int, string> referDic;
        private bool IsClosed;
        private bool isDoubleClicked;
        private bool IsWebLinkEnabled;
        private bool IsUploadLinkEnabled;
        private string _currentStatusErr;
        /// <summary>
        /// Raised with the working record after a save that wrote something, so the caller can
        /// refresh its study list.
        /// </summary>
        public Action<StudyClass> GridWithConstFilterEvent;
        private string m_orderOwner;
        private System.Data.DataRow m_RecordRow;
        /// <summary>
        /// When true, save() copies Refer2MD into OrderPhysician; it is cleared after a successful
        /// save.
        /// </summary>
        private bool m_ReferMD2Changed;
        private activeNavigationLabel currentNavLabel;
        private bool changeNPI;
        private int selectionCount;
        private bool OrderLinkedStudyAndMerge;
        /// <summary>
        /// Change flags set by save(); bpatient is passed by ref, so UpdateTables may change it
        /// before it is used for the audit.
        /// </summary>
        private bool bpatient;
        private bool bstudy;
        private bool bacct;
        private bool bImage;
        /// <summary>
        /// Baseline referring name, used by save() to restore a blanked name and to detect a
        /// referring account change.
        /// </summary>
        private string m_referringMD = "";
        private string m_owner = "";
        private string m_oriModality = "";
        private string m_OriReason = "";
        private string m_OrderNumber = "";
        private string m_OrderAcc = "";
        /// <summary>
        /// Baseline notes (Note2 public, Note1 private); a difference from either marks the study
        /// as changed in save().
        /// </summary>
        private string m_gPublic = "";
        private string m_gPrivate = "";
        private Dictionary<string, string> m_JPEGObj = new Dictionary<string, string>();
        private string m_INIpath = "";
        /// <summary>
        /// Captures the synchronization context of the thread that runs the field initializers,
        /// which is the thread constructing the window.
        /// </summary>
        private TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        /// <summary>
        /// Result of the last UpdateTables call; save() stops before the order, audit and baseline
        /// steps when it is false.
        /// </summary>
        private bool isSuccessful = true;

        /// <summary>
        /// Chained by the DataRow constructor, so all of this runs before m_RecordRow is set.
        /// </summary>
        public frmViewUpdate()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            this.Loaded += new RoutedEventHandler(frmViewUpdate_Loaded);
            // Four resource lines joined with newlines; save() shows this text when a reconciled
            // order's linked study is no longer unread.
            _currentStatusErr = Functions.GetString("resMergeErrLine1") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine2") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine3") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine4");

            // Starts on the View tab, matching the border set at the end of Loaded.
            currentNavLabel = activeNavigationLabel.View;
            btnHelp.Visibility = settings.IsHelpSupported ? Visibility.Visible : Visibility.Collapsed;

            // In case, the user chooses a date format other than MM/dd/yyyy for the workstation
            string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // The display format is the configured date mask, a space, then the time mask (12 or
            // 24 hour per IsMilitary); the edit mask keeps the same date-then-time order.
            this.StudyDate.Format = Functions.GetDateFormatMask(settings.DateFormatIndex) + " " + Functions.GetTimeFormatMask(settings.TimeFormatIndex, settings.IsMilitary);
            this.StudyDate.Mask = "{date} {time}";
        }

        /// <summary>
        /// m_RecordRow is only read in Loaded, so it must be set here before the window is shown.
        /// </summary>
        public frmViewUpdate(System.Data.DataRow passedRecord)
            : this()
        {
            m_RecordRow = passedRecord;

            // A UnitFormatIndex of 0 selects the SI height and weight labels; any other value
            // selects the imperial ones.
            if (settings.UnitFormatIndex == 0)
            {
                labelHeight.Content = Functions.GetString("resHeightSI");
                labelWeight.Content = Functions.GetString("resWeightSI");
            }
            else
            {
                labelHeight.Content = Functions.GetString("resHeightIM");
                labelWeight.Content = Functions.GetString("resWeightIM");
            }
        }

        /// <summary>
        /// Lets a left press anywhere unhandled drag the window; any exception, such as DragMove's
        /// when the button is no longer down, is ignored.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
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

        /// <summary>
        /// Setup runs in a fixed order: the working record is built, its priority trimmed, and only
        /// then cloned, so baseline and copy agree before binding. Any exception is logged and the
        /// remaining setup steps are skipped.
        /// </summary>
        void frmViewUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the "INIpath" from the path of pcoic2.ini
                m_INIpath = settings.INIPath + "PCLayout.ini";
                // Reads the Power List section of PCLayout.ini; only the value "1" enables
                // order-status-only mode.
                m_isOrderStatusOnly = ReadWriteINIfile.ReadString("Power List", "Order Status Only", m_INIpath) == "1";

                // Confidential notes stay visible only when the layout setting is on and the QRC
                // DLL exposes the named method.
                if (!(PCLayoutINI.GeneralSetting.Instance.showConfNotes && Functions.QRC_DLL_Has_Method("pqr_PutGetConfidentialNotes")))
                {
                    this.txtConfNotes.Visibility = Visibility.Collapsed;
                    this.lblConfNotes.Visibility = Visibility.Collapsed;
                    this.btnUpdateConfNotes.Visibility = Visibility.Collapsed;
                }

                bool isPrivateNotes = Functions.IsSupportPrivateNotes();
                // True for any user without full rights.
                bool isOwnerORemployer = !Common.isFullRights();
                // Without private-note support, only the private box is shown, labelled Notes.
                // With support, users without full rights see only the public box, labelled Notes.
                // Full-rights users keep the layout from the XAML.
                if (!isPrivateNotes)
                {
                    this.txtPublicNotes.Visibility = Visibility.Collapsed;
                    this.txtPublicNotes.MaxLength = 2048;
                    this.txtPrivateNotes.Visibility = Visibility.Visible;
                    this.lblPrivateNotes.Visibility = Visibility.Visible;
                    this.lblpublicNotes.Visibility = Visibility.Collapsed;
                    this.lblPrivateNotes.Content = "Notes";
                    this.txtPrivateNotes.MaxLength = 2048;
                }
                else
                {
                    if (isOwnerORemployer)
                    {
                        this.txtPublicNotes.Visibility = Visibility.Visible;
                        this.txtPublicNotes.MaxLength = 2048;
                        this.txtPrivateNotes.Visibility = Visibility.Collapsed;
                        this.lblPrivateNotes.Visibility = Visibility.Collapsed;
                        this.lblpublicNotes.Visibility = Visibility.Visible;
                        this.lblpublicNotes.Content = "Notes";
                        this.txtPrivateNotes.MaxLength = 2048;
                    }
                }

                // Screens taller than 1000 px get a fixed height of 900. Smaller screens get 95%
                // of the height, and the note boxes scale at 61.75 per 768 px; for example, 768
                // gives 61.75 and 1000 gives about 80.4.
                if (SystemParameters.PrimaryScreenHeight > 1000)
                    this.Height = 900;
                else
                {
                    this.Height = 0.95 * SystemParameters.PrimaryScreenHeight;
                    this.txtPublicNotes.Height = 61.75 * SystemParameters.PrimaryScreenHeight / 768;
                    this.txtPrivateNotes.Height = 61.75 * SystemParameters.PrimaryScreenHeight / 768;
                }
                // In private-only mode, the visible box is doubled in height and spans two grid
                // rows.
                if (!isPrivateNotes)
                {
                    this.txtPrivateNotes.Height = this.txtPrivateNotes.Height * 2;
                    this.txtPrivateNotes.SetValue(Grid.RowSpanProperty, 2);
                }

                // The dropdown list for Modalities
                this.comboModality.ItemsSource = settings.MODALITYLIST;

                // The dropdown list for Sex
                this.comboSex.ItemsSource = settings.SEXLIST_NOALL;

                // The dropdown list for Priority
                List<String> list = PatientStudyModel.GetPriorityList();
                this.comboPriority.ItemsSource = list;

                // The dropdown list for Status
                StudyGridStatus gridstatus = new StudyGridStatus();
                comboStatus.ItemsSource = gridstatus.StatusListIncludeBlank_Study;
                comboFollowUp.ItemsSource = StudyGridFollowUp.Instance.followup_NoBlank; ;

                // Construct the "local" class "ViewUpdate"
                ViewUpdate = new StudyRecord(m_RecordRow);

                // Without modality support, the multi-select modality combo and its label are
                // hidden; otherwise the combo is filled with the study's selected modalities.
                if (!settings.IsSupportModalities)
                {
                    lblModalities.Visibility = Visibility.Collapsed;
                    ComboModalities.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SetUpComboModalities(ViewUpdate.Modalities);
                }

                // In case, Priority exists in the format of Priority (number Hr or number Min)
                string priorityTmp = ViewUpdate.Priority;
                // A priority such as "Stat (2 Hr)" is cut at the first '(' and trimmed to "Stat",
                // so it matches an entry in the priority list.
                if (priorityTmp.Contains("Hr") || priorityTmp.Contains("Min"))
                {
                    ViewUpdate.Priority = priorityTmp.Substring(0, priorityTmp.IndexOf("(")).Trim();
                }

                // Store a deepcoy of ViewUpdate
                m_ViewUpdate = Functions.DeepClone<StudyRecord>(ViewUpdate);

                //StudyDate and DOB involves the conversion between DateTime & String, so it can not defined the binding in xaml.
                StudyDate.Value = ViewUpdate.StudyDateTime;

                // DateTime.MinValue marks "no date" and clears the picker; save() maps an empty
                // picker back to MinValue.
                if (ViewUpdate.BirthDate != DateTime.MinValue) // In the format of "MM/dd/yyyy"
                    DOB.SelectedDate = ViewUpdate.BirthDate;
                else
                    DOB.Text = string.Empty;

                if (ViewUpdate.FollowupDateTime != DateTime.MinValue) // In the format of "MM/dd/yyyy"
                    Followupdate.SelectedDate = ViewUpdate.FollowupDateTime;
                else
                    Followupdate.Text = string.Empty;

                // Binding happens after the clone, so edits reach only the working copy and never
                // the baseline.
                this.LayoutRoot.DataContext = ViewUpdate;

                // Add the current studyKey into the global & shared locking list to avoid multiple copies of study be opened
                settings.LockingStudy.Add(m_ViewUpdate.StudyKey);


                // Dose
                if (settings.IsSupportDose) // Only appear if Dose license is supported
                {
                    // The dose field appears only for these modalities. The label reads DAP for
                    // CR, DX, RF and XA, DLP for CT, and MGD for MG.
                    List<string> supportList = new List<string>() { "CR", "DX", "RF", "CT", "MG", "XA" };
                    if (!supportList.Contains(m_ViewUpdate.Modality))
                    {
                        lblDose.Visibility = Visibility.Collapsed;
                        txtDose.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lblDose.Visibility = Visibility.Visible;
                        txtDose.Visibility = Visibility.Visible;

                        if ((m_ViewUpdate.Modality.Equals("CR")) || (m_ViewUpdate.Modality.Equals("DX")) || (m_ViewUpdate.Modality.Equals("RF") || (m_ViewUpdate.Modality.Equals("XA"))))
                        {
                            lblDose.Content = Functions.GetString("resDoseDAP");
                        }
                        else if (m_ViewUpdate.Modality.Equals("CT"))
                        {
                            lblDose.Content = Functions.GetString("resDoseDLP");
                        }
                        else if (m_ViewUpdate.Modality.Equals("MG"))
                        {
                            lblDose.Content = Functions.GetString("resDoseMGD");
                        }

                    }
                }
                else
                {
                    lblDose.Visibility = Visibility.Collapsed;
                    txtDose.Visibility = Visibility.Collapsed;
                }

                // Baseline referring name, owner, modality and reason, which save() compares
                // against and audits.
                m_referringMD = m_ViewUpdate.ReferMD;
                m_owner = m_ViewUpdate.Owner;

                m_oriModality = m_ViewUpdate.Modality;
                m_OriReason = m_ViewUpdate.Reason;



                // Caps the remarks text at 64 characters.
                txtRemarks.textArea.MaxLength = 64; // Or Notes

                numLinkHours.Mask = "9999";
                // Link hours are limited to 0 to 9999, validated as a 16-bit integer, which 9999
                // fits.
                numLinkHours.maskedText.ValueConstraint = new ValueConstraint { MinInclusive = 0, MaxInclusive = 9999, ValidateAsType = ValidateAsType.Integer16 };
                // Starts from the layout file's link-hours setting.
                numLinkHours.maskedText.Value = PCLayoutINI.GeneralSetting.Instance.NumHoursLink;

                numLinkHours.ValueChangedEvent += numLinkHours_ValueChanged;
                numLinkHours.Search += numLinkHours_RefreshData;

                txtSource.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtSource_PreviewKeyDown);

                // The readonly textarea in 'referring'
                comboRef2.textArea.IsReadOnly = true;
                // The other referring fields and the refer ID are read-only text; their
                // TextChanged handlers are wired just below.
                comboRef3.textArea.IsReadOnly = true;
                comboRef4.textArea.IsReadOnly = true;
                comboRef5.textArea.IsReadOnly = true;
                txtReferID.textArea.IsReadOnly = true;

                comboRef1.textArea.TextChanged += new TextChangedEventHandler(comboRef1_TextChanged);
                // The referring and ordering locks both start closed, with their combos disabled
                // and dimmed to half opacity.
                this.btnReferLock.IsChecked = false;
                this.comboRef1.IsEnabled = false;
                this.comboRef1.Opacity = 0.5;

                this.btnOrderingLock.IsChecked = false;
                this.comboRef2.IsEnabled = false;
                this.comboRef2.Opacity = 0.5;

                comboRef2.textArea.TextChanged += new TextChangedEventHandler(comboRef2_TextChanged);
                comboRef3.textArea.TextChanged += new TextChangedEventHandler(comboRef3_TextChanged);
                comboRef4.textArea.TextChanged += new TextChangedEventHandler(comboRef4_TextChanged);
                comboRef5.textArea.TextChanged += new TextChangedEventHandler(comboRef5_TextChanged);
                txtReferID.textArea.TextChanged += new TextChangedEventHandler(txtReferID_TextChanged);

                // ReferID
                referDic = new Dictionary<int, string>();
                // For example, "A|B" fills slot 1 with A and slot 2 with B and leaves 3 to 5
                // empty. More than five parts add keys beyond 5 through the indexer.
                string[] tmpReferID = ViewUpdate.ReferID.Split(new Char[] { '|' });
                for (int i = 1; i <= 5; i++)
                    referDic.Add(i, "");
                for (int j = 0; j < tmpReferID.Count(); j++)
                    referDic[j + 1] = tmpReferID[j];

                //Notes
                this.m_gPublic = ViewUpdate.Note2;
                this.m_gPrivate = ViewUpdate.Note1;

                // If both REF2 reading MD and ORDERING PHYSICIAN are blank, get the requesting dr. from associated order 
                if (string.IsNullOrEmpty(ViewUpdate.OrderPhysician) && string.IsNullOrEmpty(ViewUpdate.Refer2MD) && !string.IsNullOrEmpty(ViewUpdate.LinkedOrders))
                {
                    int cnt = 1;
                    // Looks up orders by accession number equal to LinkedOrders, doubling single
                    // quotes. The first order's requesting physician fills both blank fields.
                    BindingList<Order> orders = OrdersData.GetOrders("AccessionNumber = '" + ViewUpdate.LinkedOrders.Replace("'", "''") + "'", null, ref cnt);
                    if (orders != null && orders.Count > 0)
                    {
                        ViewUpdate.Refer2MD = orders[0].RequestingPhysician;
                        ViewUpdate.OrderPhysician = orders[0].RequestingPhysician;
                    }
                }


                // The source prefix length is fetched only when the QRC handle is valid; otherwise
                // the field keeps its default of 0.
                if (SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10)) // Get the Prefix
                    m_SourceLockNumber = SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_GetProtectedSourcePrefix(settings.Hhandle.GetHandle, m_owner);
                // Clamps the prefix to a range of 0 to the Source length; a negative result
                // becomes 0.
                if (m_SourceLockNumber < 0)
                    m_SourceLockNumber = 0;
                else if (m_ViewUpdate.Source.Length < m_SourceLockNumber)
                    m_SourceLockNumber = m_ViewUpdate.Source.Length;

                // The assignment both stores the flag and tests it. If upload link is also
                // enabled, its margin of 255 replaces this 155.
                if (IsWebLinkEnabled = Common.isWeblinkRights() && allowWeblinkLicense())
                {
                    btnWebLink.Visibility = Visibility.Visible;
                    lblprogress.Margin = new Thickness(155, 0, 0, 0);
                }

                if (IsUploadLinkEnabled = Common.isUploadlinkRights() && allowUploadLink())
                {
                    btnUploadLink.Visibility = Visibility.Visible;
                    lblprogress.Margin = new Thickness(255, 0, 0, 0);
                }
                // Runs after every control above is configured.
                CheckRightsAndLockStudy();
                // The bottom border marks View as the active tab.
                BorderNavViewUpdate.BorderThickness = new Thickness(0, 0, 0, 5);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("frmViewUpdate_Loaded Error", ex);
            }
        }

        /// <summary>
        /// Web link needs the ExamWebLink server setting and both license bits: bit 0 of
        /// LicensePack1 and bit 2 of LicensePack2.
        /// </summary>
        private bool allowWeblinkLicense()
        {
            if (SyroTec.Common.Functions.ServerSetting("ExamWebLink"))
            {
                extendedAcctAccount user = new extendedAcctAccount(settings.UserName);

                if (Common.IsBitSet(user.LicensePack1, 0) && Common.IsBitSet(user.LicensePack2, 2)) // both 4.3 and this case have to be true in order to use W/L
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike web link, upload link depends only on the ExamUploadLink server setting.
        /// </summary>
        private bool allowUploadLink()
        {
            return SyroTec.Common.Functions.ServerSetting("ExamUploadLink");
        }

        /// <summary>
        /// A null or empty selection string is passed as "", so the combo shows the full modality
        /// list with nothing selected.
        /// </summary>
        private void SetUpComboModalities(string modalities)
        {
            ObservableNodeList modlist;
            if (!string.IsNullOrEmpty(modalities))
            {
                modlist = (ObservableNodeList)ConvertListToNodeList.ConvertToObservableNodeList(SP.MODALITYLIST,
                                modalities);
            }
            else
            {
                modlist = (ObservableNodeList)ConvertListToNodeList.ConvertToObservableNodeList(SP.MODALITYLIST,
                                "");
            }

            ComboModalities.ItemsSource = modlist;

        }

        private const char TILDE = '~';

        /// <summary>
        /// Values 1 to 5 line up with the referDic keys.
        /// </summary>
        private enum ReferEnum
        {
            refer1 = 1,
            refer2 = 2,
            refer3 = 3,
            refer4 = 4,
            refer5 = 5
        }

        /// <summary>
        /// Result of VerifyRefer: success, or the first check that failed.
        /// </summary>
        public enum ReferringPhysError
        {
            success,
            accountid,
            name,
            owner,
            password,
            email,
            npi,
            dupaccountid,
            dupnpi
        }

        private enum activeNavigationLabel
        {
            View,
            Order,
            Series,
            Audit,
            Link,
            Delete
        }

        /// <summary>
        /// Holds each element's IsEnabled from before the lock; null means no lock is outstanding.
        /// </summary>
        private Dictionary<UIElement, bool> m_EnabledBeforeThread;
        private bool m_UnlockedBeforeThread;

        /// <summary>
        /// Shows the dialog modally over this window, then brings this window back to the front.
        /// </summary>
        private void ShowThenBringForward(Window dialog)
        {
            // An owner already set by the caller is kept.
            if (dialog.Owner == null)
                dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
            BringForward();
        }

        /// <summary>
        /// Switching Topmost on and off raises the window above others without leaving it topmost.
        /// </summary>
        private void BringForward()
        {
            this.Topmost = true;
            this.Topmost = false;
            this.Activate();
        }

        /// <summary>
        /// Locks every control (LockStudy full lock) while the background association runs; the
        /// states from before are kept for unLockStudyAfterThread.
        /// </summary>
        private void lockStudyBeforeThread()
        {
            // Every control the background run must not touch.
            UIElement[] elements = { gridInfo, gridRemarks, txtOrders, lblorder, btnAddSeries, btnSelectAllSeries, btnDeleteSeries, btnAssociateStudy, btnLinkStudy,
                                     navDelete, btnReset, navAudit, navLink, navOrderRec, navSeries, btnSave, btnSaveClose };
            m_EnabledBeforeThread = elements.ToDictionary(el => el, el => el.IsEnabled);
            m_UnlockedBeforeThread = m_IsUnlocked;
            // The snapshot is taken before LockStudy(true), so it holds the states from before the
            // lock.
            LockStudy(true);
        }

        /// <summary>
        /// Does nothing without a snapshot. It clears the snapshot after restoring, so a second
        /// call is also a no-op.
        /// </summary>
        private void unLockStudyAfterThread()
        {
            if (m_EnabledBeforeThread == null)
                return;
            foreach (KeyValuePair<UIElement, bool> state in m_EnabledBeforeThread)
                state.Key.IsEnabled = state.Value;
            m_IsUnlocked = m_UnlockedBeforeThread;
            m_EnabledBeforeThread = null;
        }

        /// <summary>
        /// Loads the study grid of the series tab: the owner's studies from the given number of days
        /// around this study's date on (negative: before it), this study left out.
        /// </summary>
        private void ResetStudyDataSource(int days)
        {
            // Grid columns (the names the series tab reads) and the patient / study columns they come from.
            string[] cols = { "InstanceUID", "Modality", "MRN", "LastName", "FirstName", "MiddleInitial", "Sex", "AccessionNumber", "Birthdate", "ProcedureDesc",
                              "StudyID", "ReferringPhysician", "StudyDate", "WeightKg", "HeightCM", "Reason", "Priority", "Diagnosis", "Location", "Owner" };
            // Parallel to cols by index: row[i] fills column i, so row[0] is InstanceUID and
            // row[12] is StudyDate.
            string[] dbCols = { "study.InstanceUID", "study.Modality", "study.MRN", "patient.LastName", "patient.FirstName", "patient.MiddleInitial", "patient.Sex",
                                "study.AccessionNumber", "patient.Birthdate", "study.Description", "study.ExamCode", "study.ReferringPhysician", "study.StudyDate",
                                "patient.WeightKg", "patient.HeightCm", "study.ReasonForExam", "study.Priority", "study.Diagnosis", "study.Location", "study.Owner" };
            DataTable dt = new DataTable();
            foreach (string col in cols)
                dt.Columns.Add(col, col == "Birthdate" || col == "StudyDate" ? typeof(DateTime) : typeof(string));

            // Midnight of the study day shifted by days; for example, -30 gives 00:00:00 thirty
            // days before the study day.
            string from = m_ViewUpdate.StudyDateTime.Date.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss");
            // Joins patient to study by PatientKey, limits rows to this study's owner and study
            // dates at or after from, and sorts newest first.
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "patient", "study" }, "prdatabase", dbCols, new string[] { "patient.PatientKey", "study.Owner" },
                new string[] { "study.PatientKey", SQL.SqlValue(m_ViewUpdate.Owner) }, "ORDER BY study.StudyDate DESC", "", SQL.Clause("study.StudyDate >= {0}", from));
            if (rows != null)
            {
                foreach (List<string> row in rows)
                {
                    DateTime studyDate;
                    // Skips this study itself and any row whose study date does not parse.
                    if (row[0].Trim() == m_ViewUpdate.UID || !DateTime.TryParse(row[12], out studyDate))
                        continue;
                    DataRow dr = dt.NewRow();
                    for (int i = 0; i < cols.Length; i++)
                    {
                        if (dt.Columns[i].DataType == typeof(DateTime))
                        {
                            DateTime date;
                            // An unparsable birth date leaves the cell as DBNull rather than
                            // failing the row.
                            if (DateTime.TryParse(row[i], out date))
                                dr[i] = date;
                        }
                        else if (cols[i] == "Sex")
                            dr[i] = settings.GetSexLetter(row[i]);
                        else
                            dr[i] = cols[i] == "LastName" || cols[i] == "FirstName" || cols[i] == "ProcedureDesc" ? Functions.ConvertToUnicode(row[i]) : row[i];
                    }
                    dt.Rows.Add(dr);
                }
            }
            // No filter or sort is applied, so the grid keeps the query's newest-first order.
            xamDataGrid_Study.DataSource = new DataView(dt, "", "", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Series tab: the target list of an association shows the orders (navOrders) or the
        /// studies (navStudies) of the patient.
        /// </summary>
        private void navOrders_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // One handler serves both tabs, and the sender decides which grid and underline are
            // shown.
            bool showStudies = sender == navStudies;
            xamDataGrid_OrderList_Associate.Visibility = showStudies ? Visibility.Collapsed : Visibility.Visible;
            xamDataGrid_Study.Visibility = showStudies ? Visibility.Visible : Visibility.Collapsed;
            BorderOrders.BorderThickness = showStudies ? new Thickness(0) : new Thickness(0d, 0d, 0d, 2d);
            BorderStudies.BorderThickness = showStudies ? new Thickness(0d, 0d, 0d, 2d) : new Thickness(0);
            splitStudy = new StudyRecord();
        }

        /// <summary>
        /// Save and Save &amp; Close: writes what changed against the study as loaded (patient,
        /// study, referring account), re-points a reconciled order at this study, then refreshes
        /// the study list; IsClosed closes the window after a good save.
        /// </summary>
        private void save()
        {
            // Without a valid QRC handle, nothing is saved and no message is shown.
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                return;
            try
            {
                // The date pickers are not bound (see frmViewUpdate_Loaded).
                if (StudyDate.Value is DateTime)
                    ViewUpdate.SetStudyDateTime((DateTime)StudyDate.Value);
                ViewUpdate.BirthDate = DOB.SelectedDate ?? DateTime.MinValue;
                ViewUpdate.FollowupDateTime = Followupdate.SelectedDate ?? DateTime.MinValue;
                if (settings.IsSupportModalities && ComboModalities.ItemsSource is ObservableNodeList)
                    ViewUpdate.Modalities = string.Join("|", ((ObservableNodeList)ComboModalities.ItemsSource).Where(n => n.IsSelected).Select(n => n.Title));
                // Names cleared while their lock was closed are not saved as blanks.
                if (string.IsNullOrEmpty(ViewUpdate.ReferMD) && !ViewUpdate.allowReferMDBlanks)
                    ViewUpdate.ReferMD = m_referringMD;
                if (m_ReferMD2Changed)
                    ViewUpdate.OrderPhysician = ViewUpdate.Refer2MD;
                if (string.IsNullOrEmpty(ViewUpdate.OrderPhysician) && !ViewUpdate.allowOrderMDBlanks)
                    ViewUpdate.OrderPhysician = m_ViewUpdate.OrderPhysician;

                // Runs only when an order was reconciled to this study and its UID is to be moved
                // here.
                if (m_OrderRec && m_OrderRecUID)
                {
                    // The order already points at another stored study: only an unread one may be
                    // left behind by re-pointing the order at this study.
                    List<List<string>> linked = StudySeriesManagementOp.OrderHasLinkedStudy(ViewUpdate.UID, ViewUpdate.MRN);
                    OrderLinkedStudyAndMerge = linked != null;
                    // Column 0 of the first linked row is a status string. If that study is not
                    // unread, the merge error is shown and nothing is saved.
                    if (OrderLinkedStudyAndMerge && !JalmetixDataTrans.UnReadStatus(JalmetixDataTrans.GetStatusIdFromString(linked[0][0]), true))
                    {
                        ShowThenBringForward(new frmDialog(_currentStatusErr, "", false, false, false, "OK", "", ""));
                        return;
                    }
                    // The study keeps its own UID; the order is re-pointed below.
                    ViewUpdate.UID = m_ViewUpdate.UID;
                }

                // Each flag picks a table group for UpdateTables. A pending reconciliation or any
                // note change forces the study update.
                bpatient = ViewUpdate.PatientChanged(m_ViewUpdate);
                bstudy = m_OrderRec || ViewUpdate.StudyChanged(m_ViewUpdate) || ViewUpdate.Note1 != m_gPrivate || ViewUpdate.Note2 != m_gPublic;
                // The referring account is updated only when it has an account ID and its name or
                // contact details changed.
                bacct = !string.IsNullOrEmpty(ViewUpdate.refer1AcctID) && (ViewUpdate.ReferMD != m_referringMD || ViewUpdate.ReferrerContactChanged(m_ViewUpdate));
                // With nothing changed, Save & Close still closes the window.
                if (!bpatient && !bstudy && !bacct)
                {
                    if (IsClosed)
                        this.Close();
                    return;
                }

                bool useNewPatient;
                using (new WaitCursor())
                {
                    // Runs under a wait cursor; useNewPatient is received but not used below.
                    isSuccessful = PatientStudyAcct.UpdateTables(ViewUpdate, ref bpatient, bstudy, bacct, m_ViewUpdate, m_OrderRec, Dispatcher, this, out useNewPatient);
                }
                // On failure the baseline is left as it was, so a retry detects the same changes.
                if (!isSuccessful)
                    return;

                // A reconciled order is re-pointed to this study's UID when m_OrderRecUID is set,
                // and its status is always set to "4".
                if (m_OrderRec && !string.IsNullOrEmpty(m_OrderNumber))
                {
                    if (m_OrderRecUID)
                        OrderOp.UpdateOrderUID(m_OrderNumber, m_OrderAcc, m_ViewUpdate.UID, m_orderOwner, Dispatcher);
                    OrderOp.UpdateOrderStatus(m_OrderNumber, m_OrderAcc, "4", m_orderOwner, Dispatcher);
                }
                if (bpatient || bstudy)
                {
                    // For example, "Info Changed Modality CT>MR". Quotes and semicolons become
                    // spaces, and the text is cut to 49 characters for audit event 8.
                    string eventMsg = "Info Changed";
                    if (ViewUpdate.Modality != m_oriModality)
                        eventMsg += " Modality " + m_oriModality + ">" + ViewUpdate.Modality;
                    else if (ViewUpdate.Reason != m_OriReason)
                        eventMsg += " Reason";
                    eventMsg = eventMsg.Replace("\"", " ").Replace("'", " ").Replace(";", " ");
                    AppClass.Common.AuditEvent(8, m_ViewUpdate.UID, ViewUpdate.iStudyDate.ToString(), eventMsg.Length > 49 ? eventMsg.Substring(0, 49) : eventMsg, m_ViewUpdate.Owner);
                }

                // What was saved is the new starting point of the dialog.
                m_ViewUpdate = Functions.DeepClone<StudyRecord>(ViewUpdate);
                m_referringMD = m_ViewUpdate.ReferMD;
                m_oriModality = m_ViewUpdate.Modality;
                m_OriReason = m_ViewUpdate.Reason;
                m_gPublic = m_ViewUpdate.Note2;
                m_gPrivate = m_ViewUpdate.Note1;
                m_OrderRec = false;
                m_OrderRecUID = false;
                m_OrderRecOwner = false;
                m_ReferMD2Changed = false;

                // Listeners get the saved working record.
                if (GridWithConstFilterEvent != null)
                    GridWithConstFilterEvent(this.ViewUpdate);

                // Save & Close closes only on this success path; an early return leaves the window
                // open.
                if (IsClosed)
                    this.Close();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the window stays open with its edits.
                Logger.Instance.WriteException("frmViewUpdate save error", ex);
            }
        }
    }
}
