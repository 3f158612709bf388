using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Common;
using SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The structured-report pane of the reading panel: its toolbar opens the patient header,
    /// preferences, priors and easy-indications dialogs and turns the preview on or off (shown in
    /// the panel's left frame); below it the measurement grid of the report (the OB grid for OB
    /// reports). Report changes are passed on to the preview.
    /// </summary>
    public partial class SRImain : UserControl, ILockableInterface
    {
        public SrExchange srExch { get; private set; }

        public StudyClass hc { get; private set; }

        public settings.ReportEnum _iReportEnum;

        /// <summary>
        /// Whether the preview is shown: the state of the Preview button (setting it shows or hides
        /// the preview as the button does).
        /// </summary>
        public bool isPreviewOn
        {
            get { return tbrPreview.IsChecked == true; }
            set { tbrPreview.IsChecked = value; }
        }

        public bool LeftSideReportLoaded;

        /// <summary>
        /// The measurement grid of a non-OB report; null for OB reports.
        /// </summary>
        internal SRIMeasurement m_utSRIEntry;

        internal SRIMeasurementOB m_utSRIOB;

        private previewpage _preview;
        private Frame previewFrame;
        private bool signedReport;
        private Func<ObservableCollection<SRIprior>> getPriors;
        private string cachePath;

        /// <summary>
        /// Called when the patient header changed the number of fetuses (the panel rebuilds the
        /// sections and the preview).
        /// </summary>
        public Action PluralityChanged;

        public event EventHandler SetReadOnly;
        public event EventHandler UnsetReadOnly;

        public SRImain()
        {
            InitializeComponent();
        }

        public SRImain(SrExchange srExch_in, StudyClass hc_in, settings.ReportEnum iReportEnum, bool bSigned, Frame previewFrame_in, string cachePath_in, Func<ObservableCollection<SRIprior>> getPriors_in)
            : this()
        {
            srExch = srExch_in;
            hc = hc_in;
            _iReportEnum = iReportEnum;
            signedReport = bSigned;
            previewFrame = previewFrame_in;
            cachePath = cachePath_in;
            getPriors = getPriors_in;
            srExch.reports.ListChanged += Reports_ListChanged;

            if (srExch.IsOBFetalMode())
            {
                m_utSRIOB = new SRIMeasurementOB(this);
                entryHost.Content = m_utSRIOB;
            }
            else
            {
                m_utSRIEntry = new SRIMeasurement(this);
                entryHost.Content = m_utSRIEntry;
            }
        }

        /// <summary>
        /// The preview of the report. Its read-only periods (free-text editing) are passed on as
        /// this pane's own.
        /// </summary>
        public previewpage preview
        {
            get { return _preview; }
            set
            {
                if (_preview != null)
                {
                    ((ILockableInterface)_preview).SetReadOnly -= Preview_SetReadOnly;
                    ((ILockableInterface)_preview).UnsetReadOnly -= Preview_UnsetReadOnly;
                }
                _preview = value;
                if (_preview != null)
                {
                    ((ILockableInterface)_preview).SetReadOnly += Preview_SetReadOnly;
                    ((ILockableInterface)_preview).UnsetReadOnly += Preview_UnsetReadOnly;
                    if (isPreviewOn && previewFrame != null)
                    {
                        _preview.LaunchSection = LaunchSection;
                        previewFrame.Navigate(_preview);
                    }
                }
            }
        }

        private void Preview_SetReadOnly(object sender, EventArgs e)
        {
            SetReadOnly?.Invoke(this, e);
        }

        private void Preview_UnsetReadOnly(object sender, EventArgs e)
        {
            UnsetReadOnly?.Invoke(this, e);
        }

        /// <summary>
        /// A changed report redraws its section in the preview.
        /// </summary>
        private void Reports_ListChanged(object sender, ListChangedEventArgs e)
        {
            BindingList<Report> reports = sender as BindingList<Report>;
            if (preview == null || reports == null || e.NewIndex < 0 || e.NewIndex >= reports.Count)
            {
                return;
            }
            if (e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemAdded)
            {
                preview.updateSection(reports[e.NewIndex]);
            }
        }

        public void RemoveNotification(BindingList<Report> reports)
        {
            reports.ListChanged -= Reports_ListChanged;
        }

        /// <summary>
        /// Shows or hides the preview's sign link (the pane's sign control).
        /// </summary>
        public void enableSignBtn(bool enable)
        {
            preview?.UpdateSignSec(true, true, DateTime.MinValue, enable ? "" : "disable");
        }

        /// <summary>
        /// Loads the prior OB exams of this pregnancy that the GA charts plot.
        /// </summary>
        public void BuildOBImages()
        {
            SRIOB.getPriorExamsOB(hc, srExch.IsOBX(), srExch.AssignedEDD);
        }

        /// <summary>
        /// A chart image saved under TEMPPATH is embedded in the preview under its name.
        /// </summary>
        public void MediatePreviewRefresh(string name, string fileName)
        {
            preview?.EmbedImage(name, fileName);
        }

        public void RemoveImagePreview(string fileName)
        {
            preview?.RemoveEmbedImage(fileName);
        }

        private void tbrPreview_Checked(object sender, RoutedEventArgs e)
        {
            if (preview != null && previewFrame != null)
            {
                // The page lets go of LaunchSection when it unloads.
                preview.LaunchSection = LaunchSection;
                previewFrame.Navigate(preview);
                LeftSideReportLoaded = true;
            }
        }

        private void tbrPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            // The left frame is cleared only while it still shows the preview (not a prior the
            // reader chose meanwhile).
            if (previewFrame != null && preview != null && previewFrame.Content == preview)
            {
                previewFrame.Content = null;
            }
            LeftSideReportLoaded = false;
        }

        /// <summary>
        /// A [To Do] link of the preview: opens this pane's editor of the section (indications,
        /// priors); the other sections are edited in the measurement grid.
        /// </summary>
        public void LaunchSection(ToDo todo, bool forceRefresh)
        {
            if (todo == null)
            {
                return;
            }
            if (todo.secType == RptSection.SectType.indication)
            {
                tbrIndications_Click(this, null);
            }
            else if (todo.secType == RptSection.SectType.priors)
            {
                tbrPriors_Click(this, null);
            }
        }

        private void tbrPatientInfo_Click(object sender, RoutedEventArgs e)
        {
            SRIpatientInfo dlg = new SRIpatientInfo(srExch, hc, signedReport, Window.GetWindow(this));
            dlg.PatientInfoChanged = () => { preview?.ResetPage(preview.rptsecLookup); };
            dlg.PluralityChanged = () => { PluralityChanged?.Invoke(); };
            dlg.ShowDialog();
        }

        private void tbrPreference_Click(object sender, RoutedEventArgs e)
        {
            SRIpreference dlg = new SRIpreference(srExch);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
            if (preview != null)
            {
                preview.ResetPage(preview.rptsecLookup);
            }
        }

        private void tbrPriors_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<SRIprior> priors = getPriors != null ? getPriors() : null;
            if (priors == null || priors.Count == 0)
            {
                return;
            }
            SRIpriors dlg = new SRIpriors(hc, priors, srExch, cachePath);
            dlg.ShowDialog();
        }

        private void tbrIndications_Click(object sender, RoutedEventArgs e)
        {
            List<RptSection> sections = srExch.rptSections.Where(s => s.secType == RptSection.SectType.indication).ToList();
            SRIEasyIndications dlg = new SRIEasyIndications(sections, srExch);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }
    }
}
