/*
 * Lets a user query a DICOM source for a patient's studies and send a C-MOVE request for each
 * study the user checks, in either import or export mode. The constructor reads the connection
 * settings and picks one of three paths. Remote and image-stream modes use the pqr_ functions,
 * with image stream passing a zero handle. Direct mode uses the pDicom_ functions with host, port
 * and AE titles. Search decodes a native result buffer into StudyResponses, and updateDataGrid
 * copies a date-limited subset into SourceList, the grid's data source. Clicking a row toggles its
 * Status, and Retrieve then submits one move request per checked study before closing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using SyroTec;
using SyroTec.Common;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for DicomRetrieve.xaml
    /// </summary>
    public partial class DicomRetrieve : Window
    {
        #region Variables
        /// <summary>
        /// Study the window was opened for. Its last name and MRN seed the search boxes, its
        /// date/time limits the priors, and its modality feeds the match-modality option. Only the
        /// second constructor sets it, and the Loaded and Search handlers read it.
        /// </summary>
        private StudyClass hc;
        private DicomOp.Study m_CurrentStudy = new DicomOp.Study();
        /// <summary>
        /// Every decoded search result that passed the modality filter, before the date and priors
        /// limit is applied.
        /// </summary>
        BindingList<DicomOp.Study> StudyResponses = new BindingList<DicomOp.Study>();
        /// <summary>
        /// Subset of StudyResponses shown in the grid; Retrieve reads the checked rows from here,
        /// not from StudyResponses.
        /// </summary>
        BindingList<DicomOp.Study> SourceList = new BindingList<DicomOp.Study>();
        private string host = "";
        private int port;
        private string CallingAE = "";
        private string CalledAE = "";
        private string jalmetixCallingAE = "";
        private string retrieveAE = "";
        /// <summary>
        /// Count of checked studies found by the last Retrieve click; Retrieve does nothing when it
        /// is zero.
        /// </summary>
        private int retrieveTotal = 0;
        private string yearBackTxt = "";
        private string strPort = "";
        /// <summary>
        /// Copy of hc.StudyDateTime taken on Loaded; updateDataGrid keeps every result at or after
        /// this moment regardless of the priors count.
        /// </summary>
        private DateTime sdt;
        /// <summary>
        /// When true, the year-back options are hidden and Search sends 0 for both date bounds
        /// instead of a date range.
        /// </summary>
        bool m_bHideYearBack=true;
        /// <summary>
        /// Saved-placement record created in the constructor and written back in the Closed
        /// handler.
        /// </summary>
        private SyroTec.Settings.WindowSaveLocation.WindowInstanceLocation wil;
        #endregion
    private bool m_isRemote=false;
    private bool m_isImageStream = false;
    private bool m_isExport = false;

        public DicomRetrieve()
        {
            InitializeComponent();
            // Ties the dialog to the owner window returned by GetOwnerWindow.
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

    public DicomRetrieve(StudyClass _hc, MelbeMex.AppClass.PCLayoutINI.DicomRetrieve _di)
        : this()
    {
      hc = _hc;
      host = _di.DicomIP;
      strPort = _di.DicomPort;
      // A port value that does not parse as an integer falls back to 104; strPort still keeps the
      // raw text, and the remote C-FIND receives that text.
      if (!int.TryParse(_di.DicomPort, out port))
        port = 104;

      CalledAE = _di.DicomAE;
      CallingAE = _di.LocalAE;
      yearBackTxt = _di.YearsBack;
      jalmetixCallingAE = _di.PicomAE;
      retrieveAE = _di.RetrieveAE;

      // Gives the default for values the switch below does not list: only the exact text "True"
      // turns remote mode on. The switch then overrides this for "REMOTE", "" and "DIRECT".
      // "IMGSTREAM" leaves m_isRemote false and sets image-stream mode instead.
      m_isRemote = _di.Remote == bool.TrueString;
      switch (_di.Remote)
      {
        case "True":
        case "REMOTE":
          m_isRemote = true;
          break;
        case "":
        case "DIRECT":
          m_isRemote = false;
          break;
        case "IMGSTREAM":
          m_isImageStream = true;
          break;
      }

      // Export mode is on unless Import is exactly "True". A missing or other value, such as
      // "true" or "False", means export.
      m_isExport = (_di.Import != bool.TrueString);

      txtLName.Text = hc.Lastname;
      txtMRN.Text = hc.MRN;

      // Restores this window's saved placement under the "DICOMIMPORT" key, passing 800, 1300, 50
      // and 50 as the default geometry values.
      wil = SyroTec.Settings.WindowSaveLocation.Instance.LocationHelper("DICOMIMPORT", this, 800, 1300, 50, 50);
    }

        #region Load

        /// <summary>
        /// Lets the borderless window be dragged from any point that does not handle the click
        /// itself. DragMove is called only while the left button is down, because WPF throws if it
        /// is called otherwise.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
        private void frmDicom_Loaded(object sender, RoutedEventArgs e)
        {
            // The study date/time is captured here rather than in the constructor, so the priors
            // cut-off is fixed once the window loads.
            sdt = hc.StudyDateTime;

            SetForm();
        }

        private void SetForm()
        {
            // The match-modality and priors defaults come from the shared PriorsSetting instance,
            // so every opening of the window starts from the same saved values.
            chkMatchMod.IsChecked = MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.isMatchMod;
            txtpriors.Text = MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber;

            m_bHideYearBack = MelbeMex.AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile.HideDICOMYearBack(SyroTec.Settings.settings.INIPath + @"PCLayout.ini");
            // Hiding the year-back options also hides the MRN filter panel and the PatientID
            // column, and narrows the options area to 700.
            if (m_bHideYearBack)
            {
                gridstudyListOptions.Visibility = System.Windows.Visibility.Hidden;
                mrnFilterPanel.Visibility = System.Windows.Visibility.Hidden;
                this.xamDataGrid_StudyList.FieldLayouts["FieldLayout"].Fields["PatientID"].Visibility = System.Windows.Visibility.Hidden;
                dpListOptions.Width = 700;
            }

            yearBack.Text = yearBackTxt;
            // The two-digit mask and the 0–20 constraint bound the years-back value that Search
            // reads. An empty value means no lower date bound.
            yearBack.Mask = "99";
            yearBack.maskedText.ValueConstraint = new Infragistics.Windows.Editors.ValueConstraint { MinInclusive = 0, MaxInclusive = 20, ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Integer32 };

            // Up to four digits, limited to 0–1000. Search sizes the native result buffer from
            // this number, so it bounds the buffer's size.
            txtpriors.Mask = "9999";
            txtpriors.maskedText.ValueConstraint = new Infragistics.Windows.Editors.ValueConstraint { MinInclusive = 0, MaxInclusive = 1000, ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Integer32 };

            // The info panel binds to the current study until the user edits the MRN or name, at
            // which point InfoBorderToExportMode detaches it.
            infoBorder.DataContext = hc;
            if (m_isExport)
                btnRetrieve.Content = SyroTec.Common.Functions.GetString("resExportSel");

            // Must run after chkMatchMod is set above, because the initial combo selection depends
            // on that check box.
            SetupModality();
            SetFontSize();
            
        }

        private void SetFontSize()
        {
            xamDataGrid_StudyList.FontSize = Settings.settings.Font_Size;
            foreach (Label lbl in infoGrid.Children.OfType<Label>())
                lbl.FontSize = Settings.settings.Font_Size;
            foreach (Label lbl in studyInfoGrid.Children.OfType<Label>())
                lbl.FontSize = Settings.settings.Font_Size;
            lblyearback.FontSize = Settings.settings.Font_Size;
            yearBack.FontSize = Settings.settings.Font_Size;
            lbMRN.FontSize = Settings.settings.Font_Size;
            txtMRN.FontSize = Settings.settings.Font_Size;
            lbNm.FontSize = Settings.settings.Font_Size;
            txtLName.FontSize = Settings.settings.Font_Size;
            numPriorsLbl.FontSize = Settings.settings.Font_Size;
            txtpriors.FontSize = Settings.settings.Font_Size;
            chkMatchMod.FontSize = Settings.settings.Font_Size;
            comModality.FontSize = Settings.settings.Font_Size;
            btnSearch.FontSize = Settings.settings.Font_Size;
            btnRetrieve.FontSize = Settings.settings.Font_Size;
            btnCancel.FontSize = Settings.settings.Font_Size;

            // The "Very Large" setting enlarges a few controls and maximizes the window on top of
            // the plain font-size changes above.
            if (MelbeMex.AppClass.PCLayoutINI.Appearance.Instance.FontSize == "Very Large")
            {
                infoBorder.Height += 20;
                btnRetrieve.Width += 20;
                btnSearch.Height += 10;
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Fills the modality combo with "All" followed by the configured modality list. "All"
        /// stands for no modality filter in Search.
        /// </summary>
        private void SetupModality()
        {
            List<string> modality = new List<string>();
            modality.Add("All");
            modality.AddRange(Settings.settings.MODALITYLIST);
            comModality.ItemsSource = modality;
            // With match-modality on, the combo shows the current study's modality. Search uses
            // hc.Modality directly in that case, whatever the combo shows.
            if (chkMatchMod.IsChecked.Value == true)
                comModality.SelectedItem = hc.Modality;
            else comModality.SelectedItem = "All";

        }

        #endregion

        #region Events

        private void frmDicom_Closed(object sender, EventArgs e)
        {
            // Writes the window's placement back to the record that the constructor obtained.
            SyroTec.Settings.WindowSaveLocation.Instance.SaveHelper(wil, this);
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnRetrieve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Status is the per-row check flag toggled by DRP_MouseLeftButtonDown. Only rows
                // currently shown in the grid can be selected.
                IEnumerable<DicomOp.Study> selectedList = SourceList.Where(x => x.Status == true);
                retrieveTotal = selectedList.Count();
                if (retrieveTotal > 0)
                {
                    using (new WaitCursor())
                    {

                      // An invalid query/retrieve handle ends the click quietly: no move request
                      // is sent and the window stays open.
                      if(!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
                        return;

                      // Checked once per click; the V2 request also takes the called and calling
                      // AE titles, which the older request does not.
                      bool isCmoveV2 = SyroTec.Common.Functions.IsSupportCMoveV2();
                        foreach (DicomOp.Study s in selectedList)
                        {
                            int Mop_returnvalue = 0;

                            // Image stream uses the same pqr_ calls as remote mode but passes
                            // IntPtr.Zero instead of the shared handle. The study date is sent as
                            // a yyyyMMdd integer.
                            if (m_isRemote || m_isImageStream)
                            {
                                if (isCmoveV2)
                                    Mop_returnvalue = SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_SubmitCMoveRequestV2(
                                        m_isImageStream ? IntPtr.Zero : SyroTec.Settings.settings.Hhandle.GetHandle,
                                        s.PatientID, s.Accession, s.StudyInstanceUID, Convert.ToInt32(s.StudyDateTime.ToString("yyyyMMdd")), CalledAE, CallingAE);
                                else
                                    Mop_returnvalue = SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_SubmitCMoveRequest(
                                        m_isImageStream ? IntPtr.Zero : SyroTec.Settings.settings.Hhandle.GetHandle,
                                        s.PatientID, s.Accession, s.StudyInstanceUID, Convert.ToInt32(s.StudyDateTime.ToString("yyyyMMdd")));
                            }
                            else
                            {
                                // Direct mode moves by StudyInstanceUID alone and names retrieveAE
                                // as the move destination, with the configured host, port and AE
                                // titles.
                                Mop_returnvalue = SyroTec.Utils.JalmetixQRC.ExternFunctions.pDicom_SubmitCmove(s.StudyInstanceUID, host, port, CallingAE, CalledAE, retrieveAE, "");
                            }

                            // A negative result and a result above 100 each show a message for
                            // that study, and the loop goes on with the next study. Results from 0
                            // to 100 are shown no message.
                            if (Mop_returnvalue < 0)
                            {
                                System.Windows.MessageBox.Show("Error code in pqr_SubmitCMoveRequest:" + Mop_returnvalue, "Dicom Retrieve 292", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            else if (Mop_returnvalue > 100)
                            {
                                System.Windows.MessageBox.Show("Server Side Error.", "Dicom Retrieve 100 -- 294", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }
                    // Runs after the loop whatever the per-study results were, so the window
                    // closes even if some requests reported errors.
                    RetrieveStudy();
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining requests, and RetrieveStudy is skipped, so the
                // window stays open.
                System.Windows.MessageBox.Show("Failure sending C-Move request to " + CalledAE + ":" + ex.Message, "Dicom Retrieve 304", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }

        private void Search(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    // Both lists are cleared before any checks, so an invalid handle or a failed
                    // search leaves the grid's bound list empty.
                    StudyResponses.Clear();
                    SourceList.Clear();

                    string modality = "";
                    // Modality filter: hc.Modality when matching, otherwise the combo choice, with
                    // "All" turned into an empty string meaning every modality.
                    if (chkMatchMod.IsChecked.Value == true)
                        modality = hc.Modality;
                    else modality = comModality.SelectedItem.ToString().Equals("All") ? "" : comModality.SelectedItem.ToString();

                    // An empty priors box counts as 0. In that case updateDataGrid keeps only
                    // studies on or after the current study's date.
                    int Priors = ((txtpriors.maskedText).Value == null || string.IsNullOrEmpty((txtpriors.maskedText).Value.ToString())) ? 0 : Convert.ToInt32((txtpriors.maskedText).Value);
                    bool isNoOffset = (yearBack.maskedText).Value == null || string.IsNullOrEmpty((yearBack.maskedText).Value.ToString());
                    int lookbackYear = (isNoOffset) ? 0 : Convert.ToInt32(yearBack.maskedText.Value);
                    // With no years-back value the lower bound is 1 January 1900. Otherwise it is
                    // the current study's date minus that many years, for example 5 years back
                    // from the same month and day. When m_bHideYearBack is set, both bounds are
                    // sent as 0 instead.
                    DateTime lookbackDate = (isNoOffset) ? new DateTime(1900, 1, 1) : hc.StudyDateTime.AddYears(-lookbackYear);
                    DateTime todayDate = DateTime.Now;

                    if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
                      return;

                    int structSize = 0;
                    byte[] MessageBuffer = null;

                    // One record is requested beyond Priors in remote mode. The local call below
                    // is passed Priors itself, although both buffers have room for Priors + 1
                    // records.
                    int RetLength = Priors + 1;
                    if (m_isRemote || m_isImageStream)
                    {
                        structSize = Marshal.SizeOf(typeof(SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_REMOTE));
                        // Buffer layout as read below: a 4-byte header whose first byte holds the
                        // record count, followed by fixed-size records. For Priors = 3 there is
                        // room for 4 records, so the buffer is 4 × structSize + 4 bytes.
                        MessageBuffer = new byte[(Priors + 1) * structSize + 4];
                        SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_CFindOnDicomServers(
                            m_isImageStream ? IntPtr.Zero : SyroTec.Settings.settings.Hhandle.GetHandle, 
                            host, strPort, CallingAE, CalledAE, txtMRN.Text, txtLName.Text, modality, "", "",
                            m_bHideYearBack ? 0 : Convert.ToInt32(lookbackDate.ToString("yyyyMMdd")), 0, m_bHideYearBack ? 0 : Convert.ToInt32(todayDate.ToString("yyyyMMdd")), 0, RetLength, MessageBuffer);

                        // Only the first header byte is read as the count, so at most 255 records
                        // are decoded.
                        int studyCount = MessageBuffer[0];
                        for (int i = 0; i < studyCount; i++)
                        {
                            byte[] recData = new byte[structSize];

                            for (int j = 0; j < structSize; j++)
                                recData[j] = MessageBuffer[((i * structSize) + j + 4)];

                            // The copied record is pinned so PtrToStructure can read a stable
                            // address. The handle is freed right after the copy, because the
                            // marshalled struct no longer needs the array.
                            GCHandle recDataHandle = GCHandle.Alloc(recData, GCHandleType.Pinned);
                            SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_REMOTE cstudy = (SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_REMOTE)Marshal.PtrToStructure(recDataHandle.AddrOfPinnedObject(), typeof(SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_REMOTE));
                            recDataHandle.Free();

                            // Decoding stops at the first empty record, even if the count byte
                            // claims more.
                            if (cstudy.IsEmpty) break;
                            DicomOp.Study s = new DicomOp.Study();
                            // EKG is renamed to ECG before filtering, so a client-side filter of
                            // "ECG" also keeps studies the server labels EKG.
                            s.Modality = cstudy.Modality.Equals("EKG") ? "ECG" : cstudy.Modality;
                            if (modality.Equals(s.Modality) || modality.Length == 0)
                            {
                                s.PatientID = cstudy.PatientID;
                                s.PatientName = cstudy.PatientName;
                                if (cstudy.StudyDate > 0)
                                {
                                    // Dates arrive as yyyyMMdd integers. A zero date leaves
                                    // StudyDateTime at its default, which sorts last and falls
                                    // before sdt.
                                    DateTime dtStudyDate = DateTime.ParseExact(Convert.ToString(cstudy.StudyDate), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                    if (cstudy.StudyTime > 0)
                                    {
                                        string time = Convert.ToString(cstudy.StudyTime);
                                        // Time is zero-padded to six digits so that 93015 parses
                                        // as 09:30:15. Only its time-of-day part is added to the
                                        // study date.
                                        DateTime dted = DateTime.ParseExact(cstudy.StudyTime.ToString("000000"), "HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                                        TimeSpan ts = dted - dted.Date;
                                        s.StudyDateTime = dtStudyDate + ts;
                                    }
                                    else s.StudyDateTime = dtStudyDate;

                                    s.SStudyDateTime = s.StudyDateTime.ToString("yyyy-MM-dd");
                                }
                                s.Accession = cstudy.Accession;
                                s.BodyPart = cstudy.BodyPart;
                                s.StudyInstanceUID = cstudy.StudyInstanceUID;
                                s.StudyDescription = cstudy.StudyDescription;

                                StudyResponses.Add(s);
                            }
                        }
                    }
                    else
                    {
                        // Local results use a different struct that also carries gender and date
                        // of birth; the buffer layout is the same as in the remote branch.
                        structSize = Marshal.SizeOf(typeof(SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_LOCAL));
                        MessageBuffer = new byte[(Priors + 1) * structSize + 4];
                        SyroTec.Utils.JalmetixQRC.ExternFunctions.pDicom_FindStudies(txtMRN.Text, txtLName.Text, modality,
                            "", "",
                            m_bHideYearBack ? 0 : Convert.ToInt32(lookbackDate.ToString("yyyyMMdd")), 0, m_bHideYearBack ? 0 : Convert.ToInt32(todayDate.ToString("yyyyMMdd")), 0, Priors, MessageBuffer, host, port, CallingAE, CalledAE);

                        int studyCount = MessageBuffer[0];
                        for (int i = 0; i < studyCount; i++)
                        {
                            byte[] recData = new byte[structSize];

                            for (int j = 0; j < structSize; j++)
                                recData[j] = MessageBuffer[((i * structSize) + j + 4)];

                            GCHandle recDataHandle = GCHandle.Alloc(recData, GCHandleType.Pinned);
                            SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_LOCAL cstudy = (SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_LOCAL)Marshal.PtrToStructure(recDataHandle.AddrOfPinnedObject(), typeof(SyroTec.Utils.JalmetixQRC.Structs.CFindStudyInfo_LOCAL));
                            recDataHandle.Free();

                            if (cstudy.IsEmpty) break;
                            DicomOp.Study s = new DicomOp.Study();
                            s.Modality = cstudy.Modality.Equals("EKG") ? "ECG" : cstudy.Modality;
                            if (modality.Equals(s.Modality) || modality.Length == 0)
                            {
                                s.PatientID = cstudy.PatientID;
                                s.PatientName = cstudy.PatientName;
                                s.PatientSex = cstudy.Gender;
                                DateTime dob = DateTime.MinValue;
                                if (cstudy.Dob > 0)
                                {
                                    dob = DateTime.ParseExact(Convert.ToString(cstudy.Dob), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                    s.PatientBirthDate = dob.ToString("yyyy-MM-dd");
                                }
                                if (cstudy.StudyDate > 0)
                                {
                                    DateTime dtStudyDate = DateTime.ParseExact(Convert.ToString(cstudy.StudyDate), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                    if (cstudy.StudyTime > 0)
                                    {
                                        string time = Convert.ToString(cstudy.StudyTime);
                                        DateTime dted = DateTime.ParseExact(cstudy.StudyTime.ToString("000000"), "HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                                        TimeSpan ts = dted - dted.Date;
                                        s.StudyDateTime = dtStudyDate + ts;
                                    }
                                    else s.StudyDateTime = dtStudyDate;

                                    s.SStudyDateTime = s.StudyDateTime.ToString("yyyy-MM-dd");
                                    // Age is computed only when both the birth date and the study
                                    // date parsed. A failure in GetPatientAge is swallowed and
                                    // leaves PatientAge unset.
                                    if (cstudy.Dob > 0 && dob != DateTime.MinValue)
                                    {
                                        try
                                        {
                                            s.PatientAge = MelbeMex.PatientStudyCentric.DicomOp.StringParser.GetPatientAge(dob, s.StudyDateTime);
                                        }
                                        catch{}
                                    }
                                }
                                s.Accession = cstudy.Accession;
                                s.BodyPart = cstudy.BodyPart;
                                s.StudyInstanceUID = cstudy.StudyInstanceUID;
                                s.StudyDescription = cstudy.StudyDescription;

                                StudyResponses.Add(s);
                            }
                        }
                    }

                    // Runs after the modality filter; it applies the date and priors limits and
                    // binds the grid.
                    updateDataGrid(Priors);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in searching:" + ex.Message, "Dicom Retrieve 514", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }


        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            using (new WaitCursor())
            {
                DataRecord rec = (sender as DataRecordPresenter).DataRecord;
                // The toggle only happens when the click landed inside a cell, found by walking up
                // to a CellValuePresenter ancestor. Clicks on other parts of the row do nothing.
                DependencyObject obj = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(CellValuePresenter), false) as CellValuePresenter;
                if (rec != null && obj != null)
                {
                    // Compares the record type by name, so summary or group-by rows are never
                    // toggled.
                    if (rec.RecordType.ToString() == "DataRecord")
                    {
                        if (!Convert.ToBoolean(rec.Cells["Status"].Value))
                        {

                            //update the check box cell's value to be true because it was previously false
                            rec.Cells["Status"].Value = true;
                        }
                        else
                        {
                            //the current cell is checked, update the value of the cell to be false
                            rec.Cells["Status"].Value = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the search fields are edited, the panel no longer describes hc. The panel is
        /// unbound, shows an import or export mode caption, and hides every other label in infoGrid
        /// along with studyInfoGrid.
        /// </summary>
        private void InfoBorderToExportMode()
        {
            infoBorder.DataContext = null;

            if (m_isExport)
                lblName.Content = SyroTec.Common.Functions.GetString("resDicomExportMode");
            else
                lblName.Content = SyroTec.Common.Functions.GetString("resDicomImportMode");

            studyInfoGrid.Visibility = Visibility.Hidden;
            foreach (var child in infoGrid.Children)
                if (child != lblName && child is Label)
                    (child as Label).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The MRN and last-name handlers below all switch the info panel in the same way, on any
        /// key release or clear, even if the text is unchanged.
        /// </summary>
        private void txtMRN_ClearText(object sender, RoutedEventArgs e)
        {
            InfoBorderToExportMode();
        }

        private void txtMRN_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            InfoBorderToExportMode();
        }

        private void txtLName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            InfoBorderToExportMode();
        }

        private void txtLName_ClearText(object sender, RoutedEventArgs e)
        {
            InfoBorderToExportMode();
        }

        #endregion

        #region Method

        /// <summary>
        /// Shows the C-MOVE confirmation dialog modally and then closes this window, which triggers
        /// the placement save in the Closed handler.
        /// </summary>
        private void RetrieveStudy()
        {
            SyroTec.Common.frmDialog frm = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resDicomCMoveRequest"));
            frm.ShowDialog();
            Close();
        }

        private void updateDataGrid(int priors)
        {
            // Sorted newest first, so the priors counter below keeps the most recent older
            // studies.
            IOrderedEnumerable<DicomOp.Study> licenses = StudyResponses.OrderByDescending(x => x.StudyDateTime);
            int count = 1;

            foreach (DicomOp.Study item in licenses)
            {
                // Results on or after the current study are always kept and do not use up the
                // priors count. With priors = 2, one newer result and four older ones, SourceList
                // gets the newer one plus the two most recent older ones.
                if (item.StudyDateTime.CompareTo(sdt) >= 0)
                {
                    SourceList.Add(item);
                }
                else if (count <= priors)
                {
                    SourceList.Add(item);
                    count++;
                }
            }
            // Enabled flags are set before the list is bound, so the grid first shows the rows
            // already enabled or disabled.
            setStatusEnable();

            xamDataGrid_StudyList.DataSource = SourceList;
        }

        private void setStatusEnable()
        {
            // In export mode every row is selectable. In import mode each row depends on
            // isAllowDicomRetrieve, which is called with the UID, accession, patient ID and a
            // "yyyy-MM-dd HH:mm:ss" date string.
            if (m_isExport == true)
            {
                foreach (DicomOp.Study s in SourceList)
                {
                    s.Enabled = true;
                }
            }
            else
            {
                foreach (DicomOp.Study s in SourceList)
                {
                    if (MelbeMex.PatientStudyCentric.StudyModel.DicomOp.StudyExist.isAllowDicomRetrieve(s.StudyInstanceUID, s.Accession, s.PatientID, s.StudyDateTime.ToString("yyyy-MM-dd HH:mm:ss")))
                    {
                        s.Enabled = true;
                    }
                    else
                    {
                        s.Enabled = false;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Checking match-modality moves the combo to the current study's modality; unchecking
        /// resets it to "All". Search reads the check box, not only the combo.
        /// </summary>
        private void chkMatchMod_Checked(object sender, RoutedEventArgs e)
        {
            comModality.SelectedItem = hc.Modality;
        }

        private void chkMatchMod_UnChecked(object sender, RoutedEventArgs e)
        {
            comModality.SelectedItem = "All";
        }
    }
}
