/*
 * Loads studies from a chosen folder, file set, DICOMDIR or listener folder, lets the user review
 * them per study and series, compares each study with matching server records, then stages and
 * uploads the selected series. loadData turns the study and series dictionaries that ProcessData
 * fills into PatientInfoClass and SeriesClass rows in mediaPatient and mediaSeries. Grid events
 * route through activeStudy, which stores a composite MRN-LastName-DOB-Accession-StudyUID string
 * in m_patientinfoKey; the source, prefix and static/dynamic handlers later use that string to
 * find the record they edit. btnPost_Click moves unselected series out of ProcessTempFolder and
 * compresses what remains, or leaves it unzipped for a node. It then starts the BackgroundWorker,
 * whose outcome in iExit drives worker_RunWorkerCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using DalsaTro.AppClass;
using FenviBex.Utils;
using FenviBex.Common;
using static SharedLibraries.ShareTypes;
using SyroTec;
using static SyroTec.Common.ExtensionMethods;

namespace DalsaTro
{
    /// <summary>
    /// Interaction logic for UploadPanel.xaml
    /// </summary>
    public partial class PatientsInfo : Window
    {
        /// <summary>
        /// Set by loadData to ProcessTempFolder once a load succeeds; btnPost_Click compresses this
        /// tree when the folder was not read through a DICOMDIR.
        /// </summary>
        DirectoryInfo m_rootDir;

        /// <summary>
        /// Every study row shown in the records grid. Rows are removed only when a new browse
        /// clears the list, and loadData skips a study whose five identifying fields already match
        /// an existing row.
        /// </summary>
        BindingList<PatientInfoClass> mediaPatient;
        /// <summary>
        /// Master list of series across all studies. The series grid shows copies built by
        /// getSeriesSource, so edits must be written back here, as xamDataGrid_Series_CellChanged
        /// does, before btnPost_Click reads Selected.
        /// </summary>
        BindingList<SeriesClass> mediaSeries;

        BindingList<SeriesClass> SeriesForGrid;

        BackgroundWorker m_worker;

        /// <summary>
        /// Cache of server lookup results, keyed by the same composite string as m_patientinfoKey.
        /// DRP_Loaded adds an entry the first time a record loads, including an empty list.
        /// activeStudy only reads from it and does not add what it fetches itself.
        /// </summary>
        private Dictionary<string, List<SharedLibraries.ShareTypes.Patient>> jalmetixPatientList = new Dictionary<string, List<SharedLibraries.ShareTypes.Patient>>();

        /// <summary>
        /// Folder name sent to the server on upload and cancel; loadData also appends it to each
        /// study's Temfolder path.
        /// </summary>
        string m_sendToServerFoldername = string.Empty;
        string m_sourceFolder;

        /// <summary>
        /// Zip path built in btnPost_Click, sent by worker_DoWork, and deleted by
        /// worker_RunWorkerCompleted after a successful send.
        /// </summary>
        string outputzipname = string.Empty;
        string inputfoldername = string.Empty;
        /// <summary>
        /// Composite key of the study currently shown in the detail panel. getPatientRecord returns
        /// null while it is empty, so the option handlers do nothing until some record has been
        /// activated.
        /// </summary>
        string m_patientinfoKey = string.Empty;

        /// <summary>
        /// Filled through ref by ProcessData. study maps a StudyUID to eight pipe-separated fields.
        /// series maps a StudyUID|part1\part2 key to two or three pipe-separated fields, which
        /// loadData splits apart.
        /// </summary>
        private Dictionary<string, string> study = new Dictionary<string, string>();
        private Dictionary<string, string> series = new Dictionary<string, string>();
        private Dictionary<string, string> seriesUIDMap = new Dictionary<string, string>();

        /// <summary>
        /// Lets DRP_Loaded auto-select and fill the panel for the first matching record only once,
        /// although the handler runs for every record presenter that loads.
        /// </summary>
        private bool bHighlighted;
        private PatientInfoClass SelectedStudyRecord;
        public bool bExpired;
        /// <summary>
        /// Starts as Done. worker_DoWork overwrites it with the send result and btnCancel_Click
        /// sets Cancelled. worker_RunWorkerCompleted picks its message from this value.
        /// </summary>
        public settings.sendState iExit = settings.sendState.Done;
        /// <summary>
        /// Taken only inside loadData, around the code that reads the shared dictionaries and fills
        /// the lists.
        /// </summary>
        private object padlock = new object();

        /// <summary>
        /// Paths picked in btnSelect_Click during this window's lifetime; choosing the same path
        /// again is refused before anything is cleared.
        /// </summary>
        private Hashtable browsedFiles = new Hashtable();

        /// <summary>
        /// Only isAcctMgrSourceLocked is given an explicit initializer; the other flags start false
        /// because they are bool fields. isDicomDir is set only in loadData and is not cleared
        /// anywhere in this class.
        /// </summary>
        private bool isOptical, isUSB, isFolder, isPort, isDicomDir, isAcctMgrSourceLocked = false;

        public PatientsInfo()
        {
            // Expands a literal %APPDATA% token in the configured temp folder into the user's
            // roaming application data path. This runs before the window exists, so later loads
            // use the expanded path.
            if (settings.DataTempFolder.Contains("%APPDATA%"))
            {
                string appdata = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                settings.DataTempFolder = settings.DataTempFolder.Replace("%APPDATA%", appdata);
            }

            InitializeComponent();
            mediaPatient = new BindingList<PatientInfoClass>();
            mediaSeries = new BindingList<SeriesClass>();

        }

        public PatientsInfo(string sendToServerFoldername) : this()
        {
            m_sendToServerFoldername = sendToServerFoldername;
            // With this constructor the source is TEMPPATH; PatientInfo_Loaded and
            // btnRefresh_Click treat that value as a cue to read DataTempFolder instead.
            m_sourceFolder = settings.TEMPPATH;
        }

        public PatientsInfo(string sendToServerFoldername, string sourceFolder, string sourceType) : this()
        {
            m_sendToServerFoldername = sendToServerFoldername;
            m_sourceFolder = sourceFolder;

            // Maps the caller's source label to one flag. Any unrecognized label, null included,
            // sets isPort.
            switch (sourceType)
            {
                case "CDROM":
                    isOptical = true;
                    break;
                case "USB":
                    isUSB = true;
                    break;
                case "Folder":
                    isFolder = true;
                    break;
                default:
                    isPort = true;
                    break;
            }
            
        }

        public void SetSourceFolder(string sourceFolder)
        {
            m_sourceFolder = sourceFolder;
        }
        private void PatientInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var adminFolder = string.Empty;

                // Keeps the first pipe segment with its trailing pipe, so "a|b" becomes "a|"; an
                // owner with no pipe is used whole. After a re-login the pipe is dropped.
                if (settings.OWNER.Contains("|"))
                    adminFolder = settings.OWNER.Split('|')[0] + "|";
                else
                    adminFolder = settings.OWNER;

                var sourcesResult = UserServiceProxy.GetSourcedata(adminFolder, settings.UserName);

                // An "Expired" status triggers one re-login and one repeat of the request. If the
                // re-login fails, the window flags bExpired, disables upload and closes before
                // anything else loads.
                if ( !sourcesResult.Status.Success && sourcesResult.Status.Message.Equals("Expired") )
                {
                    string errMessage = "";
                    if ( AppClass.ProcessData.Login(ref errMessage) )
                    {
                        adminFolder = (settings.OWNER.Split('|'))[0];
                        sourcesResult = UserServiceProxy.GetSourcedata(adminFolder, settings.UserName);
                    }
                    else
                    {
                        MessageBox.Show("Re-login failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        bExpired = true;
                        btnPost.IsEnabled = false;
                        Close();
                        return;
                    }
                }

                // Set when a result came back and its source list contains no empty entry. When
                // set, activeStudy leaves the source combo alone and btnPost_Click stamps every
                // study with the combo's current selection.
                isAcctMgrSourceLocked = sourcesResult != null && !sourcesResult.Result.Contains("");

                LoadLayout();

                // Deletes a leftover zip from an earlier session. Each failed delete throws and is
                // swallowed, and the attempt is repeated at once, up to 100 tries. The loop breaks
                // as soon as the delete succeeds or the file is absent; after 100 failures loading
                // simply continues.
                string zipname = m_sourceFolder + "DalsaTro_00_IMAGE.ZIP";
                for (int ii = 0; ii < 100; ii++)
                {
                    try
                    {
                        if (File.Exists(zipname)) File.Delete(zipname);
                        break;
                    }
                    catch { }
                }

                string iFile = Functions.GetWinTempPath() + "DalsaTro.ini";

                // Restores the node export options that PatientsInfo_Closed saves. Only the exact
                // string "1" checks the box.
                string s = ReadWriteINIfile.ReadString("Upload Panel", "NodeON", iFile);
                chkEdge.IsChecked = (s == "1") ? true : false;
                s = ReadWriteINIfile.ReadString("Upload Panel", "NodeIP", iFile);
                txtNodeIP.Text = s;
                s = ReadWriteINIfile.ReadString("Upload Panel", "NODEPORT", iFile);
                txtPort.Text = s;
                s = ReadWriteINIfile.ReadString("Upload Panel", "NODECHANNEL", iFile);
                txtChannel.Text = s;
                

                // The worker is built on every load and reused for each upload; btnPost_Click
                // passes it the node-export flag.
                m_worker = new BackgroundWorker();
                m_worker.WorkerSupportsCancellation = true;
                m_worker.WorkerReportsProgress = true;
                m_worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                m_worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);

                UserServiceProxy.GetMrnPrefix(adminFolder, settings.UserName);
                UserServiceProxy.GetAccPrefix(adminFolder, settings.UserName);

                // Setting ItemsSource can fire comboSource_SelectionChanged, which fetches that
                // source's prefixes.
                comboSource.ItemsSource = sourcesResult.Result;
                
                // Only listener mode loads data here and hides the browse button. Otherwise upload
                // stays disabled until btnSelect_Click loads at least one study.
                if ( settings.isDicomListener )
                {
                    this.btnSelect.Visibility = Visibility.Collapsed;

                    // Exactly TEMPPATH means the constructor set no explicit source, so the
                    // configured data temp folder is read instead.
                    if (string.Equals(m_sourceFolder, settings.TEMPPATH))
                    {
                        loadData("", settings.DataTempFolder);
                    }
                    else
                    {
                        loadData("", m_sourceFolder);
                    }

                    if (mediaPatient.Count == 0)
                    {
                        btnPost.IsEnabled = false;
                    }

                }
                else
                    btnPost.IsEnabled = false;

                // Switching Topmost on and back off raises the window above others without pinning
                // it there. The 50 ms Wait blocks the UI thread between the two steps.
                this.Topmost = true;

                Task.Delay(50).Wait();

                this.Topmost = false;
                this.BringIntoView();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //
        // Method LoadLayout 
        // Description:  Load last session screen layout.
        // Input Parameters: none
        //
        private void LoadLayout()
        {
            // Places the window at the top and left values held by the size object; only position
            // is restored, not size.
            SettingsINI.UploadPanelSizeClass usc = new SettingsINI.UploadPanelSizeClass();

            this.Top = usc.top;
            this.Left = usc.left;
        }

        private void PatientsInfo_Closed(object sender, EventArgs e)
        {
            string iFile = FenviBex.Common.Functions.GetWinTempPath() + "DalsaTro.ini";

            // Saves position and node settings so the next session can restore them. Every value
            // is written as text, and the checkbox is stored as "1" or "0".
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Top", this.Top.ToString(), iFile);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "Left", this.Left.ToString(), iFile);

            ReadWriteINIfile.SaveSectionValue("Upload Panel", "NodeON", chkEdge.IsChecked == true ? "1" : "0", iFile);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "NODECHANNEL", txtChannel.Text, iFile);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "NodeIP", txtNodeIP.Text, iFile);
            ReadWriteINIfile.SaveSectionValue("Upload Panel", "NODEPORT", txtPort.Text, iFile);

            settings.bUploadOpen = false;

            // In listener mode the DICOM storage folder is emptied when the window closes, so its
            // files are not shown again next time.
            if ( settings.isDicomListener )
            {
                Functions.Empty(new DirectoryInfo(settings.DICOM_STORAGE_PATH));
            }
        }

        /// <summary>
        /// Shows or hides the server-side comparison fields as a group; activeStudy shows them only
        /// when the lookup returned at least one patient.
        /// </summary>
        private void ShowHideJalmetixServerInfo(Visibility v)
        {
            this.JalmetixServer.Visibility = v;
            this.JalmetixMRN.Visibility = v;
            this.JalmetixSex.Visibility = v;
            this.JalmetixDOB.Visibility = v;
            this.JalmetixLN.Visibility = v;
            this.JalmetixFN.Visibility = v;
            this.JalmetixMI.Visibility = v;
            this.txtDOB.Visibility = v;
            this.txtMRN.Visibility = v;
            this.txtfirstname.Visibility = v;
            this.txtlastname.Visibility = v;
            this.txtMI.Visibility = v;
            this.txtSex.Visibility = v;
        }


        /// <summary>
        /// Runs for each record presenter that the records grid creates. Each run queries the
        /// server for that study and caches the result under its composite key. When the record
        /// matches mediaPatient[0] and the panel has not yet been filled, it also selects that
        /// record, fills the panel and binds the series grid.
        /// </summary>
        private void DRP_Loaded(object sender, RoutedEventArgs e)
        {
            DataRecord dr = (sender as DataRecordPresenter).Record as DataRecord;

            // Header and other non-data records carry no PatientInfoClass, so they are skipped
            // before the cast.
            if ( dr.RecordType.ToString() != "DataRecord" )
                return;

            PatientInfoClass pinfo = (PatientInfoClass)dr.DataItem;
            SelectedStudyRecord = pinfo;

            try
            {
                List<Patient> plist = new List<Patient>();

                // A null service result leaves plist as an empty list; a non-null result with a
                // null list makes plist null, and the checks below handle that.
                ServiceResult<List<Patient>> r = UserServiceProxy.GetDBdata(pinfo.MRN, pinfo.Name, pinfo.DOB, pinfo.Sex);

                if ( r != null )
                    plist = r.Result;

                // This key must be built exactly as in activeStudy and getPatientRecord:
                // MRN-LastName-DOB-Accession-StudyUID. Lookups into jalmetixPatientList and the
                // prefix and source edits depend on the strings matching.
                string key = pinfo.MRN + "-" + pinfo.LastName + "-" + pinfo.DOB + "-" + pinfo.Accession + "-" + pinfo.StudyUID ;

                // Only the first lookup for a key is kept, so later loads of the same record reuse
                // it.
                if ( !jalmetixPatientList.ContainsKey(key) )
                {
                    jalmetixPatientList.Add(key, plist);
                }

                // A match on the server sets the grid record's Tag to "Red" and turns off new-ID
                // generation for that study.
                if (plist != null && plist.Count > 0)
                {
                    int i = dr.Index;
                    this.xamDataGrid_Records.Records[i].Tag = "Red";
                    pinfo.GenerateNewPatientID = false;

                    // Compares with mediaPatient[0] by MRN and Name only, so another study of the
                    // same patient also fills the server fields. If mediaPatient is empty, the
                    // indexing throws and the catch below swallows it.
                    if (pinfo.MRN.Equals(mediaPatient[0].MRN) && pinfo.Name.Equals(mediaPatient[0].Name))
                    {
                        txtDOB.Text = plist[0].Birthdate;
                        txtMRN.Text = plist[0].MRN;
                        txtfirstname.Text = plist[0].FirstName;
                        txtlastname.Text = plist[0].LastName;
                        txtMI.Text = plist[0].MI;
                        txtSex.Text = plist[0].Sex;
                    }
                }
                else
                    ShowHideJalmetixServerInfo(Visibility.Hidden);

                // Runs once per window, or until a new browse clears the records. It marks both
                // the list's first row and this row as selected and makes this record active.
                if ( !bHighlighted && pinfo.MRN.Equals(mediaPatient[0].MRN) && pinfo.Name.Equals(mediaPatient[0].Name) )
                {
                    bHighlighted = true;
                    mediaPatient[0].Selected = true;
                    pinfo.Selected = true;

                    // Sets the key for the option handlers to use. It must match what
                    // getPatientRecord builds from the same five fields.
                    m_patientinfoKey = pinfo.MRN + "-" + pinfo.LastName + "-"+ pinfo.DOB + "-" + pinfo.Accession + "-" + pinfo.StudyUID;
                    txtmediaDOB.Text = pinfo.DOB;
                    txtmediaMRN.Text = pinfo.MRN;
                    txtmediafirstname.Text = pinfo.FirstName;
                    txtmedialastname.Text = pinfo.LastName;
                    txtmediasex.Text = pinfo.Sex;
                    txtmediaMI.Text = pinfo.MI;

                    dr.IsActive = true;

                    bool isStatic = true;
                    string stUID = mediaPatient[0].StudyUID;

                    // isStatic starts true and getSeriesSource only lowers it, so a study with no
                    // dynamic series comes back static.
                    SeriesForGrid = getSeriesSource(stUID, ref isStatic);

                    this.xamDataGrid_Series.DataSource = SeriesForGrid;
                    rbStatic.IsChecked = isStatic;
                    rbDynamic.IsChecked = !isStatic;
                    pinfo.IsStatic = isStatic;
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns fresh copies of the given study's series for display, and sets the ref flag to
        /// false if any of them is dynamic. The filter is deferred and enumerated twice over
        /// mediaSeries. The copies do not carry IsStatic or filepath, so anything that needs those
        /// fields must read mediaSeries.
        /// </summary>
        private BindingList<SeriesClass> getSeriesSource(string StudyUID, ref bool isStatic)
        {
            var se = mediaSeries.Where(item => item.StudyUID.Equals(StudyUID));

            foreach (var ses in se)
            {
                if ( !ses.IsStatic )
                {
                    isStatic = false;
                    break;
                }
            }

            // The grid edits these copies. A checkbox change reaches mediaSeries only through
            // xamDataGrid_Series_CellChanged.
            BindingList<SeriesClass> blSeries = new BindingList<SeriesClass>();

            foreach (var ses in se)
            {
                SeriesClass sc = new SeriesClass();
                sc.StudyUID = ses.StudyUID;
                sc.seriesUID = ses.seriesUID;
                sc.seriesDesc = ses.seriesDesc;
                sc.DCMNumber = ses.DCMNumber;
                sc.Selected = ses.Selected;
                sc.SOPUID = ses.SOPUID;

                blSeries.Add(sc);
            }

            return blSeries;
        }

        /// <summary>
        /// Records the clicked study every time, but activates the record only when the click
        /// landed inside a cell value, not on a header or the row margin.
        /// </summary>
        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataRecord dr = (sender as DataRecordPresenter).DataRecord;

            PatientInfoClass pinfo = (PatientInfoClass)dr.DataItem;
            SelectedStudyRecord = pinfo;

            // Walks up from the element that was clicked to its enclosing cell presenter; the
            // result is null when the click was outside any cell.
            CellValuePresenter cell = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(CellValuePresenter), false) as CellValuePresenter;

            if (dr != null && cell != null)
            {
                dr.IsActive = true;
            }
        }

        // Enable select series and description
        private void xamDataGrid_Series_CellChanged(object sender, CellChangedEventArgs e)
        {
            // Ignores events fired without an editor value, such as during binding, so
            // Convert.ToBoolean and ToString below always have input.
            if (e.Editor == null || e.Editor.Value == null)
                return;

            DataRecord dr = e.Cell.Record;
            if (dr == null || dr.Cells == null)
                return;

            SeriesClass se = (SeriesClass)dr.DataItem;

            // Copies the checkbox state onto every master series with the same study, series and
            // SOP identifiers. Documents have no seriesUID, so they are matched on description
            // instead.
            if (e.Cell.Field.Name == "Selected")
            {
                if ( !string.IsNullOrEmpty(se.seriesUID) )
                {
                    var sc = from item in mediaSeries
                             where item.StudyUID.Equals(se.StudyUID) && item.seriesUID.Equals(se.seriesUID) && item.SOPUID.Equals(se.SOPUID)
                             select item;

                    foreach (var item in sc)
                    {
                        item.Selected = Convert.ToBoolean(e.Editor.Value);
                    }
                }
                else
                {
                    var sc = from item in mediaSeries
                             where item.StudyUID.Equals(se.StudyUID) && item.seriesDesc.Equals(se.seriesDesc) && item.SOPUID.Equals(se.SOPUID)
                             select item;

                    foreach (var item in sc)
                    {
                        item.Selected = Convert.ToBoolean(e.Editor.Value);
                    }
                }
            }
            else if (e.Cell.Field.Name == "seriesDesc")
            {
                // Only documents, which have no seriesUID, allow renaming. The first master entry
                // whose study and description match se is renamed, and the break stops after that
                // one.
                if ( string.IsNullOrEmpty(se.seriesUID) )
                {
                    var sc = from item in mediaSeries
                             where item.StudyUID.Equals(se.StudyUID) && item.seriesDesc.Equals(se.seriesDesc)
                             select item;

                    foreach (var item in sc)
                    {
                        item.seriesDesc = e.Editor.Value.ToString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each document entry, one with no seriesUID, into its study folder under
        /// ProcessTempFolder with a numbered name. For example, with ProcessData.FileNumber
        /// returning 3, file "C:\in\scan.pdf" described as "Report" becomes "&lt;study
        /// folder&gt;\DOCUMENT_03_Report.pdf.pwpk".
        /// </summary>
        private void renameDocumentFiles()
        {
            try
            {
                var sc = from item in mediaSeries
                         where string.IsNullOrEmpty(item.seriesUID)
                         select item;

                foreach (var item in sc)
                {
                    string filename = item.filepath;
                    string extension = Path.GetExtension(filename);
                    // Skips any path with no backslash after its first character, which includes
                    // bare file names.
                    if (filename.LastIndexOf('\\') > 0)
                    {
                        string description = item.seriesDesc;

                        string newfilename = Path.Combine(settings.ProcessTempFolder, item.StudyUID);
                        //Count files in the folder
                        int count = ProcessData.FileNumber(newfilename);
                        string documentPrefix = "DOCUMENT_";
                        // Pads counts below 10 to two digits: 3 gives "DOCUMENT_03" and 12 gives
                        // "DOCUMENT_12"; a count of 100 or more gives three digits.
                        if (count < 10)
                            documentPrefix += "0" + count.ToString();
                        else
                            documentPrefix += count.ToString();

                        newfilename = newfilename + "\\" + documentPrefix + "_" + description + extension + ".pwpk";
                        // Copy does not overwrite, so an existing target throws. The catch reports
                        // the error, and the remaining documents are not copied.
                        File.Copy(filename, newfilename);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Renaming Documents:" + ex.Message);
            }
        }

        // To Enable side record selection
        private void xamDataGrid_Records_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            // Runs whenever a record becomes active, including from BindDataSource and from
            // clicks. A data record with server matches gets the same "Red" Tag that DRP_Loaded
            // sets.
            if (e.Record.RecordType.ToString() == "DataRecord")
            {
                DataRecord dr = (DataRecord)e.Record;
                if (dr == null)
                    return;

                SelectedStudyRecord = (PatientInfoClass)dr.DataItem;

                if (activeStudy(this.SelectedStudyRecord))
                {
                    int i = dr.Index;
                    this.xamDataGrid_Records.Records[i].Tag = "Red";
                }

                return;

            }
        }

        /// <summary>
        /// Shows study p in the detail panel and returns true when the server has at least one
        /// matching patient. It also switches m_patientinfoKey to p, so the option handlers that
        /// fire while the controls are filled write back into p. Each call flips p.Selected, so
        /// activating the same study twice leaves it as it was.
        /// </summary>
        private bool activeStudy(PatientInfoClass p)
        {
            bool flag = false;

            m_patientinfoKey = p.MRN + "-" + p.LastName + "-" + p.DOB + "-" + p.Accession + "-" + p.StudyUID;
            txtmediaDOB.Text = p.DOB;
            txtmediaMRN.Text = p.MRN;
            txtmediafirstname.Text = p.FirstName;
            txtmedialastname.Text = p.LastName;
            txtmediaMI.Text = p.MI;
            txtmediasex.Text = p.Sex;

            // When the source is locked the combo keeps one selection for every study; otherwise
            // it shows this study's saved source, or the first entry if none is saved.
            if ( !isAcctMgrSourceLocked )
            {
                if ( p.Source != null )
                    comboSource.SelectedItem = p.Source;
                else
                    comboSource.SelectedIndex = 0;
            }

            // Setting these fires the TextChanged handlers, which write the same values back into
            // p.
            MRNPrefix.Text = p.MRNprefix;
            AccPrefix.Text = p.ACCprefix;


            bool isStatic = true;

            SeriesForGrid = getSeriesSource(p.StudyUID,ref isStatic);

            this.xamDataGrid_Series.DataSource = SeriesForGrid;

            // A choice stored on the study, whether from the radio buttons or an earlier
            // activation, takes priority. Otherwise the choice is derived from its series and
            // stored, so later visits keep it.
            if (p.IsStatic != null)
            {
                rbStatic.IsChecked = p.IsStatic;
                rbDynamic.IsChecked = !p.IsStatic;
            }
            else
            {
                rbStatic.IsChecked = isStatic;
                rbDynamic.IsChecked = !isStatic;

                p.IsStatic = isStatic;
            }

            List<Patient> list = new List<Patient>();

            // Reuses the lookup that DRP_Loaded cached. A fresh lookup is used for this call only
            // and is not added to the cache.
            if (jalmetixPatientList.ContainsKey(m_patientinfoKey))
            {
                list = jalmetixPatientList[m_patientinfoKey];
            }
            else
            {
                ServiceResult<List<Patient>> r = UserServiceProxy.GetDBdata(p.MRN, p.Name, p.DOB, p.Sex);

                if (r != null)
                    list = r.Result;
            }

            // A null list returns false without updating the server fields or toggling Selected,
            // so the panel may still show the previous study's server data.
            if (list == null)
                return false;

            if ( list.Count > 0 )
            {
                ShowHideJalmetixServerInfo(Visibility.Visible);

                txtDOB.Text = list[0].Birthdate;
                txtMRN.Text = list[0].MRN;
                txtfirstname.Text = list[0].FirstName;
                txtlastname.Text = list[0].LastName;
                txtMI.Text = list[0].MI;
                txtSex.Text = list[0].Sex;

                flag = true;
            }
            else
            {
                txtDOB.Text = "";
                txtMRN.Text = "";
                txtfirstname.Text = "";
                txtlastname.Text = "";
                txtMI.Text = "";
                txtSex.Text = "";

                ShowHideJalmetixServerInfo(Visibility.Hidden);
                flag = false;
            }


            // Flips Selected instead of setting it.
            if ( p.Selected )
                p.Selected = false;
            else
                p.Selected = true;

            return flag;
        }

        private void rbStatic_Checked(object sender, RoutedEventArgs e)
        {
            // getPatientRecord returns null until a study has been activated; the choice is then
            // dropped.
            PatientInfoClass pc = getPatientRecord();

            if (pc != null)
                pc.IsStatic = true;
        }

        private void rbDynamic_Checked(object sender, RoutedEventArgs e)
        {
            PatientInfoClass pc = getPatientRecord();

            if (pc != null)
                pc.IsStatic = false;
        }

        /// <summary>
        /// Runs for user typing and for the Text assignments in activeStudy and
        /// comboSource_SelectionChanged, so a source's prefixes are copied into the current study
        /// too.
        /// </summary>
        private void MRNPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass pc = getPatientRecord();

            if (pc != null)
                pc.MRNprefix = MRNPrefix.Text;
        }

        private void AccPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            PatientInfoClass pc = getPatientRecord();

            if (pc != null)
                pc.ACCprefix = AccPrefix.Text;
        }

        private void comboSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, for example after the items change;
            // SelectedItem would be null then.
            if (comboSource.SelectedIndex < 0)
                return;

            string name = (sender as ComboBox).SelectedItem.ToString();

            // Unlike PatientInfo_Loaded, this always sends the first pipe segment of OWNER without
            // the trailing pipe.
            var result =
                UserServiceProxy.GetSourceFields(settings.OWNER.Split('|')[0], settings.UserName, name);

            PatientInfoClass pc = getPatientRecord();

            // Both branches leave the prefix boxes disabled. Only a source with fields on the
            // server fills them; otherwise they are cleared. Either way the Text change goes
            // through the TextChanged handlers into the current study.
            if ( result.Result != null && result.Result.source != null )
            {
                MRNPrefix.Text = result.Result.mrnprefix;
                MRNPrefix.IsEnabled = false;
                AccPrefix.Text = result.Result.accprefix;
                AccPrefix.IsEnabled = false;
            }
            else
            {
                MRNPrefix.Text = "";
                AccPrefix.Text = "";
                MRNPrefix.IsEnabled = false;
                AccPrefix.IsEnabled = false;
            }

            if (pc != null)
                pc.Source = name;

        }

        /// <summary>
        /// Linear search that rebuilds each record's composite key and returns the first exact
        /// match. Returns null when no study is active, when a key field has changed since
        /// activation, or when the list is null.
        /// </summary>
        private PatientInfoClass getPatientRecord()
        {
            if (mediaPatient != null && !string.IsNullOrEmpty(m_patientinfoKey))
            {
                foreach (var p in mediaPatient)
                {
                    // Any field change on a record after activation breaks this match, so the
                    // option handlers then do nothing.
                    string k = p.MRN + "-" + p.LastName + "-" + p.DOB + "-" + p.Accession + "-" + p.StudyUID;
                    if (k.Equals(m_patientinfoKey))
                        return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns raw files into study and series rows. With an empty actualTempFolder and a
        /// non-empty folder, the folder is read through its DICOMDIR if it has one; otherwise its
        /// DCM files go through ProcessDCM into ProcessTempFolder with an "Uploaded" folder beside
        /// them. With actualTempFolder set, that folder alone goes through ProcessDCM.
        /// </summary>
        private void loadData(string actualTempFolder, string folder = "")
        {
            using (new WaitCursor())
            {
                lblerror.Visibility = Visibility.Hidden;

                if (string.IsNullOrEmpty(actualTempFolder) && !string.IsNullOrEmpty(folder) )
                {
                    string sf = folder;
                    if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        sf = sf + Path.DirectorySeparatorChar.ToString();
                    }

                    // The DICOMDIR check is case-sensitive to the file system; on Windows
                    // "dicomdir" also matches.
                    if (File.Exists(sf + "DICOMDIR") )
                    {
                        isDicomDir = true;
                        // process dicomdir
                        // Put all the series in there
                        ProcessData.ProcessDicomDir(sf, ref this.study, ref this.series, ref this.seriesUIDMap);
                    }
                    else
                    {
                        ProcessData.ProcessDCM(folder, settings.ProcessTempFolder, Path.Combine(folder, "Uploaded"));
                    }
                }
                else
                    ProcessData.ProcessDCM(actualTempFolder);

                // result starts at 2 so that a DICOMDIR load, which skips ProcessFolder, still
                // takes the success branch through the isDicomDir test. From ProcessFolder, 1
                // means success, 3 means no DCM files were found, and any other value is a general
                // error.
                lock ( padlock )
                {
                    int result = 2;
                    if (!isDicomDir)
                    {
                        result = ProcessData.ProcessFolder(settings.ProcessTempFolder, ref this.study, ref this.series, ref this.seriesUIDMap);                        
                    }

                    if (result == 1 || isDicomDir)
                    {
                        // Records the root that btnPost_Click later compresses for non-DICOMDIR
                        // uploads.
                        m_rootDir = new DirectoryInfo(settings.ProcessTempFolder);

                        string MRN;
                        string name;
                        string lastname;
                        string firstname;
                        string MI;
                        string birthday;
                        string sex;
                        string subfolder;
                        string description;
                        string accession;
                        string modality;
                        string studyDate;

                        foreach (string skey in this.study.Keys)
                        {
                            string studyuid = skey;
                            // Field order: MRN, name, birth date, sex, accession, modalities,
                            // description, study date. A value with fewer than eight fields throws
                            // an IndexOutOfRangeException, which is not caught in this method.
                            string[] svalue = this.study[skey].Split('|');
                            // new object
                            PatientInfoClass pObject = new PatientInfoClass();
                            pObject.StudyUID = studyuid;
                            // MRN Name BirthDate Sex "AccessionNumber" "ModalitiesInStudy" "StudyDescription" "StudyDate"
                            MRN = svalue[0];
                            pObject.MRN = MRN;
                            name = svalue[1];
                            pObject.Name = name;
                            // Splits a caret-separated name into last, first and middle parts. For
                            // "DOE^JOHN^Q" that gives last "DOE", first "JOHN", MI "Q"; missing
                            // parts become empty strings.
                            string[] spArray = name.Split('^');
                            lastname = spArray.Length >= 1 ? spArray[0] : "";
                            firstname = spArray.Length >= 2 ? spArray[1] : "";
                            MI = spArray.Length >= 3 ? spArray[2] : "";
                            pObject.LastName = lastname;
                            pObject.FirstName = firstname;
                            pObject.MI = MI;

                            birthday = svalue[2];
                            // Only eight-character dates are reformatted: "19800315" becomes
                            // "1980-03-15". Any other length is stored as is.
                            if (birthday.Length == 8)
                            {
                                birthday = String.Format("{0}-{1}-{2}", birthday.Substring(0, 4), birthday.Substring(4, 2), birthday.Substring(6, 2));
                            }

                            sex = svalue[3];

                            pObject.DOB = birthday;
                            pObject.Sex = sex;
                            subfolder = studyuid;
                            pObject.Temfolder = Path.Combine(settings.ProcessTempFolder, studyuid, m_sendToServerFoldername);
                            pObject.Subfolder = subfolder;
                            pObject.Selected = false;
                            pObject.GenerateNewPatientID = true;

                            accession = svalue[4];

                            pObject.Accession = accession;
                            modality = svalue[5];
                            pObject.Modality = modality;

                            description = svalue[6];
                            pObject.DESC = description;

                            studyDate = svalue[7];
                            if (studyDate.Length == 8)
                            {
                                studyDate = String.Format("{0}-{1}-{2}", studyDate.Substring(0, 4), studyDate.Substring(4, 2), studyDate.Substring(6, 2));
                            }
                            pObject.StudyDate = studyDate;

                            // A study is a duplicate when its accession, MRN, name, DOB and
                            // StudyUID all match a listed row; duplicates and rows without an MRN
                            // or StudyUID are not added.
                            var pc = from x in mediaPatient
                                     where x.Accession.Equals(pObject.Accession) && x.MRN.Equals(pObject.MRN) && x.Name.Equals(pObject.Name)
                                     && x.DOB.Equals(pObject.DOB) && x.StudyUID.Equals(pObject.StudyUID)
                                     select x;

                            PatientInfoClass pinfo = pc.FirstOrDefault();


                            // Series below are still added to mediaSeries for a skipped study,
                            // because that loop does not depend on this check.
                            if (!string.IsNullOrEmpty(pObject.MRN) && !string.IsNullOrEmpty(pObject.StudyUID) && pinfo == null)
                            {
                                mediaPatient.Add(pObject);
                            }

                            // Get the series associated with this study

                            var SeriesCurrentStudy = from item in this.series.Keys.Select(item1 => new { item1, key = item1.Split('\\')[0] })
                                                     where item.key.Split('|')[0].Equals(studyuid)
                                                     select item.item1;

                            // Picks every series key whose part before the first backslash, up to
                            // the first pipe, equals this StudyUID. For a key "S|A\B" the study
                            // part is "S".
                            foreach (var kseries in SeriesCurrentStudy)
                            {
                                SeriesClass se = new SeriesClass();

                                string[] skeyParts = kseries.Split('\\');

                                se.StudyUID = studyuid;

                                string[] valueParts = this.series[kseries].Split('|');

                                // Two value fields: the SOPUID is the text after the pipe in the
                                // key's first part and the seriesUID is the key's second part.
                                // Three fields: the SOPUID is the third value field and the
                                // seriesUID is the text after the pipe. For key "S|A\B", two
                                // fields give SOPUID "A" and seriesUID "B".
                                if (valueParts.Count() == 2)
                                {
                                    se.SOPUID = skeyParts[0].Split('|')[1];
                                    se.seriesUID = skeyParts[1];
                                }
                                else if (valueParts.Count() == 3)
                                {
                                    se.SOPUID = valueParts[2];
                                    se.seriesUID = skeyParts[0].Split('|')[1];
                                }

                                // The first value field is the description and the second the
                                // image count; the count is only parsed outside DICOMDIR mode.
                                se.seriesDesc = valueParts[0];

                                // in dicomdir case, no DICOM No, since we only show series name
                                try
                                {
                                    if ( !isDicomDir )
                                    {
                                        se.DCMNumber = Int32.Parse(valueParts[1]).ToString();

                                        // A parsed count of zero is shown as 1. A value that fails
                                        // to parse leaves DCMNumber unset, because the catch
                                        // swallows the error.
                                        if (se.DCMNumber == "0")
                                            se.DCMNumber = "1";
                                    }
                                    else
                                        se.DCMNumber = valueParts[1];
                                }
                                catch { }

                                // Static is stored as the opposite of ProcessData's dynamic test
                                // on the SOPUID, and getSeriesSource reads it to pick the study's
                                // default.
                                se.IsStatic = !ProcessData.IsDynamicImage(se.SOPUID);

                                mediaSeries.Add(se);
                            }


                            // Rebinding happens once per study, and each rebind makes the first
                            // record active again.
                            BindDataSource();
                        }
                    }
                    else
                    {
                        if (result == 3)
                        {
                            lblerror.Visibility = Visibility.Visible;
                            lblerror.Content = "No DCMs !";
                            return;
                        }
                        else
                        {
                            lblerror.Visibility = Visibility.Visible;
                            lblerror.Content = "Error in processing files!";
                            return;

                        }
                    }
                }
            }

        }

        void BindDataSource()
        {
            // Clearing the source first makes the grid rebuild from the same list object.
            // Activating record 0 then fires xamDataGrid_Records_RecordActived, which fills the
            // panel for that study.
            this.xamDataGrid_Records.DataSource = null;
            this.xamDataGrid_Records.DataSource = mediaPatient;

            if ( mediaPatient.Count > 0 )
                this.xamDataGrid_Records.Records[0].IsActive = true;
        }

        /// <summary>
        /// The button caption doubles as the state. "Upload" stages and sends; "DONE", set after a
        /// successful send, marks the window Done and closes it.
        /// </summary>
        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ( btnPost.Content.Equals("Upload") )
                {
                    // Node export needs a channel, a non-empty IP and a port that parses as an
                    // integer. Any failure shows one combined message and stops before staging
                    // starts.
                    bool exportToNode = chkEdge.IsChecked == true;
                    if ( exportToNode )
                    {
                        bool err = false;
                        if ( string.IsNullOrEmpty(txtChannel.Text) )
                            err = true;

                        int port = 0;
                        if ( string.IsNullOrEmpty(txtPort.Text) || !int.TryParse(txtPort.Text.Trim(), out port) )
                            err = true;

                        if ( string.IsNullOrEmpty(txtNodeIP.Text) )
                            err = true;

                        if ( err )
                        {
                            frmDialog dgForm = new frmDialog("Invalid Node IP, port or channel Selected For Upload", "", false, false, false, "OK", "", "");

                            dgForm.ShowDialog();

                            return;
                        }
                    }

                    // The wait cursor covers staging only. The worker is started after the using
                    // block ends, so the cursor returns during the send.
                    using (new WaitCursor())
                    {
                        btnSelect.IsEnabled = false;

                        btnPost.IsEnabled = false;
                        btnCancel.IsEnabled = false;

                        textSend.Visibility = Visibility.Visible;
                        textSend.Text = "Processing Data...";
                        textSend.Refresh();

                        // Clears any stop request left over from a cancelled attempt before a new
                        // send begins.
                        ProcessData.stopSending = false;

                        renameDocumentFiles();

                        // Fills in the static flag for studies the user never opened, writes each
                        // study's source and prefixes, and for zip uploads writes the per-study
                        // text file ProcessData produces. Null source and prefixes are passed as
                        // empty strings.
                        foreach (var item in mediaPatient)
                        {
                            if (!item.IsStatic.HasValue)
                            {
                                bool isStatic = true;
                                var se = getSeriesSource(item.StudyUID, ref isStatic);

                                item.IsStatic = isStatic;
                            }

                            // A locked source overrides whatever each study chose. This
                            // dereferences SelectedItem, so it throws if the combo has no
                            // selection.
                            if ( isAcctMgrSourceLocked )
                                item.Source = comboSource.SelectedItem.ToString();

                            if (!exportToNode)
                            {
                                ProcessData.writeTXT(Path.Combine(settings.ProcessTempFolder, item.Subfolder),
                                                     item.MRN, 
                                                     item.Source == null ? "" : item.Source, 
                                                     item.MRNprefix == null ? "" : item.MRNprefix,
                                                     item.ACCprefix == null ? "" : item.ACCprefix, 
                                                     item.GenerateNewPatientID, m_sendToServerFoldername, item.Subfolder,
                                                     item.LastName + (item.FirstName == ""?"":"^"+item.FirstName) + (item.MI == "" ? "" : "^" + item.MI), 
                                                     item.DOB, item.Sex, item.Accession, item.IsStatic.Value);
                                // Each study's write is followed by a 100 ms pause on the UI
                                // thread.
                                Thread.Sleep(100);
                            }
                        }    
                    
                        // This query is deferred. Every later use of unselectedSeries (Count, the foreach
                        // loops, and CopyDirectory) re-evaluates it against mediaSeries as it
                        // stands at that moment. Since nothing here changes Selected between uses,
                        // each pass sees the same set of unselected series.
                        var unselectedSeries = from item in mediaSeries
                                    where !item.Selected
                                    select item;

                        // Equal counts mean no series is selected. This includes an empty
                        // mediaSeries, where both counts are zero. Controls are restored so the
                        // user can select and retry.
                        if (unselectedSeries.Count() == mediaSeries.Count())
                        {
                            frmDialog dgForm = new frmDialog("Nothing Selected For Upload", "", false, false, false, "OK", "", "");

                            dgForm.ShowDialog();

                            btnSelect.IsEnabled = true;

                            btnPost.IsEnabled = true;
                            btnCancel.IsEnabled = true;

                            textSend.Visibility = Visibility.Collapsed;
                            textSend.Text = "";
                            textSend.Refresh();
                            return;
                        }

                        // Gives each study with unselected series a sequence number in the order
                        // found. Its parked folder is named from that number plus "0": the first
                        // study goes to "00", the second to "10", and the eleventh to "100".
                        Dictionary<string, int> studyTransferNumberDic = new Dictionary<string, int>();

                        int total_study_number = 0;

                        inputfoldername = "";

                        // Outside DICOMDIR mode, files are already split per study, series and SOP
                        // in ProcessTempFolder, so unselected ones are moved out before
                        // compressing.
                        if ( !isDicomDir )
                        {
                            foreach (var serie in unselectedSeries)
                            {
                                if (!string.IsNullOrEmpty(serie.seriesUID))
                                {
                                    if (!studyTransferNumberDic.Keys.Contains(serie.StudyUID))
                                    {
                                        studyTransferNumberDic.Add(serie.StudyUID, total_study_number++);
                                    }

                                    // Start source folder process

                                    DirectoryInfo srcDir = new DirectoryInfo(Path.Combine(Path.Combine(Path.Combine(settings.ProcessTempFolder, serie.StudyUID), serie.seriesUID), serie.SOPUID));


                                    // The parked path mirrors the source layout under the numbered
                                    // study folder: <numbered folder>\seriesUID\SOPUID.
                                    string destPath = Path.Combine(Path.Combine(settings.UnProcessedFileTempFolder, studyTransferNumberDic[serie.StudyUID].ToString() + "0"), serie.seriesUID);

                                    destPath = Path.Combine(destPath, serie.SOPUID);

                                    // Copy, then empty the source; together these move the series
                                    // out of what gets compressed.
                                    ProcessData.CopyDirectoryChangeExtension(srcDir.FullName, destPath, true);

                                    Functions.Empty(srcDir);
                                }
                                else
                                {
                                    // An unselected document is deleted from the study folder by
                                    // its description, which must match the name of the file in
                                    // that folder. A missing file is not an error for
                                    // FileInfo.Delete.
                                    FileInfo srcfile = new FileInfo(Path.Combine(settings.ProcessTempFolder, serie.StudyUID) + "\\" + serie.seriesDesc);
                                    srcfile.IsReadOnly = false;
                                    srcfile.Delete();
                                }
                            }

                            // All the unselected series have been moved to the UnProcessedTemp folder.

                            inputfoldername = settings.ProcessTempFolder;

                            // Node export sends the folder as it stands; only zip uploads are
                            // compressed here and then zipped to a fixed name under TEMPPATH.
                            if (!exportToNode)
                            {
                                ProcessData.CompressDCMFileByQRC(m_rootDir);

                                outputzipname = settings.TEMPPATH + "DalsaTro_00_IMAGE.ZIP";
                            }
                        }
                        else
                        {
                            // In DICOMDIR mode nothing has been copied yet. The source media is
                            // copied into ProcessTempFolder, with the unselected series passed
                            // along, then grouped, then compressed.
                            inputfoldername = settings.ProcessTempFolder;
                            if (!System.IO.Directory.Exists(inputfoldername))
                                System.IO.Directory.CreateDirectory(inputfoldername);
                            DirectoryInfo di = new DirectoryInfo(inputfoldername);
                            // The deferred unselectedSeries query is passed in and enumerated
                            // again by the copy routine.
                            ProcessData.CopyDirectory(m_sourceFolder, inputfoldername, true, unselectedSeries);

                            foreach (var serie in unselectedSeries)
                            {
                                // only DCM files will be copied. Since enumerating serie.seriesUID == null collect irrelevant files like dicomdir
                                if (!string.IsNullOrEmpty(serie.seriesUID) )
                                {
                                    if (!studyTransferNumberDic.Keys.Contains(serie.StudyUID))
                                    {
                                        studyTransferNumberDic.Add(serie.StudyUID, total_study_number++);
                                    }

                                    // Start source folder process

                                    DirectoryInfo srcDir = new DirectoryInfo(Path.Combine(Path.Combine(Path.Combine(settings.ProcessTempFolder, serie.StudyUID), serie.seriesUID), serie.SOPUID));


                                    string destPath = Path.Combine(Path.Combine(settings.UnProcessedFileTempFolder, studyTransferNumberDic[serie.StudyUID].ToString() + "0"), serie.seriesUID);

                                    destPath = Path.Combine(destPath, serie.SOPUID);

                                    ProcessData.CopyDirectoryChangeExtension(srcDir.FullName, destPath, true);

                                    Functions.Empty(srcDir);

                                    try
                                    {
                                        // Drops the dictionary entry whose third value field
                                        // equals this SOPUID so the regrouping below does not see
                                        // it again. Two-field values throw here, and the empty
                                        // catch ignores that along with a missing match.
                                        var se = series.Where(item => item.Value.Split('|')[2].Equals(serie.SOPUID));
                                        series.Remove(se.First().Key);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    FileInfo srcfile = new FileInfo(Path.Combine(settings.ProcessTempFolder, serie.StudyUID) + "\\" + serie.seriesDesc);
                                    srcfile.IsReadOnly = false;
                                    srcfile.Delete();
                                }
                            }

                            // Regroups the copied files into study and series folders using the
                            // remaining dictionary entries.
                            ProcessData.AdvancedGroupDCM(di, ref study, ref series, "", ref seriesUIDMap);

                            // Delete non DCM files eg dos files <-- Use case: File > Open instead of Folder > Open, for a Dicomdir
                            ProcessData.DeleteNonDCMFile(di);

                            if (!exportToNode)
                            {
                                ProcessData.CompressDCMFileByQRC(di);
                            }

                            // A second pass runs after grouping and compression and parks
                            // unselected series again. It then deletes a study folder that has no
                            // subfolders left, since compression can leave nested directories
                            // behind.
                            foreach (var serie in unselectedSeries)
                            {
                                if (!string.IsNullOrEmpty(serie.seriesUID))
                                {
                                    if ( !studyTransferNumberDic.Keys.Contains(serie.StudyUID))
                                    {
                                        studyTransferNumberDic.Add(serie.StudyUID, total_study_number++);
                                    }

                                    // Start source folder process

                                    DirectoryInfo srcDir = new DirectoryInfo(Path.Combine(Path.Combine(Path.Combine(settings.ProcessTempFolder, serie.StudyUID), serie.seriesUID), serie.SOPUID));


                                    string destPath = Path.Combine(Path.Combine(settings.UnProcessedFileTempFolder, studyTransferNumberDic[serie.StudyUID].ToString() + "0"), serie.seriesUID);

                                    destPath = Path.Combine(destPath, serie.SOPUID);

                                    ProcessData.CopyDirectoryChangeExtension(srcDir.FullName, destPath, true);

                                    Functions.Empty(srcDir);
                                
                                    #region delete irrelevant directories
                                    // QRC might created unnecessary nested directories like UID1/0064 etc
                                    // delete the directories
                                    DirectoryInfo d1 = new DirectoryInfo(Path.Combine(new string[] { Path.Combine(settings.ProcessTempFolder, serie.StudyUID) }));
                                    // Only a study folder with no subdirectories is emptied of
                                    // files and removed; a folder that still holds selected series
                                    // is kept.
                                    if ( d1.Exists )
                                    {
                                        DirectoryInfo[] dArray = d1.GetDirectories();
                                        if ( dArray == null || dArray.Count() == 0)
                                        {
                                            Functions.Empty(d1);
                                            d1.Delete();
                                        }
                                    }

                                    #endregion
                                }
                            }

                            outputzipname = settings.TEMPPATH + "DalsaTro_00_IMAGE.ZIP";
                        }

                        // Zips the staged folder for server upload; node export sends
                        // inputfoldername directly.
                        if (!exportToNode)
                        {
                            ProcessData.DoCompress(outputzipname, inputfoldername);
                        }

                        progressBar1.Visibility = System.Windows.Visibility.Visible;
                        percentage.Visibility = System.Windows.Visibility.Visible;
                        textPer.Visibility = Visibility.Visible;
                        textPercentage.Visibility = Visibility.Visible;
                        textSend.Text = "Sending...";
                        textSend.Refresh();

                        btnCancel.IsEnabled = true;
                    }
                    
                    // Starts the send on a worker thread, with the node flag as its argument. This
                    // throws if a previous send is still running.
                    m_worker.RunWorkerAsync(exportToNode);
                }
                else if (btnPost.Content.Equals("DONE"))
                {
                    iExit = settings.sendState.Done;
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Posting:" + ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, raises both stop signals, tells the server to drop the upload
        /// folder, marks the outcome Cancelled and closes. The window closes whether or not the
        /// worker has stopped.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to cancel? Studies will have to be resent.", "Information", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ProcessData.stopSending = true;
                if ( m_worker.IsBusy )
                {
                    m_worker.CancelAsync();
                    // Blocks the UI thread for two seconds. worker_DoWork tests
                    // CancellationPending only on entry; after that, the other stop signal set
                    // here is ProcessData.stopSending.
                    Thread.Sleep(2000); // Wait for the worker to finish
                }
                UserServiceProxy.CancelDataUpload(m_sendToServerFoldername);

                iExit = settings.sendState.Cancelled;

                Close();
            }
        }

        /// <summary>
        /// Runs on the worker thread and leaves the outcome in iExit for worker_RunWorkerCompleted.
        /// Node export sends inputfoldername with the panel's current values. Otherwise the zip is
        /// posted, then a merge runs on the returned payload; a failed post becomes PostError and a
        /// failed merge MergeError.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Check that the cancellation hasn't been set yet
            if ((sender as BackgroundWorker).CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            string payload = "";

            // Any argument other than a boxed true, null included, takes the zip path.
            if ( e.Argument != null && e.Argument is bool && (bool)e.Argument ) // export to node
            {
                string source = "", NodeIP = "", MRN = "", Acc = "", Channel = "";
                int Port = 0, Dynamic = 0;

                // Controls may only be read on the UI thread, so their values are copied into
                // locals through a synchronous Dispatcher call. int.Parse was already validated in
                // btnPost_Click, but it runs again and throws if the port text has changed since.
                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    source = comboSource.SelectedItem?.ToString();
                    NodeIP = txtNodeIP.Text?.Trim();
                    MRN = MRNPrefix.Text?.Trim();
                    Acc = AccPrefix.Text?.Trim();
                    Channel = txtChannel.Text?.Trim();
                    Port = int.Parse(txtPort.Text.Trim());
                    Dynamic = rbDynamic.IsChecked == true ? 1 : 0;
                }));

                var adminFolder = settings.OWNER.Split('|')[0];
                
                // A return value of exactly 1 counts as success; anything else is reported as a
                // merge error.
                if ( ProcessData.SendFilesToNode(inputfoldername, NodeIP, Port, Channel, adminFolder, source, Dynamic, MRN, Acc) == 1 )
                    iExit = settings.sendState.Done;
                else
                    iExit = settings.sendState.MergeError;
            }
            else if (ProcessData.SendFiles(outputzipname, m_sendToServerFoldername, 0, ref payload, sender))
            {
                if (ProcessData.MergeFiles(payload))
                {
                    iExit = settings.sendState.Done;
                }
                else
                {
                    iExit = settings.sendState.MergeError;
                }
            }
            else
            {
                iExit = settings.sendState.PostError;
                return;
            }
        }

        /// <summary>
        /// Listener mode only: clears series and dictionaries and reloads the same source.
        /// mediaPatient is kept, and loadData's duplicate check stops studies that are already
        /// listed from being added twice.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (settings.isDicomListener)
            {
                mediaSeries.Clear();
                this.xamDataGrid_Series.DataSource = null;

                study.Clear();
                series.Clear();
                seriesUIDMap.Clear();

                if (string.Equals(m_sourceFolder, settings.TEMPPATH))
                {
                    loadData("", settings.DataTempFolder);
                }
                else
                {
                    loadData("", m_sourceFolder);
                }

                if (mediaPatient.Count == 0)
                    btnPost.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables the node IP, channel and port boxes only while the checkbox is checked.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            txtNodeIP.IsEnabled = chkEdge.IsChecked == true;
            txtChannel.IsEnabled = chkEdge.IsChecked == true;
            txtPort.IsEnabled = chkEdge.IsChecked == true;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. Only Done empties the processing folder, deletes the
        /// zip and switches the button to "DONE". Every other state, Cancelled included, leaves the
        /// staged files and only shows a retry message.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ( iExit == settings.sendState.Done )
            {
                textSend.Text = "Loading Successful...";

                ProcessData.Empty(settings.ProcessTempFolder);
                btnPost.Content = "DONE";
                btnPost.IsEnabled = true;
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;

                // outputzipname is empty after a node export, so no delete is attempted.
                if (!string.IsNullOrEmpty(outputzipname))
                    File.Delete(outputzipname);
            }
            else if (iExit == settings.sendState.PostError)
            {
                textSend.Text = "Posting failed! Please Re-try.";
            }
            else if (iExit == settings.sendState.MergeError)
            {
                textSend.Text = "Merging failed! Please Re-try.";
            }
            else // Cancelled
            {
                textSend.Text = "Processing failed! Please Re-try.";
            }
        }

        /// <summary>
        /// Shows the worker's reported percentage, rounded up. At exactly 100 the status switches
        /// to the merge step that worker_DoWork runs after the send.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Change the value of the ProgressBar to the BackgroundWorker progress.
            progressBar1.Value = e.ProgressPercentage;
            // Set the text.
            this.percentage.Text = ((int)Math.Ceiling(progressBar1.Value)).ToString();

            if ( (int)progressBar1.Value == 100 )
            {
                textSend.Text = "Merging...";
                textSend.Refresh();
            }
        }
        /// <summary>
        /// Lets the user pick a folder, a DICOMDIR, one file or several files, and copies what is
        /// needed into a new timestamped folder under ProcessTempFolder. Then loadData runs on it.
        /// Earlier studies and series are cleared first, but the picked path stays recorded so it
        /// cannot be picked again.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            ProcessData.getDefaultFolder();

            FileFolderDialog ffd = new FileFolderDialog();
            ffd.SelectedPath = settings.DataTempFolder;
            System.Windows.Forms.DialogResult result = ffd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // If already selected same file
                if ( browsedFiles.ContainsKey(ffd.SelectedPath) )
                {
                    // The duplicate check uses the exact path string, so the same folder picked
                    // with different casing counts as new.
                    MessageBox.Show("File already selected", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                browsedFiles.Add(ffd.SelectedPath, "");

                mediaSeries.Clear();
                mediaPatient.Clear();

                // A timestamp down to the millisecond names the folder, so separate browses get
                // separate folders.
                string subdir = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                string tempd = Path.Combine(settings.ProcessTempFolder, subdir);
                Directory.CreateDirectory(tempd);

                // Paths under the Windows CD burning staging folder are rewritten to the optical
                // drive's root, so files are read from the disc itself.
                string defaultFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CDBurning);

                bool IsCdDrive = false;

                if (ffd.SelectedPaths == null)
                {
                    string source = ffd.SelectedPath;
                    string dicomdirName = "dicomdir";

                    if (source.Contains(defaultFolder))
                    {
                        string drive = FenviBex.Common.Functions.ReturnCDDrive();

                        source = source.Replace(defaultFolder, drive);

                        IsCdDrive = true;
                    }

                    // A single plain file, not a DICOMDIR, is copied into tempd. A name ending in
                    // "dcm" also points ProcessTempFolder at tempd for this load, until the reset
                    // after loading below.
                    if (!System.IO.Directory.Exists(source) && System.IO.File.Exists(source) && !source.ToLower().EndsWith(dicomdirName) /* Timing: between 1. user select dicomdir 2. user select to file open */ )
                    {
                        // Single File: Need to copy the single file to temp folder for Process
                        string filename = Path.GetFileName(source);

                        if (File.Exists(tempd + "\\" + filename))
                            System.IO.File.Copy(source, tempd + "\\" + filename, true);
                        else
                            System.IO.File.Copy(source, tempd + "\\" + filename, true);

                        // Records the file's own folder as the data folder; saveFolder stores it
                        // as the default for the next browse.
                        settings.DataTempFolder = Path.GetDirectoryName(source);

                        if (source.ToLower().EndsWith("dcm"))
                            settings.ProcessTempFolder = tempd;
                    }
                    else
                    {
                        if (IsCdDrive)
                        {
                            m_sourceFolder = source;
                        }
                        else
                        {
                            m_sourceFolder = ffd.SelectedPath;
                        }

                        // A DICOMDIR choice is replaced by its containing folder, so loadData
                        // finds the DICOMDIR there and takes the DICOMDIR route.
                        if (m_sourceFolder.ToLower().EndsWith(dicomdirName)) // Dicomdir case
                        {
                            m_sourceFolder = Path.GetDirectoryName(m_sourceFolder);
                            settings.DataTempFolder = m_sourceFolder;
                        }
                        else
                        {
                            settings.DataTempFolder = source;

                            // A folder without a DICOMDIR is copied, with its contents, into
                            // tempd.
                            if (!File.Exists(settings.DataTempFolder + Path.DirectorySeparatorChar + "DICOMDIR"))
                                ProcessData.CopyDirectory(source, tempd, true);
                        }
                    }
                }
                else
                {
                    // Several files arrive as one semicolon-separated string. Each existing entry
                    // is copied into tempd by file name, so two files with the same name in
                    // different folders overwrite each other. The folder of the first existing
                    // file becomes the data folder.
                    string[] sps = ffd.SelectedPaths.Split(';');

                    string source = "";

                    for (int ij = 0; ij < sps.Length; ij++)
                    {
                        string file = sps[ij];

                        if (System.IO.File.Exists(file))
                        {
                            string filename = Path.GetFileName(file);

                            if (file.Contains(defaultFolder))
                            {
                                string drive = FenviBex.Common.Functions.ReturnCDDrive();

                                file = file.Replace(defaultFolder, drive);
                            }

                            if (string.IsNullOrEmpty(source))
                                source = Path.GetDirectoryName(file);

                            System.IO.File.Copy(file, tempd + "\\" + filename, true);
                        }

                    }

                    settings.DataTempFolder = source;
                }

                // Stores the data folder before loading, so it is saved even when no studies are
                // found.
                saveFolder();
                // Read the files in the temp folder tempd
                // Load patient and series
                loadData(tempd, settings.DataTempFolder);

                // ProcessTempFolder is reset to the standard transfer folder only after a load
                // that found studies; otherwise a redirect to tempd set above stays in place.
                if (mediaPatient.Count > 0)
                {
                    btnPost.IsEnabled = true;
                    settings.ProcessTempFolder = Functions.GetWinTempPath() + settings.DATA_TRANSFER;
                }

            }
        }

        /// <summary>
        /// Encrypts the current data folder and writes it to the shared ini under the DATA_TRANSFER
        /// section as "Default Work Folder".
        /// </summary>
        private void saveFolder()
        {
            string iFile = FenviBex.Common.Functions.GetWinTempPath() + "DalsaTro.ini";

            string sf = CryptorEngine.Encrypt(settings.DataTempFolder, true);

            ReadWriteINIfile.SaveSectionValue(settings.DATA_TRANSFER, "Default Work Folder", sf, iFile);
        }
    }
}
