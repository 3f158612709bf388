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
using Infragistics.Windows.Helpers;
using pqr_Data;
using SyroTec;
using System.Windows.Interop;
using SyroTec.Common;
using SyroTec.Settings;
using MelbeMex.PatientCentric;
using Infragistics.Windows.Controls;
using MelbeMex.AppClass;
using MelbeMex.QuestionNaires;
using System.Data;
using System.Windows.Forms;
using SyroTec.Popup;
using Slicer.Dicom;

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
        /// Snapshot of the study as loaded, taken with Functions.DeepClone, so edits to the bound
        /// ViewUpdate copy can be compared against the starting values.
        /// </summary>
        private StudyRecord m_ViewUpdate;
        private StudyRecord ViewUpdate;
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
        private bool m_IsUnlocked;
        private bool m_bLiteMode;
        private bool m_isOrderStatusOnly;
        private System.Windows.Controls.Label m_ClickedReadingLabel;
        private int m_totalSeriesNumber;
        private int m_SourceLockNumber;
        private ReferEnum SelectReferring;
        private Dictionary<int, string> referDic;
        private bool IsClosed;
        private bool isDoubleClicked;
        private bool IsWebLinkEnabled;
        private bool IsUploadLinkEnabled;
        private string _currentStatusErr;
        public Action<StudyClass> GridWithConstFilterEvent;
        private string m_orderOwner;
        private System.Data.DataRow m_RecordRow;
        private bool m_ReferMD2Changed;
        private activeNavigationLabel currentNavLabel;
        private bool changeNPI;
        private int selectionCount;
        private bool OrderLinkedStudyAndMerge;
        private bool bpatient;
        private bool bstudy;
        private bool bacct;
        private bool bImage;
        private string m_referringMD = "";
        private string m_owner = "";
        private string m_oriModality = "";
        private string m_OriReason = "";
        private string m_OrderNumber = "";
        private string m_OrderAcc = "";
        private string m_gPublic = "";
        private string m_gPrivate = "";
        private Dictionary<string, string> m_JPEGObj = new Dictionary<string, string>();
        private string m_INIpath = "";
        /// <summary>
        /// Captured in a field initializer, so it uses the synchronization context of the thread
        /// that constructs the window; the window must be created on the UI thread.
        /// </summary>
        private TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        private bool isSuccessful = true;

        public frmViewUpdate()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            this.Loaded += new RoutedEventHandler(frmViewUpdate_Loaded);
            _currentStatusErr = Functions.GetString("resMergeErrLine1") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine2") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine3") + Environment.NewLine +
                                Functions.GetString("resMergeErrLine4");

            currentNavLabel = activeNavigationLabel.View;
            btnHelp.Visibility = settings.IsHelpSupported ? Visibility.Visible : Visibility.Collapsed;

            // In case, the user chooses a date format other than MM/dd/yyyy for the workstation
            string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            this.StudyDate.Format = Functions.GetDateFormatMask(settings.DateFormatIndex) + " " + Functions.GetTimeFormatMask(settings.TimeFormatIndex, settings.IsMilitary);
            this.StudyDate.Mask = "{date} {time}";
        }

        /// <summary>
        /// Only stores the row; the StudyRecord is built from it in frmViewUpdate_Loaded, so the
        /// row is read at load time.
        /// </summary>
        public frmViewUpdate(System.Data.DataRow passedRecord)
            : this()
        {
            m_RecordRow = passedRecord;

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
        /// DragMove throws unless the left button is down, so any exception from it is swallowed to
        /// keep a stray click from crashing the window.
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

        void frmViewUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the "INIpath" from the path of pcoic2.ini
                m_INIpath = settings.INIPath + "PCLayout.ini";
                // Only the exact value "1" turns this mode on; a missing key or any other value
                // leaves it off.
                m_isOrderStatusOnly = ReadWriteINIfile.ReadString("Power List", "Order Status Only", m_INIpath) == "1";

                if (!(PCLayoutINI.GeneralSetting.Instance.showConfNotes && Functions.QRC_DLL_Has_Method("pqr_PutGetConfidentialNotes")))
                {
                    this.txtConfNotes.Visibility = Visibility.Collapsed;
                    this.lblConfNotes.Visibility = Visibility.Collapsed;
                    this.btnUpdateConfNotes.Visibility = Visibility.Collapsed;
                }

                bool isPrivateNotes = Functions.IsSupportPrivateNotes();
                bool isOwnerORemployer = !Common.isFullRights();
                // Without private-notes support only the private box is shown, labelled "Notes";
                // with support, users lacking full rights see only the public box.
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

                // Screens taller than 1000 px get a fixed 900 height; smaller ones get 95%, e.g.
                // 768 px gives 729.6, with the notes boxes scaled at 61.75 per 768 px.
                if (SystemParameters.PrimaryScreenHeight > 1000)
                    this.Height = 900;
                else
                {
                    this.Height = 0.95 * SystemParameters.PrimaryScreenHeight;
                    this.txtPublicNotes.Height = 61.75 * SystemParameters.PrimaryScreenHeight / 768;
                    this.txtPrivateNotes.Height = 61.75 * SystemParameters.PrimaryScreenHeight / 768;
                }
                if (!isPrivateNotes)
                {
                    // When one notes box is shown, it doubles its height and spans both notes
                    // rows.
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
                // Strips a time suffix, e.g. "Stat (2 Hr)" becomes "Stat"; relies on "(" opening
                // the suffix.
                if (priorityTmp.Contains("Hr") || priorityTmp.Contains("Min"))
                {
                    ViewUpdate.Priority = priorityTmp.Substring(0, priorityTmp.IndexOf("(")).Trim();
                }

                // Store a deepcoy of ViewUpdate
                m_ViewUpdate = Functions.DeepClone<StudyRecord>(ViewUpdate);

                //StudyDate and DOB involves the conversion between DateTime & String, so it can not defined the binding in xaml.
                StudyDate.Value = ViewUpdate.StudyDateTime;

                // DateTime.MinValue marks a missing date and clears the picker.
                if (ViewUpdate.BirthDate != DateTime.MinValue) // In the format of "MM/dd/yyyy"
                    DOB.SelectedDate = ViewUpdate.BirthDate;
                else
                    DOB.Text = string.Empty;

                if (ViewUpdate.FollowupDateTime != DateTime.MinValue) // In the format of "MM/dd/yyyy"
                    Followupdate.SelectedDate = ViewUpdate.FollowupDateTime;
                else
                    Followupdate.Text = string.Empty;

                this.LayoutRoot.DataContext = ViewUpdate;

                // Add the current studyKey into the global & shared locking list to avoid multiple copies of study be opened
                settings.LockingStudy.Add(m_ViewUpdate.StudyKey);


                // Dose
                if (settings.IsSupportDose) // Only appear if Dose license is supported
                {
                    // Dose is shown only for these modalities; matching is exact and
                    // case-sensitive.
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

                        // CR, DX, RF and XA show DAP, CT shows DLP, MG shows MGD.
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

                // Originals are read from the snapshot, not the bound copy, so later edits do not
                // change them.
                m_referringMD = m_ViewUpdate.ReferMD;
                m_owner = m_ViewUpdate.Owner;

                m_oriModality = m_ViewUpdate.Modality;
                m_OriReason = m_ViewUpdate.Reason;



                txtRemarks.textArea.MaxLength = 64; // Or Notes

                numLinkHours.Mask = "9999";
                // The 0–9999 range fits within Integer16 (max 32767).
                numLinkHours.maskedText.ValueConstraint = new ValueConstraint { MinInclusive = 0, MaxInclusive = 9999, ValidateAsType = ValidateAsType.Integer16 };
                numLinkHours.maskedText.Value = PCLayoutINI.GeneralSetting.Instance.NumHoursLink;

                numLinkHours.ValueChangedEvent += numLinkHours_ValueChanged;
                numLinkHours.Search += numLinkHours_RefreshData;

                txtSource.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(txtSource_PreviewKeyDown);

                // The readonly textarea in 'referring'
                comboRef2.textArea.IsReadOnly = true;
                comboRef3.textArea.IsReadOnly = true;
                comboRef4.textArea.IsReadOnly = true;
                comboRef5.textArea.IsReadOnly = true;
                txtReferID.textArea.IsReadOnly = true;

                comboRef1.textArea.TextChanged += new TextChangedEventHandler(comboRef1_TextChanged);
                // Referring and ordering physicians start locked, disabled and half-transparent
                // until their lock buttons are toggled.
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
                // Slots 1–5 always exist, default "", and are filled in order from the
                // '|'-separated IDs, e.g. "A|B" gives {1:"A", 2:"B", 3–5:""}; an empty ReferID
                // leaves slot 1 as "".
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
                    // Single quotes are doubled for the filter expression, e.g. O'Neil becomes
                    // O''Neil.
                    BindingList<Order> orders = OrdersData.GetOrders("AccessionNumber = '" + ViewUpdate.LinkedOrders.Replace("'", "''") + "'", null, ref cnt);
                    if (orders != null && orders.Count > 0)
                    {
                        // Only the first matching order supplies the physician, and it fills both
                        // REF2 and ordering.
                        ViewUpdate.Refer2MD = orders[0].RequestingPhysician;
                        ViewUpdate.OrderPhysician = orders[0].RequestingPhysician;
                    }
                }


                // If the handle does not validate, the prefix keeps its current value.
                if (SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10)) // Get the Prefix
                    m_SourceLockNumber = SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_GetProtectedSourcePrefix(settings.Hhandle.GetHandle, m_owner);
                // Clamped to 0..Source length, e.g. -1 becomes 0, and 8 with Source "ABC" becomes
                // 3.
                if (m_SourceLockNumber < 0)
                    m_SourceLockNumber = 0;
                else if (m_ViewUpdate.Source.Length < m_SourceLockNumber)
                    m_SourceLockNumber = m_ViewUpdate.Source.Length;

                // The assignment inside the condition also stores the result in IsWebLinkEnabled.
                if (IsWebLinkEnabled = Common.isWeblinkRights() && allowWeblinkLicense())
                {
                    btnWebLink.Visibility = Visibility.Visible;
                    lblprogress.Margin = new Thickness(155, 0, 0, 0);
                }

                // Set after the web link, so when both buttons show, the 255 margin wins.
                if (IsUploadLinkEnabled = Common.isUploadlinkRights() && allowUploadLink())
                {
                    btnUploadLink.Visibility = Visibility.Visible;
                    lblprogress.Margin = new Thickness(255, 0, 0, 0);
                }
                // Runs last, after both link flags are set.
                CheckRightsAndLockStudy();
                BorderNavViewUpdate.BorderThickness = new Thickness(0, 0, 0, 5);
            }
            catch (Exception ex)
            {
                // Any exception stops the rest of the setup, leaving later controls in their XAML
                // state.
                Logger.Instance.WriteException("frmViewUpdate_Loaded Error", ex);
            }
        }

        private bool allowWeblinkLicense()
        {
            if (SyroTec.Common.Functions.ServerSetting("ExamWebLink"))
            {
                extendedAcctAccount user = new extendedAcctAccount(settings.UserName);

                // Requires bit 0 of LicensePack1 and bit 2 of LicensePack2.
                if (Common.IsBitSet(user.LicensePack1, 0) && Common.IsBitSet(user.LicensePack2, 2)) // both 4.3 and this case have to be true in order to use W/L
                    return true;
            }
            return false;
        }

        private bool allowUploadLink()
        {
            return SyroTec.Common.Functions.ServerSetting("ExamUploadLink");
        }

        /// <summary>
        /// A null or empty list is passed as "", so both cases build the same list.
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
    }
}
