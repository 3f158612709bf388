/*
 * Code-behind for the main window, which shows the patient read from the info file in the working
 * directory, a grid of its studies and a grid of the active study's series, and starts external
 * viewers for them. The constructor reads the patient section and keeps the study count, the
 * Loaded handler uses that count to fill the study grid, and activating a study maps its
 * zero-based Number to a numerically named subfolder whose series fill the second grid. That
 * series list stays in sed, which a study double-click hands to DisplayStudy; a series
 * double-click opens one item through DisplaySeries.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Collections.Generic;
namespace ZaldeVel
{
    public partial class MainWindow : Window
    {
         
        /// <summary>
        /// Win32 LoadLibrary; the constructor uses it only to load the DLL named there, and the
        /// returned handle is ignored.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        public static extern int LoadLibrary(string lpFileName);
        /// <summary>
        /// File name of the sectioned key=value info file, resolved against the working directory
        /// captured at startup.
        /// </summary>
        private string _JalmetixInfoFile = "PicomInfo.DAT";
        private string _DATFilePath = "";
        private int NumberOfStudies = 0;
        /// <summary>
        /// Series of the most recently activated study; null until a study is activated, and an
        /// empty list when no matching folder exists.
        /// </summary>
        private BindingList<SeriesData> sed;
        /// <summary>
        /// Working directory at construction time; the info file, the study folders and the viewer
        /// executables are all resolved against it.
        /// </summary>
        private string _CurrentDirectory = "";   
        public MainWindow()
        {
            InitializeComponent();
            _CurrentDirectory = Environment.CurrentDirectory;
            // When CurrentDOTNETVersion reports below 4, ZaldeVel_old.exe is started from the same
            // folder and shutdown is requested after a 500 ms pause; the constructor does not
            // return here, so the lines after this block still run.
            if (Utils.Common.CurrentDOTNETVersion() < 4)
            {
                Process p=new Process ();
                p.StartInfo.FileName=Path.Combine( _CurrentDirectory,"ZaldeVel_old.exe");
                p.Start();
                System.Threading.Thread.Sleep(500);
                Application.Current.Shutdown();
            }
            LoadLibrary("JalmetixOEM.dll");
            _DATFilePath = Path.Combine(_CurrentDirectory, _JalmetixInfoFile);
            // Reading the patient in the constructor guarantees NumberOfStudies is set before
            // frmCDExplorer_Loaded uses it.
            PatientData pt = GetData.ReadPatientInfo(_DATFilePath, "Patient");
            infoBorder.DataContext = pt;
            NumberOfStudies = pt.NumberOfStudies;
        }

        /// <summary>
        /// Lets the window be dragged by a left press that reaches this handler; DragMove throws
        /// InvalidOperationException when the button is no longer down, which the empty catch
        /// absorbs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                this.DragMove();
            }
            catch { }
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                return;
            }
            this.WindowState = WindowState.Maximized;
            this.Height -= 60;
            this.Width -= 10;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
                return;
            }
            this.WindowState = WindowState.Minimized;
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
        }

        /// <summary>
        /// Fills the study grid; with NumberOfStudies 0, for example when the info file is missing,
        /// the grid is bound to an empty list.
        /// </summary>
        private void frmCDExplorer_Loaded(object sender, RoutedEventArgs e)
        {
            BindingList<StudyData> list = GetData.ReadStudyInfo(_DATFilePath, "Study",NumberOfStudies);
            xamDataGrid_Studyt.DataSource = list;
        } 
        

        private void frmCDExplorer_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Makes the first study record active when it is not already; an empty grid makes
        /// Records[0] throw, which the catch ignores.
        /// </summary>
        private void DRP_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (xamDataGrid_Studyt.Records[0].IsActive == false)
                    xamDataGrid_Studyt.Records[0].IsActive = true;
            }
            catch { }
        }

        /// <summary>
        /// Hides Number, the zero-based folder index, from the StudyData layout; it stays on the
        /// record for xamDataGrid_Study_RecordActived.
        /// </summary>
        private void xamDataGrid_Study_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            if (object.Equals(e.FieldLayout.Key, "StudyData"))
            {
                e.FieldLayout.Fields["Number"].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the series of the newly active study. The folder is the first subfolder of the
        /// working directory whose name parses as an integer equal to the study's Number: Number 2
        /// matches a folder named '2' or '02', while non-numeric names are skipped.
        /// </summary>
        private void xamDataGrid_Study_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = ((XamDataGrid)sender).ActiveRecord as DataRecord;
            if (record != null)
            {
                e.Record.IsSelected = true;

                StudyData sd = (StudyData)record.DataItem;
                DirectoryInfo dir = new DirectoryInfo(_CurrentDirectory);
                List<string> folderNames=(from subDirectory in dir.GetDirectories()
                                  select subDirectory.Name).ToList();
                string studyFolder ="";
                foreach (string s in folderNames)
               {
                    int folderNumber = 0;
                    if (int.TryParse(s, out folderNumber))
                    { 
                        if (folderNumber == sd.Number)
                        { studyFolder= s; break; }
                }
                }
                // With no matching folder sed becomes an empty list, so a later study double-click
                // opens nothing; the series grid's DataSource is left as it was.
                if (string.IsNullOrEmpty(studyFolder)) { sed = new BindingList<SeriesData>(); return; }
               studyFolder = Path.Combine(_CurrentDirectory, studyFolder);
                sed = GetData.GetSeriesData(studyFolder);
                xamDataGrid_Series.DataSource = sed;
            }
        }

        /// <summary>
        /// Opens the whole active study. The ancestor search confirms the double-click landed
        /// inside a record row, so clicks elsewhere do nothing; the series come from sed, filled
        /// when the study was activated.
        /// </summary>
        private void xamDataGrid_Study_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject depobj = e.OriginalSource as DependencyObject;
                if (depobj == null)
                {
                    return;
                }
             
                DataRecordPresenter presenter = Infragistics.Windows.Utilities.GetAncestorFromType(depobj, typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (presenter == null)
                {
                    return;
                }
                if (presenter.Record != null)
                {
                    DataRecord record = ((XamDataGrid)sender).ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        DisplayStudy(sed);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_Study_PreviewMouseDoubleClick:" + ex.Message);
            }
        }

        /// <summary>
        /// Same hit test as the study grid, then opens the single series of the active record.
        /// </summary>
        private void xamDataGrid_Series_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject depobj = e.OriginalSource as DependencyObject;
                if (depobj == null)
                {
                    return;
                }
                DataRecordPresenter presenter = Infragistics.Windows.Utilities.GetAncestorFromType(depobj, typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (presenter == null)
                {
                    return;
                }
                if (presenter.Record != null)
                {
                    DataRecord record = ((XamDataGrid)sender).ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        SeriesData sd = (SeriesData)record.DataItem;
                        DisplaySeries(sd);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_Series_PreviewMouseDoubleClick:" + ex.Message);
            }
        }

        /// <summary>
        /// Picks a viewer by Type, matching the tags GetData assigns; a row with null Type throws
        /// on Equals, and the caller's catch reports it.
        /// </summary>
        private void DisplaySeries(SeriesData sd)
        {
            if (sd.Type.Equals("ECG"))
            {
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName =Path.Combine( _CurrentDirectory,"PViewECG.exe");
                p.StartInfo.Arguments = sd.FilePath;
                p.Start();
            }
            else if (sd.Type.Equals("Image"))
            {
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName =Path.Combine( _CurrentDirectory,"PViewXYZ.exe" );
                p.StartInfo.Arguments = "/file=" + sd.FilePath;
                p.Start();
            }
            else if (sd.Type.Equals("Sequence"))
            {
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = Path.Combine(_CurrentDirectory, "PViewXYT.exe"); 
                p.StartInfo.Arguments = sd.FilePath;
                p.Start();
            }
            else
            {
                // Only FileName and Verb are set, so the file opens in its associated program
                // through the shell, which UseShellExecute allows by default on .NET Framework.
                ProcessStartInfo startInfo = new ProcessStartInfo(); 
                startInfo.FileName = sd.FilePath;
                startInfo.Verb = "Open";
                Process process = new Process();
                process.StartInfo = startInfo;
                process.Start();
            }
        }

        /// <summary>
        /// Opens a study's series in one go. The scan stops at the first ECG or Sequence row and
        /// launches that viewer; Image rows met before it are joined with ';' and sent together to
        /// PViewXYZ.exe after the loop. Example: Image A, Image B, Sequence C, Image D starts
        /// PViewXYT.exe with C, then PViewXYZ.exe with '/file=A;B;', leaving D out. Other types are
        /// ignored.
        /// </summary>
        private void DisplayStudy(BindingList<SeriesData> sds)
        {
            try
            {
                string imgfile = "";
                // A null sds, before any study has been activated, or a row with null Type throws
                // here, and the catch below shows it.
                foreach (SeriesData sd in sds)
                {
                    if (sd.Type.Equals("ECG"))
                    {
                        Process p = new System.Diagnostics.Process();
                        p.StartInfo.FileName = Path.Combine(_CurrentDirectory, "PViewECG.exe"); 
                        p.StartInfo.Arguments = sd.FilePath;
                        p.Start();
                        break;
                    }
                    else if (sd.Type.Equals("Image"))
                    {
                        imgfile = imgfile == "" ? sd.FilePath : imgfile + ";" + sd.FilePath;
                    }
                    else if (sd.Type.Equals("Sequence"))
                    {
                        Process p = new System.Diagnostics.Process();
                        p.StartInfo.FileName = Path.Combine(_CurrentDirectory, "PViewXYT.exe");
                        p.StartInfo.Arguments = sd.FilePath;
                        p.Start();
                        break;
                    }
                }
                if (imgfile != "")
                {
                    Process p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = Path.Combine(_CurrentDirectory, "PViewXYZ.exe"); 
                    // The argument ends with ';', unlike DisplaySeries, which passes a single path
                    // without it.
                    p.StartInfo.Arguments = "/file=" + imgfile + ";";
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Display Images error:" + ex.Message);
            }
        }

        private void xamDataGrid_Series_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
