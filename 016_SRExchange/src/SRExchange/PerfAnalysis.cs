/*
 * Loads, edits and stores per-stage myocardial perfusion segment scores for a study and turns them
 * into report finding text. Init reads stage names from the ini file, checks the study, and calls
 * ReadData, which fills nmDatas and nmCounts from one of two sources: a downloaded image object
 * whose stage JPEGs carry appended score records, or sections of the ini file itself.
 * LaunchPerfAnalysis hands those records to the native editor through SetNMRptDataSRI, then pulls
 * each stage's edited records back with GetList and rewrites the matching report group's free
 * text. UpdateNewNMDatas folds the flat records into one NMData2 per segment in nmDataDic, and
 * GenerateStatementNm reads only that merged view. Save later appends the records to each stage
 * JPEG and uploads them, but only while isIMGDirty is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace SRExchange
{
    /// <summary>
    /// Holds up to MAXSTAGE stages of perfusion records for one SrExchange and keeps three views in
    /// step: the raw fixed-layout records, the per-stage JPEG files in the work folder, and the
    /// merged per-segment data used to write text.
    /// </summary>
    public class PerfAnalysis
    {
        #region NMData structures
        /// <summary>
        /// Native-layout record for one labelled score of a stage. Pack 1 and ANSI ByValTStr fields
        /// make its marshaled size 1284 bytes. The same bytes are passed to the native library,
        /// appended to stage JPEGs by SaveIMG and read back by ExtractDataFromIMG and
        /// ExtractDataFromIni, so any change to a field or a SizeConst makes previously stored
        /// records unreadable.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = PerfAnalysis.nPack, CharSet = CharSet.Ansi)]
        public struct NMData
        {
            public int m_nXdim;
            public int m_nYdim;
            /// <summary>
            /// A leading space marks a rest record and its absence a stress record;
            /// ExtractDataFromIni writes " [4] Basal inferior" for rest and "[4] Basal inferior"
            /// for stress, and NMData2.Copy and Sync branch on that first character.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szLbl;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_szScoreTxt;
            /// <summary>
            /// Score for this label; UpdateNewNMDatas only merges records whose score is 0 to 4,
            /// and GetNmScrFrmSg returns it for the first stress record of a segment.
            /// </summary>
            public int m_nScore;
            public int m_nTotalScoreStrs;
            public int m_nTotalScoreRst;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string m_szJpgPath;
            public int m_nJpgPath;
            /// <summary>
            /// One-based stage number; ExtractDataFromIMG subtracts one from the first record's
            /// value to choose which stage array receives the whole block.
            /// </summary>
            public int m_nStageId;
            /// <summary>
            /// Segment number as text, such as "7"; it is the key that pairs stress and rest
            /// records of the same segment when they are merged.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_szLblNmbr;
            /// <summary>
            /// Nonzero sets the owning stage's showInRpt flag when records are loaded.
            /// </summary>
            public int m_nShowInRpt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string m_szSeverity;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_szLocation;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szFuture;
        }

        /// <summary>
        /// Merged view of one segment: the same fixed layout as NMData, but with the stress and
        /// rest scores held side by side and the segment number parsed to an int. Only
        /// UpdateNewNMDatas builds these, from one or two NMData records.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = PerfAnalysis.nPack, CharSet = CharSet.Ansi)]
        public struct NMData2
        {
            public int m_nXdim;
            public int m_nYdim;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szLbl;
            /// <summary>
            /// Segment number parsed from m_szLblNmbr by Copy; it stays 0 when the text is not an
            /// integer, and GenerateStatementNm passes it to GetSgmntByIdx to name the segment.
            /// </summary>
            public int m_nLabel;
            /// <summary>
            /// Stress and rest scores of the segment; the one not supplied by any record stays 0,
            /// which GenerateStatementNm reads as no defect in that state.
            /// </summary>
            public int m_nScoreStrs;
            public int m_nScoreRst;
            public int m_nTotalScoreStrs;
            public int m_nTotalScoreRst;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string m_szJpgPath;
            public int m_nJpgPath;
            public int m_nStageId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_szLblNmbr;
            public int m_nShowInRpt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string m_szSeverity;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_szType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string m_szLocation;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_szFuture;

            /// <summary>
            /// Starts a merged entry from one record. The label's leading space decides whether the
            /// score lands in m_nScoreRst or m_nScoreStrs, and the space is trimmed off so both
            /// states show the same label. Example: " [3] Basal inferoseptal" with score 2 gives
            /// m_szLbl "[3] Basal inferoseptal", m_nScoreRst 2 and m_nScoreStrs 0.
            /// </summary>
            public void Copy(NMData nmData)
            {
                m_nXdim = nmData.m_nXdim;
                m_nYdim = nmData.m_nYdim;
                m_szLbl = nmData.m_szLbl;
                // TryParse leaves m_nLabel at 0 when the text is null, empty or not a number.
                int.TryParse(nmData.m_szLblNmbr, out m_nLabel);
                // The emptiness test must come first, so an empty label is not indexed at position
                // 0.
                if ((!String.IsNullOrEmpty(m_szLbl)) && (m_szLbl[0] == ' '))
                {
                    m_szLbl = m_szLbl.TrimStart(' ');
                    m_nScoreRst = nmData.m_nScore;
                }
                else
                {
                    m_nScoreStrs = nmData.m_nScore;
                }
                m_nTotalScoreStrs = nmData.m_nTotalScoreStrs;
                m_nTotalScoreRst = nmData.m_nTotalScoreRst;
                m_szJpgPath = nmData.m_szJpgPath;
                m_nJpgPath = nmData.m_nJpgPath;
                m_nStageId = nmData.m_nStageId;
                m_szLblNmbr = nmData.m_szLblNmbr;
                m_nShowInRpt = nmData.m_nShowInRpt;
                m_szSeverity = nmData.m_szSeverity;
                m_szType = nmData.m_szType;
                m_szLocation = nmData.m_szLocation;
            }

            /// <summary>
            /// Adds the other state's score to an entry already started by Copy. Only the score
            /// field changes; label, totals, severity and the other fields keep the values from the
            /// first record.
            /// </summary>
            public void Sync(NMData nmData)
            {
                // An empty label is ignored outright; this also keeps the [0] index further down
                // from running on an empty string.
                if (String.IsNullOrEmpty(nmData.m_szLbl))
                {
                    return;
                }
                // An entry without a segment number has never been started, so the record
                // initializes it instead of being merged into it.
                if (String.IsNullOrEmpty(m_szLblNmbr))
                {
                    Copy(nmData);
                    return;
                }
                // A record for a different segment number is ignored, leaving this entry
                // unchanged.
                if (m_szLblNmbr != nmData.m_szLblNmbr)
                {
                    return;
                }
                if (nmData.m_szLbl[0] == ' ')
                {
                    m_nScoreRst = nmData.m_nScore;
                }
                else
                {
                    m_nScoreStrs = nmData.m_nScore;
                }
            }
        }
        #endregion

        #region DLL imports
        /// <summary>
        /// Hands patient strings, six arrays of pointers to unmanaged NMData copies with their
        /// counts, and six stage labels to the native editor, and returns its success flag. The
        /// pointed-to blocks must stay allocated until the call returns; LaunchPerfAnalysis frees
        /// them only afterwards.
        /// </summary>
        [DllImport("PicomNM.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool SetNMRptDataSRI(
            String lpszName,
            String lpszMRN,
            String lpszSex,
            String lpszDOB,
            String lpszStudyDateTime,
            IntPtr[] _lpNMDataPreIn,
            int _nCntPre,
            IntPtr[] _lpNMDataPostIn,
            int _nCntPost,
            IntPtr[] _lpNMData3,
            int _nCnt3,
            IntPtr[] _lpNMData4,
            int _nCnt4,
            IntPtr[] _lpNMData5,
            int _nCnt5,
            IntPtr[] _lpNMData6,
            int _nCnt6,
            String lpszStg1,
            String lpszStg2,
            String lpszStg3,
            String lpszStg4,
            String lpszStg5,
            String lpszStg6
            );

        /// <summary>
        /// Returns the address of an array of pCount pointers to NMData records for the stage
        /// selected by the nStage bit; UpdateNMData copies the pointers and then each record into
        /// managed memory and only reads from the returned memory.
        /// </summary>
        [DllImport("PicomNM.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr GetList(
            ref int pCount,
            int nStage
            );
        #endregion

        #region public members
        /// <summary>
        /// Display names of the stages, made from the ini NmSections entries by dropping "FNDG_"
        /// and turning underscores into spaces, so "FNDG_Stress_Rest" becomes "Stress Rest"; a null
        /// entry means that stage has no label and gets no statement.
        /// </summary>
        public string[] stageLabels { get; protected set; }
        /// <summary>
        /// Work-folder JPEG for each stage, named NM_Stage_1.JPG to NM_Stage_6.JPG; null when the
        /// stage currently has no records.
        /// </summary>
        public string[] nmJPGFilePath { get; protected set; }
        public const int MAXSTAGE = 6;
        #endregion

        #region protected members
        /// <summary>
        /// Owner object supplying the ini file, study identity, work folder, report sections and
        /// QRC handle for every step.
        /// </summary>
        private SrExchange srExchange = null;
        /// <summary>
        /// Six stage arrays of MAXDATA slots each; only the first nmCounts[stage] slots are valid,
        /// and the rest are cleared or left at default.
        /// </summary>
        private NMData[][] nmDatas = null;
        /// <summary>
        /// Merged per-segment records keyed by zero-based stage. An entry exists for every stage
        /// whose count is nonzero once UpdateNewNMDatas has run for it, and GenerateStatementNm
        /// relies on that.
        /// </summary>
        private Dictionary<int, List<NMData2>> nmDataDic = null;
        private int[] nmCounts = null;
        /// <summary>
        /// Raw ini section names in stage order; GetGroup matches nmSections[stage] against report
        /// group section names, and its length caps the stages that get report text.
        /// </summary>
        private string[] nmSections = null;
        private int revCutOff;     // cut off condition for staccato documentation
        /// <summary>
        /// Per-stage flag set when a loaded record has a nonzero m_nShowInRpt.
        /// </summary>
        public bool[] showInRpt = null;
        #endregion       
        
        #region constants
        /// <summary>
        /// One bit per stage, 0x1 for stage 0 up to 0x20 for stage 5. GetList takes one bit, and
        /// the ini NumFrames value is tested against each bit, so NumFrames 5 selects stages 0 and
        /// 2.
        /// </summary>
        private static int[] STAGEID = { 0x1, 0x2, 0x4, 0x8, 0x10, 0x20 };
        /// <summary>
        /// Highest segment number, 17; IntlStmntMkr walks segments 1 through this value.
        /// </summary>
        private const int MAXDATA2 = 17;
        /// <summary>
        /// Slots per stage array; ExtractDataFromIMG rejects a stored count above this. The ini
        /// score path fills up to 34 score records plus one extra entry, which is exactly 35.
        /// </summary>
        private const int MAXDATA = 35;
        #endregion
        #region private members
        /// <summary>
        /// Set after a successful edit and cleared just before an upload attempt; SaveIMG sets it
        /// again when the upload fails, so a later Save retries.
        /// </summary>
        private bool isIMGDirty = false;
        /// <summary>
        /// True only while the native editor call is in progress; a second launch request then just
        /// brings the existing dialog to the front.
        /// </summary>
        private bool isLaunched = false;
        /// <summary>
        /// Byte alignment used by both record layouts; 1 means no padding between fields, which the
        /// stored byte offsets depend on.
        /// </summary>
        private const int nPack = 1;
        #endregion

        #region constructor and destructor
        /// <summary>
        /// Allocates every per-stage array up front so later code can index any stage from 0 to
        /// MAXSTAGE - 1 without null checks.
        /// </summary>
        public PerfAnalysis(SrExchange srExchange_in)
        {
            srExchange = srExchange_in;
            nmCounts = new int[MAXSTAGE];
            nmDatas = new NMData[MAXSTAGE][];
            nmDataDic = new Dictionary<int, List<NMData2>>();
            showInRpt = new bool[MAXSTAGE];
            stageLabels = new string[MAXSTAGE];
            nmJPGFilePath = new string[MAXSTAGE];

            for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
            {
                // Slots are preallocated so records can be assigned by index and passed by ref to
                // MemCopy.
                nmDatas[nStage] = new NMData[MAXDATA];
            }
        }

        /// <summary>
        /// Removes this object's temporary JPEG files from the work folder when it is finalized.
        /// </summary>
        ~PerfAnalysis()
        {
            CleanUpFiles();
        }

        /// <summary>
        /// Deletes the current stage JPEGs and the split files named 001.0000.JPG to 001.0005.JPG
        /// that ReadData gets from pqr_BreakIMG. The work folder is joined to file names with no
        /// separator, so it must already end with one; for stage 2 the second name is workFolder +
        /// "001.0002.JPG".
        /// </summary>
        private void CleanUpFiles()
        {
            string workFolder = srExchange.workFolder;
            for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
            {
                if ((!String.IsNullOrEmpty(nmJPGFilePath[nStage])) && (System.IO.File.Exists(nmJPGFilePath[nStage])))
                {
                    System.IO.File.Delete(nmJPGFilePath[nStage]);
                }
                String sgJpg = workFolder + "001.000" + Convert.ToString(nStage) + ".JPG";
                if (System.IO.File.Exists(sgJpg))
                {
                    System.IO.File.Delete(sgJpg);
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Resets all stage state and decides whether the feature is active. Missing NmSections, a
        /// missing handle, owner or study UID, or a modality other than the two accepted codes sets
        /// srExchange.perfAnalysis to false and stops. Preview mode fills labels and placeholder
        /// text without loading data, and the live path loads data last.
        /// </summary>
        public void Init()
        {
            nmSections = null;
            isIMGDirty = false;
            isLaunched = false;
            for (int nStage = 0; nStage < PerfAnalysis.MAXSTAGE; ++nStage)
            {
                nmCounts[nStage] = 0;
                stageLabels[nStage] = null;
                nmJPGFilePath[nStage] = null;
                showInRpt[nStage] = false;
            }

            // GetValue takes the key first and the section second, so this reads key NmSections in
            // section General.
            String stagesTags = null;
            if (srExchange.iniFile != null)
            {
                stagesTags = srExchange.iniFile.GetValue("NmSections", "General");
            }
            if (String.IsNullOrEmpty(stagesTags))
            {
                srExchange.perfAnalysis = false;
                return;
            }

            if (srExchange.designerPreviewMode)
            {
                // stageLabels has MAXSTAGE slots, so the section list is expected to name at most
                // six stages.
                nmSections = stagesTags.Split('|');
                int i = 0;
                foreach (String nmSection in nmSections) //no of sections will be nMpages during the preview mode
                {
                    String temp = nmSection.Replace("FNDG_", "");
                    stageLabels[i] = temp.Replace("_", " ");
                    i++;
                }
                i = 0;
                // In preview mode each existing group gets a placeholder naming its one-based
                // stage number instead of generated text.
                for (int nMpage = 0; nMpage < MAXSTAGE; nMpage++)
                {
                    RptGroup rptGroup = GetGroup(nMpage);
                    if (rptGroup != null)
                        rptGroup.freeText = "(AUTO) Perfusion Analysis Stage: " + (nMpage + 1);
                }
                return;
            }

            if ((!srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC)) ||
                (String.IsNullOrEmpty(srExchange.owner)) ||
                (String.IsNullOrEmpty(srExchange.studyUID)))
            {
                srExchange.Assert(srExchange.designerMode, "Perfusion Analysis operation requires owner, studyUID, and QRC handler information.");
                srExchange.perfAnalysis = false;
                return;
            }
            else
            {
                srExchange.Assert(srExchange.designerMode || (srExchange.studyData.dwSize != 0),
                    "Perfusion Analysis operation requires a valid studyData.");
                if ((srExchange.studyData.qwModality != 0x40) && (srExchange.studyData.qwModality != 1024) && (!srExchange.designerPreviewMode)) // QR_MODALITY_NM = 0x40, QR_MODALITY_PT = 0x400
                {
                    srExchange.Assert(srExchange.designerMode || ((srExchange.studyData.qwModality == 0x40) || (srExchange.studyData.qwModality == 1024)),
                        "Perfusion Analysis operation is disabled due to mismatch modality. Only NM and PT studies are allowed");
                    srExchange.perfAnalysis = false;
                    return;
                }

                // The feature is marked active before data is read, so it stays enabled even when
                // ReadData finds nothing.
                srExchange.perfAnalysis = true;

                nmSections = stagesTags.Split('|');
                int i = 0;
                foreach (String nmSection in nmSections)
                {
                    String temp = nmSection.Replace("FNDG_", "");
                    stageLabels[i] = temp.Replace("_", " ");
                    i++;
                }
                // The reversibility cutoff is a percentage; 67 is used when the ini value is
                // missing or not an integer.
                if (!int.TryParse(srExchange.iniFile.GetValue("Perfusion_Reversible_Cutoff", "General"), out revCutOff))
                {
                    revCutOff = 67;
                }
                // Must run after nmSections and revCutOff are set, because ReadData fills report
                // groups through GetGroup and GenerateStatementNm.
                ReadData();
            }
        }

        /// <summary>
        /// Uploads only when an edit has happened and the exchange is not limited to local updates;
        /// the flag is cleared first and SaveIMG restores it on a failed upload.
        /// </summary>
        public void Save()
        {
            if (isIMGDirty && !srExchange.localUpdateOnly)
            {
                isIMGDirty = false;
                SaveIMG();
            }
        }

        /// <summary>
        /// For each stage with records and an existing JPEG, appends the records and then their
        /// count to the end of the JPEG file, forming the trailer ExtractDataFromIMG reads back.
        /// The paths are collected without gaps and uploaded together as one image object, with
        /// width and height taken from the first stage that has data.
        /// </summary>
        private void SaveIMG()
        {
            String[] jpgFilePath = new String[MAXSTAGE];
            int nImgWidth = 0;
            int nImgHeight = 0;
            int nImgCnt = 0;
            for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
            {
                if ((nmCounts[nStage] != 0) &&
                    (!String.IsNullOrEmpty(nmJPGFilePath[nStage])) &&
                    (System.IO.File.Exists(nmJPGFilePath[nStage])))
                {
                    // OpenWrite does not truncate, and the seek moves to the end, so the trailer
                    // is appended after the existing JPEG bytes.
                    System.IO.FileStream fileStream = System.IO.File.OpenWrite(nmJPGFilePath[nStage]);
                    fileStream.Seek(0, System.IO.SeekOrigin.End);

                    // One unmanaged buffer of record size is reused for every record and for the
                    // count; fDeleteOld is false because ByValTStr fields are stored inline and
                    // the buffer holds no pointers to release.
                    int nmDataSize = Marshal.SizeOf(typeof(NMData));
                    IntPtr tempSpace = Marshal.AllocHGlobal(nmDataSize);
                    byte[] nmDataBytes = new byte[nmDataSize];
                    for (int i = 0; i < nmCounts[nStage]; ++i)
                    {
                        Marshal.StructureToPtr(nmDatas[nStage][i], tempSpace, false);
                        Marshal.Copy(tempSpace, nmDataBytes, 0, nmDataSize);
                        fileStream.Write(nmDataBytes, 0, nmDataSize);
                    }

                    // The count goes last as a native int so a reader can find it at the end of
                    // the file. With three records of size S the file ends in record 0, record 1,
                    // record 2 and then the int 3, and the records begin 3*S + 4 bytes before the
                    // end.
                    int[] cnt = new int[1];
                    int intSize = Marshal.SizeOf(typeof(int));
                    cnt[0] = nmCounts[nStage];
                    Marshal.Copy(cnt, 0, tempSpace, 1);
                    Marshal.Copy(tempSpace, nmDataBytes, 0, intSize);
                    fileStream.Write(nmDataBytes, 0, intSize);

                    fileStream.Close();
                    Marshal.FreeHGlobal(tempSpace);
                    // Paths are packed from index 0, so nImgCnt can be smaller than MAXSTAGE with
                    // the remaining slots left null.
                    jpgFilePath[nImgCnt++] = nmJPGFilePath[nStage];

                    // Dimensions come from the first stage that has data; later stages do not
                    // change them.
                    if(nImgWidth == 0)
                    {
                        nImgWidth = nmDatas[nStage][0].m_nXdim;
                    }
                    if(nImgHeight == 0)
                    {
                        nImgHeight = nmDatas[nStage][0].m_nYdim;
                    }
                }
            }

            // The handle is checked only after the trailers are written, so the files are already
            // extended even when no upload follows.
            if (!srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC))
            {
                return;
            }

            // The study date is sent as an eight-digit year, month, day integer built from the
            // yyyyMMdd format.
            int studyDate = Convert.ToInt32(srExchange.studyDate.ToString("yyyyMMdd"));
            int objLen = 0;
            objLen = srPicomQRC.pqr_UploadJpegsAsImageObject(
                    srExchange.handlerQRC,
                    srExchange.owner,
                    studyDate,
                    srExchange.studyUID, 0, "Perfusion Analysis",
                    nImgWidth,
                    nImgHeight,
                    nImgCnt,
                    jpgFilePath);

            // A negative length means the upload failed; the dirty flag is restored so the next
            // Save tries again.
            if(objLen < 0)
            {
                isIMGDirty = true;
                return;
            }

            // After a successful upload the PERFUSION_ANALYSIS section, which ExtractDataFromIni
            // can read data from, gets an empty write; the ini is then saved and reloaded from
            // iniFilePath so the in-memory copy matches the file.
            if (srExchange.iniFile.GetSections().Contains("PERFUSION_ANALYSIS"))
            {
                srExchange.iniFile.WriteValue("", "PERFUSION_ANALYSIS", "");
                srExchange.iniFile.Save("");
                srExchange.iniFile.Load(srExchange.iniFilePath);
            }
        }

        /// <summary>
        /// Opens the native editor for the current records and, when it reports success, reloads
        /// every configured stage and rewrites its report text. Returns false when a launch is
        /// already running, when the native call fails, or when it throws.
        /// </summary>
        public bool LaunchPerfAnalysis()
        {
            if (isLaunched)
            {
                StringBuilder sb = new StringBuilder("", 256);
                // "#32770" is the standard window class of Win32 dialogs; top-level dialogs are
                // walked one by one, and the first whose title starts with either of two fixed
                // prefixes is brought to the front.
                IntPtr child = srPicomQRC.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "#32770", null);
                while (IntPtr.Zero != child)
                {
                    // The title is read with at most Capacity - 1 characters, which leaves room
                    // for the terminating zero.
                    srPicomQRC.GetWindowText(child, sb, sb.Capacity - 1);
                    if ((sb.ToString().StartsWith("Perfusion Analysis")) ||
                        (sb.ToString().StartsWith("Picom Visual Report Interface - NorreDor Inc.")))
                    {
                        srPicomQRC.SetForegroundWindow(child);
                        break;
                    }
                    child = srPicomQRC.FindWindowEx(IntPtr.Zero, child, "#32770", null);
                }
                return false;
            }

            // Every patient field defaults to an empty string, so the native call never receives
            // null for them.
            String patientName = "";
            String MRN = "";
            String DOB = "";
            String gender = "";
            String studyDateTime = "";
            if (!String.IsNullOrEmpty(srExchange.patientName))
            {
                patientName = srExchange.patientName;
            }
            if (!String.IsNullOrEmpty(srExchange.MRN))
            {
                MRN = srExchange.MRN;
            }
            // A year of 1800 or earlier, which includes an unset DateTime, is treated as unknown
            // and sent as an empty string; known dates use the dd-MMM-yyyy form.
            if (srExchange.dob.Year > 1800)
            {
                DOB = srExchange.dob.ToString("dd-MMM-yyyy");
            }
            if (srExchange.studyDate.Year > 1800)
            {
                studyDateTime = srExchange.studyDate.ToString("dd-MMM-yyyy");
            }
            // Any gender value other than male or female is sent as an empty string.
            if (srExchange.gender == SrExchange.GenderType.male)
            {
                gender = "Male";
            }
            else if (srExchange.gender == SrExchange.GenderType.female)
            {
                gender = "Female";
            }

            // Set before the native call and cleared after the try block, whether the call
            // succeeded, failed or threw.
            isLaunched = true;
            bool bSuccessful = false;

            try
            {
                srExchange.SetEnvSciWorkFolder();
                // Each array holds one unmanaged copy per stored record of that stage, and an
                // empty stage gives an empty array.
                IntPtr[] nmDataPtr_Pre = CreatePointerArray(0);
                IntPtr[] nmDataPtr_Post = CreatePointerArray(1);
                IntPtr[] nmDataPtr_3 = CreatePointerArray(2);
                IntPtr[] nmDataPtr_4 = CreatePointerArray(3);
                IntPtr[] nmDataPtr_5 = CreatePointerArray(4);
                IntPtr[] nmDataPtr_6 = CreatePointerArray(5);
                // Each stage's count argument is its stored count minus one, or 0 for an empty
                // stage, while its pointer array holds every stored record.
                bSuccessful = SetNMRptDataSRI(patientName, MRN, gender, DOB, studyDateTime,
                    nmDataPtr_Pre, (nmCounts[0] > 0) ? (nmCounts[0] - 1) : 0,
                    nmDataPtr_Post, (nmCounts[1] > 0) ? (nmCounts[1] - 1) : 0,
                    nmDataPtr_3, (nmCounts[2] > 0) ? (nmCounts[2] - 1) : 0,
                    nmDataPtr_4, (nmCounts[3] > 0) ? (nmCounts[3] - 1) : 0,
                    nmDataPtr_5, (nmCounts[4] > 0) ? (nmCounts[4] - 1) : 0,
                    nmDataPtr_6, (nmCounts[5] > 0) ? (nmCounts[5] - 1) : 0,
                    stageLabels[0], stageLabels[1], stageLabels[2], stageLabels[3], stageLabels[4], stageLabels[5]);
                // The unmanaged copies are released only after the native call has returned.
                DestroyPointerArray(nmDataPtr_Pre);
                DestroyPointerArray(nmDataPtr_Post);
                DestroyPointerArray(nmDataPtr_3);
                DestroyPointerArray(nmDataPtr_4);
                DestroyPointerArray(nmDataPtr_5);
                DestroyPointerArray(nmDataPtr_6);
            }
            catch (SystemException e)
            {
                // SystemException covers a missing library or entry point and marshaling errors;
                // bSuccessful then stays false and the method returns false.
                srExchange.Assert(false, "PicomNM.dll - SetNMRptDataSRI : failed to launch Perfusion Analysis.\n" + e.Message);
            }
            isLaunched = false;

            if (!bSuccessful)
            {
                return bSuccessful;
            }
            // Marks the image as changed so the next Save uploads the edited records.
            isIMGDirty = true;
            // Only stages named in the ini are refreshed. UpdateNMData must run before
            // UpdateReportPreview, because the text is built from the nmDataDic entry that
            // UpdateNMData rebuilds.
            for (int nStage = 0; nStage < nmSections.Count(); ++nStage)
            {
                UpdateNMData(nStage);
                UpdateReportPreview(nStage);
            }
            return bSuccessful;
        }

        /// <summary>
        /// Brings one stage's report group in line with its records: a stage with no records loses
        /// its free text, and otherwise the generated statement is written and marked as required
        /// and highlighted. A stage without a matching group is skipped.
        /// </summary>
        private void UpdateReportPreview(int stageID_ZeroBased)
        {
            RptGroup group = GetGroup(stageID_ZeroBased);
            if (group == null)
            {
                return;
            }

            if (nmCounts[stageID_ZeroBased] == 0)
            {
                group.RemoveFreeText();
            }
            else
            {
                group.freeText = GenerateStatementNm(stageID_ZeroBased);
                group.freeTextEntry.optional = false;
                group.freeTextEntry.highlighted = true;
            }
        }

        /// <summary>
        /// Returns the report group for a stage: the first section of finding type, then the group
        /// whose section name equals nmSections[stage], ignoring case. Returns null when the stage
        /// index is beyond the configured sections, when there is no finding section, or when no
        /// group matches.
        /// </summary>
        public RptGroup GetGroup(int stageID_ZeroBased)
        {
            if (stageID_ZeroBased >= nmSections.Length)
            {
                return null;
            }

            RptSection section = srExchange.rptSections.ToList().Find((s) => s.secType == RptSection.SectType.finding);
            if (section == null)
            {
                return null;
            }

            return section.rptGroups.ToList().Find((g) => g.groupSection.section.Equals(nmSections[stageID_ZeroBased], StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Copies each valid record of a stage into its own unmanaged block for the native call;
        /// the caller owns the blocks and must release them with DestroyPointerArray.
        /// </summary>
        private IntPtr[] CreatePointerArray(int stageID_ZeroBased)
        {
            NMData[] nmDatas = this.nmDatas[stageID_ZeroBased];

            // The array has one pointer per stored record, so a count of 0 gives an empty array
            // and the native side gets no pointers for that stage.
            IntPtr[] ptrs = new IntPtr[nmCounts[stageID_ZeroBased]];
            int nmDataSize = Marshal.SizeOf(typeof(NMData));
            for (int i = 0; i < ptrs.Length; ++i)
            {
                ptrs[i] = Marshal.AllocHGlobal(nmDataSize);
                if (i < nmCounts[stageID_ZeroBased])
                {
                    Marshal.StructureToPtr(nmDatas[i], ptrs[i], false);
                }
            }
            return ptrs;
        }

        /// <summary>
        /// Releases every block made by CreatePointerArray; the array must not be used afterwards.
        /// </summary>
        private void DestroyPointerArray(IntPtr[] nmDataPtrs)
        {
            for (int i = 0; i < nmDataPtrs.Length; ++i)
            {
                Marshal.FreeHGlobal(nmDataPtrs[i]);
            }
        }

        /// <summary>
        /// Converts NMData-sized bytes into a record. With a null source it converts a zero-filled
        /// buffer, which clears the slot. With a source, pos + record size must not pass the end of
        /// the array, or Marshal.Copy throws before target is touched.
        /// </summary>
        private void MemCopy(ref NMData target, Byte[] source, int pos)
        {
            int nmDataSize = Marshal.SizeOf(typeof(NMData));
            byte[] bytes = new Byte[nmDataSize];
            // The unmanaged buffer is released in the finally block even when a copy or conversion
            // throws.
            IntPtr tempSpace = Marshal.AllocHGlobal(nmDataSize);
            try
            {
                if (source == null)
                {
                    Marshal.Copy(bytes, 0, tempSpace, nmDataSize);
                }
                else
                {
                    Marshal.Copy(source, pos, tempSpace, nmDataSize);
                }
                target = (NMData)Marshal.PtrToStructure(tempSpace, typeof(NMData));
            }
            finally
            {
                Marshal.FreeHGlobal(tempSpace);
            }
        }

        /// <summary>
        /// Replaces one stage's records with the ones the native library now holds, then rebuilds
        /// the merged view of every stage. A stage with no records also loses its JPEG file and
        /// path.
        /// </summary>
        private void UpdateNMData(int stageID_ZeroBased)
        {
            // All MAXDATA slots are cleared first so records left from an earlier load cannot
            // survive beyond the new count.
            for (int i = 0; i < nmDatas[stageID_ZeroBased].Length; ++i)
            {
                MemCopy(ref nmDatas[stageID_ZeroBased][i], null, 0);
            }
            nmCounts[stageID_ZeroBased] = 0;
            nmJPGFilePath[stageID_ZeroBased] = null;
            showInRpt[stageID_ZeroBased] = false;

            try
            {
                int counter = 0;
                // The stage is selected by its bit, so zero-based stage 3 asks for 0x8.
                IntPtr items = GetList(ref counter, STAGEID[stageID_ZeroBased]);
                nmCounts[stageID_ZeroBased] = counter;
                // Stage files are numbered from one, so stage 0 uses NM_Stage_1.JPG in the work
                // folder.
                String nmFilePath = srExchange.workFolder + "NM_Stage_" + Convert.ToString(stageID_ZeroBased + 1) + ".JPG";
                if (counter == 0)
                {
                    // File.Delete does not throw when the file is already missing; the stage keeps
                    // a count of 0 and a null path.
                    System.IO.File.Delete(nmFilePath);
                    return;
                }
                nmJPGFilePath[stageID_ZeroBased] = nmFilePath;

                // A count above MAXDATA makes the assignment below throw IndexOutOfRangeException,
                // which is a SystemException and ends in the catch.
                IntPtr[] pointers = new IntPtr[counter];
                Marshal.Copy(items, pointers, 0, counter);
                for (int i = 0; i < counter; ++i)
                {
                    // showInRpt becomes true as soon as any loaded record asks for it.
                    nmDatas[stageID_ZeroBased][i] = (NMData)Marshal.PtrToStructure(pointers[i], typeof(NMData));
                    if (nmDatas[stageID_ZeroBased][i].m_nShowInRpt != 0)
                    {
                        showInRpt[stageID_ZeroBased] = true;
                    }
                }
            }
            catch (SystemException e)
            {
                srExchange.Assert(false, "PicomNM.dll - GetList : failed to retrieve Perfusion Analysis data.\n" + e.Message);
                return;
            }

            // Calling without an index clears nmDataDic and rebuilds it for all stages, not just
            // this one.
            UpdateNewNMDatas();
        }

        /// <summary>
        /// Finds the newest stored image object described as "Perfusion Analysis" and downloads it
        /// into the work folder. Returns the local path, or null when the study has no objects,
        /// none match, or none has an entry with a file name.
        /// </summary>
        private String DownloadDataFile()
        {
            String dataFile = null;
            if ((srExchange.studyFiles == null) || (srExchange.studyFiles.pifObj.Count() == 0))
            {
                return dataFile;
            }

            String imgFilePath = null;
            // Image objects of that description are visited in reverse list order, so the last one
            // in the list is tried first.
            foreach (var pifObj in srExchange.studyFiles.pifObj.Where(p => ((p.Header.dwObjectType == srPicomQRC.PO_OBJECTTYPE_IMAGE) && (p.Header.szDescription.Equals("Perfusion Analysis", StringComparison.CurrentCultureIgnoreCase)))).Reverse())
            {
                // Within an object, the last entry that has a file name is used.
                var entry = pifObj.Entries.LastOrDefault(e => (!String.IsNullOrEmpty(e.szFileName)));
                if (!String.IsNullOrEmpty(entry.szFileName))
                {
                    imgFilePath = entry.szFileName;
                    break;
                }
            }
            if (!String.IsNullOrEmpty(imgFilePath))
            {
                dataFile = srPicomQRC.DownloadStudyFile(srExchange.handlerQRC, srExchange.owner, srExchange.studyUID, srExchange.studyDate, imgFilePath, srExchange.workFolder);
            }
            return dataFile;
        }

        /// <summary>
        /// Splits one downloaded stage JPEG into image and trailer. The last native int is the
        /// record count, the count records sit just before it, and everything earlier is the JPEG.
        /// The stage comes from the first record's m_nStageId. Returns the zero-based stage, or -1
        /// when the trailer is missing or out of range.
        /// </summary>
        private int ExtractDataFromIMG(String szImgPath)
        {
            Byte[] imgBytes = System.IO.File.ReadAllBytes(szImgPath);
            int intSize = Marshal.SizeOf(typeof(int));
            // A file shorter than one int cannot hold a count.
            if (imgBytes.Length < intSize)
            {
                return -1;
            }
            int[] cnt = new int[1];
            IntPtr tempSpace = Marshal.AllocHGlobal(intSize);
            Marshal.Copy(imgBytes, imgBytes.Length - intSize, tempSpace, intSize);
            Marshal.Copy(tempSpace, cnt, 0, 1);
            int nmDataCount = cnt[0];
            Marshal.FreeHGlobal(tempSpace);
            int sendIdx = -1;
            // Only counts from 1 to MAXDATA are accepted; anything else means the file carries no
            // usable trailer.
            if ((nmDataCount <= 0) || (nmDataCount > MAXDATA))
            {
                return sendIdx;
            }

            int nmDataSize = Marshal.SizeOf(typeof(NMData));
            int typeBinSize = nmDataSize * nmDataCount;
            // Example: a file of length L with 3 records of size S has its records start at L -
            // 3*S - 4; a negative start means the file is too short for the claimed count.
            int pos = imgBytes.Length - typeBinSize - intSize;
            if (pos < 0)
            {
                return sendIdx;
            }

            NMData item = new NMData();
            for (int i = 0; i < nmDataCount; ++i)
            {
                MemCopy(ref item, imgBytes, pos);
                // Only the first record chooses the stage; every later record of the file goes
                // into the same stage array.
                if (sendIdx == -1)
                {
                    sendIdx = item.m_nStageId - 1;
                    // A stage number outside 1 to MAXSTAGE abandons the file and -1 is returned.
                    if ((sendIdx < 0) || (sendIdx >= MAXSTAGE))
                    {
                        sendIdx = -1;
                        break;
                    }
                }
                nmDatas[sendIdx][i] = item;
                pos += nmDataSize;
            }
            if (sendIdx < 0)
            {
                return sendIdx;
            }
            nmCounts[sendIdx] = nmDataCount;
            // Here showInRpt follows the first record only.
            showInRpt[sendIdx] = (nmDatas[sendIdx][0].m_nShowInRpt != 0);

            String path = srExchange.workFolder + "NM_Stage_" + Convert.ToString(sendIdx + 1) + ".JPG";
            // The stage's JPEG is recreated from the bytes before the trailer, so the file in the
            // work folder holds the picture without the records.
            System.IO.File.Delete(path);
            System.IO.FileStream fs = System.IO.File.Create(path);
            fs.Write(imgBytes, 0, imgBytes.Length - typeBinSize - intSize);
            fs.Close();
            nmJPGFilePath[sendIdx] = path;
            // Only this stage's merged entry is rebuilt; the other stages keep theirs.
            UpdateNewNMDatas(sendIdx);
            return sendIdx;
        }

        /// <summary>
        /// Loads stage data at start-up. It first clears old temporary files, then tries the stored
        /// image object, split by pqr_BreakIMG into 001.000N.JPG files. Otherwise it falls back to
        /// the ini file. Returns true only when the image object was split; an ini load still
        /// returns false.
        /// </summary>
        public bool ReadData()
        {
            CleanUpFiles();
            String dataFile = DownloadDataFile();
            if ((!String.IsNullOrEmpty(dataFile)) && System.IO.File.Exists(dataFile))
            {
                String path = srExchange.workFolder;
                bool breakDone = srPicomQRC.pqr_BreakIMG(dataFile, path, 0x1);
                // The downloaded object is removed right after the split is attempted, whether or
                // not it succeeded.
                System.IO.File.Delete(dataFile);
                if (breakDone)
                {
                    for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
                    {
                        String imgFilePath = path + "001.000" + Convert.ToString(nStage) + ".JPG";
                        // The stage comes from the file's content, not its number, so 001.0000.JPG
                        // may fill any stage.
                        int stageId = System.IO.File.Exists(imgFilePath) ? ExtractDataFromIMG(imgFilePath) : -1;
                        if (stageId >= 0)
                        {
                            RptGroup group = GetGroup(stageId);
                            // Only groups with empty free text are filled, so text already in the
                            // report is kept.
                            if ((group != null) && (String.IsNullOrEmpty(group.freeText)))
                            {
                                UpdateReportPreview(stageId);
                            }
                        }
                    }
                    return true;
                }
            }
            else if (ExtractDataFromIni())
            {
                // This has to be from automatically generated data
                for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
                {
                    // Same rule as the image path: groups that already have text are left alone.
                    RptGroup group = GetGroup(nStage);
                    if ((group != null) && (String.IsNullOrEmpty(group.freeText)))
                    {
                        UpdateReportPreview(nStage);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the key names of the ini score sections to segment numbers 1 to 17; "MidInferior"
        /// gives 10, and any unknown key gives -1, which makes the caller skip it.
        /// </summary>
        private int GetSgmntId(String templateEntry)
        {
            if (templateEntry == "ProximalAnterior")
                return 1;
            else if (templateEntry == "ProximalAnteroseptal")
                return 2;
            else if (templateEntry == "ProximalInferoseptal")
                return 3;
            else if (templateEntry == "ProximalInferior")
                return 4;
            else if (templateEntry == "ProximalInferolateral")
                return 5;
            else if (templateEntry == "ProximalAnterolateral")
                return 6;

            else if (templateEntry == "MidAnterior")
                return 7;
            else if (templateEntry == "MidAnteroseptal")
                return 8;
            else if (templateEntry == "MidInferoseptal")
                return 9;
            else if (templateEntry == "MidInferior")
                return 10;
            else if (templateEntry == "MidInferolateral")
                return 11;
            else if (templateEntry == "MidAnterolateral")
                return 12;

            else if (templateEntry == "DistalAnterior")
                return 13;
            else if (templateEntry == "DistalSeptal")
                return 14;
            else if (templateEntry == "DistalInferior")
                return 15;
            else if (templateEntry == "DistalLateral")
                return 16;
            else if (templateEntry == "Apical")
                return 17;
            return -1;
        }

        /// <summary>
        /// Loads stage data from the ini file in one of two forms. Stress and rest score sections
        /// build stage 0 from plain key/value pairs. Failing that, the PERFUSION_ANALYSIS section
        /// gives a stage bitmask, and binary JPEG and record data follows the line that holds
        /// Offset. Returns true once either form has loaded something.
        /// </summary>
        private bool ExtractDataFromIni()
        {
            if (srExchange.iniFile == null)
            {
                return false;
            }

            // Index 0 sums the stress scores and index 1 the rest scores; the index follows the
            // section's position in iniSecs.
            int[] nmScorestotal = new int[2];
            String[] iniSecs = { "Stress_Perfusion_Scores", "Rest_Perfusion_Scores" };
            // Writes through this alias land in stage 0's real array until the sort below replaces
            // that array.
            NMData[] nmDatas = this.nmDatas[0];
            int nDataIndx = 0;

            foreach (String iniSecNm in iniSecs)
            {
                if ((Array.IndexOf(srExchange.iniFile.GetSections(), iniSecNm) >= 0))
                {
                    String rststr = string.Empty;
                    if (iniSecNm == "Rest_Perfusion_Scores")
                    {
                        // Rest labels get a leading space, which is how NMData2.Copy and Sync
                        // later tell them from stress labels.
                        rststr = " ";
                    }
                    int nmScoresIndx = iniSecs.ToList().IndexOf(iniSecNm);
                    ref int nmScoretotal = ref nmScorestotal[nmScoresIndx];
                    String[] segmentKeys = srExchange.iniFile.GetKeys(iniSecNm);
                    foreach (String segmentKey in segmentKeys)
                    {
                        int sg_id = GetSgmntId(segmentKey);
                        if (sg_id >= 0)
                        {
                            String val_str = srExchange.iniFile.GetValue(segmentKey, iniSecNm);
                            int val_int = 0;
                            // A value that is not an integer is skipped and takes no slot.
                            if (!int.TryParse(val_str, out val_int))
                            {
                                continue;
                            }
                            // The slot index runs on across both sections, so the stress records
                            // come first and the rest records follow; 17 stress and 17 rest keys
                            // fill 34 slots, leaving one for the extra entry.
                            ref NMData nmData = ref nmDatas[nDataIndx++];
                            nmData.m_nScore = val_int;
                            nmData.m_szScoreTxt = val_int.ToString();
                            nmScoretotal += val_int;
                            nmData.m_szLblNmbr = sg_id.ToString();
                            // For segment 4 in the rest section the label is " [4] Basal
                            // inferior".
                            nmData.m_szLbl = rststr + String.Format("[{0}] {1}", sg_id, GetSgmntByIdx(sg_id));
                        }
                    }
                }
            }

            if (nDataIndx > 0)
            {
                // The whole MAXDATA-slot array is sorted by score text, highest first, and then by
                // segment number, and the result replaces stage 0's array. Filled slots always
                // have score text, and null or empty text of unused slots sorts below any text in
                // descending order, so the filled records stay in front.
                nmDatas = this.nmDatas[0] = ((from d in nmDatas
                            orderby d.m_szScoreTxt descending, Convert.ToInt32(d.m_szLblNmbr)
                            select d).ToArray());

                // One extra entry after the scores carries the stage JPEG path and flag; it is
                // included in nmCounts[0].
                ref NMData nmDataMetaTs = ref nmDatas[nDataIndx++];
                nmDataMetaTs.m_nJpgPath = 1;
                nmDataMetaTs.m_szJpgPath = srExchange.workFolder + "NM_Stage_1.JPG";
                nmJPGFilePath[0] = nmDataMetaTs.m_szJpgPath;
                nmCounts[0] = nDataIndx;
                // The totals, stage number, fixed image size and cleared descriptive fields are
                // written to every counted record, the extra entry included.
                for (int nPos = 0; nPos < nDataIndx; ++nPos)
                {
                    ref NMData nmData = ref nmDatas[nPos];
                    nmData.m_nTotalScoreStrs = nmScorestotal[0];
                    nmData.m_nTotalScoreRst = nmScorestotal[1];
                    nmData.m_nStageId = 1;
                    nmData.m_nXdim = 992;
                    nmData.m_nYdim = 624;
                    nmData.m_nShowInRpt = 0;
                    nmData.m_szLocation = null;
                    nmData.m_szSeverity = null;
                    nmData.m_szType = null;
                }

                // Only stage 0 is rebuilt, since these sections describe a single stage.
                UpdateNewNMDatas(0);
                return true;
            }
            // NM snapshots have been saved in JPGs and NV data have been saved in image header.
            if (!srExchange.iniFile.GetSections().Contains("PERFUSION_ANALYSIS"))
            {
                return false;
            }
            // NumFrames is a bitmask of stages present, tested against STAGEID. Offset is only
            // checked for being an integer and, with NumFrames, for not both being zero.
            String nFramesStr = srExchange.iniFile.GetValue("NumFrames", "PERFUSION_ANALYSIS");
            String offsetStr = srExchange.iniFile.GetValue("Offset", "PERFUSION_ANALYSIS");
            int nFrames = 0;
            int offset = 0;
            if ((!int.TryParse(nFramesStr, out nFrames)) || (!int.TryParse(offsetStr, out offset)))
            {
                return false;
            }
            if (nFrames == 0 && offset == 0)
            {
                return false;
            }

            // The binary payload starts right after the newline that ends the first "Offset=" line
            // after the section header. The character index found in the text is used as a byte
            // index, which holds only while the text before it uses one byte per character.
            String iniStr = System.IO.File.ReadAllText(srExchange.iniFilePath);
            int scidx = iniStr.IndexOf("[PERFUSION_ANALYSIS]");
            if (scidx == -1)
            {
                return false;
            }
            scidx = iniStr.IndexOf("Offset=", scidx);
            if (scidx == -1)
            {
                return false;
            }
            scidx = iniStr.IndexOf('\n', scidx);
            if (scidx == -1)
            {
                return false;
            }
            iniStr = null;
            int pos = scidx + 1;

            Byte[] iniBytes = System.IO.File.ReadAllBytes(srExchange.iniFilePath);
            // Payload layout: one PIF_JPEGSEQUENCEENTRY per set stage bit in stage order; then
            // each set stage's JPEG bytes, of the sizes those entries give; then for each set
            // stage a 64-byte tag, an int count and the records.
            int entrySize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGSEQUENCEENTRY));
            srPicomQRC.PIF_JPEGSEQUENCEENTRY[] nmJpgEntries = new srPicomQRC.PIF_JPEGSEQUENCEENTRY[MAXSTAGE];
            IntPtr tempSpace = Marshal.AllocHGlobal(entrySize);
            for (int i = 0; i < MAXSTAGE; ++i)
            {
                if ((PerfAnalysis.STAGEID[i] & nFrames) != 0)
                {
                    Marshal.Copy(iniBytes, pos, tempSpace, entrySize);
                    nmJpgEntries[i] = (srPicomQRC.PIF_JPEGSEQUENCEENTRY)Marshal.PtrToStructure(tempSpace, typeof(srPicomQRC.PIF_JPEGSEQUENCEENTRY));
                    pos += entrySize;
                }
            }
            for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
            {
                // Every stage file is deleted and its path cleared; only stages with their bit set
                // get a new file and path.
                String path = srExchange.workFolder + "NM_Stage_" + Convert.ToString(nStage + 1) + ".JPG";
                System.IO.File.Delete(path);
                nmJPGFilePath[nStage] = null;
                if ((PerfAnalysis.STAGEID[nStage] & nFrames) != 0)
                {
                    nmJPGFilePath[nStage] = path;
                    System.IO.FileStream fs = System.IO.File.Create(path);
                    fs.Write(iniBytes, pos, (int)nmJpgEntries[nStage].dwObjectSize);
                    fs.Close();
                    pos += (int)nmJpgEntries[nStage].dwObjectSize;
                }
            }

            int[] counter = new int[1];
            int intSize = Marshal.SizeOf(typeof(int));
            int nmDatumBlockLen = 2048;
            // The buffer is grown to one record block, which is large enough for the 64-byte tag
            // and the int count read through it.
            tempSpace = Marshal.ReAllocHGlobal(tempSpace, (IntPtr)nmDatumBlockLen);
            for (int nStage = 0; nStage < MAXSTAGE; ++nStage)
            {
                // Every stage is cleared first, so stages without a bit end with a count of 0.
                nmCounts[nStage] = 0;
                for (int i = 0; i < this.nmDatas[nStage].Length; ++i)
                {
                    MemCopy(ref this.nmDatas[nStage][i], null, 0);
                }

                if ((PerfAnalysis.STAGEID[nStage] & nFrames) != 0)
                {
                    // The 64-byte tag must lie inside the file, or the load stops with false.
                    if (pos + 64 >= iniBytes.Length)
                    {
                        Marshal.FreeHGlobal(tempSpace);
                        return false;
                    }
                    Marshal.Copy(iniBytes, pos, tempSpace, 64);
                    pos += 64;
                    // The tag is read as ANSI text up to its first zero byte and must begin with
                    // "NM_" in any case, or the whole load stops.
                    if (!Marshal.PtrToStringAnsi(tempSpace).StartsWith("NM_", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Marshal.FreeHGlobal(tempSpace);
                        return false;
                    }
                    Marshal.Copy(iniBytes, pos, tempSpace, intSize);
                    pos += intSize;
                    Marshal.Copy(tempSpace, counter, 0, 1);
                    // The count must fit the stage array; a negative or oversized count stops the
                    // load.
                    if ((counter[0] < 0) || (counter[0] > this.nmDatas[nStage].Length))
                    {
                        Marshal.FreeHGlobal(tempSpace);
                        return false;
                    }
                    nmCounts[nStage] = counter[0];
                    showInRpt[nStage] = false;
                    int nmDataSize = Marshal.SizeOf(typeof(NMData));
                    for (int i = 0; i < nmCounts[nStage]; ++i)
                    {
                        // Each record is bounds-checked before conversion; one that does not fit
                        // zeroes this stage's count and ends the load with false.
                        if ((pos < 0) || (pos > iniBytes.Length - nmDataSize))
                        {
                            nmCounts[nStage] = 0;
                            Marshal.FreeHGlobal(tempSpace);
                            return false;
                        }
                        MemCopy(ref this.nmDatas[nStage][i], iniBytes, pos);
                        if (this.nmDatas[nStage][i].m_nShowInRpt != 0)
                        {
                            showInRpt[nStage] = true;
                        }
                        // Records sit in fixed 2048-byte blocks, larger than the 1284-byte NMData,
                        // so only the leading bytes of each block are converted.
                        pos += nmDatumBlockLen;
                    }
                    UpdateNewNMDatas(nStage);
                }
            }
            Marshal.FreeHGlobal(tempSpace);
            return true;
        }

        /// <summary>
        /// Rebuilds the merged per-segment lists. With no index it clears nmDataDic and rebuilds
        /// all stages; with an index it rebuilds only that stage and leaves the others. A stage
        /// with a count of 0 is skipped, so with an index its old entry stays, and after a full
        /// rebuild it has none.
        /// </summary>
        private void UpdateNewNMDatas(int byIndex = -1)
        {
            int nStage = 0;
            int nMax = MAXSTAGE;

            if (byIndex == -1)
            {
                nmDataDic.Clear();
            }
            else
            {
                nStage = byIndex;
                nMax = byIndex + 1;
            }

            for (; nStage < nMax; ++nStage)
            {
                if (nmCounts[nStage] == 0)
                {
                    continue;
                }
                List<NMData2> nmData2s = new List<NMData2>();

                List<NMData> nmDatas = this.nmDatas[nStage].Take(nmCounts[nStage]).ToList<NMData>();
                // Scores are visited from 4 down to 0, so each segment's entry is started by its
                // highest-scoring record. Example: segment 7 with stress 3 and rest 1 is started
                // by Copy at score 3 and gets ScoreRst 1 from Sync at score 1. Records with scores
                // outside 0 to 4 or without a segment number are left out.
                for (int score = 4; score >= 0; --score)
                {
                    foreach (NMData nmData in nmDatas.FindAll(n => (n.m_nScore == score && !String.IsNullOrEmpty(n.m_szLblNmbr))))
                    {
                        int index = nmData2s.FindIndex(n => (n.m_szLblNmbr == nmData.m_szLblNmbr));
                        // NMData2 is a struct, so a changed copy has to be written back into the
                        // list after Sync.
                        NMData2 nmData2 = new NMData2();
                        if (index == -1)
                        {
                            nmData2.Copy(nmData);
                            nmData2s.Add(nmData2);
                        }
                        else
                        {
                            nmData2 = nmData2s[index];
                            nmData2.Sync(nmData);
                            nmData2s[index] = nmData2;
                        }
                    }
                }

                nmDataDic[nStage] = nmData2s;
            }
        }

        /// <summary>
        /// Full display name of segments 1 to 17; any other number gives an empty string.
        /// </summary>
        private String GetSgmntByIdx(int _idx)
        {
            switch (_idx)
            {
                case 01: return "Basal anterior";
                case 02: return "Basal anteroseptal";
                case 03: return "Basal inferoseptal";
                case 04: return "Basal inferior";
                case 05: return "Basal inferolateral";
                case 06: return "Basal anterolateral";
                case 07: return "Mid anterior";
                case 08: return "Mid anteroseptal";
                case 09: return "Mid inferoseptal";
                case 10: return "Mid inferior";
                case 11: return "Mid inferolateral";
                case 12: return "Mid anterolateral";
                case 13: return "Apical anterior";
                case 14: return "Apical septal";
                case 15: return "Apical inferior";
                case 16: return "Apical lateral";
                case 17: return "Apex";
            }
            return "";
        }

        /// <summary>
        /// Returns the score of the first record labelled with the given segment number in every
        /// stage whose label occurs in the stage text, searching all but the last stored record; -1
        /// when nothing matches. The brackets keep "[1]" from matching "[10] Mid inferior", and
        /// rest labels start with a space, so only stress records match.
        /// </summary>
        private int GetNmScrFrmSg(String stage, int stageNumber)
        {
            for (int i = 0; i < MAXSTAGE; ++i)
            {
                String searchString = "[" + Convert.ToString(stageNumber) + "]";
                if (!String.IsNullOrEmpty(stageLabels[i]) && stage.Contains(stageLabels[i]))
                {
                    for (int j = 0; j < nmCounts[i] - 1; ++j)
                    {
                        if (nmDatas[i][j].m_szLbl.StartsWith(searchString))
                        {
                            return nmDatas[i][j].m_nScore;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Sorts segments into named regions by equal score and adds the names to the five lists:
        /// -1 to csa0s, and scores 1 to 4 to csa1s through csa4s. A score of 0 is added to none of
        /// them. The return value is always an empty string, so results come back only through the
        /// lists.
        /// </summary>
        private String IntlStmntMkr(String csSgKey, List<String> csa0s, List<String> csa1s, List<String> csa2s, List<String> csa3s, List<String> csa4s)
        {
            String segms = String.Empty;
            String cstScSgmt = String.Empty;
            // When segments 1 to 6 all give the same value, the whole basal ring is named once and
            // its numbers are recorded in segms.
            if (((GetNmScrFrmSg(csSgKey, 1) >= -1) && (GetNmScrFrmSg(csSgKey, 1)
                == GetNmScrFrmSg(csSgKey, 2))
                && (GetNmScrFrmSg(csSgKey, 1) == GetNmScrFrmSg(csSgKey, 3))
                && (GetNmScrFrmSg(csSgKey, 1) == GetNmScrFrmSg(csSgKey, 4)
                && (GetNmScrFrmSg(csSgKey, 1) == GetNmScrFrmSg(csSgKey, 5))
                && (GetNmScrFrmSg(csSgKey, 1) == GetNmScrFrmSg(csSgKey, 6)))))
            {
                segms = segms + "|1|2|3|4|5|6|";
                cstScSgmt = "entire basal";

                int currScore = GetNmScrFrmSg(csSgKey, 1);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Same test for the mid ring, segments 7 to 12.
            if (((GetNmScrFrmSg(csSgKey, 7) >= -1) && (GetNmScrFrmSg(csSgKey, 7)
                == GetNmScrFrmSg(csSgKey, 8))
                && (GetNmScrFrmSg(csSgKey, 7) == GetNmScrFrmSg(csSgKey, 9))
                && (GetNmScrFrmSg(csSgKey, 7) == GetNmScrFrmSg(csSgKey, 10)
                && (GetNmScrFrmSg(csSgKey, 7) == GetNmScrFrmSg(csSgKey, 11))
                && (GetNmScrFrmSg(csSgKey, 7) == GetNmScrFrmSg(csSgKey, 12)))))
            {
                segms = segms + "|7|8|9|10|11|12|";
                cstScSgmt = "entire mid";

                int currScore = GetNmScrFrmSg(csSgKey, 7);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Same test for the apical ring, segments 13 to 17.
            if (((GetNmScrFrmSg(csSgKey, 13) >= -1) && (GetNmScrFrmSg(csSgKey, 13)
                == GetNmScrFrmSg(csSgKey, 14))
                && (GetNmScrFrmSg(csSgKey, 13) == GetNmScrFrmSg(csSgKey, 15))
                && (GetNmScrFrmSg(csSgKey, 13) == GetNmScrFrmSg(csSgKey, 16)
                && (GetNmScrFrmSg(csSgKey, 13) == GetNmScrFrmSg(csSgKey, MAXDATA2)))))
            {
                segms = segms + "|13|14|15|16|17|";
                cstScSgmt = "entire apical";

                int currScore = GetNmScrFrmSg(csSgKey, 13);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // The four walls are tried only when no ring was named; their segment sets do not
            // overlap, so several walls can be named together.
            bool ringNamed = !String.IsNullOrEmpty(segms);
            // Lateral wall: segments 5, 6, 11, 12 and 16 must all give the same value.
            if (!ringNamed && ((GetNmScrFrmSg(csSgKey, 5) >= -1) && (GetNmScrFrmSg(csSgKey, 5)
                == GetNmScrFrmSg(csSgKey, 6))
                && (GetNmScrFrmSg(csSgKey, 5) == GetNmScrFrmSg(csSgKey, 11))
                && (GetNmScrFrmSg(csSgKey, 5) == GetNmScrFrmSg(csSgKey, 12)
                && (GetNmScrFrmSg(csSgKey, 5) == GetNmScrFrmSg(csSgKey, 16)))))
            {
                segms = segms + "|5|6|11|12|16|";
                cstScSgmt = "lateral wall";

                int currScore = GetNmScrFrmSg(csSgKey, 5);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Septal wall: segments 2, 3, 8, 9 and 14.
            if (!ringNamed && ((GetNmScrFrmSg(csSgKey, 2) >= -1) && (GetNmScrFrmSg(csSgKey, 2)
                == GetNmScrFrmSg(csSgKey, 3))
                && (GetNmScrFrmSg(csSgKey, 2) == GetNmScrFrmSg(csSgKey, 8))
                && (GetNmScrFrmSg(csSgKey, 2) == GetNmScrFrmSg(csSgKey, 9)
                && (GetNmScrFrmSg(csSgKey, 2) == GetNmScrFrmSg(csSgKey, 14)))))
            {
                segms = segms + "|2|3|8|9|14|";
                cstScSgmt = "septal wall";

                int currScore = GetNmScrFrmSg(csSgKey, 2);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Anterior wall: segments 1, 7 and 13.
            if (!ringNamed && ((GetNmScrFrmSg(csSgKey, 1) >= -1) && (GetNmScrFrmSg(csSgKey, 1)
                == GetNmScrFrmSg(csSgKey, 7))
                && (GetNmScrFrmSg(csSgKey, 1) == GetNmScrFrmSg(csSgKey, 13))))
            {
                segms = segms + "|1|7|13|";
                cstScSgmt = "anterior wall";

                int currScore = GetNmScrFrmSg(csSgKey, 1);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Inferior wall: segments 4, 10 and 15.
            if (!ringNamed && ((GetNmScrFrmSg(csSgKey, 4) >= -1) && (GetNmScrFrmSg(csSgKey, 4)
                == GetNmScrFrmSg(csSgKey, 10))
                && (GetNmScrFrmSg(csSgKey, 4) == GetNmScrFrmSg(csSgKey, 15))))
            {
                segms = segms + "|4|10|15|";
                cstScSgmt = "inferior wall";

                int currScore = GetNmScrFrmSg(csSgKey, 4);
                if (-1 == currScore)
                {
                    csa0s.Add(cstScSgmt);
                }
                else if (1 == currScore)
                {
                    csa1s.Add(cstScSgmt);
                }
                else if (2 == currScore)
                {
                    csa2s.Add(cstScSgmt);
                }
                else if (3 == currScore)
                {
                    csa3s.Add(cstScSgmt);
                }
                else if (4 == currScore)
                {
                    csa4s.Add(cstScSgmt);
                }
            }
            // Any segment not yet covered is named on its own, lower-cased. Numbers in segms are
            // wrapped in bars, so "|1|" is not found inside "|11|" and segment 1 is still added
            // after the lateral wall was named.
            for (int nCST = 1; nCST <= MAXDATA2; nCST++)
            {
                String nCSTs = "|" + nCST.ToString() + "|";
                if ((GetNmScrFrmSg(csSgKey, nCST) >= -1)
                    && (!segms.Contains(nCSTs)))
                {
                    segms = segms + nCSTs;
                    cstScSgmt = GetSgmntByIdx(nCST).ToLower();

                    int currScore = GetNmScrFrmSg(csSgKey, nCST);
                    if (-1 == currScore)
                    {
                        csa0s.Add(cstScSgmt);
                    }
                    else if (1 == currScore)
                    {
                        csa1s.Add(cstScSgmt);
                    }
                    else if (2 == currScore)
                    {
                        csa2s.Add(cstScSgmt);
                    }
                    else if (3 == currScore)
                    {
                        csa3s.Add(cstScSgmt);
                    }
                    else if (4 == currScore)
                    {
                        csa4s.Add(cstScSgmt);
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns a region name only when the list matches one region's segments exactly, and an
        /// empty string otherwise. Example: [4, 10, 15] gives "inferior wall", while [4, 10] gives
        /// "".
        /// </summary>
        private String SegmentsGroup(List<int> sgmnts)
        {
            String sgsngr = String.Empty;
            if (sgmnts.Count() == 6)
            {
                if (sgmnts.Contains(1) &&
                    sgmnts.Contains(2) &&
                    sgmnts.Contains(3) &&
                    sgmnts.Contains(4) &&
                    sgmnts.Contains(5) &&
                    sgmnts.Contains(6))
                {
                    sgsngr = "basal segments";
                }
            }
            else if (sgmnts.Count() == 5)
            {
                if (sgmnts.Contains(2) &&
                    sgmnts.Contains(3) &&
                    sgmnts.Contains(8) &&
                    sgmnts.Contains(9) &&
                    sgmnts.Contains(14))
                {
                    sgsngr = "septal wall";
                }
                if (sgmnts.Contains(5) &&
                    sgmnts.Contains(6) &&
                    sgmnts.Contains(11) &&
                    sgmnts.Contains(12) &&
                    sgmnts.Contains(16))
                {
                    sgsngr = "lateral wall";
                }
                if (sgmnts.Contains(13) &&
                    sgmnts.Contains(14) &&
                    sgmnts.Contains(15) &&
                    sgmnts.Contains(16) &&
                    sgmnts.Contains(17))
                {
                    sgsngr = "apical";
                }
            }
            else if (sgmnts.Count() == 3)
            {
                if (sgmnts.Contains(4) &&
                    sgmnts.Contains(10) &&
                    sgmnts.Contains(15))
                {
                    sgsngr = "inferior wall";
                }
                if (sgmnts.Contains(1) &&
                    sgmnts.Contains(7) &&
                    sgmnts.Contains(13))
                {
                    sgsngr = "anterior wall";
                }
            }
            return sgsngr;
        }

        /// <summary>
        /// Joins segment names as an English list. For [1, 7, 13]: index 0 gets ", ", index 1
        /// (count - 2) gets " and ", and the last gets nothing, giving "Basal anterior, Mid
        /// anterior and Apical anterior". An empty list gives an empty string.
        /// </summary>
        private String JoinStrings(List<int> sgmnts)
        {
            String mgrgstės = String.Empty;

            for (int i = 0; i < sgmnts.Count(); i++)
            {
                mgrgstės += GetSgmntByIdx(sgmnts[i]);
                if ((sgmnts.Count() > 1) && sgmnts.Count() - 2 == i)
                {
                    mgrgstės += " and ";
                }
                else if ((sgmnts.Count() > 1) && sgmnts.Count() - 1 > i)
                {
                    mgrgstės += ", ";
                }
            }
            return mgrgstės;
        }

        /// <summary>
        /// Builds one stage's finding sentence from its merged entry in nmDataDic. Each segment is
        /// classed as fixed, reversible, mostly or partially reversible, or not visualized; defect
        /// sizes come from the stress and rest counts. A template is then chosen and its
        /// placeholders are filled. Returns null when the stage has no label; it needs the stage's
        /// nmDataDic entry, which UpdateReportPreview only asks for when the stage has records.
        /// </summary>
        private String GenerateStatementNm(int stageID_ZeroBased)
        {
            String sttmnt = null;
            int stressDefectCount = 0;
            int rvrsbPrcnt = 0;
            int restDefectCount = 0;

            if (String.IsNullOrEmpty(stageLabels[stageID_ZeroBased]))
            {
                return sttmnt;
            }

            List<NMData2> nmData = nmDataDic[stageID_ZeroBased];

            List<int> abnormalLabels = new List<int>();
            List<int> fixedLabels = new List<int>();
            List<int> notVisualizedLabels = new List<int>();
            List<int> reversibleLabels = new List<int>();
            List<int> mostlyReversibleLabels = new List<int>();
            List<int> partiallyReversibleLabels = new List<int>();

            // Example with revCutOff 67: stress 3 and rest 1 gives (3-1)*100/3 + 0.5 = 67.17,
            // truncated to 67, which is mostly reversible. Stress 2 and rest 0 gives 100,
            // reversible. Stress 2 and rest 2 is fixed.
            for (int i = 0; i < nmData.Count(); i++)
            {
                int scrstrs = nmData[i].m_nScoreStrs;
                int scrrsts = nmData[i].m_nScoreRst;
                int lblnbr = nmData[i].m_nLabel;
                if (scrstrs > 0)
                {
                    stressDefectCount++;
                    rvrsbPrcnt = (int)((((scrstrs - scrrsts) * 100) / (scrstrs * 1.0)) + 0.5);
                    if ((scrstrs > 0) && (scrrsts > 0) && (scrrsts >= scrstrs))
                    {
                        fixedLabels.Add(lblnbr);
                    }
                    else if (rvrsbPrcnt >= 100)
                    {
                        reversibleLabels.Add(lblnbr);
                    }
                    else if (rvrsbPrcnt >= revCutOff)
                    {
                        mostlyReversibleLabels.Add(lblnbr);
                    }
                    else if (rvrsbPrcnt < revCutOff)
                    {
                        partiallyReversibleLabels.Add(lblnbr);
                    }
                    abnormalLabels.Add(lblnbr);
                }
                else if (scrstrs < 0)    // Register non-perfusion segments("NV" segments in an ini file).
                {
                    // A negative stress score marks a segment that was not visualized; it is not
                    // counted as a stress defect.
                    notVisualizedLabels.Add(lblnbr);
                }
                // Rest defects are counted on their own, so a segment with only a rest score still
                // counts toward the rest size.
                if (scrrsts > 0)
                {
                    restDefectCount++;
                }
            }

            // Joining segment abnormality's labels in a string.
            // oia == all abnormality, oip == the fiest group being tested, oir = the rest group and two ungrouped ones.
            String oia = JoinStrings(abnormalLabels);
            // Fixed segments get a region name when they form one exactly, and a joined list of
            // names otherwise.
            String oipred = SegmentsGroup(fixedLabels);
            if (String.IsNullOrEmpty(oipred))
            {
                oipred = JoinStrings(fixedLabels);
            }
            String oireverses = JoinStrings(reversibleLabels);
            String oimostlys = JoinStrings(mostlyReversibleLabels);
            String oipartialfs = JoinStrings(partiallyReversibleLabels);
            String oip2NV = JoinStrings(notVisualizedLabels);

            // Setting the defect size for Stressed state
            String dfctsz = String.Empty;
            // Stress defect size by segment count: 1 to 2 small, 3 to 4 medium, 5 or more large, 0
            // "no".
            if (stressDefectCount > 0 && stressDefectCount <= 2)
            {
                dfctsz = "small";
            }
            else if (stressDefectCount >= 3 && stressDefectCount <= 4)
            {
                dfctsz = "medium";
            }
            else if (stressDefectCount >= 5)
            {
                dfctsz = "large";
            }
            else if (stressDefectCount == 0)
            {
                dfctsz = "no";
            }

            // Setting the defect size for Rested state
            String dfctsz_rest = String.Empty;
            // Rest size uses the same bands, but with zero defects the text is "normal", which
            // also drops the rest clause from the first template.
            if (restDefectCount > 0 && restDefectCount <= 2)
            {
                dfctsz_rest = "a small defect";
            }
            else if (restDefectCount >= 3 && restDefectCount <= 4)
            {
                dfctsz_rest = "a medium defect";
            }
            else if (restDefectCount >= 5)
            {
                dfctsz_rest = "a large defect";
            }
            else if (restDefectCount == 0)
            {
                dfctsz_rest = "normal";
            }

            // Check if all are reversible
            rvrsbPrcnt = 0;
            // The overall category comes from the first merged entry only, the segment first met
            // at the highest score. Because the value is reset to 0 just above, it stays 0 when
            // that entry has no stress score, and the no-evidence check further down reads this
            // value.
            if (nmData.Count() > 0 && nmData[0].m_nScoreStrs != 0)
                rvrsbPrcnt = (int)((((nmData[0].m_nScoreStrs - nmData[0].m_nScoreRst) * 100) / (nmData[0].m_nScoreStrs * 1.0)) + 0.5);
            bool fixedOrMixed = false;
            bool allFixed = true;
            String defectCategory = "reversible";
            if (rvrsbPrcnt == 100)
            {
                defectCategory = "reversible";
            }
            else if (rvrsbPrcnt <= 0)
            {
                defectCategory = "partially reversible";
            }
            else if (rvrsbPrcnt >= revCutOff)       // use config value for CutOff measurement
            {
                defectCategory = "mostly reversible";
            }
            else if (rvrsbPrcnt < revCutOff)        // use config value for CutOff measurement
            {
                defectCategory = "partially reversible";
            }
            // Negative scores are treated as 0 here. fixedOrMixed is set by any fixed segment. allFixed
            // stays true only if every segment with stress has a rest score at least as high.
            for (int i = 0; i < nmData.Count(); i++)
            {
                int scrstrs = nmData[i].m_nScoreStrs;
                int scrrsts = nmData[i].m_nScoreRst;
                if (scrrsts < 0)
                {
                    scrrsts = 0;
                }
                if (scrstrs < 0)
                {
                    scrstrs = 0;
                }
                if ((scrstrs >= 0) && (scrrsts > 0) && (scrrsts >= scrstrs))
                {
                    fixedOrMixed = true;
                }
                else if (scrstrs > 0)
                {
                    allFixed = false;
                }
            }

            // A severity such as "Moderate" becomes " of moderate intensity"; it comes from the
            // first merged entry.
            String szSeverity = String.Empty;
            if (nmData.Count() > 0 && !String.IsNullOrEmpty(nmData[0].m_szSeverity))
            {
                szSeverity = String.Format(" of {0} intensity", nmData[0].m_szSeverity.ToLower());
            }
            // Type and location also come from the first merged entry. "mixed defects" is turned
            // into "a mixed defect", LAD and RCA are kept as written, and in other locations
            // "Circumflex" is lower-cased.
            String szNMType = String.Empty;
            if (nmData.Count() > 0 && !String.IsNullOrEmpty(nmData[0].m_szType))
            {
                String typeString = nmData[0].m_szType.ToLower();
                if (typeString == "mixed defects")
                {
                    typeString = "a mixed defect";
                }
                szNMType = (" Findings are consistent with " + typeString);
                if (!String.IsNullOrEmpty(nmData[0].m_szLocation))
                {
                    String locationString = nmData[0].m_szLocation;
                    if ((locationString != "LAD") && (locationString != "RCA"))
                    {
                        locationString = locationString.Replace("Circumflex", "circumflex");
                    }
                    szNMType += " of the ";
                    szNMType += locationString;
                }
                szNMType += ".";
            }
            // Any two of the three reversible categories present together make the finding mixed.
            if (((reversibleLabels.Count() > 0 && partiallyReversibleLabels.Count() > 0 && mostlyReversibleLabels.Count() > 0) ||
                 (reversibleLabels.Count() > 0 && partiallyReversibleLabels.Count() > 0 && mostlyReversibleLabels.Count() == 0) ||
                 (reversibleLabels.Count() > 0 && partiallyReversibleLabels.Count() == 0 && mostlyReversibleLabels.Count() > 0) ||
                 (reversibleLabels.Count() == 0 && partiallyReversibleLabels.Count() > 0 && mostlyReversibleLabels.Count() > 0)))
            {
                fixedOrMixed = true;
            }

            if (!fixedOrMixed)      // Staccato Documentation for combination of abnormality 1
            {
                List<String> notVisualizedNames = new List<String>();
                List<String> abnormalNames = new List<String>();
                List<String> score2Names = new List<String>();
                List<String> score3Names = new List<String>();
                List<String> score4Names = new List<String>();
                // The five lists receive region or segment names by score, which replace the
                // label-based strings cleared just below.
                IntlStmntMkr(stageLabels[stageID_ZeroBased], notVisualizedNames, abnormalNames, score2Names, score3Names, score4Names);
                oip2NV = String.Empty;
                oireverses = String.Empty;
                oimostlys = String.Empty;
                oipartialfs = string.Empty;
                oia = String.Empty;

                // Join all abnormality classes using comma and and.
                abnormalNames.AddRange(score2Names);
                abnormalNames.AddRange(score3Names);
                abnormalNames.AddRange(score4Names);

                for (int i = 0; i < abnormalNames.Count(); i++)
                {
                    oia += abnormalNames[i];
                    if (abnormalNames.Count() > 1 && abnormalNames.Count() - 2 == i)
                    {
                        oia += " and ";
                    }
                    else if (abnormalNames.Count() > 1 && abnormalNames.Count() - 1 > i)
                    {
                        oia += ", ";
                    }
                    else if (abnormalNames.Count() > 1 && abnormalNames.Count() - 1 == i)
                    {
                        // On the last name of a list with more than one entry, the text is
                        // lower-cased, and a list covering exactly one region is replaced by that
                        // region's name.
                        oia = oia.ToLower();
                        if ((oia.Contains("basal anterior")) && (oia.Contains("basal anteroseptal"))
                            && (oia.Contains("basal inferoseptal")) && (oia.Contains("basal inferior"))
                            && (oia.Contains("basal inferolateral")) && (oia.Contains("basal anterolateral")) && (abnormalNames.Count() == 6))
                        {
                            oia = "basal segments";
                        }
                        else if ((oia.Contains("basal anteroseptal")) && (oia.Contains("basal inferoseptal"))
                            && (oia.Contains("mid anteroseptal")) && (oia.Contains("mid inferoseptal"))
                            && (oia.Contains("apical septal")) && (abnormalNames.Count() == 5))
                        {
                            oia = "septal wall";
                        }
                        else if ((oia.Contains("basal inferolateral")) && (oia.Contains("basal anterolateral"))
                            && (oia.Contains("mid inferolateral")) && (oia.Contains("mid anterolateral"))
                            && (oia.Contains("apical lateral")) && (abnormalNames.Count() == 5))
                        {
                            oia = "lateral wall";
                        }
                        else if ((oia.Contains("basal inferior")) && (oia.Contains("mid inferior"))
                            && (oia.Contains("apical inferior")) && (abnormalNames.Count() == 3))
                        {
                            oia = "inferior wall";
                        }
                        else if ((oia.Contains("basal anterior")) && (oia.Contains("mid anterior"))
                            && (oia.Contains("apical anterior")) && (abnormalNames.Count() == 3))
                        {
                            oia = "anterior wall";
                        }
                        else if ((oia.Contains("apical anterior")) && (oia.Contains("apical septal"))
                            && (oia.Contains("apical inferior")) && (oia.Contains("apical lateral"))
                            && (oia.Contains("apex")) && (abnormalNames.Count() == 5))
                        {
                            oia = "apical";
                        }
                    }
                }
                // Not-visualized names are joined with commas and a final "and", the same way as
                // the abnormal names.
                for (int i = 0; i < notVisualizedNames.Count(); i++)
                {
                    oip2NV += notVisualizedNames[i];
                    if (notVisualizedNames.Count() > 1 && notVisualizedNames.Count() - 2 == i)
                    {
                        oip2NV += " and ";
                    }
                    else if (notVisualizedNames.Count() > 1 && notVisualizedNames.Count() - 1 > i)
                    {
                        oip2NV += ", ";
                    }
                }

                // Initializing final statement

                sttmnt = "Myocardial perfusion images show a {stress_size} defect during stress";
                if (dfctsz_rest != "normal")
                {
                    sttmnt += " and {rest_size} during rest";
                }

                // Singular or plural follows the number of abnormal segments, not the number of
                // names in the sentence.
                String s = (abnormalLabels.Count > 1) ? "segments" : "segment";
                sttmnt = sttmnt + ". It is a {defect category} perfusion abnormality{severity} located in the {segments} " + s + ".";
            }
            else
            {
                // When every stressed segment is fixed the sentence names the fixed segments;
                // otherwise the {STRS_GRPS} placeholder is later replaced by one clause per
                // category.
                if (allFixed)
                {
                    // Fixed defect
                    String s = (fixedLabels.Count > 1) ? "segments" : "segment";
                    sttmnt = "Myocardial perfusion images show a {stress_size} defect{severity} during stress. It is a fixed perfusion abnormality in the {segments_fxd} " + s + ".";
                }
                else
                {
                    // Initializing final statement
                    sttmnt = "Myocardial perfusion images show a {stress_size} defect during stress{severity}. It is {STRS_GRPS}";
                }
            }

            // Construction of the final sentence when there is no Abnormality in Stressed as well as Rested State
            if ((rvrsbPrcnt == 0) && (stressDefectCount == 0))
            {
                // Chosen only when the category value and the stress defect count are both 0; the
                // not-visualized note can still be appended below.
                sttmnt = "Myocardial perfusion images show no evidence of myocardial infarction or ischemia.";
            }
            else
            {
                // The type sentence is appended first, so the placeholder replacements also run
                // over it.
                sttmnt += szNMType;
                sttmnt = sttmnt.Replace("{stress_size}", dfctsz);
                sttmnt = sttmnt.Replace("{rest_size}", dfctsz_rest);
                sttmnt = sttmnt.Replace("{defect category}", defectCategory);
                sttmnt = sttmnt.Replace("{severity}", szSeverity);
                sttmnt = sttmnt.Replace("{segments_fxd}", oipred.ToLower());
                sttmnt = sttmnt.Replace("{segments}", oia.ToLower());
                // Clauses follow a fixed order: fixed, partially, mostly and then fully
                // reversible. Each ends in ", ", and the last separator is trimmed and replaced by
                // ". ". Example: only reversible segments 1 and 7 give "a reversible perfusion
                // abnormality located in the basal anterior and mid anterior segments. ".
                if (sttmnt.Contains("STRS_GRPS"))
                {
                    String s_ = String.Empty;
                    if (!String.IsNullOrEmpty(oipred))
                    {
                        String s = (fixedLabels.Count > 1) ? "segments" : "segment";
                        s_ += "a fixed perfusion abnormality located in the " + oipred.ToLower() + " " + s + ", ";
                    }
                    if (!String.IsNullOrEmpty(oipartialfs))
                    {
                        String s = (partiallyReversibleLabels.Count > 1) ? "segments" : "segment";
                        s_ += "a partially reversible perfusion abnormality located in the " + oipartialfs.ToLower() + " " + s + ", ";
                    }
                    if (!String.IsNullOrEmpty(oimostlys))
                    {
                        String s = (mostlyReversibleLabels.Count > 1) ? "segments" : "segment";
                        s_ += "a mostly reversible perfusion abnormality located in the " + oimostlys.ToLower() + " " + s + ", ";
                    }
                    if (!String.IsNullOrEmpty(oireverses))
                    {
                        String s = (reversibleLabels.Count > 1) ? "segments" : "segment";
                        s_ += "a reversible perfusion abnormality located in the " + oireverses.ToLower() + " " + s + ", ";
                    }
                    s_ = s_.TrimEnd(' ');
                    s_ = s_.TrimEnd(',');
                    s_ += ". ";
                    sttmnt = sttmnt.Replace("{STRS_GRPS}", s_);

                }
            }
            // Added to any statement, including the no-evidence one; a single segment switches to
            // the singular, as in " (apex segment was not well visualized)".
            if (notVisualizedLabels.Count > 0)
            {
                String sentence2 = " ({segmentsNV} segments were not well visualized)";
                if (1 == notVisualizedLabels.Count())
                {
                    sentence2 = sentence2.Replace("segments were ", "segment was ");
                }
                sentence2 = sentence2.Replace("{segmentsNV}", oip2NV);
                sttmnt = sttmnt + sentence2;
            }

            return sttmnt;
        }
        #endregion
    }
}
