/*
 * Holds the state of one report session: the configuration read from an ini file, the report
 * sections, rules, to-dos, and the patient and study data the report is filled from. The
 * constructor builds empty collections and three fixed finding sections. It decides designer mode
 * from the host assembly name and makes the new instance the static current, remembering the old
 * one so that Dispose can restore it. Init then clears everything, loads the ini file, builds
 * sections from numbered keys and rules from RULEnn keys, reorders the reports and reads the
 * remaining settings. isLoaded is false while Init runs, so SetDirty has no effect until loading
 * ends. Patient details come lazily from study files looked up with handlerQRC, owner, studyUID
 * and studyDate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        const string indicateRemoveMarkImage = "***ERASE";

        /// <summary>
        /// Built in the constructor with a reference to this instance, after designer mode has been
        /// decided.
        /// </summary>
        internal StringEqualityComparer strEqualityComparer;

        /// <summary>
        /// Set in the constructor from the host assembly name, unless the caller forces it. When
        /// true, the constructor skips the parser, cortree, wallmotion and perfanalysis, Assert
        /// collects messages, and Dispose leaves current alone.
        /// </summary>
        internal bool designerMode;
        internal bool BODuserPrefOverride;
        internal bool designerPreviewMode;
        internal bool designerSpellCheckMode;
        internal bool designerPreviewMenuStrings;
        internal bool designerEnableEntryPreset;

        /// <summary>
        /// The instance that was current when this one was built outside designer mode. Dispose
        /// puts it back into current, so instances made and disposed in nested order restore each
        /// other.
        /// </summary>
        private SrExchange previous;

        /// <summary>
        /// Every constructor call, designer mode included, assigns the new instance here. Only
        /// non-designer instances record and restore the previous value.
        /// </summary>
        public static SrExchange current { get; internal set; } = null;

        public RptFindingSection rptEndOfReport;
        public RptFindingSection rptFindings;
        public RptFindingSection rptConclusions;

        public List<SentenceSpec> sentenceSpecs;
        public Dictionary<string, string[]> HideSpecs;
        public List<RptSection> SnippetSections;
        public string[] measureDefs;

        public BindingList<RptSection> rptSections { get; protected internal set; }
        public List<RptSection> sectionsAsDefined { get; internal set; }
        public List<RptSection> techTodoRptSections { get; private set; }
        public BindingList<Rule> rules { get; set; }

        public bool isDirty { get; private set; } = false;
        public Ini iniFile { get; protected internal set; }
        public string iniFilePath;

        public RptSection mainFNDG;
        public RptSection mainOB;
        internal RptSection preferences;
        public DBMacro dbMacro;

        public string FirstSignedby;
        public string firstsignedon;
        public string SecondSignedby;
        public string secondsignedon;

        private string _owner;
        /// <summary>
        /// Setting owner, studyUID, studyDate or handlerQRC calls SetStudyData(false). These four
        /// values are also the arguments used when studyFiles fetches the study files.
        /// </summary>
        public string owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                SetStudyData(false);
            }
        }
        public string username { get; set; }
        private string _studyUID;
        public string studyUID
        {
            get { return _studyUID; }
            set
            {
                _studyUID = value;
                SetStudyData(false);
            }
        }
        public string patientName { get; set; }
        public string MRN { get; set; }
        /// <summary>
        /// DateTime.MinValue means no study date has been set. The constructor sets it again to the
        /// same value.
        /// </summary>
        private DateTime _studyDate = DateTime.MinValue;
        public DateTime studyDate
        {
            get { return _studyDate; }
            set
            {
                _studyDate = value;
                SetStudyData(false);
            }
        }
        public GenderType gender { get; set; }
        /// <summary>
        /// MinValue means unknown. FillPatientInfo treats any year up to 1800 as unset and fills it
        /// in.
        /// </summary>
        public DateTime dob { get; set; } = DateTime.MinValue;

        public bool pluralityUserOverride = false;
        private int _plurality;
        /// <summary>
        /// The getter returns the stored count, but the setter goes through SetPlurality, which
        /// decides what is stored.
        /// </summary>
        public int plurality
        {
            get { return _plurality; }
            set { SetPlurality(value); }
        }

        public float? assignedGA;
        internal string _strAssignedGA;
        /// <summary>
        /// Both directions go through helper methods. The getter does not read _strAssignedGA
        /// directly.
        /// </summary>
        public string strAssignedGA
        {
            get { return GetStrAssignedGA(); }
            internal set { SetAssignedGA(value); }
        }
        public string styleSheet { get; internal set; }

        public string[] reportLogos
        {
            get;
            protected set;
        }

        public int? selectedLogo
        {
            get;
            set;
        }

        public bool coronaryTree { get; internal set; }
        public bool vascular { get; internal set; } = false;
        public bool wallMotion { get; internal set; }
        public bool showWallMotionScore { get; internal set; }
        public bool echo17WM { get; internal set; } = false;
        public bool perfAnalysis { get; internal set; }

        public string NormalToken { get; internal set; }

        internal RptEntry bostonZGAEntry = null;
        internal RptEntry bostonZFetalWeightEntry = null;

        private double _BSA = 0;
        /// <summary>
        /// BSA writes go through SetBSA. BMI has no backing field and is computed by GetBMI on
        /// every read.
        /// </summary>
        public double BSA
        {
            get { return _BSA; }
            set { SetBSA(value); }
        }
        public double BMI
        {
            get { return GetBMI(); }
        }

        private bool _isUnitInImperial = false;
        public bool isUnitInImperial
        {
            get { return _isUnitInImperial; }
            set { SetIsUnitImperial(value); }
        }
        internal double _patientHeight;
        /// <summary>
        /// The raw value keeps full precision and only the getter rounds it to two decimals. For
        /// example, a stored 172.456 reads back as 172.46. Writes go through SetPatientHeight.
        /// </summary>
        public double patientHeight
        {
            get { return Math.Round(_patientHeight, 2); }
            set { SetPatientHeight(value); }
        }
        internal double _patientWeight;
        /// <summary>
        /// Rounded on read like patientHeight. The unrounded value stays in _patientWeight.
        /// </summary>
        public double patientWeight
        {
            get { return Math.Round(_patientWeight, 2); }
            set { SetPatientWeight(value); }
        }
        public int patientHRate { get; set; }
        public string patientBP { get; set; }
        public string patientLocation { get; set; }
        public string[] patientLocationList { get; private set; }
        public string technician { get; set; }
        public string[] technicianList { get; private set; }
        public string orderPhys { get; set; }
        public string[] orderPhysList { get; private set; }
        public string CC1 { get; set; }
        public string CC2 { get; set; }
        public string CC3 { get; set; }

        public bool prefIgnoreToDo { get; set; } = false;
        public bool prefSyncPreview { get; set; }
        private bool _prefCalculateBSA;
        /// <summary>
        /// Writes go through SetPrefCalculateBSA rather than just storing the flag.
        /// </summary>
        public bool prefCalculateBSA
        {
            get { return _prefCalculateBSA; }
            set { SetPrefCalculateBSA(value); }
        }
        public bool prefCalculateHWPerc { get; set; }
        public bool prefShowBMI { get; set; }
        public bool prefExpandToDo { get; set; } = false;
        public bool prefUncheckNormals { get; set; } = false;
        public bool prefRecurseNormals { get; set; }

        internal srPicomQRC.SMGPR_STUDY studyData;
        private srPicomQRC.StudyFiles _studyFiles = null;
        /// <summary>
        /// The first read calls srPicomQRC.GetStudyFiles with the current handle, owner, UID and
        /// date, and keeps the result. If the cached result has no pifObj entries, every later read
        /// fetches again, so an empty lookup is retried each time it is accessed.
        /// </summary>
        internal srPicomQRC.StudyFiles studyFiles
        {
            get
            {
                if (_studyFiles == null || _studyFiles.pifObj.Count() == 0)
                {
                    _studyFiles = srPicomQRC.GetStudyFiles(handlerQRC, owner, studyUID, studyDate);
                }

                return _studyFiles;
            }
        }

        private IntPtr _handlerQRC = IntPtr.Zero;
        /// <summary>
        /// IntPtr.Zero is the initial value. Like the other study keys, assigning it calls
        /// SetStudyData(false).
        /// </summary>
        public IntPtr handlerQRC
        {
            get { return _handlerQRC; }
            set
            {
                _handlerQRC = value;
                SetStudyData(false);
            }
        }

        public string title { get; internal set; }
        public string institution { get; internal set; }
        public string headerLine1 { get; internal set; }
        public string headerLine2 { get; internal set; }
        public string headerLine3 { get; internal set; }
        public string database { get; protected set; }
        public string normalRangeText { get; internal set; }
        public bool hideMeasurementTable { get; set; }
        public int measurementTableFontSize { get; internal set; }

        public string AcctNumber { get; set; }

        public string measurementsDBTable { get; protected set; }

        public BindingList<Report> reports { get; protected set; }
        public BindingList<ToDo> toDos { get; protected set; }
        public CorTree cortree { get; protected set; }
        public WallMotion wallmotion { get; protected set; }
        public PerfAnalysis perfanalysis { get; protected set; }

        public string SplitSignby { get; internal set; }
        public string PhysicianSuffix1 { get; internal set; }
        public string PhysicianSuffix2 { get; internal set; }

        public string MarkImage { get; internal set; }
        public string MarkDescription { get; internal set; }

        /// <summary>
        /// Shared by every instance. It is created only by non-designer constructors, and a
        /// creation failure is swallowed, so it keeps whatever value it had before, which starts as
        /// null.
        /// </summary>
        internal static muParser.Parser parser = null;

        private string _GAMethod;
        public string GAMethod
        {
            get { return _GAMethod; }
            set { SetGAMethod(value); }
        }

        public DateTime? LMP;
        public DateTime? CD;
        public DateTime? ETD;
        public ZTable.OB.GAMethodStrings.ETDType ETDtype;
        public DateTime? AssignedEDD;
        public DateTime? EDDbyModality;
        public float? GAbyModality;
        public DateTime? EDDbyLMP;
        public float? GAbyLMP;

        internal List<string> includeToEFWs;

        public RptSection SQUL
        {
            get;
            internal set;
        }

        public BindingList<RptSection> rptAddendumSections { get; set; }

        public bool? enableOBCalculation { get; internal set; } = null;
        public bool? enableOBGraph { get; internal set; } = null;
        public bool OBWilliamsEFW { get; internal set; } = false;

        public bool OB_EFW_Anath_MC { get; internal set; }
        public bool OB_EFW_Anath_DI { get; internal set; }

        internal ZTable.OB _ob = null;
        /// <summary>
        /// Exposed as object but backed by the typed _ob. Reads return the field and writes go
        /// through SetOB.
        /// </summary>
        public object OB
        {
            get => _ob;
            set => SetOB(value);
        }

        internal bool wackyClassicLogic;
        internal bool localUpdateOnly;

        public string ICDTable { get; internal set; }
        public List<string> ICDs { get; set; }
        public string ICDDefaults { get; internal set; }
        public List<string> ICDDefaultValues { get; set; }
        public List<KeyValuePair<String, String>> embedImgTags { get; set; }
        public string OBImageInclude { get; set; }
        public bool chartImages { get; internal set; }
        public List<KeyValuePair<String, String>> chartImgTags { get; set; }
        public BindingList<String> assertMsgs { get; private set; }
        private List<string> graphableNames;
        /// <summary>
        /// Returns the internal list itself, so callers that change it change this instance's list.
        /// </summary>
        public List<string> GraphableNames() => graphableNames;

        public ZTable.OBDataDriven currentOBDD;
        public ZTable.OB currentOB;
        internal Report rptGA;
        internal Report rptPriors;
        public PreviewPageSettings PPSettings;
        public SRISettings SSettings;
        public SRIPreviewSettings SPSettings;
        public CopyPriorsUtils CopyPriors;
        public RptBaseCollection cptGuide;
        public RptBaseCollection cptHardStop;
        private string _workFolder;
        public FieldInfo[] obFields;
        public FieldInfo[] ob2Fields;
        private bool? _obFetalMode;
        public BindingList<RptTable> rptTables;
        public BindingList<Report> reportsTBL;
        public Dictionary<string, List<string>> requestedCopyPrior;

        public string AutoEmbedSeriesDesc { get; internal set; }
        public int AutoEmbedMaxImages { get; private set; } = 0;

        public List<TabifyFindingsInfo> tabifyFindings { get; internal set; } = null;

        public List<string> findingFormats { get; internal set; } = null;
        public string studyHeaderExclude { get; internal set; } = null;
        public string OBReportOrders { get; internal set; }

        public string gaVersion { get; internal set; }

        public string priorsTableVersion { get; internal set; }

        public string footer { get; internal set; }

        public List<string> customHdrs { get; internal set; }
        public List<string> customHdrVals { get; internal set; }
        public List<string[]> customHdrValList { get; private set; }

        public bool allowReload { get; internal set; } = false;

        /// <summary>
        /// Reads a pipe-separated list of section mnemonics and resolves each with GetRptSection.
        /// Null results and repeats are dropped, so "A|B|A" yields at most two sections. If the
        /// setting is empty, techTodoRptSections stays null. Any exception stops the loop and keeps
        /// the sections found so far. The raw setting string is returned either way.
        /// </summary>
        public string GetTechTODO()
        {
            techTodoRptSections = null;
            string techSections = iniFile.GetTechTODO();
            if (string.IsNullOrEmpty(techSections))
            {
                return techSections;
            }
            string[] xSections = techSections.Split('|');
            techTodoRptSections = new List<RptSection>();
            try
            {
                foreach (string xSect in xSections)   // Secion's mnemonic
                {
                    RptSection rSect = GetRptSection(xSect);
                    if (rSect != null && !techTodoRptSections.Contains(rSect))
                    {
                        techTodoRptSections.Add(rSect);
                    }
                }
            }
            catch { }
            return techSections;
        }

        /// <summary>
        /// Set to false at the start of Init and to true in its finally block, whether Init
        /// succeeds, returns early or throws.
        /// </summary>
        public bool isLoaded { get; private set; } = false;

        private int[] supportedRegressionsForChart = { 2, 3, 4, 11, 12, 69 };
        public string TemplateName = string.Empty;
        public string TemplateFacility = string.Empty;
        public string dateFormat = "MMM dd, yyyy";
        public string tmFormat = "hh:mm tt";

        internal string[] zComputes = { "ZSCORE(", "DETROITZ(", "BOSTONZ(", "PHNZ(" };


        internal ZTable.ZScoreTable zScoreTable;

        /// <summary>
        /// Only prepares empty state. Nothing is read from an ini file until Init runs, either
        /// called directly or through the constructor that takes a path.
        /// </summary>
        public SrExchange(bool? forceDesignerMode = null)
        {
            // Three built-in finding sections with fixed IDs 000, 001 and 002. They are created on
            // every instance, apart from the sections the ini file defines.
            rptEndOfReport = new RptFindingSection(this);
            rptEndOfReport.SectionID = "000";
            rptEndOfReport.menuString = "EndOfReport";

            rptFindings = new RptFindingSection(this);
            rptFindings.SectionID = "001";
            rptFindings.menuString = "Findings";

            rptConclusions = new RptFindingSection(this);
            rptConclusions.SectionID = "002";
            rptConclusions.menuString = "Conclusions";

            rptSections = new BindingList<RptSection>();
            sectionsAsDefined = new List<RptSection>();
            techTodoRptSections = null;
            rptAddendumSections = new BindingList<RptSection>();
            rules = new BindingList<Rule>();
            reports = new BindingList<Report>();
            reports.AllowNew = true;
            toDos = new BindingList<ToDo>();

            iniFilePath = null;
            _handlerQRC = IntPtr.Zero;
            dob = DateTime.MinValue;
            _studyDate = DateTime.MinValue;

            includeToEFWs = new List<string>();

            ICDs = new List<string>();
            ICDDefaultValues = new List<string>();

            embedImgTags = new List<KeyValuePair<string, string>>();
            chartImgTags = new List<KeyValuePair<string, string>>();

            customHdrs = new List<string>();
            customHdrVals = new List<string>();
            customHdrValList = new List<string[]>();

            CopyPriors = new CopyPriorsUtils(this);
            localUpdateOnly = false;

            assertMsgs = new BindingList<string>();

            // Finds the host program's assembly name from the file named after the app domain in
            // its base directory. When running under the Visual Studio host process, the
            // .vshost.exe name is mapped back to the real executable.
            var appName = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                {
                    var new_path = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
                    if (AppDomain.CurrentDomain.FriendlyName.EndsWith(".vshost.exe"))
                    {
                        // instead of 'MyApp.vshost.exe'
                        // use "MyApp.exe" or whatever.
                        new_path = new_path.Replace(".vshost.exe", ".exe");
                    }
                    var assemblyName = AssemblyName.GetAssemblyName(new_path);
                    if (assemblyName != null)
                    {
                        appName = assemblyName.Name;
                    }
                }
            }
            catch (SystemException e)
            {
                Assert(false, e.Message);
            }
            // Designer mode is on when the host assembly name ends with "ObleRix". A non-null
            // forceDesignerMode then overrides that result in either direction.
            designerMode = appName.EndsWith("ObleRix");
            if (forceDesignerMode != null)
            {
                designerMode = forceDesignerMode.Value;
            }

            // Only non-designer instances take part in the current/previous chain and get the
            // parser and the coronary tree, wall motion and perfusion helpers. Init and Dispose
            // check the same flag before using them.
            if (!designerMode)
            {
                if (current != null)
                {
                    previous = current;
                }
                try
                {
                    parser = new muParser.Parser(muParser.Parser.EBaseType.tpDOUBLE);
                }
                catch { }

                cortree = new CorTree(this);
                wallmotion = new WallMotion(this);
                perfanalysis = new PerfAnalysis(this);
            }

            zScoreTable = new ZTable.ZScoreTable(this);

            graphableNames = new List<string>();
            strEqualityComparer = new StringEqualityComparer(this);
            rptTables = new BindingList<RptTable>();
            requestedCopyPrior = new Dictionary<string, List<string>>();
            PPSettings = new PreviewPageSettings();
            SSettings = new SRISettings();
            SPSettings = new SRIPreviewSettings();
            PPSettings.showableEndHeaderRows = 8;
            // Runs last, so current never points at an instance that is only partly built.
            current = this;
            isLoaded = false;
        }

        /// <summary>
        /// Does nothing when the condition holds. WallMotion messages are dropped in designer or
        /// designer preview mode. Any other failure is kept only in designer mode, once per
        /// distinct text, in assertMsgs. Outside designer mode a failed assert is silent. When the
        /// condition is false, message must not be null, because Contains is called on it.
        /// </summary>
        internal void Assert(bool condition, String message)
        {
            if (condition)
            {
                return;
            }
            if (message.Contains("WallMotion") && (this.designerMode || this.designerPreviewMode))
            {
                return;
            }
            if (designerMode)
            {
                if (assertMsgs == null)
                {
                    assertMsgs = new BindingList<string>();
                }
                if (!assertMsgs.Contains(message))
                {
                    assertMsgs.Add(message);
                }
            }
        }

        /// <summary>
        /// The base constructor runs first, so all collections exist before Init clears and fills
        /// them. The bool result of Init is not passed on, but isLoaded can be read afterwards.
        /// </summary>
        public SrExchange(string iniPath, bool? forceDesignerMode = null) : this(forceDesignerMode)
        {
            Init(iniPath);
        }

        /// <summary>
        /// Restores the instance that was current before this one, but only outside designer mode.
        /// It releases none of the collections or helpers.
        /// </summary>
        public void Dispose()
        {
            if (!designerMode)
            {
                current = previous;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Copies patient details from the header of the last study file. It returns false,
        /// changing nothing, when no study files are available. Without refresh, only empty or
        /// unknown fields are filled. With refresh, every field the header can supply is
        /// overwritten.
        /// </summary>
        public bool FillPatientInfo(bool refresh = false)
        {
            // Reading studyFiles here can itself trigger the fetch from srPicomQRC.
            if (studyFiles == null || studyFiles.pifObj.Count() == 0)
            {
                return false;
            }
            var head = studyFiles.pifObj.Last().Header;
            if (string.IsNullOrEmpty(patientName) || refresh)
            {
                patientName = head.szPatientName;
            }
            if (string.IsNullOrEmpty(MRN) || refresh)
            {
                MRN = head.szPatientID;
            }
            // Gender is matched by its first letter, ignoring case: "F…" gives female, "M…" gives
            // male. Any other text leaves gender unchanged, even when refresh is set.
            if (gender == GenderType.unknown || refresh)
            {
                if (head.szGender.StartsWith("f", StringComparison.CurrentCultureIgnoreCase))
                {
                    gender = SrExchange.GenderType.female;
                }
                else if (head.szGender.StartsWith("m", StringComparison.CurrentCultureIgnoreCase))
                {
                    gender = SrExchange.GenderType.male;
                }
            }
            // The birth date is an integer laid out as yyyymmdd, and values not above 18000000 are
            // ignored. For example, 19850423 gives yy = 1985, mm = 4 and dd = 23. A month or day
            // out of range makes the DateTime constructor throw.
            if (head.iBirthDate > 18000000)
            {
                if (dob.Year <= 1800 || refresh)
                {
                    int yy = head.iBirthDate / 10000;
                    int mm = (head.iBirthDate % 10000) / 100;
                    int dd = (head.iBirthDate % 100);
                    dob = new DateTime(yy, mm, dd);
                }
            }
            return true;
        }

        /// <summary>
        /// Loads or reloads the whole configuration from one ini file and returns false only when
        /// the file does not exist. The finally block sets isLoaded to true and isDirty to false on
        /// every exit, including that early return and any exception that escapes.
        /// </summary>
        public bool Init(String iniPath)
        {
            try
            {
                isLoaded = false;
                isDirty = false;
                // Everything built by a previous Init is cleared first, so calling Init again on
                // the same instance does not pile up sections, rules or reports.
                rptSections.Clear();
                sectionsAsDefined.Clear();
                techTodoRptSections = null;
                rptAddendumSections.Clear();
                rules.Clear();
                reports.Clear();
                toDos.Clear();

                mainFNDG = null;
                mainOB = null;
                preferences = null;
                localUpdateOnly = false;
                bostonZGAEntry = null;
                bostonZFetalWeightEntry = null;

                rptTables.Clear();
                requestedCopyPrior.Clear();
                customHdrs.Clear();
                customHdrVals.Clear();
                customHdrValList.Clear();

                iniFilePath = iniPath;
                // With no path given, the default file name is looked for in workFolder. With an
                // explicit path, SetEnvSciWorkFolder runs instead.
                if (String.IsNullOrEmpty(iniFilePath))
                {
                    iniFilePath = workFolder + "33300000.ini";
                }
                else
                {
                    SetEnvSciWorkFolder();
                }
                if (!File.Exists(iniFilePath))
                {
                    return false;
                }

                // The Ini object is created once and reloaded on later calls, so code holding a
                // reference to iniFile keeps seeing the current file.
                if (iniFile == null)
                {
                    iniFile = new Ini(iniFilePath);
                }
                else
                {
                    iniFile.Load(iniFilePath);
                }

                // Preferences and general settings are read before any section is built, because
                // the sections may depend on them.
                ReadUserPreferences();
                ReadGeneralSettings();

                dbMacro = new DBMacro(this);
                string strSecID;
                string txt;
                // Sections are read from ini sections named 001, 002, 003 and so on, from the
                // REPORT key of each. The post-increment means strSecID is "001" while i already
                // holds 2. Reading stops at the first missing number. A section of unknown type is
                // skipped without ending the loop.
                int i = 1;
                do
                {
                    strSecID = $"{i++:D3}";
                    txt = iniFile.GetValue(strSecID, "REPORT");
                    if (String.IsNullOrEmpty(txt))
                    {
                        if (this.designerMode)
                        {
                            // By this point i has already been advanced past the missing ID, so i
                            // is the ID just after the gap.
                            var tmp = $"{i:D3}";
                            txt = iniFile.GetValue(tmp, "REPORT");
                            if (!string.IsNullOrEmpty(txt))
                            {
                                Assert(false, "Error: Reports defined out of order, did not find: " + strSecID);
                            }
                        }
                        break;
                    }
                    RptSection rn = RptSection.Create(this, strSecID, txt);
                    if (rn.secType == RptSection.SectType.unknown)
                    {
                        continue;
                    }
                    sectionsAsDefined.Add(rn);
                    if (SpecialSection(rn))
                    {
                        SetGAPriorRpt(rn.report);
                        continue;
                    }
                    rptSections.Add(rn);
                    reports.Add(rn.report);
                    SetGAPriorRpt(rn.report);

                    if (rn.SupportsToDo())
                    {
                        toDos.Add(new ToDo(rn));
                    }

                } while (!String.IsNullOrEmpty(txt));

                // Runs after the section loop so that every section, macro and entry exists before
                // rules refer to them.
                SetLinkNotifyCAL();
                dbMacro.FillMacros();
                // Now do the Rules
                i = 1;
                txt = string.Empty;
                do
                {
                    var s = string.Format("RULE{0:D2}", i);
                    txt = iniFile.GetValue("001", s);
                    if (String.IsNullOrEmpty(txt))
                    {
                        break;
                    }
                    var rule = new Rule(iniFile, i, this);
                    rules.Add(rule);
                    if (rule.operand == Rule.OperandType.COPY)
                    {
                        // A COPY rule whose evidence includes no CAL entry gets a mirrored twin.
                        // The twin swaps target and first source, so the copy runs in both
                        // directions. It is made only when both the male and female evidence lists
                        // have at least one element. Rule is constructed a second time from the same
                        // ini data, so the twin does not share entry swaps with the original.
                        if (rule.MALE_RuleEvidences.Count > 0 && rule.FEMALE_RuleEvidences.Count > 0 && !rule.MALE_RuleEvidences.Any(re => re.sourceEntry.entryType == RptEntry.EntryType.CAL))
                        {
                            var rule2 = new Rule(iniFile, i, this);
                            RptEntry oldTarget = rule2.targetEntry;
                            rule2.targetEntry = rule2.MALE_RuleEvidences[0].sourceEntry;
                            rule2.targetEntry.hasRule = true;
                            rule2.MALE_RuleEvidences[0].sourceEntry = oldTarget;
                            rule2.FEMALE_RuleEvidences[0].sourceEntry = oldTarget;
                            rule2.isDuplicatedTwoWayCopy = rule;
                            rules.Add(rule2);
                        }
                    }
                    // A rule must have a target entry unless it is EXCLUSIVE. Otherwise designer
                    // mode records the named RULEnn as badly defined.
                    Assert((rule.targetEntry != null) || (rule.operand == Rule.OperandType.EXCLUSIVE), string.Format("ACTION is not properly defined in [RULE{0:D2}]", i));
                    // A rule with an unselected target runs at once. A rule with no target, or
                    // whose target is already selected, only has passed set when it is enabled.
                    if (rule.targetEntry != null && !rule.targetEntry.selected)
                    {
                        rule.Execute();
                    }
                    else if (rule.enabled)
                    {
                        // For a rule that still doesn't get a target, 
                        // The rule needs to check context all time
                        rule.passed = true;
                    }
                    i++;
                } while (!String.IsNullOrEmpty(txt));
                // Macro rules are read and applied after all the ini rules exist and have had
                // their first run.
                dbMacro.ReadMacroRules();
                dbMacro.ApplyRules();

                // These helpers exist only outside designer mode, so they are initialized only
                // there.
                if (!designerMode)
                {
                    cortree.Init();
                    wallmotion.Init();
                    perfanalysis.Init();
                }
                // Conclusion text, fetal plurality and the Boston Z entries are set up after the
                // rules have run, so they see the entries the rules have already changed.
                FillConclusionRptText();
                SetConclusionFreeText();
                AdjustFetalPlurality();
                SetBostonZEntries();

                // Rpt_Display_Sq is a pipe-separated list of section type names giving the report
                // order. If it does not contain the exact text "Addendum", that name is put first.
                // For example, "Findings|Conclusions" becomes "Addendum|Findings|Conclusions":
                // addendum, findings and conclusion reports move to the front in that order, and
                // all other reports follow in their earlier order.
                txt = iniFile.GetValue("Rpt_Display_Sq", "General");
                if (!String.IsNullOrEmpty(txt))
                {
                    List<Report> orderedReports = new List<Report>();
                    if (!txt.Contains("Addendum"))
                        txt = txt.Insert(0, "Addendum|");
                    foreach (var e in txt.Split('|'))
                    {
                        // Names are matched ignoring case. "Unknown" maps to misc and "2Unknown"
                        // to misc2. Any other name is reported through Assert and then skipped,
                        // because it stays unknown.
                        RptSection.SectType en = RptSection.SectType.unknown;
                        if (!String.IsNullOrEmpty(e))
                        {
                            en = RptSection.SectType.unknown;
                            if (e.Equals("Procedure", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.procedure;
                            }
                            else if (e.Equals("Indications", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.indication;
                            }
                            else if (e.Equals("Conclusions", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.conclusion;
                            }
                            else if (e.Equals("Measurements", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.measurment;
                            }
                            else if (e.Equals("Findings", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.finding;
                            }
                            else if (e.Equals("Recommendation", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.recommendation;
                            }
                            else if (e.Equals("Unknown", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.misc;
                            }
                            else if (e.Equals("2Unknown", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.misc2;
                            }
                            else if (e.Equals("Drug Table", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.drugtable;
                            }
                            else if (e.Equals("Addendum", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.addendum;
                            }
                            else if (e.Equals("Information", StringComparison.CurrentCultureIgnoreCase))
                            {
                                en = RptSection.SectType.information;
                            }
                            else
                            {
                                Assert(false, "Rpt_Display_Sq contains unknown type " + e);
                            }
                            // Searches a copy of reports, so the BindingList is not changed while
                            // the groups are collected.
                            var enList = reports.ToList().FindAll(rpt => rpt.secType == en);
                            if ((enList != null) && (enList.Count() > 0) && (en != RptSection.SectType.unknown))
                            {
                                orderedReports.AddRange(enList);
                            }
                        }
                    }
                    if (orderedReports.Count() > 0)
                    {
                        // If a type appears twice in the sequence, its reports occur twice in
                        // orderedReports. Remove then drops only one instance each time, and the
                        // reinsert leaves duplicates in reports.
                        foreach (var u in orderedReports)
                        {
                            reports.Remove(u);
                        }

                        int idx = 0;
                        foreach (var dx in orderedReports)
                        {
                            reports.Insert(idx++, dx);
                        }
                    }
                }

                // The SQUL section is rebuilt on every Init and exists only when ini section 001
                // has an SQUL_Quality value.
                SQUL = null;
                txt = iniFile.GetValue("001", "SQUL_Quality");
                if (!string.IsNullOrEmpty(txt))
                {
                    SQUL = new RptSection(this, RptSection.SectType.squl, "SQUL_Quality", true);
                }

                // Sentence specs, hide specs, snippets and report tables are read only after the
                // sections are final, because they refer to them.
                SentenceSpec.LoadSentenceSpecs(this);
                SSettings.hasHideSpecs = InitializeHideSpecs();
                SPSettings.hasSnippets = InitializeSnippets();
                ReadRptTable();
                // Copy-prior requests and the BOD user preferences are read only when their
                // settings turn them on.
                if (SSettings.CopyPriors)
                {
                    ReadRequestedCopyPrior();
                }
                if (SPSettings.obFlatMode)
                {
                    BODuserPrefOverride = ReadUserPrefsBOD();
                }
                InitializePreviewFormats();
                // Designer-only checks report problems through Assert instead of stopping the
                // load. Every to-do whose section has no groups is flagged, with a separate
                // message for misc and misc2 sections.
                if (designerMode)
                {
                    if (wallMotion)
                    {
                        ValidateWMSections();
                    }
                    if (perfAnalysis)
                    {
                        ValidateNMSections();
                    }

                    foreach (var strCat in toDos)
                    {
                        if (strCat.rptSection.rptGroups == null || strCat.rptSection.rptGroups.Count == 0)
                        {
                            if (strCat.rptSection.secType == RptSection.SectType.misc)
                                Assert(false, "MISC section must be fixed manually : " + strCat.rptSection.menuString);
                            else if (strCat.rptSection.secType == RptSection.SectType.misc2)
                                Assert(false, "MISC_2Unknown section must be fixed manually : " + strCat.rptSection.menuString);
                            else
                                Assert(false, "EMPTY TODO : " + strCat.rptSection.menuString);
                        }
                    }
                }
                // CPT guidance and hard-stop collections are read last, into the fields passed by
                // reference.
                ReadCPT("CPT_Guidance", ref cptGuide);
                ReadCPT("CPT_HardStop", ref cptHardStop);
            }
            finally
            {
                isLoaded = true;
                isDirty = false;
            }
            return true;
        }

        /// <summary>
        /// Ignored until Init has finished, so the changes Init itself makes never mark the
        /// instance dirty. Init clears the flag again when it ends.
        /// </summary>
        internal void SetDirty()
        {
            if (!isLoaded)
            {
                return;
            }
            this.isDirty = true;
        }
    }
}
