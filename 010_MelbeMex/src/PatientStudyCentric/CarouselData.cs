/*
 * Holds the view-model and data types behind a study timeline and a report dashboard.
 * CarouselListData keeps the ReportStudyClass entries whose study date falls in a range, orders
 * them newest first and wraps each in a CarouselData. CarouselData raises change notifications for
 * its flag properties and converts implicitly to StudyClass. Other classes fill string lists from
 * INI sections or from the follow-up singleton, or carry report fields. SpeechMikeClass is a
 * lazily created singleton around a COM control that is created from a class ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;


using MelbeMex.AppClass;
using SyroTec.Common;
using SyroTec.Settings;
using Utils = SyroTec.Utils;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One timeline entry. The plain auto-properties raise no change notification. Only the flag
    /// properties with backing fields notify, and only when the new value differs from the stored
    /// one.
    /// </summary>
    public class CarouselData : BaseViewModel
    {
        public CarouselData()
        {

        }

        /// <summary>
        /// Flags are written to their backing fields, so building an entry raises no
        /// PropertyChanged. The m_time, m_Title and m_Details parameters are incoming values that
        /// are copied to Time, Title and Details.
        /// </summary>
        public CarouselData(String sdate, String smod, String sdesc, String SUID, String sAcc, String sMRN,
          String sOwner, Boolean bNoReport, Boolean bInImageViewer, Boolean bCurrentStudy, String sStudyKey,
          Boolean bRptInFocus, Boolean bReportBank, Int32 iStudyDate, Boolean bImageRetrieved, DateTime m_time, 
          String m_Title, String m_Details, UInt32 iActionStatus, UInt32 iOnlineStatus,
          String sRemarks, String sReferMD, String sReadingMD, String sDateTime, 
          String fullname, String linkedOrders, String review)
        {
            DATE = sdate;
            MOD = smod;
            DESC = sdesc;
            this.instanceUID = SUID;
                
            Accession = sAcc;
            MRN = sMRN;
            Owner = sOwner;

            this.m_NoReport = bNoReport;
            this.m_InImageViewer = bInImageViewer;
            this.m_CurrentStudy = bCurrentStudy;
            StudyKey = sStudyKey;
            this.m_RPTInFocus = bRptInFocus;
            // Both report-focus flags start from the same argument, but each can change on its own
            // afterwards.
            this.m_RPTInFocus_Timeline = bRptInFocus;
            this.m_ReportBank = bReportBank;

            iDate = iStudyDate;
            m_ImageRetrieved = bImageRetrieved;
            Time = m_time;
            Title = m_Title;
            Details = m_Details;
            dwActionStatus = iActionStatus;
            OnlineStatus = iOnlineStatus;
            Remarks = sRemarks;
            this.referMD = sReferMD;
            this.readingMD = sReadingMD;
            StudyDateTime = sDateTime;
            FullName = fullname;
            LinkedOrders = linkedOrders;
            Review = review;
        }
        /// <summary>
        /// Implicit operator for type conversion
        /// </summary>
        /// <param name="cd">CarouselData object to be converted</param>
        /// <returns>StudyClass object</returns>
        public static implicit operator StudyClass(CarouselData cd)
        {
            // Each conversion builds a new StudyClass. StudyKey is copied into both studyID and
            // StudyKey.
            StudyClass result = new StudyClass() 
            {
                Accession = cd.Accession,
                Owner = cd.Owner,
                MRN = cd.MRN
            };

            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read. Because the operator is implicit, that exception can come from
            // a plain assignment that has no visible cast.
            result.SetStudyDateTime(Convert.ToDateTime(cd.StudyDateTime));
            result.studyID = cd.StudyKey;
            result.ReadingMD = cd.readingMD;
            result.ReferMD = cd.referMD;
            result.iStudyDate = cd.iDate;
            result.UID = cd.instanceUID;
            result.StudyKey = cd.StudyKey;
            result.Fullname = cd.FullName;
            result.order = cd.LinkedOrders;
            result.Review = cd.Review;

            return result;
        }

        public string StudyKey { get; set; }
        public String DATE { get; set; }
        public Int32 iDate { get; set; }
        public String MOD { get; set; }
        public String DESC { get; set; }
        public String instanceUID { get; set; }
        public String Accession { get; set; }
        public String MRN { get; set; }
        public String Owner { get; set; }
        /// <summary>
        /// Derived from dwActionStatus, so a value of 3 reads as "3". The setter discards what it
        /// is given, which lets a two-way binding write without effect.
        /// </summary>
        public String ActionStatus { get { return this.dwActionStatus.ToString(); } set { } }
        public UInt32 dwActionStatus { get; set; }
        public UInt32 OnlineStatus { get; set; }
        public String Remarks { get; set; }
        public String referMD { get; set; }
        public String readingMD { get; set; }
        public String StudyDateTime { get; set; }
        public String FullName { get; set; }
        public String LinkedOrders { get; set; }

        private Boolean m_NoReport;
        /// <summary>
        /// Also notifies LabelInFocus, because that text has no backing field and depends on this
        /// flag.
        /// </summary>
        public Boolean NoReport
        {
            get { return m_NoReport; }
            set
            {
                if (m_NoReport != value)
                {
                    m_NoReport = value;
                    OnPropertyChanged("NoReport");
                    OnPropertyChanged("LabelInFocus");
                }
            }
        }
        private Boolean m_InImageViewer;
        public Boolean InImageViewer
        {
            get { return m_InImageViewer; }
            set
            {
                if (m_InImageViewer != value)
                {
                    m_InImageViewer = value;
                    OnPropertyChanged("InImageViewer");
                }
            }
        }
        private Boolean m_RPTInFocus;
        /// <summary>
        /// Any exception thrown while notifying is caught and dropped, so the new value stays
        /// stored either way.
        /// </summary>
        public Boolean RPTInFocus
        {
            get { return m_RPTInFocus; }
            set
            {
                if (m_RPTInFocus != value)
                {
                    m_RPTInFocus = value;                    
                    try
                    {
                        OnPropertyChanged("RPTInFocus");
                    }
                    catch
                    { }
                }
            }
        }

        private Boolean m_RPTInFocus_Timeline = false;
        /// <summary>
        /// Same pattern as RPTInFocus, with its own field, so the timeline and the other view can
        /// differ.
        /// </summary>
        public Boolean RPTInFocus_Timeline
        {
            get { return m_RPTInFocus_Timeline; }
            set
            {
                if (m_RPTInFocus_Timeline != value)
                {
                    m_RPTInFocus_Timeline = value;
                    try
                    {
                        OnPropertyChanged("RPTInFocus_Timeline");
                    }
                    catch
                    { }
                }
            }
        }

        private Boolean m_CurrentStudy;
        public Boolean CurrentStudy
        {
            get { return m_CurrentStudy; }
            set
            {
                if (m_CurrentStudy != value)
                {
                    m_CurrentStudy = value;
                    OnPropertyChanged("CurrentStudy");
                }
            }
        }
        /// <summary>
        /// Computed on each read. When NoReport is true it uses the resource key with the no-report
        /// wording, otherwise the plain in-focus key, and the result is upper-cased.
        /// </summary>
        public String LabelInFocus
        {
            get 
            {
                if (this.NoReport == true)
                {
                    return Functions.GetString("resInFcsNoRpt").ToUpper();
                }
                return Functions.GetString("resInFcs").ToUpper();
            }
        }
        private Boolean m_ReportBank;
        public Boolean ReportBank
        {
            get { return m_ReportBank; }
            set
            {
                if (m_ReportBank != value)
                {
                    m_ReportBank = value;                
                    OnPropertyChanged("ReportBank");
                }
            }
        }
        private Boolean m_ImageRetrieved;
        public Boolean ImageRetrieved
        {
            get { return m_ImageRetrieved; }
            set
            {
                if (m_ImageRetrieved != value)
                {
                    m_ImageRetrieved = value;
                    OnPropertyChanged("ImageRetrieved");
                }
            }
        }

        public DateTime Time { get; set; }
        public String Title { get; set; }
        public String Details { get; set; }

        /// <summary>
        /// Turns the numeric action status into text. dwActionStatus is turned into a string,
        /// mapped by GetStatusFromID and looked up in the study status texts. Any exception along
        /// that path yields an empty string. The setter ignores writes.
        /// </summary>
        public String status
        {
            get
            {
                try
                {
                    return StatusDescription.Instance.allStatusText_Study[JalmetixDataTrans.GetStatusFromID(this.dwActionStatus.ToString())];
                }
                catch
                {                    
                    return string.Empty;
                }
            }
            set
            {
            } 
         }

        public String Review { get; set; }

    }


    public class CarouselListData : BaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and never replaced. With no setter, consumers only see
        /// items added there.
        /// </summary>
        private ObservableCollection<CarouselData> m_CarouselDataCollection;
        public ObservableCollection<CarouselData> CarouselDataCollection
        {
            get { return m_CarouselDataCollection; }
        }
        
        /// <summary>
        /// A null dictionary leaves the collection empty instead of throwing.
        /// </summary>
        public CarouselListData(Dictionary<String, ReportStudyClass> ReportStudy, DateTime dt_Start, DateTime dt_End)
        {
            m_CarouselDataCollection = new ObservableCollection<CarouselData>();

            if (ReportStudy == null)
                return;

            // The values are copied into a new list, then kept when the parsed StudyDateTime lies
            // in the inclusive range dt_Start to dt_End, and sorted newest first. Both bounds
            // compare full date-times: with dt_End at 31 Jan 00:00, a study at 31 Jan 10:00 is
            // left out. Text that does not parse throws and ends the constructor. Each entry gets
            // Time as the date part only, Title like "[CT] Chest", Details set to the accession,
            // and an empty FullName when there is no origin study.
            foreach (ReportStudyClass casenode in (from item in (from ReportStudyClass item in new List<ReportStudyClass>(ReportStudy.Values)
                                                                    where Convert.ToDateTime(item.StudyDateTime) >= dt_Start &&
                                                                    Convert.ToDateTime(item.StudyDateTime) <= dt_End
                                                                    select item)
                                                    orderby Convert.ToDateTime(item.StudyDateTime) descending
                                                    select item))
            {
                
                CarouselData cd = new CarouselData(
                    Functions.GetDateFormat_TimeLine(Settings.settings.DateFormatIndex, casenode.StudyDateTime),
                    casenode.sModality,
                    casenode.sStudyDesc,
                    casenode.UID,
                    casenode.accession,
                    casenode.MRN,
                    casenode.Owner,
                    casenode.bNoReportStudy,
                    casenode.bSelectForView,
                    casenode.bCurrentStudy,
                    casenode.StudyKey,
                    casenode.bRPTInFocus,
                    casenode.bReportBank,
                    casenode.studyDate,
                    casenode.bImageRetrieved,
                    DateTime.Parse(Convert.ToDateTime(casenode.StudyDateTime).ToShortDateString()),
                    "[" + casenode.sModality + "] " + casenode.sStudyDesc,
                        casenode.accession,
                    JalmetixDataTrans.GetStatusIDAsInt(casenode.status),
                    Convert.ToUInt32(casenode.OnlineStatus),
                    casenode.sRemarks,
                    casenode.sRefPhy,
                    casenode.sReadPhy,
                    casenode.StudyDateTime,

                    casenode.OriginStudyClass != null ? casenode.OriginStudyClass.Fullname : "",
                    casenode.Linkedorders,
                    casenode.Review);
                m_CarouselDataCollection.Add(cd);
            }
        }
    }

    /// <summary>
    /// Report Study Class for Dashboard
    /// </summary>
    public class ReportStudyClass : IComparable
    {
        /// <summary>
        /// Orders only by bNoReportStudy, so false sorts before true and entries with the same flag
        /// compare equal whatever their other fields hold. A null or other type fails the is-check
        /// and throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ReportStudyClass)
            {
                ReportStudyClass temp = (ReportStudyClass)obj;

                return this.bNoReportStudy.CompareTo(temp.bNoReportStudy);
            }
            throw new ArgumentException("Not of type ReportStudyClass");
        }

        /// <summary>
        /// String fields start empty, so an entry filled only in part still gives "" and not null
        /// to the carousel constructor.
        /// </summary>
        public String Owner = "";
        public String UID = "";
        public String MRN = "";
        public String StudyDateTime = "";
        public String sModality = "", accession = "", sStudyDesc = "";
        public String StudyID = "";
        public String sRefPhy = "";
        public String sReadPhy = "";
        public String sArchiveInfo = "";
        public String sNote1 = "";
        public String sNote2 = "";
        public String status = "";
        public String sRemarks = "";
        public String StudyKey = "";
        public String Fullname = "";
        public String Linkedorders = "";
        public String Review = "";

        public int studyDate;
        public bool bSelectForView;
        public bool bCurrentStudy;
        public bool bRPTInFocus;
        public bool bNoReportStudy;
        public bool bReportBank;
        public bool bImageRetrieved;
        public uint OnlineStatus;
        /// <summary>
        /// Stays null when the parameterless constructor is used, and CarouselListData then uses an
        /// empty full name.
        /// </summary>
        public StudyClass OriginStudyClass = null;

        public ReportStudyClass()
        {
        }

        public ReportStudyClass(StudyClass originStudy)
        {
            OriginStudyClass = originStudy;
        }
    }

    /// <summary>
    /// Report Class for Dashboard
    /// </summary>
    public class ReportClass : IComparable
    {        
        public System.Runtime.InteropServices.ComTypes.FILETIME ftTempLastWriteTime;
        /// <summary>
        /// Returns 0 only when all seven listed string fields match, and 1 otherwise, never a
        /// negative value. Fields such as FilePath, FileType, sOwner and status are not compared.
        /// Equals is called on this instance's fields, so a null one there throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ReportClass)
            {
                ReportClass temp = (ReportClass)obj;
                if (FileName.Equals(temp.FileName)
                        && FileNameOnServer.Equals(temp.FileNameOnServer)
                        && sSignedAccountID.Equals(temp.sSignedAccountID)
                        && sSignedTimeStamp.Equals(temp.sSignedTimeStamp)
                        && sSignedBy.Equals(temp.sSignedBy)
                        && sControlFileName.Equals(temp.sControlFileName)
                        && sFuture.Equals(temp.sFuture))
                    return 0;
                else
                    return 1;
            }
            throw new ArgumentException("Not of type ReportClass");
        }

        public String FileName = "", FileNameOnServer = "", FileType = "", FileDesc = "";
        public String FilePath = "";
        public String sSignedAccountID = "";
        public String sSignedTimeStamp = "";
        public String sSignedBy = "";
        public String sControlFileName = "";
        public String sFuture = "";
        public String StudyParameters = "";
        public String szCreatedBy = "";

        public bool bFileOnDisplay = false;
        public int iCreatedDate = 0;
        public int iCreatedTime = 0;
        public string sOwner;
        public string instanceId;
        public int dateInt = 0;
        public uint status = 0;
    }
    /// <summary>
    /// Holds report fields for display, with every string starting empty and every number at zero.
    /// </summary>
    public class ReportForDisplay
    {
        public UInt32 uStatus;
        public String StudyKey = "";
        public String FileName = "", FileNameOnServer = "", FileType = "", FileDesc = "";
        public String sSignedAccountID = "";
        public String sSignedTimeStamp = "";
        public String sSignedBy = "";
        public String sControlFileName = "";
        public String sFuture = "";
        public String StudyParameters = "";
        public String szCreatedBy = "";
        public int iCreatedDate = 0;
        public int iCreatedTime = 0;
    }
    /// <summary>
    /// Holds a report's names and counters, with counters starting at 0 and strings empty.
    /// </summary>
    public class ReportNamePath
    {
        public String FileName = "", FileNameOnServer = "", reportFakeName = "";
        public String type = "";
        public String StudyParameters = "";
        public String szCreatedBy = "";
        public int tolNumber = 0;
        public int wmaNumber = 0;
        public int rptNumber = 0;
        public int imgNumber = 0;
        public int iCreatedDate = 0;
        public int iCreatedTime = 0;
    }
    /// <summary>
    /// Holds counters starting at 0 and three flags that start false.
    /// </summary>
    public class WMAClass
    {
        public int wmanumber = 0;
        public int prelimnumber = 0;
        public int finalnumber = 0;
        public int addumnumber = 0;
        public Boolean bPreliminaryDict;
        public Boolean bFinalDict;
        public Boolean bAddendum;
    }

    /// <summary>
    /// Report Follow Up List
    /// </summary>
    public class FollowUp : ObservableCollection<String>
    {
        /// <summary>
        /// Snapshot taken at construction: the distinct follow-up values are added in enumeration
        /// order, and later changes to the singleton are not reflected. Distinct uses the default
        /// string equality, which is case-sensitive.
        /// </summary>
        public FollowUp()
        {
            foreach (var temp in (from str in StudyGridFollowUp.Instance.followup.Values select str).Distinct().Select(str => str))
            {
                Add(temp);
            }
        }
    }
    /// <summary>
    /// Report Diagnostic Code List based on INI Settings
    /// </summary>
    public class ReportDiagCode : ObservableCollection<String>
    {
        /// <summary>
        /// Empty values are skipped. Each value keeps only the text before its first '$', so
        /// "A12$Some text" adds "A12", and a value with no '$' is added whole. Duplicates are kept.
        /// </summary>
        public ReportDiagCode()
        {
            var ReportDCode = from str in PCLayoutINI.Report.Instance.ReportDiagCode.Values where str != "" select str;
            
            foreach (string strCode in ReportDCode)
            {
                String[] templist = strCode.Split('$');
                Add(templist[0]);
            }
        }
    }
    /// <summary>
    /// Report No Orders List
    /// </summary>
    public class NoOrders : ObservableCollection<String>
    {
        /// <summary>
        /// A fixed list of the strings "1" to "5", not numbers.
        /// </summary>
        public NoOrders()
        {            
            Add("1");
            Add("2");
            Add("3");
            Add("4");
            Add("5");
        }
    }
    public class ReportTemplateType
    {
        public ObservableCollection<String> ReportTypeTemplate = new ObservableCollection<string>();
        public String reportTypeDefault = String.Empty;

        public ReportTemplateType()
        {
            // Plain concatenation, so the path is only valid when INIPath ends with a directory
            // separator.
            String filepath = Settings.settings.INIPath + Settings.settings.PDCFileName;
            string[] reportTypeTemplate = Utils.ReadWriteINIfile.GetSections(filepath);

            // Report types are listed only for users with reading or tech rights. The two sections
            // that store the current selection are left out so they never appear as types.
            if (Common.isReadingRights() || Common.isTechRights())
            {
                foreach (string tmp in reportTypeTemplate.Where(tmp => tmp != "SelectedReportTypeandTemplate" && tmp != "SelectedTemplate"))
                {
                    ReportTypeTemplate.Add(tmp);
                }
            }

            // The default type is read whatever the rights, so it can name a type that is not in
            // the list.
            this.reportTypeDefault = Utils.ReadWriteINIfile.ReadString("SelectedReportTypeandTemplate", "SelectedReportType", filepath);
        }
    }
    public class ReportTemplate
    {
        Dictionary<String, ReportTemplateClass> m_template = null;

        public Dictionary<String, ReportTemplateClass> template
        {
            get { return m_template; }
        }

        public String reportTemplateDefault = String.Empty;

        /// <summary>
        /// Builds a title-to-template map from the INI section whose name is the given type. The
        /// stored default template is read last.
        /// </summary>
        public ReportTemplate(string type)
        {
            m_template = new Dictionary<string, ReportTemplateClass>();

            String inipath = Settings.settings.INIPath + Settings.settings.PDCFileName;
            String temp = "";
            String title = "";

            string[] templateList = Utils.ReadWriteINIfile.ReadSection(type, inipath);

            // Lines without '=' are dropped. The others are trimmed and cleared of NUL characters.
            var trimmedList = from str in templateList where str != "" && str.Contains("=") select str.Trim().Replace("\0", "");

            foreach (String template in trimmedList)
            {
                // The key is the text before the first '=' and the value is everything after it,
                // each trimmed.
                title = template.Substring(0, template.IndexOf("="));
                title = title.Trim();

                temp = template.Substring(template.IndexOf("=") + 1);
                temp = temp.Trim();

                // The value must split on ';' into at least four parts: file name, description,
                // macro flag and status flag. "Chest=chest.rtf;Chest CT;NOMACRO;STATUSUPDATE"
                // gives macros off and status update on. Any text other than the exact "NOMACRO"
                // allows macros, and only the exact "STATUSUPDATE" enables updates.
                String[] reportparam = temp.Split(';');

                if (reportparam.Length >= 4)
                {
                    ReportTemplateClass m_rpt = new ReportTemplateClass();
                    m_rpt.title = title;
                    m_rpt.filename = reportparam[0];
                    m_rpt.fileDesc = reportparam[1];
                    m_rpt.AllowMacro = reportparam[2] == "NOMACRO" ? false : true;
                    m_rpt.AllowStatusUpdate = reportparam[3] == "STATUSUPDATE" ? true : false;
                    if (!String.IsNullOrEmpty(temp))
                    {
                        // Dictionary.Add throws ArgumentException when two lines share a title,
                        // which ends the constructor.
                        m_template.Add(title, m_rpt);
                    }
                }
            }

            this.reportTemplateDefault = Utils.ReadWriteINIfile.ReadString("SelectedReportTypeandTemplate", "SelectedTemplate", inipath);
        }        
    }
    /// <summary>
    /// Holds the choices used when showing a self-report: sign and add-amend flags plus file path,
    /// name, type and description.
    /// </summary>
    public class DisplaySelfReportingClass
    {
        public bool bSign;
        public bool bAddAmendOnly;
        public String fileFullPath = String.Empty, reportFileName = String.Empty, fileType = String.Empty;
        public string fileDesc = String.Empty;
    }

    /// <summary>
    /// Class used for SpeechMike Handling
    /// </summary>
    public sealed class SpeechMikeClass
    {
        /// <summary>
        /// Guards the lazy creation in the Instance getter so concurrent first reads make only one
        /// object.
        /// </summary>
        private static readonly Object padlock = new Object();
        private static SpeechMikeClass instance = null;
        
        /// <summary>
        /// Static, so every instance shares one control. A new instance replaces it for all.
        /// </summary>
        private static PIA.SpMikeCtrl.SpeechMikeControl m_SpeechMike;

        public Boolean bDeviceOK = false;

        /// <summary>
        /// Private, so instances come only through Instance. If the class ID cannot be resolved or
        /// activated, the exception is swallowed and the control stays null.
        /// </summary>
        SpeechMikeClass()
        {            
            try
            {
                Type SMObj = Type.GetTypeFromCLSID(new Guid("AAA44754-CC81-4692-91AF-7064E58EB22A"));

                m_SpeechMike = (PIA.SpMikeCtrl.SpeechMikeControl)Activator.CreateInstance(SMObj);
            }
            catch
            {
                m_SpeechMike = null;
            }
        }

        public PIA.SpMikeCtrl.SpeechMikeControl SpeechMike
        {
            get
            {
                return m_SpeechMike;
            }
        }
        
        /// <summary>
        /// Calls Initialize(false) with no null check, so it throws NullReferenceException when
        /// creation failed in the constructor.
        /// </summary>
        public void Initialized()
        {            
            m_SpeechMike.Initialize(false);
        }

        /// <summary>
        /// Any exception is swallowed, including the one from a null control.
        /// </summary>
        public void DeInitialized()
        {
            try
            {
                m_SpeechMike.Deinitialize();
            }
            catch
            { }
        }

        /// <summary>
        /// Reading creates the instance on first use under the lock. The setter assigns without the
        /// lock. Setting null makes the next read build a new instance, and its constructor
        /// replaces the shared static control.
        /// </summary>
        public static SpeechMikeClass Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SpeechMikeClass();
                    }
                    return instance;
                }
            }
            set { instance = value; }
        }
    }

    /// <summary>
    /// Class used to add Remarks
    /// Function used for Review and Report Remarks
    /// </summary>
    public class RemarksClass : ObservableCollection<String>
    {
        public RemarksClass()
        {
            // Always reads PCLayout.ini in INIPath, unlike the other classes, which use
            // PDCFileName.
            String inipath = Settings.settings.INIPath + @"PCLayout.ini";

            String[] templist = Utils.ReadWriteINIfile.ReadSection("Study Reading Panel Remarks", inipath);

            // The empty entry goes in first so a blank remark is always the first choice.
            Add("");

            var trimmedList = from str in templist where str != "" && str.Contains("=") select str.Trim().Replace("\0", "");

            foreach (String remark in trimmedList)
            {
                // The last character of each kept line is removed, so "Follow up=" becomes "Follow
                // up". A line that is only "=" becomes empty and is skipped. Every kept line holds
                // '=', so Length-1 is never negative.
                if(!String.IsNullOrEmpty(remark.Substring(0,remark.Length-1)))
                    Add(remark.Substring(0, remark.Length - 1));
            }
        }
    }

}
