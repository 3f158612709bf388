/*
 * Lets the user tick studies and files of one patient and write them to a folder, a burned disc or
 * a publish job, as DICOM, PICOM or both. Loaded creates a CreateCD and SetData loads a DataSet
 * whose Tables[0] lists studies and Tables[1] their file rows. Activating a study copies its child
 * rows into m_SeriesView for the lower grid, so every tick is written both to that copy and to
 * Tables[1], and headerID names the study being acted on. The mode controls decide which files may
 * be ticked and which stored folder m_Folder uses. Save, Build and Publish read the controls on
 * the UI thread and pass plain flags to SaveBuildFiles, which downloads, converts and lays out the
 * files, reporting progress through the dispatcher. Closing stores the lossless choices through
 * cc.Save and releases the data.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using FenviBex.IO;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using MelbeMex.AppClass;
using static MelbeMex.AppClass.PCLayoutINI;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.HelpViewer;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmMakeMedia : Window
    {
        /// <summary>
        /// Created in frmMakeMedia_Loaded rather than at construction, so m_Folder returns an empty
        /// string until then; its mode, folder and lossless flags are written back by cc.Save when
        /// the window closes.
        /// </summary>
        private CreateCD cc;

        /// <summary>
        /// Replaced by the StudyClass given to the second constructor; its UID and Owner pick the
        /// study row that is highlighted on load and cannot be unticked, and its patient fields
        /// fill PicomInfo.DAT and the publish job file.
        /// </summary>
        private readonly StudyClass hc = new StudyClass();
        /// <summary>
        /// View over Tables[0], the study list bound to the upper grid; rebuilt by every SetData
        /// call.
        /// </summary>
        private DataView m_StudyView;
        /// <summary>
        /// View over a detached copy of the active study's rows (see
        /// xamDataGrid_Media_Study_RecordActived); null when no study is active or the active study
        /// has no rows, so code that writes to it checks for null first.
        /// </summary>
        private DataView m_SeriesView;
        /// <summary>
        /// Tables[0] holds studies and Tables[1] the file rows of all of them, linked by the
        /// "header_child_FK" relation and the shared id column; SaveBuildFiles reads every
        /// selection from these two tables.
        /// </summary>
        private DataSet m_DataSet;

        private MakeMediaModel m;
        /// <summary>
        /// id of the study whose rows the series handlers act on; set when a study row is activated
        /// and also when a study's Selected cell is edited, so after ticking another study it names
        /// that study rather than the one shown in the lower grid.
        /// </summary>
        private int headerID;

        /// <summary>
        /// Captured while the window is constructed on the UI thread, so the ContinueWith callbacks
        /// after a background build run there and may touch controls.
        /// </summary>
        private readonly TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

        #region var

        /// <summary>
        /// Output folder for the current mode: the DICOM folder while cc.bDicomExport is set,
        /// otherwise the PICOM folder. Before Loaded creates cc it reads as empty and assignments
        /// are dropped. Switching the mode therefore switches which stored folder is read and
        /// written.
        /// </summary>
        private string m_Folder
        {
            get
            {
                if (cc != null)
                {
                    if (!cc.bDicomExport) return cc.mediaPicomFolder;
                    return cc.mediaDicomFolder;
                }

                return string.Empty;
            }
            set
            {
                if (cc != null)
                {
                    if (cc.bDicomExport)
                        cc.mediaDicomFolder = value;
                    else
                        cc.mediaPicomFolder = value;
                }
            }
        }

        /// <summary>
        /// Scratch area under the output folder, e.g. D:\Media gives D:\Media\Temp; Build clears it
        /// and builds inside it, and Save builds in a per-user folder beneath it.
        /// </summary>
        private string m_workFolder => Path.Combine(m_Folder, "Temp");

        #endregion var

        public frmMakeMedia()
        {
            InitializeComponent();

            // Both handlers are detached again in frmmakeMedia_Closed.
            Loaded += frmMakeMedia_Loaded;
            Closed += frmmakeMedia_Closed;

            // The help and publish buttons only appear when the matching setting allows them.
            btnHelp.Visibility = settings.IsHelpSupported ? Visibility.Visible : Visibility.Collapsed;

            btnPublish.Visibility = GeneralSetting.Instance.bDiscPublish ? Visibility.Visible : Visibility.Collapsed;
        }

        public frmMakeMedia(StudyClass sc) : this()
        {
            // A readonly field may still be assigned in a constructor, so this replaces the empty
            // StudyClass from the field initializer before any handler runs.
            hc = sc;
            infoBorder.DataContext = hc;
        }

        /// <summary>
        /// Lets the window be dragged from any left-button press. DragMove throws when the left
        /// button is no longer down, so the empty catch ignores that case.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);

                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }
            catch
            {
            }
        }

        private void frmMakeMedia_Loaded(object sender, RoutedEventArgs e)
        {
            // The window opens at the top-left corner of the screen.
            Top = 0;
            Left = 0;

            xamDataGrid_Media_Study.FontSize = settings.Font_Size;
            xamDataGrid_Media_Series.FontSize = settings.Font_Size;

            // cc must exist before the radio buttons and checkboxes are set from it below.
            cc = new CreateCD();

            // With PICOM media turned off in the general settings, DICOM export is forced and the
            // PICOM choices are hidden.
            if (!GeneralSetting.Instance.bPicomMedia)
            {
                cc.bDicomExport = true;
                rdPICOM.Visibility = Visibility.Collapsed;
                chkDICOMimageWithPICOMCD.Visibility = Visibility.Collapsed;
            }

            rdDICOM.IsChecked = cc.bDicomExport;
            rdPICOM.IsChecked = !cc.bDicomExport;
            chkCT.IsChecked = cc.bCTLossLessDICOM;
            chkMG.IsChecked = cc.bMGLossLessDICOM;
            chkMR.IsChecked = cc.bMRLossLessDICOM;
            chkOthers.IsChecked = cc.bCRDXRFLossLessDICOM;

            // Without the folder whose files CopyFilesFromDataToTemp copies into PICOM output, the
            // PICOM choices are disabled and DICOM is checked instead; otherwise the combined
            // option takes its stored value.
            if (!Directory.Exists(cc.mediaPicomCDFolder))
            {
                rdPICOM.IsEnabled = false;
                chkDICOMimageWithPICOMCD.IsEnabled = false;
                rdDICOM.IsChecked = true;
            }
            else
                chkDICOMimageWithPICOMCD.IsChecked = cc.bDicomImageWithPICOMCD;

            // The priors count for this window starts from the general Priors setting; editing the
            // box changes only MakeMedia_Priors.
            settings.MakeMedia_Priors = settings.Priors;

            // Runs after the mode is settled because it passes !cc.bDicomExport to the model; it
            // is called again only when the priors count changes, not on a mode change.
            SetData();

            // At most four digits, further held to 0–1000 and validated as a 16-bit integer, which
            // txtPriors_ValueChanged relies on when it calls Convert.ToInt16.
            txtpriors.Mask = "9999";

            txtpriors.maskedText.ValueConstraint = new Infragistics.Windows.Editors.ValueConstraint
            {
                MinInclusive = 0,
                MaxInclusive = 1000,
                ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Integer16
            };
            txtpriors.Text = settings.MakeMedia_Priors.ToString();
            // Subscribed after the initial Text is set, so filling the box here does not reach
            // txtPriors_ValueChanged and load the data a second time.
            txtpriors.ValueChangedEvent += txtPriors_ValueChanged;
        }

        private void SetData()
        {
            // Builds a new model for hc's MRN, UID, owner and study time and binds its study table
            // to the upper grid; the lower grid is filled later, when a study row is activated.
            using (new WaitCursor())
            {
                m = new MakeMediaModel(hc.MRN, hc.UID, hc.Owner, hc.StudyDateTime);
                m_DataSet = new DataSet();

                // Passes true when PICOM export is selected.
                m_DataSet = m.GetStudySeriesDataSet(!cc.bDicomExport);

                // Empty filter and sort strings give every current row in the table's own order.
                m_StudyView = new DataView(m_DataSet.Tables[0], "", "", DataViewRowState.CurrentRows);
                xamDataGrid_Media_Study.DataSource = m_StudyView;
            }
        }

        private void txtPriors_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty or cleared box counts as zero priors; any other value is already within
            // 0–1000 and fits Int16.
            if (txtpriors.maskedText.Value == null || txtpriors.maskedText.Value.ToString() == "")
                settings.MakeMedia_Priors = 0;
            else
                settings.MakeMedia_Priors = Convert.ToInt16(txtpriors.maskedText.Value);

            // The grid is detached before SetData replaces the DataSet and views, then bound to
            // the new study view.
            xamDataGrid_Media_Study.DataSource = null;
            SetData();
        }

        private void frmmakeMedia_Closed(object sender, EventArgs e)
        {
            // The four lossless choices are copied into cc and persisted by cc.Save together with
            // the mode and folders.
            cc.bCTLossLessDICOM = chkCT.IsChecked.Value;
            cc.bMGLossLessDICOM = chkMG.IsChecked.Value;
            cc.bMRLossLessDICOM = chkMR.IsChecked.Value;
            cc.bCRDXRFLossLessDICOM = chkOthers.IsChecked.Value;

            cc.Save();

            // Handlers, record styles and field settings are released so the grids keep no
            // references to them; m is disposed without a null check because Loaded has called
            // SetData, which sets it.
            txtpriors.ValueChangedEvent -= txtPriors_ValueChanged;
            xamDataGrid_Media_Study.FieldLayoutSettings.DataRecordPresenterStyle = null;
            xamDataGrid_Media_Series.FieldLayoutSettings.DataRecordPresenterStyle = null;

            xamDataGrid_Media_Study.FieldLayouts[0].FieldSettings = null;
            xamDataGrid_Media_Series.FieldLayouts[0].FieldSettings = null;

            Loaded -= frmMakeMedia_Loaded;
            Closed -= frmmakeMedia_Closed;

            m.Dispose();
            m_StudyView?.Dispose();
            m_SeriesView?.Dispose();
            m_DataSet?.Dispose();
        }


        private void xamDataGrid_Media_Study_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Only the named layout is changed: these study fields get AllowHiding set to Always.
            if (Equals(e.FieldLayout.Key, "StudyFieldLayout"))
            {
                e.FieldLayout.Fields["SUID"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["id"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["date"].Settings.AllowHiding = AllowFieldHiding.Always;
            }
        }

        private void xamDataGrid_Media_Series_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Only the named layout is changed: these file fields get AllowHiding set to Always.
            if (Equals(e.FieldLayout.Key, "SeriesFieldLayout"))
            {
                e.FieldLayout.Fields["desc"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["ObjectType"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["ObjectId"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["FileName"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["SeriesUID"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["FileSize"].Settings.AllowHiding = AllowFieldHiding.Always;
                e.FieldLayout.Fields["id"].Settings.AllowHiding = AllowFieldHiding.Always;
            }
        }

        private void DRP_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs as each record presenter loads; anything that is not a data record, such as a
            // header, is skipped.
            var render = (sender as DataRecordPresenter).Record as DataRecord;
            if (render.RecordType.ToString() != "DataRecord")
                return;

            // The row for hc's own study, matched on UID exactly and on owner without regard to
            // case, is tagged "Red" and made the active record, so the grid opens on it.
            if (render.Cells["SUID"].Value.ToString().Equals(hc.UID) &&
                render.Cells["owner"].Value.ToString().ToLower().Equals(hc.Owner.ToLower()))
            {
                var recordPosition = render.Index;
                xamDataGrid_Media_Study.Records[recordPosition].Tag = "Red";
                render.IsActive = true;
            }
        }

        private void xamDataGrid_Media_Study_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            // Cleared first so a study without rows leaves the lower grid empty instead of showing
            // the previous study's rows.
            m_SeriesView = null;
            if (e.Record.RecordType.ToString() == "DataRecord")
            {
                var render = (DataRecord)e.Record;
                if (render != null)
                {
                    // The id cell ties the grid row to its DataRow in Tables[0] and, through
                    // header_child_FK, to its rows in Tables[1].
                    headerID = Convert.ToInt32(render.Cells["id"].Value);
                    foreach (DataRow dr in m_DataSet.Tables[0].Rows)
                        if (Convert.ToInt32(dr["id"]) == headerID)
                        {
                            DataRow[] cRows = dr.GetChildRows("header_child_FK");
                            // CopyToDataTable throws on an empty set of rows, so a study without
                            // rows leaves m_SeriesView null.
                            if (cRows.Length == 0) break; //no series


                            // CopyToDataTable builds a separate table, so edits in the lower grid
                            // do not reach Tables[1] by themselves; the cell handlers write each
                            // change to both.
                            m_SeriesView = new DataView(cRows.CopyToDataTable(), "", "", DataViewRowState.CurrentRows);
                            break;
                        }

                    // Applies the current mode's rule to the rows before they are shown, e.g. a
                    // ticked study in DICOM mode shows its files that bIsDCMFile rejects unticked.
                    CheckDefaultSeries(rdPICOM.IsChecked.GetValueOrDefault());
                    xamDataGrid_Media_Series.DataSource = m_SeriesView;
                }
            }
        }


        private void xamDataGrid_Media_Study_CellChanged(object sender, CellChangedEventArgs e)
        {
            var render = e.Cell.Record;
            if (render == null || render.Cells == null)
                return;

            // Only edits of the Selected checkbox matter; e.Editor.Value holds the new tick state.
            if (e.Cell.Field.Name == "Selected")
            {
                headerID = (int)render.Cells["id"].Value;
                // The study passed to the window cannot be unticked: the editor is forced back to
                // true and the row stays selected.
                if (render.Cells["SUID"].Value.ToString().Equals(hc.UID) &&
                    render.Cells["owner"].Value.ToString().ToLower().Equals(hc.Owner.ToLower()))
                {
                    e.Editor.Value = true;
                    render.IsSelected = true;
                    return;
                }

                // A study without series has no series view; only Tables[1] is updated then.
                if (m_SeriesView != null)
                {
                    // When the edited study is not the one shown below, the id filter in
                    // SelectSeries matches none of m_SeriesView's rows, so in effect only
                    // Tables[1] changes.
                    SelectSeries(m_SeriesView.Table, Convert.ToBoolean(e.Editor.Value));
                    m_SeriesView.Table.AcceptChanges();
                }
                // Tables[1] holds the rows of every study and is what SaveBuildFiles reads.
                SelectSeries(m_DataSet.Tables[1], Convert.ToBoolean(e.Editor.Value));
                m_DataSet.Tables[1].AcceptChanges();
            }
        }

        /// <summary>
        /// Sets Selected on the rows of study headerID in dt. In the DICOM modes only files
        /// accepted by MakeMediaModel.bIsDCMFile follow bSelect: with rows X accepted and Y
        /// rejected, ticking sets X true and Y false, while unticking sets X false and leaves Y as
        /// it was. In PICOM mode every row of that study follows bSelect.
        /// </summary>
        private void SelectSeries(DataTable dt, bool bSelect)
        {
            foreach (DataRow ds in dt.Rows)
                if (rdDICOM.IsChecked.GetValueOrDefault() || rdDICOMUSB.IsChecked.GetValueOrDefault())
                {
                    if ((int)ds["id"] == headerID)
                        if (MakeMediaModel.bIsDCMFile(Convert.ToString(ds["FileName"])))
                            ds["Selected"] = bSelect;
                        else if (bSelect)
                            ds["Selected"] = false;
                }
                else
                {
                    if ((int)ds["id"] == headerID)
                        ds["Selected"] = bSelect;
                }
        }

        private void xamDataGrid_Media_Series_CellChanged(object sender, CellChangedEventArgs e)
        {
            var render = e.Cell.Record;
            if (render == null || render.Cells == null)
                return;

            if (e.Cell.Field.Name == "Selected")
            {
                var series_uid = render.Cells["SeriesUID"].Value.ToString();
                var fileName = render.Cells["FileName"].Value.ToString();

                // In the DICOM modes a file that bIsDCMFile rejects cannot be ticked; the editor
                // is forced back to false.
                if (rdDICOM.IsChecked.GetValueOrDefault() || rdDICOMUSB.IsChecked.GetValueOrDefault())
                    if (!MakeMediaModel.bIsDCMFile(fileName))
                        e.Editor.Value = false;

                // The grid row belongs to the detached copy, so the matching Tables[1] rows, found
                // by SeriesUID together with FileName because one series holds several files, get
                // the same value.
                foreach (DataRow ds in m_DataSet.Tables[1].Rows)
                    if (ds["SeriesUID"].ToString() == series_uid && ds["FileName"].ToString() == fileName)
                        ds["Selected"] = Convert.ToBoolean(e.Editor.Value);

                m_DataSet.Tables[1].AcceptChanges();
            }
        }

        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere in a file row toggles its Selected cell, except on the Selected
            // cell itself, whose checkbox edit goes through xamDataGrid_Media_Series_CellChanged.
            var render = (sender as DataRecordPresenter).DataRecord;
            var cp = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(CellValuePresenter),
                false) as CellValuePresenter;
            if (render != null && cp != null)
                if (render.RecordType.ToString() == "DataRecord" &&
                    cp.Field.Name != "Selected")
                {
                    // The new value is the inverse of the current one, then forced to false in the
                    // DICOM modes for a file bIsDCMFile rejects.
                    var value = false;
                    if (!Convert.ToBoolean(render.Cells["Selected"].Value))
                        value = true;
                    else
                        value = false;

                    var series_uid = render.Cells["SeriesUID"].Value.ToString();
                    var fileName = render.Cells["FileName"].Value.ToString();
                    if (rdDICOM.IsChecked.GetValueOrDefault() || rdDICOMUSB.IsChecked.GetValueOrDefault())
                        if (!MakeMediaModel.bIsDCMFile(fileName))
                            value = false;

                    // Written to the grid cell and to the Tables[1] rows with the same SeriesUID
                    // and FileName, the keys the series CellChanged handler uses.
                    render.Cells["Selected"].Value = value;

                    foreach (DataRow ds in m_DataSet.Tables[1].Rows)
                        if (ds["SeriesUID"].ToString() == series_uid && ds["FileName"].ToString() == fileName)
                            ds["Selected"] = value;

                    m_DataSet.Tables[1].AcceptChanges();
                }
        }

        private void rdDICOM_Checked(object sender, RoutedEventArgs e)
        {
            // Drops the rejected files of the active study if that study is ticked, before the
            // mode flags change.
            CheckDefaultSeries(false);
            // rdPICOM is cleared before the combined checkbox is unchecked. Its Unchecked handler
            // then sees no PICOM mode and leaves the lossless boxes as they are, so the combined
            // flag is cleared here.
            rdPICOM.IsChecked = false;
            // Setting bDicomExport switches m_Folder to the DICOM folder, shown in textfolder
            // below; the lossless group becomes usable and the combined option is cleared and
            // disabled.
            cc.bDicomExport = true;
            cc.bDicomImageWithPICOMCD = false;
            gblossless.IsEnabled = true;
            chkDICOMimageWithPICOMCD.IsEnabled = false;
            chkDICOMimageWithPICOMCD.IsChecked = false;

            btnsearch.IsEnabled = true;
            textfolder.Text = m_Folder;
        }

        private void rdDICOMUSB_Checked(object sender, RoutedEventArgs e)
        {
            // rdDICOM is cleared first and rdDICOM_Checked is then reused for its shared settings,
            // so the builds see rdDICOMUSB as the chosen mode with cc.bDicomExport set; rdDICOMUSB
            // is checked again afterwards.
            rdDICOM.IsChecked = false;

            rdDICOM_Checked(sender, e);

            rdDICOMUSB.IsChecked = true;

            // Browsing is disabled in this mode, and setControlsProperty keeps it disabled after a
            // build.
            btnsearch.IsEnabled = false;
        }

        private void rdPICOM_Checked(object sender, RoutedEventArgs e)
        {
            // In PICOM mode CheckDefaultSeries only clears the rows of an unticked active study;
            // files of every type may stay ticked.
            CheckDefaultSeries(true);
            rdDICOM.IsChecked = false;
            rdDICOMUSB.IsChecked = false;

            // Clearing bDicomExport makes m_Folder read and write the PICOM folder; the lossless
            // boxes are cleared and locked until the combined option is ticked.
            cc.bDicomExport = false;
            gblossless.IsEnabled = false;
            chkDICOMimageWithPICOMCD.IsEnabled = true;
            chkCT.IsChecked = false;
            chkMG.IsChecked = false;
            chkMR.IsChecked = false;
            chkOthers.IsChecked = false;

            btnsearch.IsEnabled = true;
            textfolder.Text = m_Folder;
        }

        private void chkDICOMimageWithPICOMCD_Checked(object sender, RoutedEventArgs e)
        {
            // Only in PICOM mode does the combined option unlock the lossless boxes and set
            // cc.bDicomImageWithPICOMCD.
            if (rdPICOM.IsChecked.GetValueOrDefault())
            {
                gblossless.IsEnabled = true;
                cc.bDicomImageWithPICOMCD = true;
            }
        }

        private void chkDICOMimageWithPICOMCD_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking the combined option in PICOM mode locks and clears the lossless boxes
            // again.
            if (rdPICOM.IsChecked.GetValueOrDefault())
            {
                gblossless.IsEnabled = false;
                chkCT.IsChecked = false;
                chkMG.IsChecked = false;
                chkMR.IsChecked = false;
                chkOthers.IsChecked = false;
                cc.bDicomImageWithPICOMCD = false;
            }
        }

        /// <summary>
        /// Applies the mode's rule to the rows of study headerID in Tables[1] and in the detached
        /// copy. If that study is ticked and IsPICOM is false, its files rejected by bIsDCMFile are
        /// unticked; if ticked and IsPICOM is true, nothing changes; if unticked, all its rows are
        /// unticked. Does nothing while no detached copy exists.
        /// </summary>
        private void CheckDefaultSeries(bool IsPICOM)
        {
            if (m_DataSet == null || m_SeriesView == null)
                return;
            foreach (DataRow ds in m_DataSet.Tables[0].Rows)
                if (Convert.ToInt32(ds["id"]) == headerID)
                {
                    if (Convert.ToBoolean(ds["Selected"]))
                    {
                        foreach (DataRow dss in m_DataSet.Tables[1].Rows)
                            if (!IsPICOM && Convert.ToInt32(dss["id"]) == headerID &&
                                !MakeMediaModel.bIsDCMFile(Convert.ToString(dss["FileName"])))
                                dss["Selected"] = false;
                        m_DataSet.Tables[1].AcceptChanges();
                        foreach (DataRow dss in m_SeriesView.Table.Rows)
                            if (!IsPICOM && Convert.ToInt32(dss["id"]) == headerID &&
                                !MakeMediaModel.bIsDCMFile(Convert.ToString(dss["FileName"])))
                                dss["Selected"] = false;
                        m_SeriesView.Table.AcceptChanges();
                    }
                    else
                    {
                        foreach (var dss in m_DataSet.Tables[1].Rows.Cast<DataRow>()
                                     .Where(dr => Convert.ToInt32(dr["id"]) == headerID))
                            dss["Selected"] = false;
                        m_DataSet.Tables[1].AcceptChanges();

                        foreach (var dss in m_SeriesView.Table.Rows.Cast<DataRow>()
                                     .Where(dr => Convert.ToInt32(dr["id"]) == headerID))
                            dss["Selected"] = false;
                        m_SeriesView.Table.AcceptChanges();
                    }

                    // Stops at the first study row with that id.
                    return;
                }
        }

        /// <summary>
        /// Builds output for every ticked study in Tables[0]. It returns early without a message if
        /// the build folder cannot be cleared or a handle check fails. The flags are copies of the
        /// controls taken on the UI thread, since Save and Build run this on a pool thread; every
        /// control update therefore goes through Dispatcher.Invoke. Any exception ends the build
        /// with a message box.
        /// </summary>
        private void SaveBuildFiles(string sWorkFolder, bool isDicom, bool isDicomUSB, bool isDicomwithPicom,
            bool isPicom, bool isCT, bool isMR, bool isMG, bool isOthers)
        {
            try
            {
                var iStudyId = 0;
                var iTotalFileNum = 0;
                var iResult = 0;
                var bexport_Data = false;
                // Starts negative and is only set by the whole-study DICOM download; it is not
                // reset per study, and a negative value after the loop makes plain DICOM output
                // delete non-DCM files before the directory index is made.
                var nAllStudiesDownloaded = -1;
                var studyWorkFolder = sWorkFolder;

                // Save passes a folder outside m_workFolder, so the build happens in
                // m_workFolder\<server>_<user>, cleared first, and is handed on at the end; Build
                // passes a folder inside m_workFolder, which is used directly.
                if (!sWorkFolder.StartsWith(m_workFolder, StringComparison.CurrentCultureIgnoreCase))
                {
                    var userDir = string.Format("{0}_{1}", settings.PicomServerURL, settings.UserName);
                    studyWorkFolder = Path.Combine(m_workFolder, userDir);

                    if (!Functions.DeleteFilesFolders(studyWorkFolder))
                        return;
                }

                // The handle is checked before the first download; a failed check ends the build
                // without a message.
                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                    return;
                //foreach selected study
                foreach (DataRow aRow in m_DataSet.Tables[0].Rows)
                {
                    // Only ticked studies are built; iStudyId counts them and names their folders.
                    if ((bool)aRow["Selected"])
                    {
                        var id = (int)aRow["id"];
                        // An empty date cell is passed to the download calls as 0.
                        var StudyDate = aRow["date"].ToString() == "" ? 0 : Convert.ToInt32(aRow["date"]);
                        var StudyOwner = aRow["owner"].ToString();
                        var studyUID = aRow["SUID"].ToString();
                        var modality = aRow["Modality"].ToString();
                        // Each built study is recorded through AppClass.Common.AuditEvent with
                        // code 14 and the text "Make Media".
                        AppClass.Common.AuditEvent(14, studyUID,
                            aRow["datetime"].ToString(), "Make Media", hc.Owner);
                        // Study folders get two digits, 00, 01, …, for PICOM-only output and four
                        // digits, 0000, 0001, …, when DICOM is written.
                        var dirName = string.Format("{0:D2}", iStudyId);
                        //"DICOM", "DICOM to USB" or "DICOM with PICOM": download the DICOM files of the study
                        if (isDicom | isDicomUSB | isDicomwithPicom)
                        {
                            dirName = string.Format("{0:D4}", iStudyId);
                            var studyFolder = Path.Combine(studyWorkFolder, dirName);
                            if (!Directory.Exists(studyFolder))
                                Directory.CreateDirectory(studyFolder);

                            Dispatcher.Invoke((Action)(() =>
                            {
                                lblprogress.Content = string.Format("Download images...");
                                lblprogress.Refresh();
                            }));

                            // Downloads the whole study as DICOM into the study folder; zero or
                            // more selects the branch below, a negative result falls back to
                            // per-file downloads in the else branch.
                            nAllStudiesDownloaded = JalmetixQRC.ExternFunctions.pqr_DownloadVnaDcms(
                                settings.Hhandle.GetHandle, StudyOwner, studyUID, StudyDate, studyFolder);
                        }


                        var insertStudyId = 0;
                        var strStudyWorkingFolder = string.Empty;
                        if (nAllStudiesDownloaded >= 0)
                        {
                            Dispatcher.Invoke((Action)(() =>
                            {
                                lblprogress.Content = string.Format("Done image downloading");
                                lblprogress.Refresh();
                            }));

                            // The whole study was downloaded, so the export counts as done even
                            // with no file rows ticked.
                            bexport_Data = true;

                            // Counts the ticked JSF and IMG rows of the study; when fewer than all
                            // are ticked the user sees resMakeMediaVNAMode, since the download
                            // above received no file selection.
                            var cnt = m_DataSet.Tables[1].Select("id=" + id + " AND (fileExtension='JSF' OR fileExtension='IMG') AND Selected=TRUE").Length;
                            //if not all series selected
                            if (m_DataSet.Tables[1].Select("id=" + id + " AND (fileExtension='JSF' OR fileExtension='IMG')").Length != cnt)
                                Dispatcher.Invoke((Action)(() =>
                                {
                                    var _dlg = new frmDialog(Functions.GetString("resMakeMediaVNAMode"), "", false, false,
                                        false, "OK", "", "");
                                    _dlg.ShowDialog();
                                }));

                            // Needs both isPicom and isDicomwithPicom; the ticked files are then
                            // also downloaded one by one, each with its PVS file, into numbered
                            // series folders.
                            if (isPicom & isDicomwithPicom)
                            {
                                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                                    return;

                                var seriesRows = m_DataSet.Tables[1].Select("id=" + id + " AND Selected=TRUE");
                                // iTotalFileNum is the number of ticked files of the study and
                                // iFile the 1-based number of the current one.
                                iTotalFileNum = seriesRows.Length;
                                if (iTotalFileNum > 0)
                                {
                                    var iFile = 1;
                                    foreach (var seriesRow in seriesRows)
                                    {
                                        bexport_Data = true;
                                        var strSeriesWorkingFolder = Path.Combine(studyWorkFolder, dirName);
                                        // Series subfolders are numbered "000", "001", and so on;
                                        // the next series id starts the next one. The selected
                                        // rows of one series are consecutive.
                                        var subDir = string.Format("{0:D3}", insertStudyId);
                                        strStudyWorkingFolder = Path.Combine(strSeriesWorkingFolder, subDir);
                                        if (!Directory.Exists(strStudyWorkingFolder))
                                            Directory.CreateDirectory(strStudyWorkingFolder);

                                        iResult = -1;
                                        var fileName = seriesRow["FileName"].ToString();
                                        var fileSize = Convert.ToInt32(seriesRow["FileSize"]);
                                        var jsonBlob = new string(' ', 254);

                                        nint value1 = IntPtr.Zero;
                                        nint value2 = IntPtr.Zero;
                                        iResult = JalmetixQRC.ExternFunctions.pqr_DownloadStudyFileWithNewName(
                                            settings.Hhandle.GetHandle, fileName, StudyOwner, studyUID, StudyDate,
                                            strStudyWorkingFolder, fileName, 1, jsonBlob, value1, value2);

                                        // A failed download shows resDownloadEr but the loop goes
                                        // on; the PVS file is still written, and the series' POB
                                        // is skipped when the failure hits its last file.
                                        if (iResult < 0)
                                            Dispatcher.Invoke((Action)(() =>
                                            {
                                                var dlg = new frmDialog(Functions.GetString("resDownloadEr"), "", false,
                                                    false, false, "OK", "", "");
                                                dlg.ShowDialog();
                                            }));

                                        // CreatePVSFile returns false only for an empty file name,
                                        // which ends the whole build.
                                        if (!CreatePVSFile(fileName, strStudyWorkingFolder))
                                            return;
                                        // Once incremented, iFile - 1 is the index of the next
                                        // row. With series ids 1, 1, 2: after row one the next row
                                        // shares id 1, so nothing happens; after row two the next
                                        // has id 2, so series 1 gets its POB in folder 000 and
                                        // insertStudyId becomes 1; after row three iFile is 4,
                                        // past the total of 3, so series 2 gets its POB in 001.
                                        iFile++;
                                        // After the last ticked file of the series: its POB (when
                                        // that file downloaded), and the next folder.
                                        if (iFile > iTotalFileNum || !seriesRows[iFile - 1]["seriesid"].Equals(seriesRow["seriesid"]))
                                        {
                                            if (iResult >= 0)
                                                CreatePOBFile(id, Convert.ToInt32(seriesRow["seriesid"]),
                                                    strStudyWorkingFolder);
                                            insertStudyId++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Per-file path: taken for PICOM-only output, where no whole-study
                            // download ran, and for the DICOM modes when that download returned a
                            // negative value.
                            var seriesRows = m_DataSet.Tables[1].Select("id=" + id + " AND Selected=TRUE");
                            iTotalFileNum = seriesRows.Length;
                            if (iTotalFileNum > 0)
                            {
                                var iFile = 1;
                                foreach (var seriesRow in seriesRows)
                                {
                                    bexport_Data = true;
                                    var strSeriesWorkingFolder = Path.Combine(studyWorkFolder, dirName);

                                    var subDir = string.Format("{0:D3}", insertStudyId);
                                    strStudyWorkingFolder = Path.Combine(strSeriesWorkingFolder, subDir);
                                    if (!Directory.Exists(strStudyWorkingFolder))
                                        Directory.CreateDirectory(strStudyWorkingFolder);

                                    iResult = -1;
                                    var fileName = seriesRow["FileName"].ToString();
                                    var fileSize = Convert.ToInt32(seriesRow["FileSize"]);
                                    var jsonBlob = new string(' ', 254);
                                    nint value1 = IntPtr.Zero;
                                    nint value2 = IntPtr.Zero;
                                    Dispatcher.Invoke((Action)(() =>
                                    {
                                        lblprogress.Content = string.Format("Image downloading");
                                        lblprogress.Refresh();
                                    }));

                                    // The handle is checked again before each file; a failed check
                                    // ends the build and leaves the files already written in
                                    // place.
                                    if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                                        return;
                                    iResult = JalmetixQRC.ExternFunctions.pqr_DownloadStudyFileWithNewName(
                                        settings.Hhandle.GetHandle, fileName, StudyOwner, studyUID, StudyDate,
                                        strStudyWorkingFolder, fileName, 1, jsonBlob, value1, value2);

                                    if (iResult < 0)
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            var dlg = new frmDialog(Functions.GetString("resDownloadEr"), "", false,
                                                false, false, "OK", "", "");
                                            dlg.ShowDialog();
                                        }));


                                    // PICOM output and the combined mode get a PVS file for each
                                    // file.
                                    if (isPicom | isDicomwithPicom)
                                    {
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            lblprogress.Content = string.Format("Create PVS Files");
                                            lblprogress.Refresh();
                                        }));

                                        if (!CreatePVSFile(fileName, strStudyWorkingFolder))
                                            return;
                                    }

                                    // In the DICOM modes each file becomes DICOM in the same
                                    // folder: IMG and JSF files go to PStoreSCU.exe with the
                                    // study's modality and lossless flags, and DCM files are
                                    // renamed to the first free five-digit name.
                                    if (isDicom | isDicomUSB | isDicomwithPicom)
                                    {
                                        var fileFullName = Path.Combine(strStudyWorkingFolder, fileName);
                                        //write file info on log dialog
                                        Dispatcher.Invoke((Action)(() =>
                                        {
                                            lblprogress.Content = string.Format(Functions.GetString("resMakeCDInfo"),
                                                iFile + "/" + iTotalFileNum);
                                            lblprogress.Refresh();
                                        }));

                                        var fileExtension = Path.GetExtension(fileFullName);
                                        if (fileExtension.Equals(".IMG", StringComparison.CurrentCultureIgnoreCase) ==
                                            true ||
                                            fileExtension.Equals(".JSF", StringComparison.CurrentCultureIgnoreCase) ==
                                            true)
                                        {
                                            // A failure to start the converter ends the build.
                                            if (!CreateDicomObjectFromPStoreSCU(strStudyWorkingFolder, fileFullName,
                                                    false, modality, isCT, isMR, isMG, isOthers))
                                                return;
                                        }
                                        else if (fileExtension.Equals(".DCM", StringComparison.CurrentCultureIgnoreCase) ==
                                                 true)
                                        {
                                            // Takes the first unused name: with 00000.DCM and
                                            // 00001.DCM present the file becomes 00002.DCM, with
                                            // the extension upper-cased.
                                            var index = 0;
                                            string desFileName;
                                            string desFullPath;

                                            do
                                            {
                                                desFileName = string.Format("{0:D5}{1}", index,
                                                    fileExtension.ToUpper());
                                                desFullPath = Path.Combine(strStudyWorkingFolder, desFileName);
                                                index++;
                                            } while (File.Exists(desFullPath));

                                            File.Move(fileFullName, desFullPath);
                                        }
                                    }

                                    // Same series-boundary rule as in the branch above; here the
                                    // POB file is written only for PICOM output or the combined
                                    // mode.
                                    iFile++;
                                    // After the last ticked file of the series: its POB (when that
                                    // file downloaded), and the next folder.
                                    if (iFile > iTotalFileNum || !seriesRows[iFile - 1]["seriesid"].Equals(seriesRow["seriesid"]))
                                    {
                                        //build POB file
                                        if (iResult >= 0 && (isPicom | isDicomwithPicom))
                                        {
                                            Dispatcher.Invoke((Action)(() =>
                                            {
                                                lblprogress.Content = string.Format("Create POB Files");
                                                lblprogress.Refresh();
                                            }));
                                            CreatePOBFile(id, Convert.ToInt32(seriesRow["seriesid"]),
                                                strStudyWorkingFolder);
                                        }

                                        insertStudyId++;
                                    }
                                }
                                //next series
                            }
                        }

                        // Counts only ticked studies, so their folders are numbered without gaps
                        // in table order.
                        iStudyId++;
                    }
                }

                // A build that exported nothing still finishes its remaining steps after showing
                // resNOSeries.
                if (!bexport_Data)
                    Dispatcher.Invoke((Action)(() =>
                    {
                        var _dlg = new frmDialog(Functions.GetString("resNOSeries"), "", false, false, false, "OK", "",
                            "");
                        _dlg.ShowDialog();
                    }));

                //build DAT
                if (isPicom)
                {
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblprogress.Content = Functions.GetString("resCopy");
                        lblprogress.Refresh();
                    }));

                    // PICOM output gets the top-level files of cc.mediaPicomCDFolder copied beside
                    // the study folders, plus PicomInfo.DAT describing the ticked studies.
                    CopyFilesFromDataToTemp(studyWorkFolder);
                    CreatePicomInfoDATFile(studyWorkFolder);
                }

                if (isDicom | isDicomUSB | isDicomwithPicom)
                {
                    Thread.Sleep(1000);
                    if (isDicomwithPicom)
                    {
                        // The combined mode keeps the other files and only strips .DCM extensions;
                        // plain DICOM output after per-file downloads also deletes every non-DCM
                        // file, such as the downloaded IMG and JSF files. After a successful
                        // whole-study download neither step runs.
                        RemoveDCMFileExtension(studyWorkFolder);
                    }
                    else if (nAllStudiesDownloaded < 0)
                    {
                        //delete all non-dcm files and remove file extension
                        DeleteNonDCMAndRemoveFileExtension(studyWorkFolder);
                    }

                    //make dicomdir
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblprogress.Content = Functions.GetString("resDicomDir");
                        lblprogress.Refresh();
                    }));

                    // The directory tool is copied from the viewer path into the target folder,
                    // run there as the current directory with fixed switches, waited for, and
                    // deleted; the previous current directory is then restored.
                    var sNewPath = Path.Combine(settings.PicomViewerPath, "CalvavexDicomDir.exe");
                    var targetPath = studyWorkFolder;
                    // For USB output the tool runs one level above the build folder. A trailing
                    // separator needs two GetParent calls: C:\M\Temp\DICOM\ gives C:\M\Temp\DICOM
                    // and then C:\M\Temp, the result one call gives for C:\M\Temp\DICOM.
                    if (isDicomUSB)
                    {
                        if (studyWorkFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            targetPath = Directory.GetParent(Directory.GetParent(studyWorkFolder).FullName).FullName;
                        else
                            targetPath = Directory.GetParent(studyWorkFolder).FullName;
                    }

                    var sDest = Path.Combine(targetPath, "CalvavexDicomDir.exe");
                    // File.Copy without overwrite throws when the tool is already there, which
                    // ends the build through the catch below.
                    File.Copy(sNewPath, sDest);

                    var strParm = "+r -W -Nxc -Nec -Nrc +I";
                    Thread.Sleep(10);

                    var oldDir = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(targetPath);

                    var prc = new Process();
                    var info = new ProcessStartInfo("CalvavexDicomDir.exe");
                    info.UseShellExecute = false;
                    info.CreateNoWindow = true;
                    info.Arguments = strParm;
                    prc.StartInfo = info;
                    prc.Start();
                    prc.WaitForExit();

                    File.Delete(sDest);
                    Directory.SetCurrentDirectory(oldDir);
                }

                // Only for Save, where the build folder differs from sWorkFolder:
                // Functions.CopyFilesFolders is called with both, then the build folder is emptied
                // and removed. TrimEnd makes C:\A and C:\A\ compare equal.
                if (!studyWorkFolder.TrimEnd('\\')
                        .Equals(sWorkFolder.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
                {
                    Functions.CopyFilesFolders(sWorkFolder, studyWorkFolder);
                    Functions.DeleteFilesFolders(studyWorkFolder);
                    Directory.Delete(studyWorkFolder);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step land here; the task still finishes normally, so the
                // continuation re-enables the controls.
                System.Windows.MessageBox.Show("Error when save/build media:" + ex.Message, "Make Media 815", MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        private void SaveFile(string folder, bool asyncSave)
        {
            string sPrefix;
            // The prefix follows the mode, and the loop takes the first unused number: with
            // DICOM_01 present the output goes to DICOM_02. An empty folder gives <prefix>_01,
            // which btnPublish_Click relies on.
            if (rdDICOM.IsChecked.GetValueOrDefault() || rdDICOMUSB.IsChecked.GetValueOrDefault())
                sPrefix = "DICOM_";
            else
                sPrefix = "PICOM_";
            string sWorkFolder;

            var i = 0;
            do
            {
                i++;
                var s = string.Format("{0}{1:D2}", sPrefix, i);
                sWorkFolder = Path.Combine(folder, s);                
            } while (Directory.Exists(sWorkFolder));

            // In the async case the wait cursor is released as soon as the build is scheduled; in
            // the sync case it covers the whole build.
            using (new WaitCursor())
            {
                //disable controls
                setControlsProperty(false);
                
                // determined output file type
                bool isDicom = (bool)rdDICOM.IsChecked;
                // Every control is read here on the UI thread because SaveBuildFiles may run on a
                // pool thread, where WPF controls cannot be accessed.
                bool isDicomUSB = (bool)rdDICOMUSB.IsChecked;
                bool isDicomwithPicom = chkDICOMimageWithPICOMCD.IsChecked.Value;
                bool isPicom = (bool)rdPICOM.IsChecked;
                bool isCT = chkCT.IsChecked.Value;
                bool isMR = chkMR.IsChecked.Value;
                bool isMG = chkMG.IsChecked.Value;
                bool isOthers = chkOthers.IsChecked.Value;

                // Async: the build runs on the default scheduler and the continuation on
                // uiScheduler reports resSaveOK and re-enables the controls; IsCompleted is true
                // for any finished task, faulted or not. Sync, used by publish: the controls stay
                // disabled.
                if (asyncSave)
                {
                    //asynchronize call BuildFiles
                    Task.Factory.StartNew(() =>
                        {
                            SaveBuildFiles(sWorkFolder, isDicom, isDicomUSB, isDicomwithPicom, isPicom, 
                                isCT, isMR, isMG, isOthers);
                        }
                        , CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                        .ContinueWith(
                            (task) =>
                            {
                                if (task.IsCompleted)
                                {
                                    lblprogress.Content = Functions.GetString("resSaveOK");
                                    lblprogress.Refresh();
                                    setControlsProperty(true);
                                }
                            }, uiScheduler);
                }
                else
                {
                    SaveBuildFiles(sWorkFolder, isDicom, isDicomUSB, isDicomwithPicom, isPicom, 
                        isCT, isMR, isMG, isOthers);
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // With no stored folder for the current mode the user picks one, saved through
            // m_Folder; cancelling stops the save.
            if (string.IsNullOrEmpty(m_Folder))
            {
                var dlg = new FolderBrowserDialog();
                dlg.RootFolder = Environment.SpecialFolder.MyComputer;

                // Show the FolderBrowserDialog.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                m_Folder = dlg.SelectedPath;
                textfolder.Text = m_Folder;
            }

            // Saves asynchronously into a new numbered subfolder of m_Folder.
            SaveFile(m_Folder, true);
        }

        private void setControlsProperty(bool isEnabled)
        {
            btnexit.IsEnabled = isEnabled;
            ContentGrid.IsEnabled = isEnabled;
            btncancel.IsEnabled = isEnabled;
            btnsearch.IsEnabled = isEnabled;
            // Re-enabling leaves the folder browser off in DICOM-to-USB mode, matching
            // rdDICOMUSB_Checked.
            if (btnsearch.IsEnabled)
                if (rdDICOMUSB.IsChecked.HasValue)
                    if (rdDICOMUSB.IsChecked.Value)
                        btnsearch.IsEnabled = false;
            btnSave.IsEnabled = isEnabled;
        }

        private void btnBuild_Click(object sender, RoutedEventArgs e)
        {
            // Burning needs a CD-ROM type drive and DVDRWexists to report a burner; either missing
            // shows a notice and stops.
            var bHaveDrive = false;
            var Drives = DriveInfo.GetDrives();
            for (var i = 0; i < Drives.Length; i++)
                if (Drives[i].DriveType == DriveType.CDRom)
                {
                    bHaveDrive = true;
                    break;
                }

            if (!bHaveDrive)
            {
                new frmDialog(Functions.GetString("resMakeMediaNoDVD"), "", false, false, false, "OK", "",
                    "").ShowDialog();
                return;
            }

            if (!DVDRWexists())
            {
                new frmDialog(Functions.GetString("resMakeMediaNoDVDRW"), "", false, false, false, "OK", "",
                    "").ShowDialog();
                return;
            }

            if (string.IsNullOrEmpty(m_Folder))
            {
                var dlg = new FolderBrowserDialog();
                dlg.RootFolder = Environment.SpecialFolder.MyComputer;

                // Show the FolderBrowserDialog.
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                m_Folder = dlg.SelectedPath;
                textfolder.Text = m_Folder;
            }

            // The whole Temp folder is cleared before building; if that fails the build does not
            // start.
            if (!Functions.DeleteFilesFolders(m_workFolder)) return;

            // determined output file type
            var sWorkFolder = string.Empty;
            // Only rdDICOM picks the DICOM subfolder; PICOM and DICOM-to-USB modes build in
            // Temp\PICOM.
            if (rdDICOM.IsChecked.GetValueOrDefault())
                sWorkFolder = Path.Combine(m_workFolder, "DICOM");
            else
                sWorkFolder = Path.Combine(m_workFolder, "PICOM");

            //disable controls
            setControlsProperty(false);

            // Copied on the UI thread for the background task, as in SaveFile.
            bool isDicom = (bool)rdDICOM.IsChecked;
            bool isDicomUSB = (bool)rdDICOMUSB.IsChecked;
            bool isDicomwithPicom = chkDICOMimageWithPICOMCD.IsChecked.Value;
            bool isPicom = (bool)rdPICOM.IsChecked;
            bool isCT = chkCT.IsChecked.Value;
            bool isMR = chkMR.IsChecked.Value;
            bool isMG = chkMG.IsChecked.Value;
            bool isOthers = chkOthers.IsChecked.Value;

            Task.Factory.StartNew(() =>
                {
                    SaveBuildFiles(sWorkFolder, isDicom, isDicomUSB, isDicomwithPicom, isPicom, 
                        isCT, isMR, isMG, isOthers);
                }
                , CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(
                    (task) =>
                    {
                        // Back on the UI thread: controls are re-enabled, then
                        // JalmetixQRC.ExternFunctions.BurnMedia is called on this thread with the
                        // build folder; an exception from it is shown, and the label is cleared in
                        // both cases.
                        if (task.IsCompleted)
                        {
                            lblprogress.Content = Functions.GetString("resMakeCD");
                            lblprogress.Refresh();
                            setControlsProperty(true);
                            try
                            {
                                JalmetixQRC.ExternFunctions.BurnMedia(sWorkFolder);
                            }
                            catch (Exception ee)
                            {
                                System.Windows.MessageBox.Show("QRC BurnMedia error: " + ee.Message);
                            }

                            lblprogress.Content = string.Empty;
                            lblprogress.Refresh();
                        }
                    }, uiScheduler);
        }

        /// <summary>
        /// Returns true when ReadWriteRegKey.Read gives a non-empty DriveIndex value under the
        /// current user's Explorer CD Burning key.
        /// </summary>
        private bool DVDRWexists()
        {
            //Winxp style
            if (!String.IsNullOrEmpty(ReadWriteRegKey.Read(@"Software\Microsoft\Windows\CurrentVersion\Explorer\CD Burning", "DriveIndex", Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.RegistryValueKind.String)))
                return true;

            return false;
        }
    
        /// <summary>
        /// Writes a .pvs file beside a downloaded file, named from the part before the first dot
        /// plus a suffix chosen by the rest: 123.IMG gives 123(xyz).pvs, 4.JSF gives 4(xyt).pvs.
        /// BinaryWriter.Write(string) stores the file name length-prefixed. Names without a
        /// matching rest, such as a.b.IMG, or with the dot first or missing, write nothing but
        /// still return true; only an empty name returns false.
        /// </summary>
        private bool CreatePVSFile(string sFileName, string strPathToDownLoadFile)
        {
            if (string.IsNullOrEmpty(sFileName))
                return false;
            var sSuffix = string.Empty;
            var sPre = string.Empty;
            var i = sFileName.IndexOf('.');
            if (i > 0)
            {
                var sType = sFileName.Substring(i + 1).ToUpper();
                sPre = sFileName.Substring(0, i);
                if (sType == "IMG")
                {
                    sSuffix = "(xyz).pvs";
                }
                else if (sType == "JSF")
                {
                    sSuffix = "(xyt).pvs";
                }
                else if (sType == "EKG")
                {
                    sSuffix = "(ekg).pvs";
                }
            }

            if (!string.IsNullOrEmpty(sSuffix))
                using (BinaryWriter binWriter =
                       new BinaryWriter(File.Open(Path.Combine(strPathToDownLoadFile, sPre + sSuffix), FileMode.Create)))
                {
                    binWriter.Write(sFileName);
                    binWriter.Close();
                }

            return true;
        }

        /// <summary>
        /// Runs PStoreSCU.exe from the viewer path on one file with the work folder as /HOST and
        /// /PORT=MEDIA, polling once a second until it exits. /Txcompression=5 is added when
        /// bTXCompression is set, else /Txcompression=2 when the modality's checkbox is ticked: CT
        /// with isCT, MR with isMR, MG with isMG, CR, DX or RF with isOthers. Returns false only
        /// when starting the process throws.
        /// </summary>
        private bool CreateDicomObjectFromPStoreSCU(string strPathToDownLoadFile, string sFileName, bool bTXCompression, string modality, bool isCT, bool isMR, bool isMG, bool isOthers)
        {
            var exeLossLess = false;
            var sParm = "";
            if ((modality == "CT" & isCT) == true)
            {
                exeLossLess = true;
            } else if ((modality == "MR" & isMR) == true)
            {
                exeLossLess = true;
            } else if ((modality == "MG" & isMG) == true)
            {
                exeLossLess = true;
            } else if (((modality == "CR" || modality == "DX" || modality == "RF") & isOthers) == true)
            {
                exeLossLess = true;
            }
            var sPath = System.IO.Path.Combine(settings.PicomViewerPath, "PStoreSCU.exe");
            if (bTXCompression == true)
            {
                sParm = " /FILE=\"" + sFileName + "\" /HOST=\"" + strPathToDownLoadFile + "\" /PORT=MEDIA /Txcompression=5 ";
            }
            else if (exeLossLess == true) {
                sParm = " /FILE=\"" + sFileName + "\" /HOST=\"" + strPathToDownLoadFile + "\" /PORT=MEDIA /Txcompression=2 ";
            }
            else {
                sParm = " /FILE=\"" + sFileName + "\" /HOST=\"" + strPathToDownLoadFile + "\" /PORT=MEDIA ";
            }

            try
            {
                System.Diagnostics.Process prc = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(sPath);
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.Arguments = sParm;
                prc.StartInfo = info;
                prc.Start();
                while (!prc.HasExited)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the series' POB file in sPath, named by the series number zero-padded to eight
        /// digits for numbers below 10000, e.g. 42 gives 00000042.POB. The header from
        /// m.POB_Dictionary[id][seriesNumber] is written first with FileMode.Create, then each
        /// ticked row of the series appends its matching entry, in row order.
        /// </summary>
        private void CreatePOBFile(int id, int seriesNumber, string sPath)
        {
            var sFileNumber = "";
            if (seriesNumber < 10)
            {
                sFileNumber = "0000000" + seriesNumber.ToString();
            }
            else if (seriesNumber >= 10 && seriesNumber < 100)
            {
                sFileNumber = "000000" + seriesNumber.ToString();
            }
            else if (seriesNumber >= 100 && seriesNumber < 1000)
            {
                sFileNumber = "00000" + seriesNumber.ToString();
            }
            else if (seriesNumber >= 1000 && seriesNumber < 10000)
            {
                sFileNumber = "0000" + seriesNumber.ToString();
            }

            sPath = Path.Combine(sPath, sFileNumber + ".POB");

            var studyObjects = m.POB_Dictionary[id];
            if (studyObjects != null)
            {
                var seriesObject = studyObjects[seriesNumber];
                var objHeader = seriesObject.Header;
                var objEntries = seriesObject.Object;

                var structFile1 = new StructFile(sPath, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER));
                structFile1.Open(FileMode.Create, FileAccess.Write, FileShare.None);
                structFile1.WriteStructure(objHeader);
                structFile1.Close();

                // Rows are read until iLoop reaches the row's totalSeries value, which caps how
                // many rows of the series are looked at; unticked rows still count toward it.
                var iLoop = 0;
                foreach (var dr in m_DataSet.Tables[1].Select("id=" + id + " and seriesid=" + seriesNumber))
                {
                    if (Convert.ToBoolean(dr["Selected"]))
                    {
                        var objectType = Convert.ToInt32(dr["ObjectType"]);
                        var fileName = dr["FileName"].ToString();

                        // Only the first dwNumEntries entries are searched, and the first whose
                        // szFileName equals the row's FileName is appended.
                        for (var i = 0; i < (long)objHeader.dwNumEntries; i++)
                            if (objEntries[i].szFileName == fileName)
                            {
                                var structFile2 = new StructFile(sPath, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                structFile2.Open(FileMode.Append, FileAccess.Write, FileShare.None);
                                structFile2.WriteStructure(objEntries[i]);
                                structFile2.Close();
                                break;
                            }
                    }

                    iLoop++;
                    if (Convert.ToInt32(dr["totalSeries"]) == iLoop)
                    {
                        iLoop = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the top-level files of cc.mediaPicomCDFolder into the work folder,
        /// overwriting same-named files; any error is ignored and the copy stops where it failed.
        /// </summary>
        private void CopyFilesFromDataToTemp(string workFolder)
        {
            try
            {
                if (Directory.Exists(cc.mediaPicomCDFolder))
                {
                    var fileEntries = Directory.GetFiles(cc.mediaPicomCDFolder);
                    foreach (var file in fileEntries)
                    {
                        var fileName = Path.GetFileName(file);
                        var destPath = Path.Combine(workFolder, fileName);
                        File.Copy(file, destPath, true);
                    }
                }
            } catch {}
        }

        /// <summary>
        /// Writes PicomInfo.DAT as INI-style sections: [PicomInfo], [Patient] with NumberOfStudies,
        /// then one section per ticked study numbered from 01, e.g. the first and twelfth become
        /// [Study01] and [Study12]. Patient values come from hc, study values from the Tables[0]
        /// row.
        /// </summary>
        private void CreatePicomInfoDATFile(string sFolder)
        {
            var drs = m_DataSet.Tables[0].Select("Selected=true");
            var iStudies = drs.Length;
            var strResult = "[PicomInfo]" + Environment.NewLine;
            strResult = strResult + "PrimaryTextLine=PICOM Enterprise" + Environment.NewLine;
            strResult = strResult + "SecondaryTextLine=http://www.vendor.example" + Environment.NewLine +
                        Environment.NewLine;
            strResult = strResult + "[Patient]" + Environment.NewLine;
            strResult = strResult + "ID=" + hc.MRN + Environment.NewLine;
            strResult = strResult + "Name=" + hc.Fullname + Environment.NewLine;
            strResult = strResult + "Gender=" + settings.GetSex(hc.Sex, true) + Environment.NewLine;
            var sDOB = "";
            // DOB stays empty when hc.DOB is empty; otherwise BirthDate is written as yyyyMMdd.
            if (!String.IsNullOrEmpty(hc.DOB))
                sDOB = hc.BirthDate.ToString("yyyyMMdd");
            strResult = strResult + "DOB=" + sDOB + Environment.NewLine;
            strResult = strResult + "NumberOfStudies=" + iStudies.ToString() + Environment.NewLine;

            var j = 1;
            var sIndex = "";
            foreach (DataRow dr in drs)
            {
                if (j < 10)
                {
                    sIndex = "0" + j.ToString();
                }
                else
                {
                    sIndex = j.ToString();
                }

                strResult = strResult + "[Study" + sIndex + "]" + Environment.NewLine;
                strResult = strResult + "AccessionNumber=" + Convert.ToString(dr["Accession"]) + Environment.NewLine;
                strResult = strResult + "Modality=" + Convert.ToString(dr["modality"]) + Environment.NewLine;
                strResult = strResult + "StudyDate=" + Convert.ToString(dr["Date"]) + Environment.NewLine;
                strResult = strResult + "Description=" + Convert.ToString(dr["desc"]) + Environment.NewLine;
                strResult = strResult + "ReferringPhysician=" + Convert.ToString(dr["ReferMD"]) + Environment.NewLine;
                j++;
            }

            // Write errors are ignored, so a missing DAT file gives no message.
            var file = Path.Combine(sFolder, "PicomInfo.DAT");
            try
            {
                using (var sw = File.CreateText(file))
                {
                    sw.Write(strResult);
                    sw.Close();
                }
            } catch{}
        }

        /// <summary>
        /// Walks the folder tree: in each folder, files other than .DCM are deleted and .DCM files
        /// lose their extension, e.g. 00003.DCM becomes 00003, then every subfolder is handled the
        /// same way. An error shows a message and stops the walk at that level.
        /// </summary>
        private void DeleteNonDCMAndRemoveFileExtension(string sFileFolder)
        {
            try
            {
                if (Directory.Exists(sFileFolder))
                {
                    var dir = new DirectoryInfo(sFileFolder);

                    foreach (var file in dir.GetFiles())
                        if (!file.Extension.Equals(".DCM", StringComparison.CurrentCultureIgnoreCase))
                        {
                            file.Delete();
                        }
                        else
                        {
                            var newFileName = Path.ChangeExtension(file.FullName, null);
                            File.Move(file.FullName, newFileName);
                        }

                    foreach (var sub in dir.GetDirectories()) DeleteNonDCMAndRemoveFileExtension(sub.FullName);
                }
            }
            catch (Exception ex)
            {
               System.Windows.MessageBox.Show("Error in DeleteNonDCMAndRemoveFileExtension:" + ex.Message);
            }
        }

        /// <summary>
        /// Same walk as DeleteNonDCMAndRemoveFileExtension but keeps every other file; errors are
        /// not caught here and reach the catch in SaveBuildFiles.
        /// </summary>
        private void RemoveDCMFileExtension(string sFileFolder)
        {
            if (Directory.Exists(sFileFolder))
            {
                var dir = new DirectoryInfo(sFileFolder);

                foreach (var file in dir.GetFiles())
                    if (file.Extension.Equals(".DCM", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var newFileName = Path.ChangeExtension(file.FullName, null);
                        File.Move(file.FullName, newFileName);
                    }

                foreach (var sub in dir.GetDirectories()) RemoveDCMFileExtension(sub.FullName);
            }
        }

        /// <summary>
        /// Unticks every study except the one passed to the window, matched as in DRP_Loaded; the
        /// file rows of the unticked studies are left as they are.
        /// </summary>
        private void uncheck_Click(object sender, RoutedEventArgs e)
        {
            foreach (DataRow row in m_DataSet.Tables[0].Rows)
                if (!row["SUID"].ToString().Equals(hc.UID) || !row["owner"].ToString().ToLower().Equals(hc.Owner.ToLower()))
                    row["Selected"] = false;
        }

        /// <summary>
        /// Handles the Click event of the btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;

            // Show the FolderBrowserDialog.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is stored for the current mode only; DICOM and PICOM keep separate
                // folders.
                m_Folder = dlg.SelectedPath;
                textfolder.Text = m_Folder;
            }
        }

        private void uncheckSeries_Click(object sender, RoutedEventArgs e)
        {
            // Only series of the active study are cleared, in both Tables[1] and the grid's copy,
            // which a study without series does not have.
            foreach (DataRow row in m_DataSet.Tables[1].Rows)
                if ((int)row["id"] == headerID)
                    row["Selected"] = false;
            m_DataSet.Tables[1].AcceptChanges();

            if (m_SeriesView == null)
                return;
            foreach (DataRow row in m_SeriesView.Table.Rows)
                if (Convert.ToInt32(row["id"]) == headerID)
                    row["Selected"] = false;

            m_SeriesView.Table.AcceptChanges();
        }


        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // frmPublishDisc supplies the data and request folders and the print label setting;
            // nothing happens unless it ends with isOK.
            var dlg = new frmPublishDisc();
            dlg.Owner = GetWindow(this);

            frmStudyCentric.ShowModal(dlg);

            if (dlg.isOK)
            {
                var format = "yyyyMMddHHmmss";

                // The job id is the current time to the second in yyyyMMddHHmmss form; a second
                // job in the same second finds its folder already there and is refused.
                var id = DateTime.Now.ToString(format);
                var jobFolder = Path.Combine(frmPublishDisc.dataFolder, id);

                if (Directory.Exists(jobFolder))
                {
                    Window aDlg = new frmDialog(Functions.GetString("resTargetExists"));
                    aDlg.Title = Functions.GetString("resPubTargetExists");
                    aDlg.ShowDialog();
                    return;
                }

                if (!Directory.Exists(frmPublishDisc.requestFolder))
                {
                    Window aDlg = new frmDialog(Functions.GetString("resRqstNotExists"));
                    aDlg.Title = Functions.GetString("resRqstNotExists");
                    aDlg.ShowDialog();
                    return;
                }

                //create job folder
                Directory.CreateDirectory(jobFolder);

                // Media is built synchronously into the new job folder, so the request file is
                // written only after the files exist; since the folder is new, SaveFile writes
                // into DICOM_01 or PICOM_01, the path put on the Data line.
                using (new WaitCursor())
                {
                    //make media at the job folder
                    SaveFile(jobFolder, false);
                }

                //Generate job request file at request folder
                var sb = new System.Text.StringBuilder();
                // Request lines are key=value; the MergeField lines come in a fixed order: full
                // name, MRN, birth date as MM/dd/yyyy with sex in parentheses, description, study
                // date as yyyyMMdd, accession.
                sb.AppendLine("JobID=" + id);
                sb.AppendLine("ClientID=" + Environment.MachineName);

                var DICMfolder = Path.Combine(jobFolder,
                    rdDICOM.IsChecked.Value || rdDICOMUSB.IsChecked.GetValueOrDefault() ? "DICOM_01" : "PICOM_01");
                sb.Append("Data=");
                sb.AppendLine(DICMfolder);
                sb.AppendLine("PrintLabel=" + frmPublishDisc.printLabel);
                sb.AppendLine("VolumeName=PICOM CD");

                sb.Append("MergeField=");
                sb.AppendLine(hc.Fullname);
                sb.Append("MergeField=");
                sb.AppendLine(hc.MRN);
                sb.Append("MergeField=");
                sb.Append(hc.BirthDate.ToString("MM/dd/yyyy"));
                sb.AppendLine("(" + hc.Sex + ")");
                sb.Append("MergeField=");
                sb.AppendLine(hc.DESC);
                sb.Append("MergeField=");
                sb.AppendLine(hc.StudyDateTime.ToString("yyyyMMdd"));
                sb.Append("MergeField=");
                sb.AppendLine(hc.Accession);

                sb.AppendLine("DeleteFiles=YES");
                sb.AppendLine("CloseDisc=YES");

                //save to request folder
                DICMfolder = Path.Combine(frmPublishDisc.requestFolder, id + ".JRQ");
                // Saved as <id>.JRQ in the request folder, after which the window closes.
                File.WriteAllText(DICMfolder, sb.ToString());
                Close();
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the "MakeMedia" help topic at the configured help URL.
            HelpMediator.ShowHelp("MakeMedia", settings.HelpURL);
        }
    }
}
