/*
 * Renders a structured-report preview in a WPF page that hosts a WebBrowser. The full constructor
 * picks a measurement-table mode from the report entries, reads script settings from srexchange
 * and calls NavigateToSource. NavigateToSource picks one of three HTML templates by stylesheet,
 * can splice embed-image anchors ahead of the findings and conclusion divs, and navigates the
 * browser. When the document loads, StartHTML fills it by calling page script through
 * webBrowserInvoke. imagesFiles is shared state that EmbedImage and RemoveEmbedImage change and
 * UpdateImage renders again, and the static template stream is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using MelbeMex.AppClass;
using SyroTec.Common;
using Settings = SyroTec.Settings;
using SRExchange;

// The V2 and V3 templates are SRIpreview.htm shipped under their names (the csproj's links); the
// build lists a content file under its own name only.
[assembly: System.Windows.Resources.AssemblyAssociatedContentFile("patientstudycentric/readingpanelview/sri/sripreviewv2.htm")]
[assembly: System.Windows.Resources.AssemblyAssociatedContentFile("patientstudycentric/readingpanelview/sri/sripreviewv3.htm")]

namespace MelbeMex.PatientStudyCentric
{
    public partial class previewpage : Page, IDisposable, ILockableInterface, IReadingPreviewPage
    {
        /// <summary>
        /// Stays normal unless the constructor finds an MMR_ks entry in a BP section (MMR), or
        /// failing that a " zscore" menu entry together with a first report table styled STYL004
        /// (Zscore).
        /// </summary>
        MeasurementTableOutputMode tableOutputMode; 
        Dictionary<string, string> measurementTag = new Dictionary<string, string>();
        internal static List<SRIimage> tempImgTags;
        List<SRIpobObj> signedSRIs;
        ReportForDisplay _curSRI;
        bool  _conclusion_Label;
        /// <summary>
        /// Builds a new list from the keys of rptsecLookup on every read, so it always matches the
        /// current lookup, including after ResetPage, and follows the dictionary's key order.
        /// </summary>
        private List<Report> _rpts
        {
            get
            {
                return rptsecLookup.Keys.ToList();
            }
        }

        /// <summary>
        /// Set by wbPreview_LoadCompleted before StartHTML runs, while previewLoadCompleted is set
        /// only after StartHTML returns.
        /// </summary>
        private  bool _pageLoadCompleted;
        private bool previewLoadCompleted;
        /// <summary>
        /// The constructor replaces this default with the caller's list, so both share the same
        /// SRIimage objects; EmbedImage makes a new list if it finds null.
        /// </summary>
        internal List<SRIimage> imagesFiles = new List<SRIimage>();
        private SyroTec.Settings.settings.ReportEnum _iReportEnum;
        private bool _HeaderLabelPrelim;
        private bool _ShowAge;
        private bool _UnknownSentence, _2UnknownSentence;
        private bool _EnableSignLink;
        private List<string> _logos;
        /// <summary>
        /// Taken from the MS_NORMAL_RANGE_HEADER_TEXT script entry, falling back to "Normal Range"
        /// when that entry is empty.
        /// </summary>
        private string _range_header = "";
        /// <summary>
        /// OSISv2 ==1
        /// New template == 2
        /// Document Object Model == 3
        /// </summary>
        private int srMode = 2;
        private List<string> _embedImgListPreview;
        /// <summary>
        /// Filled by splitting the ShowLabels script entry on '|'; stays null when the entry is
        /// empty.
        /// </summary>
        private string[] showConclLabels;
        private string orderVisitID;

        public string CurStudy_PCachePath = "";
        public List<string> igNoreList { get; } = new List<string>();

        /// <summary>
        /// Plain cell and header markup for the V2 and original templates; NavigateToSource
        /// replaces these five strings with class-bearing markup when it picks the V3 template.
        /// </summary>
        private string measurementTableCellStart = "<td>";
        private string measurementTableCellColumn = "<td>";
        private string measurementTableCellColumnOpen = "<td ";
        private string measurementTableHeaderClosed = "<th>";
        private string measurementTableHeaderOpen = "<th ";
        private string patientFullNameSpaceFormatted = string.Empty;
        private string dateFormat = string.Empty;
        private string datetmFormat = string.Empty;
        private List<string> _LeftSideMeasurements = new List<string>() { "CRL", "BPD", "OFD", "HC", "AC", "FL", "HL", "CERE", "Cere Percentile", "Ul", "Tib", "Rad", "Fib", "TL", "GS", "BOD", "NB", "EFW" };
        private List<string> _RightSideMeasurements = new List<string>() { "Ceph Index", "FL/HC", "HC/AC", "FL/BPD", "FL/AC", "NT", "NF", "APD", "TAD", "LV", "CM", "Va", "Vp", "IOD" };
        /// <summary>
        /// Both attribute sets give the table the id 'mtable', which is the id the measurementC_E
        /// link collapses.
        /// </summary>
        private string rptSpacing = "width='720px' white-space:nowrap border='1' id='mtable' ";
        private string rptSpacingBorderless = "width='720px' white-space:nowrap id='mtable' ";

        /// <summary>
        /// wbPreview shows the report, while wbPreviewSave is built collapsed beside it in the same
        /// grid.
        /// </summary>
        internal WebBrowser wbPreview;
        internal WebBrowser wbPreviewSave;

        /// <summary>
        /// Used by initialRpt to compare physical and logical screen height when it scales the
        /// report font.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Builds the visual tree in code: one Grid holding both browsers, with LoadCompleted
        /// hooked before any navigation so that the first load reaches StartHTML.
        /// </summary>
        private void InitializeComponent()
        {
            var layoutRoot = new Grid();
            this.Unloaded += previewpage_Unloaded;
            wbPreview = new WebBrowser();
            wbPreview.LoadCompleted += wbPreview_LoadCompleted;
            layoutRoot.Children.Add(wbPreview);
            wbPreviewSave = new WebBrowser();
            wbPreviewSave.Visibility = Visibility.Collapsed;
            layoutRoot.Children.Add(wbPreviewSave);
            this.Content = layoutRoot;
        }

        /// <summary>
        /// The getter returns an empty string when srexchange is null, and the setter then does
        /// nothing. A non-empty value has '#', '^' and '|' turned into spaces, so "A^B|C" is stored
        /// as "A B C". An empty value is stored as null, and the header is redrawn only when
        /// PPSettings.headerCC is set.
        /// </summary>
        public string CC1
        {
            get
            {
                if (srexchange != null)
                {
                    return srexchange.CC1;
                }
                return string.Empty;
            }
            set
            {
                if (srexchange != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        srexchange.CC1 = value.Replace("#", " ").Replace("^", " ").Replace("|", " ");
                    }
                    else
                    {
                        srexchange.CC1 = null;
                    }
                    if (srexchange.PPSettings.headerCC)
                    {
                        updateStudyInfo();
                    }
                }
            }
        }
        /// <summary>
        /// Same handling as CC1, applied to srexchange.CC2.
        /// </summary>
        public string CC2
        {
            get
            {
                if (srexchange != null)
                {
                    return srexchange.CC2;
                }
                return string.Empty;
            }
            set
            {
                if (srexchange != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        srexchange.CC2 = value.Replace("#", " ").Replace("^", " ").Replace("|", " ");
                    }
                    else
                    {
                        srexchange.CC2 = null;
                    }
                    if (srexchange.PPSettings.headerCC)
                    {
                        updateStudyInfo();
                    }
                }
            }
        }
        /// <summary>
        /// Same handling as CC1, applied to srexchange.CC3.
        /// </summary>
        public string CC3
        {
            get
            {
                if (srexchange != null)
                {
                    return srexchange.CC3;
                }
                return string.Empty;
            }
            set
            {
                if (srexchange != null)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        srexchange.CC3 = value.Replace("#", " ").Replace("^", " ").Replace("|", " ");
                    }
                    else
                    {
                        srexchange.CC3 = null;
                    }
                    if (srexchange.PPSettings.headerCC)
                    {
                        updateStudyInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Spell check is turned off before OnSignReport is raised; with no handler attached, only
        /// the spell check stops.
        /// </summary>
        public void SignReport()
        {
            TurnOffSpellCheck();
            if (this.OnSignReport != null)
            {
                OnSignReport();
            }
        }

        private event EventHandler SetReadOnlyEvent;
        private event EventHandler UnSetReadOnlyEvent;

        /// <summary>
        /// The add accessor subscribes under a lock on hc, so hc must already be set, as the full
        /// constructor does, before anyone subscribes.
        /// </summary>
        event EventHandler ILockableInterface.SetReadOnly
        {
            add
            {
                lock (hc)
                {
                    SetReadOnlyEvent += value;
                }
            }
            remove
            {
                SetReadOnlyEvent -= value;
            }
        }

        event EventHandler ILockableInterface.UnsetReadOnly
        {
            add
            {
                UnSetReadOnlyEvent += value;
            }
            remove
            {
                UnSetReadOnlyEvent -= value;
            }
        }

        /// <summary>
        /// Maps each Report to the id of its div in the template; NavigateToSource finds a section
        /// by searching the HTML for "&lt;div id='" plus this value.
        /// </summary>
        public Dictionary<Report, string> rptsecLookup { get; private set; }

        public StudyClass hc { get; private set; }
        public SRExchange.SrExchange srexchange { get; private set; }
        public int _selectedLogo { get; set; }

        /// <summary>
        /// Callbacks set by the host; SignReport checks OnSignReport for null before it calls it.
        /// </summary>
        public Action<SRExchange.ToDo, bool> LaunchSection;
        public Action<bool> ConclHasFreeText;
        public Action NotifyRptChanges;
        public Action OnSignReport;
        private string rptOrdersDisplaySequence;
        private bool hideMeasurementTable;

        /// <summary>
        /// Link markup that runs the page's collapse script on the 'mtable' table.
        /// </summary>
        private const string measurementC_E = "<A onclick=\"collapse('mtable'); return false; \" id=collapseE class=skipme href=\"javascript: void(0)\">[Expand/Collapse]</A>";
        private const string const_string_PlaceHolder = "Place Holder";
        private const string tableCellStart = "<td>";
        private const string tableCellEnd = "</td>";
        private const string tableCellStartCenter = "<td align=center>";
        private const string tableRowStart = "<tr>";
        private const string tableRowEnd = "</tr>";
        private const string lineBreak = "<br>";
        private const string space = "&nbsp;";
        private const string doubleSpace = "&nbsp;&nbsp;";
        private const string tripleSpace = "&nbsp;&nbsp;&nbsp;";

        /// <summary>
        /// Builds both browsers but navigates nowhere; the full constructor chains here first so
        /// that wbPreview exists before NavigateToSource uses it.
        /// </summary>
        public previewpage()
        {
            InitializeComponent();
            _pageLoadCompleted = false;
            previewLoadCompleted = false;
        }

        /// <summary>
        /// Sets hc, srexchange and rptsecLookup first, because the mode checks, name formatting and
        /// NavigateToSource below all read them.
        /// </summary>
        public previewpage(StudyClass hc_in, SRExchange.SrExchange srexchange_in, Dictionary<Report, string> rptsecLookup_in,List<SRIimage> _imagesFiles, ReportForDisplay curSRI, SyroTec.Settings.settings.ReportEnum iReportEnum, List<string> logos, string _CurStudy_PCachePath, IEnumerable<SRIpobObj> _signedSRIs, Boolean enableSignLink)
            : this()
        {
            hc = hc_in;
            srexchange = srexchange_in;
            rptsecLookup = rptsecLookup_in;
            tableOutputMode = MeasurementTableOutputMode.normal;
            #region MMR > 8 measurement
            // Deferred LINQ query over every entry of every group in BP sections; Count() below
            // runs it, and a match puts MMR mode ahead of the Z-score check.
            var ms3 = from sc in srexchange.rptSections
                      where sc.secType == RptSection.SectType.BP
                      from rpt in sc.rptGroups
                      from rptE in rpt.GetMyRptEntries()
                      where rptE.entryType == RptEntry.EntryType.MMR_ks
                      select rptE;

            if (ms3 != null && ms3.Count() > 0)
            {
                tableOutputMode = MeasurementTableOutputMode.MMR;
            }
            else
            {
                #region Z score
                // Matches entries whose menuString ends with " zscore" in any case, such as "HC
                // ZScore"; entries with a null menuString are skipped.
                var ms4 = from sc in srexchange.rptSections
                          where sc.secType == RptSection.SectType.BP
                          from rpt in sc.rptGroups
                          from rptE in rpt.GetMyRptEntries()
                          where rptE.menuString != null && rptE.menuString.EndsWith(" zscore", StringComparison.CurrentCultureIgnoreCase)
                          select rptE;
                // Z-score mode also needs at least one report table, and only the style of the
                // first table is checked.
                if (ms4 != null && ms4.Count() > 0 && srexchange.rptTables != null && srexchange.rptTables.Count > 0)
                {
                    var sStyl = srexchange.rptTables[0].style;
                    if (sStyl == "STYL004")
                        tableOutputMode = MeasurementTableOutputMode.Zscore;
                }
                #endregion
            }
            #endregion


            imagesFiles = _imagesFiles;
            _curSRI = curSRI;
            _iReportEnum = iReportEnum;
            _logos = logos;
            _embedImgListPreview = new List<string>();

            // Gives "Last, First, MI", or "Last, First" when MI is empty.
            this.patientFullNameSpaceFormatted = hc.Lastname + ", " + hc.Firstname + (string.IsNullOrEmpty(hc.MI) ? "" : ", " + hc.MI);
            this.dateFormat = Functions.GetDateFormatMask(SyroTec.Settings.settings.DateFormatIndex);
            // Combines the date mask with the time mask, which follows the military-time setting.
            this.datetmFormat = dateFormat + " " + Functions.GetTimeFormatMask(SyroTec.Settings.settings.TimeFormatIndex, SyroTec.Settings.settings.IsMilitary);
            _EnableSignLink= enableSignLink;
            this.CurStudy_PCachePath = _CurStudy_PCachePath;

            // signedSRIs stays null when no signed list is passed.
            if (_signedSRIs != null)
            {
                this.signedSRIs = _signedSRIs.ToList();
            }

            // More than 50 sections only shows a modal warning; building the page still goes on.
            if (rptsecLookup.Count > 50)
            {
                Window win = new SyroTec.Common.frmDialog(Functions.GetString("resWebTooManySectionsError"));
                win.ShowInTaskbar = true;
                win.ShowDialog();
            }
            // Runs before the script entries below are read; NavigateToSource uses only
            // srexchange, rptsecLookup and the browser, which are all set by this point.
            NavigateToSource();

            // Each flag here is true only when its script entry is exactly "1"; any other value or
            // an empty entry gives false.
            _conclusion_Label = srexchange.GetScriptEntry("ShowConclusionLabel", "General") == "1" ? true : false;
            //D1244
            var showconcllabels = srexchange.GetScriptEntry("ShowLabels", "CONCL_Conclusions");
            if (!string.IsNullOrEmpty(showconcllabels))
            {
                this.showConclLabels = showconcllabels.Split('|');
            }
            _range_header = srexchange.GetScriptEntry("MS_NORMAL_RANGE_HEADER_TEXT", "General");

            if (string.IsNullOrEmpty(_range_header))
            {
                _range_header = "Normal Range";
            }

            _HeaderLabelPrelim = srexchange.GetScriptEntry("HeaderLabelPrelim", "General") == "1" ? true : false;
            _ShowAge = srexchange.GetScriptEntry("ShowAge", "General") == "1" ? true : false;
            _UnknownSentence = srexchange.GetScriptEntry("UnknownSentence", "General") == "1" ? true : false;
            _2UnknownSentence = srexchange.GetScriptEntry("2UnknownSentence", "General") == "1" ? true : false;
            // Falls back to the first logo (index 0) when srexchange has no selected logo.
            _selectedLogo = srexchange.selectedLogo.HasValue ? srexchange.selectedLogo.Value : 0;
            rptOrdersDisplaySequence = srexchange.GetScriptEntry("Findings_Display_Sq","General");
        }

        /// <summary>
        /// Outside OB fetal mode this returns the non-chart images that are unmapped or mapped to
        /// section ID, marks those shared objects selected, and returns null when there are none.
        /// In OB fetal mode it returns the whole imagesFiles list when nothing is graphable, and
        /// otherwise only the embedded images. An exception in that path gives null.
        /// </summary>
        public List<SRIimage> AllImagesFilesExceptCharts(int ID = 0)
        {
            if (!srexchange.IsOBFetalMode())
            {
                List<SRIimage> images = new List<SRIimage>();
                var nonCharts = imagesFiles.Where(rm => rm.myImageType != SRIimage.ImageType.chart && (rm.myImageSectionMapping == null || rm.myImageSectionMapping.sectionID == ID));
                if (nonCharts != null && nonCharts.Count() > 0)
                {
                    images.AddRange(nonCharts);
                    images.ForEach(im => im.selected = true);
                    return images;
                }
                return null;
            }
            try
            {
                if (srexchange.GraphableNames().Count() <= 0)
                {
                    return imagesFiles;
                }
                List<SRIimage> embedded = new List<SRIimage>();
                foreach (SRIimage im in imagesFiles)
                {
                    if (im.IsEmbedded())
                    {
                        embedded.Add(im);
                    }
                }
                return embedded;
            }
            catch (Exception)
            {
            }
            return null;
        }

        #region Load Preview Source HTML

        /// <summary>
        /// Static, so every previewpage shares this stream: NavigateToSource or Close on any
        /// instance disposes the one another instance opened.
        /// </summary>
        static Stream source;
        const string SRIPreview = "SRIpreview.htm";
        public const string SRIPreviewV2 = "SRIpreviewV2.htm";
        public const string SRIpreviewV3 = "SRIpreviewV3.htm";
        /// <summary>
        /// Set by NavigateToSource and read by CancelBrowserNavigation to tell whether a navigation
        /// may go ahead.
        /// </summary>
        string actualTemplate;

        const string sepStrEntry = "[!!]";
        const string sepStrTable = "[*!*!]";
        SRIconclEditFreeText editfreetext;
        public bool _isSpellCheck { get; set; }
        public bool launchSectionFromPreview;
        /// <summary>
        /// Picks the template and render mode, then loads the template into wbPreview. In OB fetal
        /// mode the stream is shown unchanged. Otherwise the HTML is read into a string and may get
        /// image-embed anchors. The StartHTML work happens later, when the load completes.
        /// </summary>
        void NavigateToSource()
        {

            
            // Drops the stream left by an earlier call, such as one made through ResetPage.
            if (source != null)
            {
                source.Dispose();
                source = null;
            }

            // An empty stylesheet or "osis" gives V2 (mode 2), "v3" in any case gives V3 (mode 3)
            // with styled measurement cells, and any other value gives the original SRIpreview.htm
            // (mode 1).
            if (string.IsNullOrEmpty(srexchange.styleSheet) || srexchange.styleSheet.Equals("osis", StringComparison.CurrentCultureIgnoreCase))
            {
                actualTemplate = SRIPreviewV2; //D1053
                srMode = 2;
            }
            else if (!string.IsNullOrEmpty(srexchange.styleSheet) && srexchange.styleSheet.Equals("v3", StringComparison.CurrentCultureIgnoreCase))
            {
                actualTemplate = SRIpreviewV3;
                srMode = 3;
                #region measurements
                measurementTableCellStart = "<td class='measurements-td'>";
                measurementTableCellColumn = "<td class='measurements-td-title'>";
                measurementTableCellColumnOpen = "<td class='measurements-td-title' ";
                measurementTableHeaderClosed = "<th class='measurements-th'>";
                measurementTableHeaderOpen = "<th class='measurements-th' ";
                #endregion
            }
            else
            {
                actualTemplate = SRIPreview;
                srMode = 1;//D823
            }

            

            // Reads the template from application content; the assembly attributes at the top
            // register the V2 and V3 files.
            source = Application.GetContentStream(new Uri("pack://application:,,,/PatientStudyCentric/ReadingPanelView/SRI/" + actualTemplate)).Stream;
            // CancelBrowserNavigation stops navigation to any URI other than the template, which
            // keeps links in the page from replacing the report.
            wbPreview.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(CancelBrowserNavigation);
            if (srexchange.IsOBFetalMode())
            {
                wbPreview.NavigateToStream(source);
            }
            else
            {


                // Deferred query over the findings sections; only the first one gets an embed
                // anchor.
                var lstecSection = from sc in srexchange.rptSections
                                   where sc.secType == RptSection.SectType.finding
                                   select sc;

                string sourcehtml = "";
                using (var stream = new StreamReader(source))
                {
                    sourcehtml = stream.ReadToEnd();

                }
                var m = "";
                var mindex = 0;
                var s = "";
                // The block is inserted just before the first findings section's div: a lookup
                // value of "rpt3" finds "<div id='rpt3'" and the anchor goes in front of it. Its
                // container id becomes "sectionimagefinding", which initialRpt targets for section
                // 55 images.
                if (srexchange.PPSettings.embedImages && lstecSection != null && lstecSection.Count() > 0)
                {
                    var rptsec = lstecSection.First();
                    if (rptsecLookup.ContainsKey(rptsec.report))
                    {
                        m = rptsecLookup[rptsec.report];
                        m = "<div id='" + m + "'";
                        mindex = sourcehtml.IndexOf(m);
                        var JSkey = "finding";
                        var endddindex = sourcehtml.IndexOf("</div>", mindex);
                        s = "<div id='divembed" + JSkey + "'><br/><br/><a name='bkEmbd" + JSkey + "' id='idembdimg" + JSkey + "' class='skipme' href='#' onclick=\"EmbedImageClick('sectionimage" + JSkey + "'); return false;\">[Embed Images...]</a><br/></div> " +
                             "<div id='sectionimage" + JSkey + "' style='clear:both'></div>";
                        sourcehtml = sourcehtml.Substring(0, mindex) + s + sourcehtml.Substring(mindex);
                    }
                }
                // Same insertion for the first conclusion section, with the container
                // "sectionimageconclusions" for section 99. It searches HTML that may already hold
                // the findings block.
                var lstconSection = srexchange.rptSections.FirstOrDefault(sc => sc.secType == RptSection.SectType.conclusion);
                if (srexchange.PPSettings.embedImages && lstconSection != null)
                {
                    var rptsec = lstconSection;
                    if (rptsecLookup.ContainsKey(rptsec.report))
                    {
                        m = rptsecLookup[rptsec.report];
                        m = "<div id='" + m + "'";
                        mindex = sourcehtml.IndexOf(m);
                        var JSkey = "conclusions";
                        var endddindex = sourcehtml.IndexOf("</div>", mindex);
                        s = "<div id='divembed" + JSkey + "'><br/><br/> <a name='bkEmbd" + JSkey + "' id='idembdimg" + JSkey + "' class='skipme' href='#' onclick=\"EmbedImageClick('sectionimage" + JSkey + "'); return false;\">[Embed Images...]</a><br/></div> " +
                             "<div id='sectionimage" + JSkey + "' style='clear:both'></div>";
                        sourcehtml = sourcehtml.Substring(0, mindex) + s + sourcehtml.Substring(mindex);
                    }
                }
                // With embedding off, the template's embed-exported-images click handler and link
                // text are removed.
                if (!srexchange.PPSettings.embedImages)
                {
                    sourcehtml = sourcehtml.Replace("onclick='EmbedImgClick();", "").Replace("[Embed Exported Images...]", "");
                }
                wbPreview.NavigateToString(sourcehtml);
            }           
            // Exposes this page to the template's script through ObjectForScriptingHelper, so page
            // links can call back into this class.
            wbPreview.ObjectForScripting = new ObjectForScriptingHelper(this); 
        }

        
        /// <summary>
        /// Locks on this instance while it closes and clears the shared static stream.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                if (source != null)
                {
                    source.Close();
                    source.Dispose();
                    source = null;
                }
            }
        }
        #endregion Load Preview Source HTML

        #region HTML Utility Methods

        /// <summary>
        /// Swaps in the new lookup and reloads the template. StartHTML runs here directly and runs
        /// again from wbPreview_LoadCompleted once the new document loads.
        /// </summary>
        public void ResetPage(Dictionary<Report, string> rptsecLookup_in)
        {
            rptsecLookup = rptsecLookup_in;
            NavigateToSource();
            StartHTML();
        }
        #endregion
        #region First Time HTML Source Merge
        /// <summary>
        /// Always returns one holder: ID 0 gives EndOfReport (0), 55 gives Findings (55), and any
        /// other ID gives Conclusions (99). A column count of -1 means the global default, so
        /// Findings set to -1 uses Settings.settings.EmbeddedImagesColumns.
        /// </summary>
        public List<RptSectionHolder> GetSections(int ID = 0)
        {
            List<RptSectionHolder>  lst = new List<RptSectionHolder>();
            if (ID == 0)
            {
                lst.Add(new RptSectionHolder(0,"EndOfReport", srexchange.rptEndOfReport.embeddedImagesColumns==-1 ? Settings.settings.EmbeddedImagesColumns : srexchange.rptEndOfReport.embeddedImagesColumns));
            }
            else if (ID == 55)
            {

                lst.Add(new RptSectionHolder(55, "Findings", srexchange.rptFindings.embeddedImagesColumns == -1 ? Settings.settings.EmbeddedImagesColumns : srexchange.rptFindings.embeddedImagesColumns));
            }
            else
            {
                lst.Add(new RptSectionHolder(99, "Conclusions", srexchange.rptConclusions.embeddedImagesColumns== -1 ? Settings.settings.EmbeddedImagesColumns : srexchange.rptConclusions.embeddedImagesColumns));
            }
            return lst;
        }
        #endregion

        private void CancelBrowserNavigation(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null)
            {
                Uri templateUri = new Uri("file://" + actualTemplate);
                e.Cancel = !e.Uri.ToString().Equals(templateUri.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Each completed load fills the page again through StartHTML.
        /// </summary>
        private void wbPreview_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _pageLoadCompleted = true;
            StartHTML();
            previewLoadCompleted = true;
        }

        /// <summary>
        /// Order matters: initialRpt writes the header, study, CC and image parts first, then the
        /// logo is set up if any logos exist, then loadSection adds the sections. The sign section
        /// is updated only for non-prelim reports with split signing ("1") and a non-empty first
        /// signer and signed-on value.
        /// </summary>
        private void StartHTML()
        {
            initialRpt();
            if (_logos.Count > 0)
            {
                int logoIndex = srexchange.selectedLogo.HasValue ? srexchange.selectedLogo.Value : 0;
                LoadLogo(logoIndex);
            }
            loadSection(false);
            if (_iReportEnum != SyroTec.Settings.settings.ReportEnum.Prelim && srexchange.SplitSignby == "1" && srexchange.FirstSignedby != "" && srexchange.firstsignedon != "")
            {
                UpdateSignSec(true, false, DateTime.MinValue, "");
            }
        }

        /// <summary>
        /// Copies the two grey logo files from the SRI folder beside the assembly into INIPath,
        /// overwriting older copies. It then passes the '|'-joined logo list, the index and both
        /// paths to the page's LogoSetup function. Any failure is shown in a message box.
        /// </summary>
        private void LoadLogo(int logoindex)
        {
            try
            {
                string leftLogo = "SRI_left_grey.png";
                string rightLogo = "SRI_right_grey.png";
                string leftPath = SyroTec.Settings.settings.INIPath + leftLogo;
                string rightPath = SyroTec.Settings.settings.INIPath + rightLogo;
                string sriFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PatientStudyCentric\\ReadingPanelView\\SRI\\";
                File.Copy(sriFolder + leftLogo, leftPath, true);
                File.Copy(sriFolder + rightLogo, rightPath, true);
                webBrowserInvoke("LogoSetup", new object[] { string.Join("|", _logos), logoindex, leftPath, rightPath });
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in LoadLogo: " + e.Message);
            }
        }
        
        /// <summary>
        /// initialRpt asks setCC for the CC values in LabelToText mode.
        /// </summary>
        enum CCmode
        {
            TextToLabel = 1,
            LabelToText = 2
        }


        #region "Report Load/Input Methods"
        /// <summary>
        /// Gathers the header, study, sign-by, billing and CC strings and sends them to the page's
        /// initialSetup function in a fixed argument order. It renders the images as the report's
        /// flags require and adjusts the font size. Any exception ends up in a message box.
        /// </summary>
        public void initialRpt()
        {
            try
            {
                string head = getRptHeader();
                string study = getRptStudyV2();
                string pAdd = "";
                string signby = getSignby();
                // && binds tighter than ||, so embedImages counts only outside OB fetal mode,
                // while coronary tree, wall motion, perfusion or a mark image enter this branch in
                // any mode.
                if (srexchange.coronaryTree || srexchange.wallMotion || srexchange.perfAnalysis || (!string.IsNullOrEmpty(srexchange.MarkImage)) || srexchange.PPSettings.embedImages && !srexchange.IsOBFetalMode())
                {
                    // Parsed as (imagesFiles non-empty) or (embedImgTags non-empty), so embed tags
                    // alone are enough to reach UpdateImage.
                    if (imagesFiles != null && imagesFiles.Count > 0 || srexchange.embedImgTags.Count > 0)
                    {
                        // Selected images with no mapping or mapped to section 0 go to the end of
                        // the report; sections 55 and 99 go into the containers that
                        // NavigateToSource inserted.
                        UpdateImage(new List<SRIimage>(imagesFiles.Where(im => im.selected && (im.myImageSectionMapping == null || im.myImageSectionMapping.sectionID == 0))), false, 0);


                        if (srexchange.rptFindings.HasImages()) { UpdateImage(new List<SRIimage>(imagesFiles.Where(im => im.selected && im.myImageSectionMapping != null && im.myImageSectionMapping.sectionID == 55)), false, 55, "sectionimagefinding"); }
                        if (srexchange.rptConclusions.HasImages()) { UpdateImage(new List<SRIimage>(imagesFiles.Where(im => im.selected && im.myImageSectionMapping != null && im.myImageSectionMapping.sectionID == 99)), false, 99, "sectionimageconclusions"); }

                    }
                    else
                    {
                        // A mark image that exists under INIPath is added to the shared list as a
                        // "vascular" image, and then the whole list is rendered.
                        if (!string.IsNullOrEmpty(srexchange.MarkImage))
                        {
                            if (File.Exists(Settings.settings.INIPath + srexchange.MarkImage))
                            {
                                SRIimage im = new SRIimage();
                                im.path = Settings.settings.INIPath + srexchange.MarkImage;
                                im.label = srexchange.MarkDescription;
                                im.type = "vascular";
                                imagesFiles.Add(im);
                                UpdateImage(imagesFiles);
                            }
                        }
                        else
                        { //D860
                            if (imagesFiles != null)
                            {
                                // Without a mark image, only selected, unmapped images are
                                // rendered.
                                UpdateImage(new List<SRIimage>(imagesFiles.Where(im => im.selected && im.myImageSectionMapping == null)), false, 0);
                            }
                            
                        }


                    }
                }
                else if (srexchange.IsOBFetalMode())
                {
                    if (imagesFiles != null && imagesFiles.Count > 0)
                    {
                        UpdateImage(imagesFiles);
                    }

                }
                else if (imagesFiles != null && imagesFiles.Count() > 0)
                    UpdateImage(imagesFiles);

                #region icd billing
                // Billing stays empty unless HasICD is true, in which case the ICD string is
                // parsed into a collection and then formatted.
                string billing = String.Empty;
                if (HasICD(srexchange))
                {
                    var observableICDCollection = new System.Collections.ObjectModel.ObservableCollection<OrderCentric.ICD9>();
                    SRI_ICD_Billing.ParseICDs(srexchange.ICDs, observableICDCollection);
                    billing = getICDBilling(observableICDCollection);
                }
                #endregion 

                string _CC1 = string.Empty;
                string _CC2 = string.Empty;
                string _CC3 = string.Empty;
                // With showCC off, the three CC arguments are sent as empty strings.
                if (srexchange.PPSettings.showCC)
                {
                    _CC1 = setCC(1, CCmode.LabelToText);
                    _CC2 = setCC(2, CCmode.LabelToText);
                    _CC3 = setCC(3, CCmode.LabelToText);
                }
                // Maps the appearance setting to a scale: Large 1.1, Very Large 1.3, Small 0.9,
                // and anything else 1.0.
                float fontResize = 1.0F;
                switch (AppClass.PCLayoutINI.Appearance.Instance.FontSize)
                {
                    case "Large":
                        fontResize = 1.1F;
                        break;
                    case "Very Large":
                        fontResize = 1.3F;
                        break;
                    case "Small":
                        fontResize = 0.9F;
                        break;
                }

                //dpi-zoom
                Window win = Window.GetWindow(this);
                // Scaling is applied only when the page sits in a window, because the device
                // context comes from that window's handle.
                if (win != null)
                {

                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(new System.Windows.Interop.WindowInteropHelper(win).Handle);
                    IntPtr desktop = graphics.GetHdc();
                    // Physical over logical vertical resolution gives the screen scale. For
                    // example, 1350 over 1080 is 1.25, so a 1.0 size becomes 1.25 and is cut to
                    // one decimal, giving 1.2.
                    int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
                    int PhysicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);
                    float ScreenScalingFactor = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;
                    if (ScreenScalingFactor > 1)
                    {
                        fontResize = fontResize * ScreenScalingFactor;
                        fontResize = ((float)Math.Truncate(fontResize * 10d))/10;
                    }
                    graphics.Dispose();

                }

                // Spell-check start and end links, passed to the page as the last initialSetup
                // argument.
                var spellCheckHTML = "&nbsp;<a class='skipme' id='startspellcheck' href='javascript:void(0)' onclick='StartSpellCheck(); return false;'>Start Spell Check</a>&nbsp;&nbsp;&nbsp;" +
                    "<a class='skipme' id='endspellcheck' href='javascript:void(0)' onclick='EndSpellCheck(); return false;'>End Spell Check</a>";

                webBrowserInvoke("initialSetup", new object[] { head, study, pAdd, billing, signby, _CC1, _CC2, _CC3, spellCheckHTML });
                // Mode 1 applies the factor as a body zoom. Other modes map only the exact values
                // 1.1, 1.3 and 0.9 to CSS class names, so a scaled value such as 1.2 runs no
                // script.
                if (fontResize != 1)
                {
                    var htmlDoc = wbPreview.Document as mshtml.IHTMLDocument2;
                    var script = string.Empty;
                    if (srMode == 1)
                    {
                        script = "document.body.style.zoom=" + fontResize.ToString() + ";";
                    }
                    else
                    {
                        script = "document.body.className='";
                        if (fontResize == 1.1F)
                        {
                            script += "large'";
                        }
                        else if (fontResize == 1.3F)
                        {
                            script += "very-large'";
                        }
                        else if (fontResize == 0.9F)
                        {
                            script += "small'";
                        }
                        else
                        { script = string.Empty; }                    
                    }
                    if (script != string.Empty)
                    {
                        htmlDoc.parentWindow.execScript(script, "JScript" /* language, optional */);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the page is reported in a message box rather than
                // thrown.
                MessageBox.Show("Preview initialRpt error: " + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Finds the first image whose path contains imgKey, ignoring case, and whose full path
        /// contains TEMPPATH. An OB image in OB fetal mode is only deselected, so it stays in the
        /// list; other images are removed. The list is rendered again even if nothing matched.
        /// </summary>
        public void RemoveEmbedImage(string imgKey)
        {
            SRIimage img = null;
            foreach (SRIimage im in imagesFiles)
            {
                if (im.path.ToUpper().Contains(imgKey.ToUpper()) && Path.GetFullPath(im.path).Contains(SyroTec.Settings.settings.TEMPPATH))
                {
                    img = im;
                    break;
                }
            }
            if (img != null)
            {
                if (srexchange.IsOBFetalMode() && img.IsOB())
                {
                    img.selected = false;
                }
                else
                    imagesFiles.Remove(img);
            }
            UpdateImage(imagesFiles);
            this.Refresh();
        }

        /// <summary>
        /// Treats sFileName as a file in TEMPPATH. If an image with the same file name, ignoring
        /// case, already lies under TEMPPATH, nothing is added: "a.png" matches an existing
        /// TEMPPATH + "A.PNG". Otherwise a "chart" image labelled with sKey is appended, and the
        /// list is rendered again either way.
        /// </summary>
        public void EmbedImage(string sKey, string sFileName)
        {
            bool fileExists = false;

            string strFileName = Settings.settings.TEMPPATH + sFileName;


            if (imagesFiles == null)
            {
                imagesFiles = new List<SRIimage>();
            }
            else
            {
                foreach (SRIimage im in imagesFiles)
                {
                    if (string.Equals(Settings.settings.TEMPPATH + Path.GetFileName(im.path), strFileName, StringComparison.OrdinalIgnoreCase)
                        && Path.GetFullPath(im.path).Contains(SyroTec.Settings.settings.TEMPPATH))
                    {
                        fileExists = true;
                    }
                }
            }

            if (!fileExists)
            {
                SRIimage im = new SRIimage();
                im.label = sKey;
                im.path = Settings.settings.TEMPPATH + sFileName;
                im.type = "chart";
                imagesFiles.Add(im);
            }
            UpdateImage(imagesFiles);
            this.Refresh();
        }
    }
}
