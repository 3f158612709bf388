/*
 * Moves per-stage wall-motion scoring between a native scoring dialog, study storage and the
 * report's findings text. Init reads the WmSections INI entry, checks the study context and sets
 * srExchange.wallMotion, then ReadData loads saved records: when qwModality is 64 or 1024 they
 * come from an image object split into per-stage JPEGs, each with a trailer of records; otherwise
 * they come from a JPEG-sequence file holding a header, entries, images and record blocks.
 * LaunchWallMotion hands the records to PicomVRI.dll, reads back the edited ones with GetList and
 * marks the state dirty. Save then writes them back in the matching one of the two formats.
 * BuildWMFndngFtxt, with SubStatement and its helpers, turns one stage's 17 segment scores into
 * sentences that UpdateReportPreview puts into the matching finding group. All methods share
 * per-stage arrays indexed 0 to MAXSTAGE-1 and stage images kept in srExchange.workFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace SRExchange {
    /// <summary>
    /// Init has to run before the other public methods, because it fills wmSections and stageLabels
    /// and resets the per-stage arrays. GetGroup, LaunchWallMotion and the preview update read
    /// wmSections without a null check of their own.
    /// </summary>
    public class WallMotion {

        /// <summary>
        /// One bit per stage, indexed by the zero-based stage. It is passed to GetList to pick a
        /// stage, and it is ORed into the JSF header's iNumStudyImages to record which stages are
        /// present. For example, stages 0 and 2 give 1 | 4 = 5.
        /// </summary>
        private static int[] STAGEID = { 1, 2, 4, 8, 16, 32 };

        public const int MAXSTAGE = 5;
        /// <summary>
        /// Fixed number of record slots per stage. BuildWMFndngFtxt reads the first 17 slots, and
        /// ExtractDataFromJSF and ExtractDataFromIMG reject counts above this.
        /// </summary>
        private const int MAXDATA = 18;

        private SrExchange srExchange;
        /// <summary>
        /// Indexed as [stage][slot]. Each stage's array is allocated once with MAXDATA slots in the
        /// constructor, and only the first wmCounts[stage] slots hold current records.
        /// </summary>
        private WMData[][] wmDatas;
        private int[] wmCounts;
        /// <summary>
        /// Raw '|'-separated tokens of the WmSections INI value, one per stage. GetGroup matches a
        /// whole token, prefix included, against a report group's section name.
        /// </summary>
        internal string[] wmSections;
        public bool[] showInRpt;

        public string[] stageLabels { get; protected set; }
        /// <summary>
        /// Path of each stage's JPEG in the work folder, or null when that stage has no image.
        /// CleanUpFiles deletes these files, and both save formats read them.
        /// </summary>
        public string[] wmJPGFilePath { get; protected set; }

        /// <summary>
        /// Header of the JPEG-sequence file. Once it holds a study instance UID, CreateJSF_File
        /// stops downloading the stored file and reuses these header values.
        /// </summary>
        private srPicomQRC.PIF_JPEGHEADER jsfHeader;
        /// <summary>
        /// Object header used for the JSF upload. RetrieveDataFileName fills it from an existing
        /// stored object, and SetPifHeader only fills it in when it lacks both UIDs.
        /// </summary>
        private srPicomQRC.calvavexPIF_OBJECTHEADER pifObjHdr;

        private bool JSFExisted;
        /// <summary>
        /// Set after a successful LaunchWallMotion. Save only uploads while this is set, and
        /// SaveIMG sets it again when its upload fails.
        /// </summary>
        private bool isJSFDirty;
        /// <summary>
        /// True only while SetWMRptDataSRI is running inside LaunchWallMotion.
        /// </summary>
        private bool isLaunched;

        private const int nPack = 1; // must be the same as the one in PicomVRI.dll

        /// <summary>
        /// Selects which stored object RetrieveDataFileName looks for and which object type
        /// SetPifHeader writes.
        /// </summary>
        private enum FILETYPE : int
        {
            img = 1,
            jsf = 2,
        }

        /// <summary>
        /// With Pack = 1 and the default ANSI strings, each char of a ByValTStr takes one byte.
        /// That makes the record 4+4+128+8+4+4+260+4+4+8+4+1+511 = 944 bytes. This fits inside the
        /// 2048-byte slots used in the JSF record blocks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = nPack)]
        public struct WMData
        {
            public int m_nXdim;
            public int m_nYdim;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szLbl;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_szScoreTxt;
            public int m_nScore;
            public int m_nTotalScore;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string m_szJpgPath;
            /// <summary>
            /// A value of 1 marks the stage as having an image, so the readers then point
            /// wmJPGFilePath at WM_Stage_N.JPG in the work folder.
            /// </summary>
            public int m_nJpgPath;
            /// <summary>
            /// One-based stage number. ExtractDataFromIMG subtracts 1 to choose the stage array.
            /// </summary>
            public int m_nStageId;
            /// <summary>
            /// Segment number as text. BuildWMFndngFtxt converts it with Convert.ToInt16, so a
            /// non-empty value must be numeric, from 1 to 17.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_szLblNmbr;
            public int m_nShowInRpt;
            /// <summary>
            /// Read only for a score of 2 when qwModality is 64 or 1024. Values 1, 2 and 3 give
            /// mild, moderate and severe hypokinesis.
            /// </summary>
            public byte m_nSeverity;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 511)]
            public string m_szFuture;
        }

        /// <summary>
        /// Receives patient text fields, then for each of the five stages an array of pointers to
        /// WMData records with its count. It also takes a mode value and the first four stage
        /// labels, and its result decides whether LaunchWallMotion reads the data back.
        /// </summary>
        [DllImport("PicomVRI.dll", EntryPoint = "SetWMRptDataSRI", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool SetWMRptDataSRI(
            String lpszName, String lpszMRN, String lpszSex, String lpszDOB, String lpszStudyDateTime,
            IntPtr[] _lpWMDataPreIn, int _nCntPre, IntPtr[] _lpWMDataPostIn, int _nCntPost,
            IntPtr[] _lpWMData3, int _nCnt3, IntPtr[] _lpWMData4, int _nCnt4, IntPtr[] _lpWMData5, int _nCnt5,
            int nEcho17, String lpszStg1, String lpszStg2, String lpszStg3, String lpszStg4);

        /// <summary>
        /// Returns a native array of pCount pointers, each to one WMData. nStage is a STAGEID bit,
        /// not an index.
        /// </summary>
        [DllImport("PicomVRI.dll", EntryPoint = "GetList", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr GetList(ref int pCount, int nStage);

        /// <summary>
        /// The sub-arrays of wmDatas are created here once. Copy later replaces them with clones,
        /// but nothing else resizes them.
        /// </summary>
        public WallMotion(SrExchange srExchange_in) {
            this.srExchange = srExchange_in;
            wmCounts = new int[MAXSTAGE];
            wmDatas = new WMData[MAXSTAGE][];
            showInRpt = new bool[MAXSTAGE];
            stageLabels = new string[MAXSTAGE];
            wmJPGFilePath = new string[MAXSTAGE];
            for (int i = 0; i < MAXSTAGE; i++) {
                wmDatas[i] = new WMData[MAXDATA];
            }
        }

        /// <summary>
        /// Removes the stage JPEGs and split-image files when the object is finalized.
        /// </summary>
        ~WallMotion() {
            CleanUpFiles();
        }

        /// <summary>
        /// For each stage i, deletes the file in wmJPGFilePath[i] and the work-folder file
        /// 001.000i.JPG, which has the same name ReadData looks for after splitting an image
        /// object.
        /// </summary>
        private void CleanUpFiles() {
            String wkpath = srExchange.workFolder;
            for (int i=0; i<MAXSTAGE; i++) {
                if (!String.IsNullOrEmpty(wmJPGFilePath[i])) {
                    if (File.Exists(wmJPGFilePath[i])) {
                        File.Delete(wmJPGFilePath[i]);
                    }
                }
                // For example, i = 2 gives workFolder + "001.0002.JPG". The folder string is used
                // as is, so it is expected to end with a separator.
                String junk = wkpath + "001.000" + Convert.ToString(i) + ".JPG";
                if (File.Exists(junk)) {
                    File.Delete(junk);
                }
            }
        }

        /// <summary>
        /// Resets all state, then works through a chain of checks. Any check that fails sets
        /// srExchange.wallMotion to false and returns before the stage labels are parsed. Only when
        /// every check passes are the labels parsed and the data loaded, or the preview filled in
        /// designer preview mode.
        /// </summary>
        public void Init() {
            wmSections = null;
            jsfHeader = new srPicomQRC.PIF_JPEGHEADER();
            pifObjHdr = new srPicomQRC.calvavexPIF_OBJECTHEADER();
            JSFExisted = false;
            isJSFDirty = false;
            isLaunched = false;
            for (int i = 0; i < MAXSTAGE; i++) {
                wmCounts[i] = 0;
                stageLabels[i] = null;
                wmJPGFilePath[i] = null;
                showInRpt[i] = false;
            }

            // read the INI file to determine wmSections
            String wms = null;
            // With no INI file, or an empty WmSections value under General, wall motion is simply
            // switched off, with no Assert.
            if (srExchange.iniFile != null) {
                wms = srExchange.iniFile.GetValue("WmSections", "General");
            }
            if (String.IsNullOrEmpty(wms)) {
                srExchange.wallMotion = false;
                return;
            }

            // Having both MarkImage and MarkDescription set turns wall motion off. The message is
            // passed to Assert together with designerMode as the condition.
            if (!String.IsNullOrEmpty(srExchange.MarkImage) && !String.IsNullOrEmpty(srExchange.MarkDescription)) {
                srExchange.Assert(srExchange.designerMode, "WallMotion operation is disabled due to MarkImage and MarkDescription entries in the INI.");
                srExchange.wallMotion = false;
                return;
            }

            // Without a valid QRC handle, owner or study UID, wall motion stays enabled only in
            // designer preview mode, which does no download or upload.
            if (!srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC) || String.IsNullOrEmpty(srExchange.owner) || String.IsNullOrEmpty(srExchange.studyUID)) {
                if (srExchange.designerPreviewMode) {
                    srExchange.wallMotion = true;
                } else {
                    srExchange.Assert(srExchange.designerMode,
                        "WallMotion operation requires owner, studyUID, and QRC handler information.");
                    srExchange.wallMotion = false;
                    return;
                }
            }

            srExchange.Assert(srExchange.studyData.dwSize != 0,
                "WallMotion operation requires a valid studyData.");

            // A study modality of 0 is tolerated in the same way, only for designer preview.
            if (srExchange.studyData.qwModality == 0) {
                if (srExchange.designerPreviewMode) {
                    srExchange.wallMotion = true;
                } else {
                    srExchange.Assert(srExchange.designerMode || srExchange.studyData.qwModality != 0,
                        "WallMotion operation requires a valid study modality.");
                    srExchange.wallMotion = false;
                    return;
                }
            }

            // Wall motion needs echo17WM. Without it the feature is disabled whatever the other
            // settings are.
            if (srExchange.echo17WM==false) {
                srExchange.Assert(srExchange.designerMode || srExchange.echo17WM,
                    "WallMotion operation is disabled due to Echo17WM support ONLY");
                srExchange.wallMotion = false;
                return;
            }

            srExchange.wallMotion = true;
            // Each token needs at least one '_'. The label is the text between the first and any
            // second '_', so "X_Rest|Y_Stress" gives the labels "Rest" and "Stress". There can be
            // at most MAXSTAGE tokens, since stageLabels has that many slots.
            wmSections = wms.Split('|');
            int stageId = 0;
            foreach (String token in wmSections) {
                String[] secStr = token.Split('_');
                stageLabels[stageId] = secStr[1];
                stageId++;
            }

            // In preview mode no data exists, so wmCounts[0] is 0. UpdateReportPreview(0)
            // therefore clears stage 0's free text, and the fixed sample sentence is then placed
            // there.
            if (srExchange.designerPreviewMode) {
                UpdateReportPreview(0);
                RptGroup rg = GetGroup(0);
                if (rg != null) {
                    rg.freeText = "Resting Segmental Wall Motion Findings";
                }
            } else {
                ReadData();
            }
        }

        /// <summary>
        /// Nothing is uploaded unless LaunchWallMotion succeeded since the last save, and nothing
        /// is uploaded when srExchange.localUpdateOnly is set.
        /// </summary>
        public void Save() {
            if (!isJSFDirty || srExchange.localUpdateOnly) { return; }

            // The flag is cleared before uploading. SaveIMG sets it back when its upload fails, so
            // the next Save tries again; SaveJSF leaves it cleared.
            isJSFDirty = false;
            // Studies with qwModality 64 or 1024 use the image-object format. All others use the
            // JPEG-sequence file, and ReadData reads back the same way.
            if (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul) {
                SaveIMG();
            } else {
                SaveJSF();
            }
        }

        /// <summary>
        /// Turns each stage JPEG into an image carrying its own records, then uploads all of them
        /// as one image object. ExtractDataFromIMG reverses the layout.
        /// </summary>
        private void SaveIMG() {
            //create wallmotion and Img from the wm image
            String[] filePath = new String[MAXSTAGE];
            int nDestX = 0, nSrcX = 0;
            int nCount = 0;
            for (int i = 0; i < MAXSTAGE; i++) {
                // Only stages with records and an existing image file are included. filePath is
                // filled from index 0 upward, and nCount tells the upload how many of its entries
                // are used.
                if (wmCounts[i] != 0 && wmJPGFilePath[i] != null) {
                    if (!File.Exists(wmJPGFilePath[i])) { continue; }
                    // OpenWrite plus a seek to the end appends the records after the JPEG bytes
                    // already in the file.
                    FileStream fswm = File.OpenWrite(wmJPGFilePath[i]);
                    fswm.Seek(0, SeekOrigin.End);
                    int nSize = Marshal.SizeOf(typeof(WMData));

                    IntPtr ptr = Marshal.AllocHGlobal(nSize);
                    byte[] bytearray = new byte[nSize];
                    for (int j = 0; j < wmCounts[i]; j++) {
                        Marshal.StructureToPtr(wmDatas[i][j], ptr, false);
                        Marshal.Copy(ptr, bytearray, 0, nSize);
                        fswm.Write(bytearray, 0, nSize);
                    }

                    // The record count is written last as a native int. ExtractDataFromIMG reads
                    // it from the final bytes of the file to find where the records begin.
                    int[] count = new int[1] { wmCounts[i] };
                    int intSize = Marshal.SizeOf(typeof(int));
                    Marshal.Copy(count, 0, ptr, 1);
                    Marshal.Copy(ptr, bytearray, 0, intSize);
                    fswm.Write(bytearray, 0, intSize);

                    fswm.Close();
                    Marshal.FreeHGlobal(ptr);

                    filePath[nCount++] = wmJPGFilePath[i];
                    // Both widths come from the first record of the first included stage. Later
                    // stages do not change them.
                    if (nDestX == 0) {
                        nDestX = wmDatas[i][0].m_nXdim;
                    }
                    if (nSrcX == 0) {
                        nSrcX = wmDatas[i][0].m_nXdim;
                    }
                }
            }

            if (!srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC)) { return; }
            Int32 studyDate = Convert.ToInt32(srExchange.studyDate.ToString("yyyyMMdd"));
            // A negative result from the upload sets the dirty flag again, so a later Save
            // retries.
            if (srPicomQRC.pqr_UploadJpegsAsImageObject(srExchange.handlerQRC, srExchange.owner, studyDate,
                srExchange.studyUID, 0, "Wall Motion Analysis", nDestX, nSrcX, nCount, filePath) < 0) { isJSFDirty = true; }
        }

        /// <summary>
        /// Builds the sequence file in the work folder, uploads it under the fixed name
        /// 87008701.JSF, then deletes the local copy.
        /// </summary>
        private void SaveJSF() {
            if (!srPicomQRC.ValidatePqrHandle(srExchange.handlerQRC)) { return; }

            String psz_FilePath = CreateJSF_File();

            if (!String.IsNullOrEmpty(psz_FilePath) && File.Exists(psz_FilePath) ) {
                int studyDate = srExchange.studyData.iStudyDate;
                // Leaves pifObjHdr as it is when it already carries UIDs, for example after
                // RetrieveDataFileName copied it from an existing JSF object.
                SetPifHeader(ref this.pifObjHdr, FILETYPE.jsf);
                int hr = srPicomQRC.pqr_UploadStudyFileWithNewName(srExchange.handlerQRC, 
                    psz_FilePath, "87008701.JSF", true, srExchange.owner, srExchange.studyData.szStudyInstanceUID, 
                    studyDate, "", ref this.pifObjHdr, IntPtr.Zero, IntPtr.Zero);

                srExchange.Assert(hr == 0, "Failed to upload study file: " + psz_FilePath);
                // The local file is deleted even when the upload result was non-zero; the result
                // is only passed to Assert.
                File.Delete(psz_FilePath);
            }
        }

        /// <summary>
        /// Returns at once when the header already has both an instance UID and an object ID.
        /// Otherwise it uses the study UID for the instance, object and series UIDs and copies
        /// patient fields from srExchange. Fields that already hold a value are left alone.
        /// </summary>
        private void SetPifHeader(ref srPicomQRC.calvavexPIF_OBJECTHEADER Header, FILETYPE fileType) {
            if (!String.IsNullOrEmpty(Header.szInstanceUID) && !String.IsNullOrEmpty(Header.szObjectID)) { return; }
            Header.szInstanceUID = srExchange.studyUID;
            Header.szObjectID = srExchange.studyUID;
            Header.szSeriesInstanceUID = Header.szObjectID;
            Header.bOverwrite = true;

            Header.szPatientName = srExchange.patientName;
            Header.szOwner = srExchange.owner;
            Header.szPatientID = srExchange.MRN;

            // A year of 1800 or earlier, which includes DateTime's default year 1, counts as no
            // date, so the header keeps its date.
            if (srExchange.studyDate.Year > 1800 && Header.iStudyDate == 0) {
                Header.iStudyDate = srExchange.studyData.iStudyDate;
            }
            if (srExchange.dob.Year > 1800 && Header.iBirthDate == 0) {
                Header.iBirthDate = Convert.ToInt32(srExchange.dob.ToString("yyyyMMdd"));
            }
            if (String.IsNullOrEmpty(Header.szGender)) {
                Header.szGender = srExchange.gender == SrExchange.GenderType.female ? "FEMALE" :
                    srExchange.gender == SrExchange.GenderType.male ? "MALE" : String.Empty;
            }

            if (fileType == FILETYPE.jsf) {
                Header.dwObjectType = srPicomQRC.PO_OBJECTTYPE_JPEG_SEQUENCE;
            } else if (fileType == FILETYPE.img) {
                Header.dwObjectType = srPicomQRC.PO_OBJECTTYPE_IMAGE;
                Header.szDescription = "Wall Motion Analysis";
            }

            // Makes sure the header never reports zero entries.
            if (Header.dwNumEntries == 0) {
                Header.dwNumEntries = 1;
            }
        }

        /// <summary>
        /// Returns the path of a new 87008701.JSF in the work folder. Its layout is a
        /// PIF_JPEGHEADER, one PIF_JPEGSEQUENCEENTRY per stage with data, the JPEG bytes of those
        /// stages in stage order, and per stage a 64-byte signature field, an int record count and
        /// 2048-byte record slots.
        /// </summary>
        private String CreateJSF_File() {
            String szPath = null;
            int nSize = 0;
            IntPtr pData = IntPtr.Zero;

            //attempt to retrieve existing JSF if we didn't create a new Wall Motion or else we'll create a JSF fresh
            if (String.IsNullOrEmpty(jsfHeader.szStudyInstanceUID)) {
               String jsfFile = this.RetrieveDataFileName(FILETYPE.jsf);
               if (!String.IsNullOrEmpty(jsfFile)) {
                   szPath = srPicomQRC.DownloadStudyFile(srExchange.handlerQRC, srExchange.owner, srExchange.studyUID,
                       srExchange.studyDate, jsfFile, srExchange.workFolder);
               }
               if (!String.IsNullOrEmpty(szPath) && File.Exists(szPath)) {
                   // Only the header is taken from the downloaded file. The images and records
                   // written below always come from the current in-memory state.
                   byte[] jsfData = File.ReadAllBytes((String)szPath);
                   nSize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGHEADER));
                   pData = Marshal.AllocHGlobal(nSize);
                   int idx = 0;
                   Marshal.Copy(jsfData, idx, pData, nSize);
                   idx += nSize;
                   this.jsfHeader = (srPicomQRC.PIF_JPEGHEADER)Marshal.PtrToStructure(pData, typeof(srPicomQRC.PIF_JPEGHEADER));
                   Marshal.FreeHGlobal(pData);
               }
            }

            //if we didn't retrieve existing JSF we're going to create a new one so need to set header up correctly
            if (String.IsNullOrEmpty(jsfHeader.szStudyInstanceUID)) {
                // When neither the cached nor the downloaded header has a study UID, the new file
                // is tied to srExchange.studyUID.
                srPicomQRC.SetStudyInstanceUID(ref jsfHeader, srExchange.studyUID);
            }

            // Set series description and save it
            jsfHeader.szSeriesDesc = "Wall Motion";
            jsfHeader.szDisplayDesc = "Wall Motion";

            //if Header was NOT from JSF, then must be from WM (which doesn't have these tags)
            if (String.IsNullOrEmpty(jsfHeader.szPatientName)) {
                jsfHeader.szPatientName = this.srExchange.patientName;
            }
            if (String.IsNullOrEmpty(jsfHeader.szPatientID)) {
                jsfHeader.szPatientID = this.srExchange.MRN;
            }
            if (srExchange.studyDate.Year > 1800 && jsfHeader.iStudyDate == 0) {
                jsfHeader.iStudyDate = Convert.ToInt32(this.srExchange.studyDate.ToString("yyyyMMdd"));
            }
            if (jsfHeader.iStudyTime == 0) {
                jsfHeader.iStudyTime = this.srExchange.studyData.iStudyTime;
            }
            if (this.srExchange.dob.Year > 1800 && jsfHeader.iBirthDate == 0) {
                jsfHeader.iBirthDate = Convert.ToInt32(this.srExchange.dob.ToString("yyyyMMdd"));
            }
            if (String.IsNullOrEmpty(jsfHeader.szGender)) {
                jsfHeader.szGender = srExchange.gender == SrExchange.GenderType.female ? "FEMALE" :
                    srExchange.gender == SrExchange.GenderType.male ? "MALE" : String.Empty;
            }
            if (String.IsNullOrEmpty(jsfHeader.szAccessionNumber)) {
                jsfHeader.szAccessionNumber = this.srExchange.studyData.szAccessionNumber;
            }

            // truncate to 54 characters and append .87008701
            String szInstUID = jsfHeader.szStudyInstanceUID.Substring(0, Math.Min(jsfHeader.szStudyInstanceUID.Length, 54));
            // 54 characters plus the 9 of ".87008701" keeps the series UID within 63 characters,
            // inside the 64-character DICOM UID limit.
            jsfHeader.szSeriesInstanceUID = szInstUID + ".87008701";
            jsfHeader.szTech = srExchange.studyData.szTech;
            jsfHeader.szReadPhys = srExchange.studyData.szReadPhys;
            jsfHeader.szRefPhys = srExchange.studyData.szRefPhys;
            jsfHeader.szStudyID = srExchange.studyData.szStudyID;

            DateTime now = DateTime.Now;

            // Image date and time are stamped with the current clock only when the header has
            // none, so a header reused from an earlier file keeps its values. Time is HHmm, for
            // example 14:05 becomes 1405.
            if (jsfHeader.iImageDate == 0) {
                jsfHeader.iImageDate = Convert.ToInt32(now.ToString("yyyyMMdd"));
            }
            if (jsfHeader.iImageTime == 0) {
                jsfHeader.iImageTime = Convert.ToInt32(now.ToString("HHmm"));
            }
            // A modality of 0 becomes 128 here. The value feeds both szModality and the SOP
            // instance UID below.
            uint dwModality = srExchange.studyData.dwModality;
            if (dwModality <= 0) {
                dwModality = 128u;
            }

            if (String.IsNullOrEmpty(jsfHeader.szModality)) {
                jsfHeader.szModality = ModalityHelper.GetModality(dwModality);
            }

            // These layout fields are reset on every save, because dwNumEntries, iNumFrames and
            // iNumStudyImages are recounted from the stages that currently have data.
            jsfHeader.dwDicomHeaderOffset = (uint)0;
            jsfHeader.dwDicomHeaderSize = (uint)0;
            jsfHeader.iNumRegions = 0;
            jsfHeader.dwNumPlanes = 0;
            jsfHeader.iWinWidth = 255;
            jsfHeader.iWinCenter = 127;
            jsfHeader.iPixelRep = 0;
            jsfHeader.iSamplesPerPixel = 3;
            jsfHeader.iBitsAllocated = 8;
            jsfHeader.iBitsStored = 8;
            jsfHeader.iHighBit = 7;
            jsfHeader.dwNumEntries = 0;
            jsfHeader.iNumFrames = 0;
            jsfHeader.iStageNumber = 0;
            jsfHeader.iViewNumber = 0;

            // For example, data in stages 0 and 1 gives a flag of 1 | 2 = 3 and a count of two
            // entries and two frames. Xdim and Ydim end up as the dimensions of the last such
            // stage that has positive values.
            int nStageFlag = 0;
            for (int i = 0; i < MAXSTAGE; i++) {
                if (wmCounts[i] != 0 && !String.IsNullOrEmpty(wmJPGFilePath[i])) {
                    nStageFlag |= STAGEID[i];
                    jsfHeader.dwNumEntries++;
                    jsfHeader.iNumFrames++;
                    if (wmDatas[i][0].m_nXdim > 0) {
                        jsfHeader.Xdim = wmDatas[i][0].m_nXdim;
                    }
                    if (wmDatas[i][0].m_nYdim > 0) {
                        jsfHeader.Ydim = wmDatas[i][0].m_nYdim;
                    }
                }
            }
            // iNumStudyImages carries the stage bit mask, not an image count. ExtractDataFromJSF
            // tests each STAGEID bit against it.
            jsfHeader.iNumStudyImages = nStageFlag;

            if (jsfHeader.dwNumEntries > 1) {
                jsfHeader.szSopClassUID = "1.2.840.10008.5.1.4.1.1.3.1"; // Multi-frame Grayscale Byte Secondary Capture Image Storage
            } else {
                jsfHeader.szSopClassUID = "1.2.840.10008.5.1.4.1.1.6.1"; // Grayscale Byte Secondary Capture Image Storage
            }

            int iHour = now.Hour;
            if (iHour == 0) { iHour = 100; }
            // Built from the modality, then the date as yyyyMMdd, then the hour unpadded and the
            // minutes, seconds and milliseconds. For example, 9:05:07.042 yields the final field
            // "9050742". Hour 0 is written as 100.
            jsfHeader.szSopInstanceUID = String.Format("1.3.39.19600601.2.2.{0:D}.{1:D4}{2:D2}{3:D2}.{4:D}{5:D2}{6:D2}{7:D}",
                dwModality, now.Year, now.Month, now.Day, iHour, now.Minute, now.Second, now.Millisecond);

            szPath = srExchange.workFolder + "87008701.JSF";

            // File.Delete does nothing when the file is absent, so a leftover file from an earlier
            // save never gets mixed into the new one.
            File.Delete(szPath);

            nSize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGHEADER));
            int seSize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGSEQUENCEENTRY));
            pData = Marshal.AllocHGlobal(nSize);
            byte[] data = new byte[nSize];
            Marshal.StructureToPtr(jsfHeader, pData, false);
            Marshal.Copy(pData, data, 0, nSize);
            FileStream fs = File.Create(szPath);
            fs.Write(data, 0, nSize);

            srPicomQRC.PIF_JPEGSEQUENCEENTRY se = new srPicomQRC.PIF_JPEGSEQUENCEENTRY();
            long totalLen = 0;
            // Images start right after the header and all entries. With header size H, entry size
            // E and two stages, the first image is at H + 2E and the second at H + 2E plus the
            // first image's length.
            int posn = nSize + ((int)jsfHeader.dwNumEntries * seSize);
            int imageNum = 1;

            for (int i = 0; i < MAXSTAGE; i++) {
                if (wmCounts[i] != 0 && !String.IsNullOrEmpty(wmJPGFilePath[i])) {
                    FileInfo fi = new FileInfo(wmJPGFilePath[i]);
                    // A missing or empty image gets no entry, and later entries keep counting from
                    // the total so far.
                    if (!fi.Exists || fi.Length == 0) { continue; }

                    se.dwFrameSkip = 0;
                    se.dwImageNum = (uint)imageNum++;
                    se.iCompression = 10;
                    se.dwObjectSize = (uint)fi.Length;
                    se.dwOffset = (uint)(posn + totalLen);
                    totalLen += fi.Length;

                    Marshal.StructureToPtr(se, pData, false);
                    Marshal.Copy(pData, data, 0, seSize);
                    fs.Write(data, 0, seSize);
                }
            }

            // The images are appended in the same stage order as the entries. ExtractDataFromJSF
            // relies on this when it reads them back one after another.
            for (int i = 0; i < MAXSTAGE; i++) {
                if (wmCounts[i] != 0 && !String.IsNullOrEmpty(wmJPGFilePath[i])) {
                    byte[] imgcontent = File.ReadAllBytes(wmJPGFilePath[i]);
                    fs.Write(imgcontent, 0, imgcontent.Length);
                }
            }

            int intSize = Marshal.SizeOf(typeof(Int32));
            // Each record is written into a fixed 2048-byte slot, and ExtractDataFromJSF advances
            // by the same 2048 after each record.
            int wmSize = 2048;

            pData = Marshal.ReAllocHGlobal(pData, (IntPtr)wmSize);

            byte[] d = new byte[wmSize];

            String signaturePtr = "WM_SRExch";

            for (int i = 0; i < MAXSTAGE; i++) {
                if (wmCounts[i] != 0 && !String.IsNullOrEmpty(wmJPGFilePath[i])) {

                    Array.Clear(d, 0, wmSize);
                    // ExtractDataFromJSF only accepts a block whose 64-byte field begins with
                    // "WM_", ignoring case.
                    Marshal.Copy(Marshal.StringToHGlobalAnsi(signaturePtr), d, 0, 64);
                    fs.Write(d, 0, 64);

                    Marshal.Copy(new Int32[] { wmCounts[i] }, 0, pData, 1);
                    Marshal.Copy(pData, d, 0, intSize);
                    fs.Write(d, 0, intSize);

                    // The count written just above tells the reader how many slots follow for this
                    // stage.
                    for (int j = 0; j < wmCounts[i]; j++) {
                        Marshal.StructureToPtr(wmDatas[i][j], pData, false);
                        Marshal.Copy(pData, d, 0, wmSize);
                        fs.Write(d, 0, wmSize);
                    }
                }
            }

            fs.Close();

            return szPath;
        }

        /// <summary>
        /// Opens the native scoring dialog with the current records and returns true only when
        /// SetWMRptDataSRI reports success. After that it reloads every stage from the native side
        /// and rebuilds the report text.
        /// </summary>
        public bool LaunchWallMotion() {
            // While the native call is still running, a second request looks through the top-level
            // windows of class #32770 for one whose title starts with "Wall Motion Analysis". It
            // brings that window to the front and returns false without touching any data.
            if (isLaunched) {
                StringBuilder winLabel = new StringBuilder("", 256);
                IntPtr hWin = srPicomQRC.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "#32770", null);
                while (hWin != IntPtr.Zero) {
                    srPicomQRC.GetWindowText(hWin, winLabel, winLabel.Capacity - 1);
                    if (winLabel.ToString().StartsWith("Wall Motion Analysis")) {
                        srPicomQRC.SetForegroundWindow(hWin);
                        break;
                    }
                    hWin = srPicomQRC.FindWindowEx(IntPtr.Zero, hWin, "#32770", null);
                }
                return false;
            }

            string pszName = "";
            string pszMRN = "";
            string pszSex = "";
            string pszDOB = "";
            string pszStudyDateTime = "";
            
            if (!String.IsNullOrEmpty(srExchange.patientName)) { pszName = srExchange.patientName; }
            if (!String.IsNullOrEmpty(srExchange.MRN)) { pszMRN = srExchange.MRN; }
            // Dates are passed as day, abbreviated month name and four-digit year, and years up to
            // 1800 are sent as empty strings.
            if (srExchange.dob.Year > 1800) { pszDOB = srExchange.dob.ToString("dd-MMM-yyyy"); }
            if (srExchange.studyDate.Year > 1800) { pszStudyDateTime = srExchange.studyDate.ToString("dd-MMM-yyyy"); }
            if (srExchange.gender == SrExchange.GenderType.male) { pszSex = "Male"; }
            else if (srExchange.gender == SrExchange.GenderType.female) { pszSex = "Female"; }
 
            // Set before the native call and cleared after it, even when the call throws, so the
            // re-entry check above sees the call as running only during that time.
            isLaunched = true;
            bool ok = false;
            try {
                srExchange.SetEnvSciWorkFolder();

                // Each array holds unmanaged copies of one stage's records and must be freed with
                // DestroyPointerArray after the call.
                IntPtr[] ptrWmPre = CreatePointerArray(0);
                IntPtr[] ptrWmPost = CreatePointerArray(1);
                IntPtr[] ptrWm3 = CreatePointerArray(2);
                IntPtr[] ptrWm4 = CreatePointerArray(3);
                IntPtr[] ptrWm5 = CreatePointerArray(4);

                // The mode value is 1 when echo17WM is set, plus 100 when qwModality is 64 or
                // 1024. For example, both conditions together give 101.
                int nEcho17 = srExchange.echo17WM ? 1 : 0;
                if (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul) {
                    nEcho17 += 100;
                }
                // Only the first four stage labels are passed, although five record arrays are.
                ok = SetWMRptDataSRI(pszName, pszMRN, pszSex, pszDOB, pszStudyDateTime,
                    ptrWmPre, wmCounts[0], ptrWmPost, wmCounts[1], 
                    ptrWm3, wmCounts[2], ptrWm4, wmCounts[3], ptrWm5, wmCounts[4], 
                    nEcho17, stageLabels[0], stageLabels[1], stageLabels[2], stageLabels[3]);

                // The unmanaged copies are freed right after the call returns. The edited data is
                // read back through GetList instead.
                DestroyPointerArray(ptrWmPre);
                DestroyPointerArray(ptrWmPost);
                DestroyPointerArray(ptrWm3);
                DestroyPointerArray(ptrWm4);
                DestroyPointerArray(ptrWm5);

            }
            catch (System.SystemException se) {
                srExchange.Assert(false, "PicomVRI.dll - SetWMRptDataSRI : failed to launch WallMotion.\n" + se.Message);
                ok = false;
            }

            isLaunched = false;

            if (!ok) { return ok; }

            // A successful run marks the data dirty for Save and reloads each configured stage, at
            // most as many as wmSections has tokens.
            isJSFDirty = true;
            for (int wmIndex = 0; wmIndex < wmSections.Count();wmIndex++ ) {
                UpdateWMData(wmIndex);
                UpdateReportPreview(wmIndex);
            }
            return ok;
        }

        /// <summary>
        /// A stage with no records has its group's free text removed. Otherwise the text is rebuilt
        /// and marked as required and highlighted. A missing group is skipped.
        /// </summary>
        private void UpdateReportPreview(int stageID_ZeroBased) {
            RptGroup rptGroup = GetGroup(stageID_ZeroBased);
            if (rptGroup == null) { return; }

            if (wmCounts[stageID_ZeroBased] == 0) { // no wm data, delete freeText
                rptGroup.RemoveFreeText();
                return;
            }

            rptGroup.freeText = BuildWMFndngFtxt(stageID_ZeroBased);
            rptGroup.freeTextEntry.optional = false;
            rptGroup.freeTextEntry.highlighted = true;
        }

        /// <summary>
        /// Returns null when the stage index is beyond the configured sections or no finding
        /// section exists.
        /// </summary>
        public RptGroup GetGroup(int stageID_ZeroBased) {
            if (stageID_ZeroBased >= wmSections.Length) { return null; }
            RptSection rptSection = srExchange.rptSections.ToList<RptSection>().Find(s => s.secType == RptSection.SectType.finding);
            if (rptSection == null) { return null; }
            // Picks the first group whose section name equals the whole WmSections token, ignoring
            // case, and returns null when none matches.
            return rptSection.rptGroups.ToList<RptGroup>().Find(g => g.groupSection.section.Equals(wmSections[stageID_ZeroBased], StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Allocates one unmanaged block per valid record and copies the record into it. A stage
        /// with no records yields an empty array.
        /// </summary>
        private IntPtr[] CreatePointerArray(int stageID_ZeroBased) {
            WMData[] source = wmDatas[stageID_ZeroBased];
            IntPtr[] target = new IntPtr[wmCounts[stageID_ZeroBased]];
            int length = Marshal.SizeOf(typeof(WMData));

            for (int i = 0; i < target.Length; i++) {
                target[i] = Marshal.AllocHGlobal(length);
                if (i < wmCounts[stageID_ZeroBased]) {
                    Marshal.StructureToPtr(source[i], target[i], false);
                }
            }
            return target;
        }

        /// <summary>
        /// Frees every block made by CreatePointerArray.
        /// </summary>
        private void DestroyPointerArray(IntPtr[] wmDataPtrs) {
            for (int i = 0; i < wmDataPtrs.Length; i++) {
                Marshal.FreeHGlobal(wmDataPtrs[i]);
            }
        }

        /// <summary>
        /// Sets target to the WMData read from source at pos, or to an all-zero WMData when source
        /// is null. Callers must check that pos plus the record size fits in source.
        /// </summary>
        private void MemCopy(ref WMData target, byte[] source, int pos) {
            int nSize = Marshal.SizeOf(typeof(WMData));
            byte[] bytearray = new byte[nSize];
            IntPtr ptr = Marshal.AllocHGlobal(nSize);
            try {
                if (source == null) {
                    Marshal.Copy(bytearray, 0, ptr, nSize);
                } else {
                    Marshal.Copy(source, pos, ptr, nSize);
                }
                target = (WMData)Marshal.PtrToStructure(ptr, typeof(WMData));
            } finally {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Clears every slot of the stage, then fills it from the native list for that stage's
        /// STAGEID bit. Exceptions from the native call are passed to Assert and leave the stage
        /// cleared, or partly filled.
        /// </summary>
        private void UpdateWMData(int stageID_ZeroBased) {
            for (int i = 0; i < wmDatas[stageID_ZeroBased].Length; i++) {
                MemCopy(ref wmDatas[stageID_ZeroBased][i], null, 0);
            }
            wmCounts[stageID_ZeroBased] = 0;
            wmJPGFilePath[stageID_ZeroBased] = null;
            showInRpt[stageID_ZeroBased] = false;

            try {
                int iCount = 0;
                // The returned count goes straight into wmCounts, and the loop below copies that
                // many records into the fixed MAXDATA slots.
                IntPtr pRowCols = GetList(ref iCount, STAGEID[stageID_ZeroBased]);
                this.wmCounts[stageID_ZeroBased] = iCount;
                if (iCount == 0) {
                    File.Delete(this.srExchange.workFolder + "WM_Stage_" + Convert.ToString(stageID_ZeroBased + 1) + ".JPG");
                    return;
                }
                IntPtr[] ptr = new IntPtr[iCount];
                // The native result is an array of pointers, so the pointers are copied out first
                // and each one is marshalled into a WMData.
                Marshal.Copy(pRowCols, ptr, 0, iCount);
                for (int i = 0; i < iCount; i++) {
                    this.wmDatas[stageID_ZeroBased][i] = (WMData)Marshal.PtrToStructure(ptr[i], typeof(WMData));
                    // Any record with m_nJpgPath equal to 1 points the stage at WM_Stage_N.JPG,
                    // where N is the one-based stage number.
                    if (this.wmDatas[stageID_ZeroBased][i].m_nJpgPath == 1) {
                        wmJPGFilePath[stageID_ZeroBased] = srExchange.workFolder + "WM_Stage_" + Convert.ToString(stageID_ZeroBased + 1) + ".JPG";
                    }
                    if (this.wmDatas[stageID_ZeroBased][i].m_nShowInRpt != 0) {
                        showInRpt[stageID_ZeroBased] = true;
                    }
                }
            }
            catch (System.SystemException se) {
                srExchange.Assert(false, "PicomVRI.dll - GetList : failed to retrieve WallMotion data.\n" + se.Message);
            }
        }

        /// <summary>
        /// Looks through the study's stored objects for the newest wall-motion object of the given
        /// type and returns the name of its stored file, or null when there is none.
        /// </summary>
        private String RetrieveDataFileName(FILETYPE fileType) {
            String szCompressedFilePath = null;
            
            JSFExisted = false;

            // With no study files, or an empty object list, nothing can be found, so the result is
            // null.
            if ((this.srExchange.studyFiles == null) || (this.srExchange.studyFiles.pifObj.Count() == 0)) { return szCompressedFilePath; }

            Func<srPicomQRC.PifObject, Boolean> filter = null;
            if (fileType == FILETYPE.img) {
                filter = (p) => {
                    return (p.Header.dwObjectType == srPicomQRC.PO_OBJECTTYPE_IMAGE) &&
                           p.Header.szDescription.Equals("Wall Motion Analysis", StringComparison.CurrentCultureIgnoreCase);
                };
            } else if (fileType == FILETYPE.jsf) {
                filter = (p) => {
                    return (p.Header.dwObjectType == srPicomQRC.PO_OBJECTTYPE_JPEG_SEQUENCE);
                };
            } else { return szCompressedFilePath; }

            String szName = null;
            // The matches are reversed so that the object listed last is checked first.
            foreach (srPicomQRC.PifObject objFile in srExchange.studyFiles.pifObj.Where<srPicomQRC.PifObject>(filter).Reverse<srPicomQRC.PifObject>()) {
  
                if (fileType == FILETYPE.img) {

                    // For an image object, the first entry with a file name is used. Objects whose
                    // entries have no name are skipped.
                    szName = objFile.Entries.FirstOrDefault<srPicomQRC.calvavexPIF_OBJECTENTRY>(e => !String.IsNullOrEmpty(e.szFileName)).szFileName;
                    if (String.IsNullOrEmpty(szName)) { continue; }
                    szCompressedFilePath = szName;
                    break;
                } else if (fileType == FILETYPE.jsf) {

                    // For a JSF object, its header is kept for the later upload, even when none of
                    // its entries turns out to match.
                    this.pifObjHdr = objFile.Header;
                    this.JSFExisted = true;

                    // Entries are searched from last to first for a name containing "87008701".
                    // When none matches, the name of entry 0 is left in the result and the next
                    // object is tried. ReadData checks for the marker again before downloading.
                    for (int i = objFile.Entries.Count() - 1; i >= 0; i--) {
                        szCompressedFilePath = objFile.Entries[i].szFileName;
                        if (szCompressedFilePath.Contains("87008701")) {
                            break;
                        }
                    }
                    if (szCompressedFilePath.Contains("87008701")) {
                        break;
                    }
                }
            }

            return szCompressedFilePath;
        }

        /// <summary>
        /// Reads the record trailer that SaveIMG appended to a stage JPEG and stores the records in
        /// the stage given by their m_nStageId. It then rewrites WM_Stage_N.JPG with only the JPEG
        /// bytes. It returns the zero-based stage, or -1 when the trailer is invalid.
        /// </summary>
        private int ExtractDataFromIMG(String szImgPath) {
            byte[] imageData = File.ReadAllBytes(szImgPath);
            if (imageData.Length == 0) { return -1; }
            int[] intArray = new int[1];
            int intSize = Marshal.SizeOf(typeof(int));
            IntPtr pbv = Marshal.AllocHGlobal(intSize);
            // The last sizeof(int) bytes of the file are the record count.
            Marshal.Copy(imageData, imageData.Length - intSize, pbv, intSize);
            Marshal.Copy(pbv, intArray, 0, 1);
            int nWMCountPerStage = intArray[0];
            Marshal.FreeHGlobal(pbv);
            int nStageID = -1;

            // Counts outside 1 to MAXDATA, or larger than the file can hold, reject the file
            // without changing any stage.
            if (nWMCountPerStage <= 0 || nWMCountPerStage > MAXDATA) { return nStageID; }
            int WMSize = Marshal.SizeOf(typeof(WMData));
            int neededStorage = WMSize * nWMCountPerStage;
            if (neededStorage + intSize > imageData.Length) { return nStageID; }
            // For example, a 10,000-byte file holding 3 records of 944 bytes starts its records at
            // 10000 - 2832 - 4 = 7164, and the image is the first 7164 bytes.
            int posn = imageData.Length - neededStorage - intSize;
            WMData wmd = new WMData();
            for (int i = 0; i < nWMCountPerStage; i++) {
                MemCopy(ref wmd, imageData, posn);
                if (nStageID == -1) {
                    // The stage comes from the first record only. An out-of-range stage number
                    // gives -1 before anything is stored.
                    nStageID = wmd.m_nStageId - 1;
                    if (nStageID < 0 || nStageID >= MAXSTAGE) { nStageID = -1; break; }
                }
                wmDatas[nStageID][i] = wmd;
                posn += WMSize;
            }
            if (nStageID < 0) { return nStageID; }
            wmCounts[nStageID] = nWMCountPerStage;
            showInRpt[nStageID] = wmDatas[nStageID][0].m_nShowInRpt != 0;
            // The rewritten file keeps only the bytes before the records, so the stage image no
            // longer contains them.
            string jpgPath = srExchange.workFolder + "WM_Stage_" + Convert.ToString(nStageID + 1) + ".JPG";
            File.Delete(jpgPath);
            FileStream fs = File.Create(jpgPath);
            fs.Write(imageData, 0, imageData.Length - neededStorage - intSize);
            fs.Close();
            wmJPGFilePath[nStageID] = jpgPath;
            return nStageID;
        }

        /// <summary>
        /// Parses a file written by CreateJSF_File. It reads the header, the entries for each stage
        /// bit in iNumStudyImages, the record blocks after the last image, and then writes each
        /// stage's image to WM_Stage_N.JPG. It returns false at the first inconsistency.
        /// </summary>
        private bool ExtractDataFromJSF(String szImgPath) {
            byte[] jsfData = File.ReadAllBytes(szImgPath);
            if (jsfData.Length == 0) { return false; }

            int nSize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGHEADER));
            IntPtr pwbuf = Marshal.AllocHGlobal(nSize);
            int idx = 0;
            Marshal.Copy(jsfData, idx, pwbuf, nSize);
            idx += nSize;
            this.jsfHeader = (srPicomQRC.PIF_JPEGHEADER)Marshal.PtrToStructure(pwbuf, typeof(srPicomQRC.PIF_JPEGHEADER));

            // A frame count outside 1 to MAXSTAGE, or an empty stage mask, means the file holds no
            // wall-motion data.
            if ((jsfHeader.iNumFrames < 1) || (jsfHeader.iNumFrames > MAXSTAGE) || (jsfHeader.iNumStudyImages == 0)) {
                Marshal.FreeHGlobal(pwbuf);
                return false;
            }

            // Entries are stored only for stages whose bit is set, so each one read is placed at
            // its stage index in seArray.
            srPicomQRC.PIF_JPEGSEQUENCEENTRY[] seArray = new srPicomQRC.PIF_JPEGSEQUENCEENTRY[MAXSTAGE];
            int seSize = Marshal.SizeOf(typeof(srPicomQRC.PIF_JPEGSEQUENCEENTRY));
            int imgOffset = idx;
            pwbuf = Marshal.ReAllocHGlobal(pwbuf, (IntPtr)seSize);
            for (int i = 0; i < MAXSTAGE; i++) {
                if ((STAGEID[i] & jsfHeader.iNumStudyImages) != 0) {
                    Marshal.Copy(jsfData, idx, pwbuf, seSize);
                    idx += seSize;
                    seArray[i] = (srPicomQRC.PIF_JPEGSEQUENCEENTRY)Marshal.PtrToStructure(pwbuf, typeof(srPicomQRC.PIF_JPEGSEQUENCEENTRY));
                    // After the loop, imgOffset is the end of the last stage's image, which is
                    // where the record blocks begin.
                    imgOffset = (int)(seArray[i].dwOffset + seArray[i].dwObjectSize);
                }
            }

            int[] intArray = new int[1];
            int intSize = Marshal.SizeOf(typeof(int));
            int wmSignatureSize = 2048;
            pwbuf = Marshal.ReAllocHGlobal(pwbuf, (IntPtr)wmSignatureSize);

            // Every stage is cleared first, so stages absent from the mask end with no records and
            // no image.
            for (int i = 0; i < MAXSTAGE; i++) {
                wmCounts[i] = 0;
                wmJPGFilePath[i] = null;
                for (int j = 0; j < wmDatas[i].Length; j++) {
                    MemCopy(ref wmDatas[i][j], null, 0);
                }

                if ((STAGEID[i] & jsfHeader.iNumStudyImages) != 0) {
                    // At least the 64-byte signature field has to fit before the end of the file.
                    if ((imgOffset + 64) >= jsfData.Length) {
                        Marshal.FreeHGlobal(pwbuf);
                        return false;
                    }
                    Marshal.Copy(jsfData, imgOffset, pwbuf, 64);
                    imgOffset += 64;
                    // The signature field has to start with "WM_", ignoring case, or the whole
                    // file is rejected.
                    if (!Marshal.PtrToStringAnsi(pwbuf).StartsWith("WM_", StringComparison.CurrentCultureIgnoreCase)) {
                        Marshal.FreeHGlobal(pwbuf);
                        return false;
                    }

                    if ((long)imgOffset + intSize > jsfData.Length) {
                        Marshal.FreeHGlobal(pwbuf);
                        return false;
                    }
                    Marshal.Copy(jsfData, imgOffset, pwbuf, intSize);
                    imgOffset += intSize;
                    Marshal.Copy(pwbuf, intArray, 0, 1);
                    int nRecords = intArray[0];
                    // A negative count, or one above the slot count, rejects the file. Stages
                    // already parsed keep what they read.
                    if (nRecords < 0 || nRecords > wmDatas[i].Length) {
                        Marshal.FreeHGlobal(pwbuf);
                        return false;
                    }
                    wmCounts[i] = nRecords;
                    showInRpt[i] = false;
                    for (int j = 0; j < wmCounts[i]; j++) {
                        if ((long)imgOffset + Marshal.SizeOf(typeof(WMData)) > jsfData.Length) {
                            wmCounts[i] = 0;
                            Marshal.FreeHGlobal(pwbuf);
                            return false;
                        }
                        MemCopy(ref wmDatas[i][j], jsfData, imgOffset);
                        if (wmDatas[i][j].m_nJpgPath == 1) {
                            wmJPGFilePath[i] = srExchange.workFolder + "WM_Stage_" + Convert.ToString(i + 1) + ".JPG";
                        }
                        if (wmDatas[i][j].m_nShowInRpt != 0) {
                            showInRpt[i] = true;
                        }
                        // The next record starts 2048 bytes later, matching the fixed slots
                        // CreateJSF_File writes, even though only the record's own size is read.
                        imgOffset += wmSignatureSize;
                    }
                }
            }
            Marshal.FreeHGlobal(pwbuf);

            // The images follow the entries back to back in stage order, so idx starts right after
            // the entries and moves forward by each entry's size. Every stage's old JPEG is
            // deleted first.
            for (int i = 0; i < MAXSTAGE; i++) {
                String jpgPath = srExchange.workFolder + "WM_Stage_" + Convert.ToString(i + 1) + ".JPG";
                File.Delete(jpgPath);
                if ((STAGEID[i] & jsfHeader.iNumStudyImages) != 0) {
                    // we might have retrieve it from .IMG already
                    if (String.IsNullOrEmpty(wmJPGFilePath[i])) { wmJPGFilePath[i] = jpgPath; }
                    FileStream fs = File.Create(jpgPath);
                    // Each present stage's image is written from the file using the size recorded
                    // in its entry.
                    fs.Write(jsfData, idx, (int)seArray[i].dwObjectSize);
                    fs.Close();
                    idx += (int)seArray[i].dwObjectSize;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes old work files, then downloads and parses the stored data in the format chosen
        /// by qwModality. Preview text is filled in only for groups that have no free text yet.
        /// </summary>
        public bool ReadData() {
            CleanUpFiles();

            if ((srExchange.studyData.qwModality == 64ul) ||
                (srExchange.studyData.qwModality == 1024ul)) {
                String workPath = srExchange.workFolder;
                String outPath = null;
                String imgFullName = RetrieveDataFileName(FILETYPE.img);
                if (!String.IsNullOrEmpty(imgFullName)) {
                    outPath = srPicomQRC.DownloadStudyFile(this.srExchange.handlerQRC, this.srExchange.owner, this.srExchange.studyUID, this.srExchange.studyDate, imgFullName, workPath);
                }
                if (string.IsNullOrEmpty(outPath) || !File.Exists(outPath)) {
                    return false;
                }
                // The downloaded object is split into the work folder and then deleted. The loop
                // below looks for files named 001.000N.JPG, with N from 0 to 4.
                bool ok = srPicomQRC.pqr_BreakIMG(outPath, workPath, 1);
                File.Delete(outPath);

                if (ok) {
                    for (int idIdx = 0; idIdx < MAXSTAGE; idIdx++) {
                        String img = workPath + "001.000" + Convert.ToString(idIdx) + ".JPG";
                        if (File.Exists(img)) {
                            int stageId = ExtractDataFromIMG(img);
                            if (stageId >= 0) {
                                RptGroup rg = GetGroup(stageId);
                                // Groups that already hold free text keep it, so loading data does
                                // not overwrite report text already present.
                                if (rg != null && String.IsNullOrEmpty(rg.freeText)) {
                                    UpdateReportPreview(stageId);
                                }
                            }
                        }
                    }
                    // True once the split succeeded, even when no stage file yielded records.
                    return true;
                }
            } else {
                String jsfPath = null;
                String jsfFileName = this.RetrieveDataFileName(FILETYPE.jsf);
                // Only a file name containing "87008701" is downloaded, which filters out the
                // fallback name RetrieveDataFileName can return.
                if (!String.IsNullOrEmpty(jsfFileName) && jsfFileName.Contains("87008701")) {
                    jsfPath = srPicomQRC.DownloadStudyFile(this.srExchange.handlerQRC, this.srExchange.owner, this.srExchange.studyUID, this.srExchange.studyDate, jsfFileName, this.srExchange.workFolder);
                }                
                if (!String.IsNullOrEmpty(jsfPath) && File.Exists(jsfPath)) {
                    if (ExtractDataFromJSF(jsfPath)) {
                        for (int idIdx = 0; idIdx < MAXSTAGE; idIdx++) {
                            RptGroup rg = GetGroup(idIdx);
                            if (rg != null && String.IsNullOrEmpty(rg.freeText)) {
                                UpdateReportPreview(idIdx);
                            }
                        }
                    }
                    File.Delete(jsfPath);
                }
            }
            // The JSF branch reaches this line whether or not extraction succeeded, so a true
            // result only ever comes from the image-object branch.
            return false;
        }

        /// <summary>
        /// Takes over another instance's stage data. Counts are copied for every stage, but records
        /// and images are copied only where both instances have a label for that stage.
        /// </summary>
        public bool Copy(WallMotion priorWM) {
            for (int i = 0; i < MAXSTAGE; i++) {
                wmCounts[i] = priorWM.wmCounts[i];
                if ((wmCounts[i] != 0) && // assume prior wall motion display switch has been turned on
                     !(String.IsNullOrEmpty(stageLabels[i]) || String.IsNullOrEmpty(priorWM.stageLabels[i]))) {
                    // WMData is a struct, so Clone gives this instance its own copies of the
                    // records.
                    this.wmDatas[i] = priorWM.wmDatas[i].Clone() as WMData[];
                    srExchange.Assert(this.stageLabels[i].Equals(priorWM.stageLabels[i], StringComparison.CurrentCultureIgnoreCase),
                        "WallMotion stages are not identical with prior's. (WmSections entry under [General])");

                    for (int j = 0; j < wmCounts[i]; j++) {
                        if (wmDatas[i][j].m_nJpgPath == 1) {
                            this.wmJPGFilePath[i] = this.srExchange.workFolder + "WM_Stage_" + Convert.ToString(i + 1) + ".JPG";
                            File.Delete(this.wmJPGFilePath[i]);
                            // The prior image is copied to this instance's WM_Stage_N.JPG so that
                            // CleanUpFiles on either side does not remove the other's file.
                            File.Copy(priorWM.wmJPGFilePath[i], this.wmJPGFilePath[i]);
                        }
                        if (wmDatas[i][j].m_nShowInRpt != 0) {
                            showInRpt[i] = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the findings text for one stage from its first 17 record slots. An optional
        /// average-score sentence comes first. Then either a single global sentence when all 17
        /// segments share one score, or per-wall sentences from SubStatement in a fixed order of
        /// types, followed by a sentence for the remaining segments. A stage with no records gives
        /// null.
        /// </summary>
        public string BuildWMFndngFtxt(int stageID_ZeroBased) {
            string pszString = null;
            if (wmCounts[stageID_ZeroBased] == 0) { return pszString; }
            // Segment n from 1 to 17 maps to fSegments[azz[n-1], az[n-1]], with azz giving the
            // wall row and az the plane (1 basal, 2 mid, 3 apical). For example, segment 13 maps
            // to [2, 3], the apical anterior cell, and segment 17 to [7, 3], the apical cap.
            int[] az = new int[17] { 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3 };
            int[] azz = new int[17] { 1, 2, 3, 4, 5, 6, 1, 2, 3, 4, 5, 6, 2, 3, 5, 6, 7 };
            int[] atScore = new int[6];

            int OH17_HY_remark = 0;
            int OH17_HY_ss = 0;
            int OH17_HY_as = 0;
            int OH17_HY_sev = 0;

            // Every cell starts at -1, so row 0, column 0 and any cell without a segment never
            // equal a score that SubStatement looks for.
            float[,] fSegments = new float[8, 4];

            for (int i = 0; i < 8; i++) {
                for (int j = 0; j < 4; j++) {
                    fSegments[i, j] = -1;
                }
            }

            // For each segment number, the first slot whose m_szLblNmbr matches supplies the
            // score. Segments without a matching slot stay at -1.
            for (int i = 0; i < 17; i++) {
                for (int j = 0; j < 17; j++) {
                    if (!String.IsNullOrEmpty(wmDatas[stageID_ZeroBased][j].m_szLblNmbr) &&
                        (Convert.ToInt16(wmDatas[stageID_ZeroBased][j].m_szLblNmbr) == (i + 1))) {
                        fSegments[azz[i], az[i]] = wmDatas[stageID_ZeroBased][j].m_nScore;
                        // For a score of 2 in qwModality 64 or 1024, the severity is added as
                        // hundredths, so severity 3 stores 2.03. SubStatement later matches the
                        // values 2.01, 2.02 and 2.03.
                        if (wmDatas[stageID_ZeroBased][j].m_nScore == 2 &&
                            (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul)) {
                            fSegments[azz[i], az[i]] += (float)(wmDatas[stageID_ZeroBased][j].m_nSeverity) * 0.01f;
                        }
                        break;
                    }
                }
            }

            int nSegInvolved = 0;
            float sum = 0;
            int remark = 0;
            // Only slots with score text are tallied. Slots zeroed by UpdateWMData or
            // ExtractDataFromJSF have empty text and stay out. m_nScore must be 0 to 5 to index
            // atScore.
            for (int i = 0; i < 17; i++) {
                int score = wmDatas[stageID_ZeroBased][i].m_nScore;
                if (!String.IsNullOrEmpty(wmDatas[stageID_ZeroBased][i].m_szScoreTxt)) {
                    atScore[score]++;
                    if (score == 2) {
                        if ((srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul)) {
                            if (wmDatas[stageID_ZeroBased][i].m_nSeverity == 1) {
                                OH17_HY_ss++;
                            } else if (wmDatas[stageID_ZeroBased][i].m_nSeverity == 2) {
                                OH17_HY_as++;
                            } else if (wmDatas[stageID_ZeroBased][i].m_nSeverity == 3) {
                                OH17_HY_sev++;
                            }
                        }
                    }
                    remark++;
                }
                // The average uses only positive scores. For example, fifteen segments scored 1
                // and two scored 2 give 19 / 17, printed as 1.12.
                if (score > 0) {
                    sum = sum + score;
                    nSegInvolved++;
                }
            }
            String wmScore = null;
            // The score sentence appears only when srExchange.showWallMotionScore is set and at
            // least one segment has a positive score.
            if (this.srExchange.showWallMotionScore) {
                if (sum > 0) {
                    wmScore = String.Format("Total wall motion score is {0:F2}. ", sum / nSegInvolved);
                    pszString = wmScore;
                } else {
                    pszString = String.Empty;
                }
            } else { pszString = String.Empty; }

            // With no segment text at all, a fixed sentence is returned.
            if (remark == 0) {
                pszString += "Regional WMA were not commented/marked. ";
                return pszString;
            }
            // A tally above 16 means all 17 segments share that score, which produces a single
            // global sentence and returns at once.
            if (atScore[0] > 16) {
                // Not visualized
                pszString += "Regional WMA could not be assessed due to poor endocardial border definition. ";
                return pszString;
            }
            if (atScore[1] > 16) {
                // Normal
                pszString += "There are no regional wall motion abnormalities. ";
                return pszString;
            }
            // hy is always set by this chain, so this branch always returns.
            if (atScore[2] > 16) {
                // Hypokinesis
                String hy = String.Empty;
                if (OH17_HY_ss > 16) {
                    hy = "mild hypokinesis";
                } else if (OH17_HY_as > 16) {
                    hy = "moderate hypokinesis";
                } else if (OH17_HY_sev > 16) {
                    hy = "severe hypokinesis";
                } else {
                    hy = "hypokinesis";
                }
                if (!String.IsNullOrEmpty(hy)) {
                    pszString += "There is global left ventricular " + hy + ". ";
                    return pszString;
                }
            } else if (atScore[3] > 16) {
                // Akinesis
                pszString += "There is global left ventricular akinesis. ";
                return pszString;
            } else if (atScore[4] > 16) {
                // Dyskinesis/Dyssynchrony
                pszString += "There is global left ventricular diskinesis. ";
                return pszString;
            } else if (atScore[5] > 16) {
                // Aneurysm
                pszString += "There is global left ventricular aneurysm. ";
                return pszString;
            }

            // Otherwise there is segmental wall motion abnormalities
            int max = 0;
            int maxcount = 0;
            for (int i = 0; i < 6; i++) {
                if (max < atScore[i]) {
                    max = atScore[i];
                    maxcount = i;
                }
            }

            // Only when hypokinesis is the most frequent score and all 17 segments have text does
            // the severity held by strictly more segments than each of the other two become the
            // dominant one. Ties leave it at 0.
            byte OH17_ss_as_sev = 0;
            if ((maxcount == 2) && (remark == 17)) {
                if (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul) {
                    if ((OH17_HY_ss > OH17_HY_as) && (OH17_HY_ss > OH17_HY_sev)) {
                        OH17_ss_as_sev = 1;
                    } else {
                        if ((OH17_HY_as > OH17_HY_ss) && (OH17_HY_as > OH17_HY_sev)) {
                            OH17_ss_as_sev = 2;
                        } else {
                            if ((OH17_HY_sev > OH17_HY_ss) && (OH17_HY_sev > OH17_HY_as)) {
                                OH17_ss_as_sev = 3;
                            }
                        }
                    }
                }
            }
            // Indexed by score, so pszType[m_nScore] names the type.
            String[] pszType = { "not visible", "normal", "hypokinesis", "akinesis", "dyskinesis", "aneurysm" };
            List<String> csaStmnts = new List<String>();

            // Walks the types from aneurysm down to not visible. For hypokinesis in qwModality 64
            // or 1024, each non-dominant severity gets its own SubStatement call. The i++ repeats
            // index 2 for the next severity. For example, with moderate and mild counts both
            // non-zero, the first pass handles moderate and zeroes it, and the repeated pass
            // handles mild.
            for (int i = 5; i >= 0; i--) { //aneurysm, dyskinesis, akinesis, hypokinesis, normal
                if (atScore[i] > 0) {
                    if (i == 2 && (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul)) {
                        String hypo;
                        if ((OH17_HY_sev != 0) && (OH17_ss_as_sev != 3)) {
                            hypo = "severe " + pszType[i];
                            SubStatement(fSegments, (float)(2.03), hypo, pszString, csaStmnts);
                            OH17_HY_sev = 0;
                            i++;
                        } else if ((OH17_HY_as != 0) && (OH17_ss_as_sev != 2)) {
                            hypo = "moderate " + pszType[i];
                            SubStatement(fSegments, (float)(2.02), hypo, pszString, csaStmnts);
                            OH17_HY_as = 0;
                            i++;
                        } else if ((OH17_HY_ss != 0) && (OH17_ss_as_sev != 1)) {
                            hypo = "mild " + pszType[i];
                            SubStatement(fSegments, (float)(2.01), hypo, pszString, csaStmnts);
                            OH17_HY_ss = 0;
                        }
                    } else {
                        // When all 17 segments have text, the most frequent type is left out here
                        // because the closing "remaining segments" sentence covers it.
                        if (!((maxcount == i) && (remark >= 17))) {
                            SubStatement(fSegments, (float)(i), pszType[i], pszString, csaStmnts);
                        }
                    }
                }
            }
            // SubStatement changes its own copy of pszString only, since strings are passed by
            // value, so its output is collected from csaStmnts. These loops join the sentences
            // grouped by the keyword they contain, from aneurysm to not visualized.
            String Comments = "";
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("aneurysm")) { Comments += csaStmnts[i]; }
            }
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("dyskinesis")) { Comments += csaStmnts[i]; }
            }
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("akinesis")) { Comments += csaStmnts[i]; }
            }
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("hypokinesis")) { Comments += csaStmnts[i]; }
            }
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("normal")) { Comments += csaStmnts[i]; }
            }
            for (int i = 0; i < csaStmnts.Count(); i++) {
                if (csaStmnts[i].Contains("not visualized")) { Comments += csaStmnts[i]; }
            }

            // The text is rebuilt from the score sentence alone. wmScore is null when the score is
            // hidden, and concatenating onto a null string in C# yields just the appended text.
            pszString = wmScore;
            pszString += Comments;
            // The closing sentence names the most frequent type for all segments not already
            // described. It appears only when all 17 segments have text.
            if (remark == 17) {
                if (maxcount == 1) {
                    pszString += "The remaining left ventricular segments demonstrate normal wall motion. ";
                } else {
                    // Score 0 uses its plain label, without "demonstrate".
                    if (pszType[maxcount] == "not visible") {
                        pszString += String.Format("The remaining left ventricular segments {0}. ", pszType[maxcount]);
                    } else {
                        String hypo = pszType[maxcount];
                        if (maxcount == 2) {
                            if (srExchange.studyData.qwModality == 64ul || srExchange.studyData.qwModality == 1024ul) {
                                if (OH17_ss_as_sev == 1) {
                                    hypo = "mild " + pszType[maxcount];
                                } else if (OH17_ss_as_sev == 2) {
                                    hypo = "moderate " + pszType[maxcount];
                                } else if (OH17_ss_as_sev == 3) {
                                    hypo = "severe " + pszType[maxcount];
                                }
                            }
                        }
                        pszString += String.Format("The remaining left ventricular segments demonstrate {0}. ", hypo);
                    }
                }
            }
            return pszString;
        }

        /// <summary>
        /// Returns the wall name for row idx. In the apical plane (section 3), rows 3 and 4 become
        /// "lateral" and row 6 becomes "septal", so szWalls(6, 3) is "septal".
        /// </summary>
        private String szWalls(int idx, int section = 0) {
            String index = String.Empty;
            String[] sPicomSegments = {
                String.Empty, // 0
                "anteroseptal", // 1
                "anterior", // 2
                "anterolateral", // 3
                "inferolateral", // 4
                "inferior", // 5
                "inferoseptal", // 6
                "apical cap" // 7
            };

            index = sPicomSegments[idx];

            if (section == 3) {
                // some anterior lateral wall
                if ((idx == 3) || (idx == 4)) {
                    index = "lateral";
                } else if (idx == 6) {
                    index = "septal";
                }
            }

            return index;
        }
        /// <summary>
        /// "wall" for a count of one, "walls" for more.
        /// </summary>
        private String pszWalls(int count) {
            String pszString = "wall";
            if (count > 1) {
                pszString += "s";
            }
            return pszString;
        }

        // Takes the piSegments input array (which has initial values for WMA of
        // normal, hypokinesis, akinesis, etc.
        //
        // iType is the WMA type to summarize (1,2,3,...)
        // pszType is such as hypokinesis, akinesis, normal, etc.
        // pszString is the text summary of all WMA presumably from previous call
        // csaStatements - a list of WMA found
        // csaStatements[0] is typically the remark of aneurysm...
        private bool SubStatement(float[,] Segments, float iType, string pszType, string pszString, List<string> csaStmnts) {
            // Describes every cell equal to iType in the largest groups first: whole planes, then
            // whole or two-zone walls, then several walls in one plane, then single cells. Each
            // described cell has 100 added so later passes no longer match it. Segments is the
            // caller's array, so these marks stay in it afterwards.
            int[] basalMidApical = new int[4] { 0, 0, 0, 0 };

            const int pbZones = 4;

            // Counts matching cells per plane column across all rows. Rows 1 to 6 have basal and
            // mid cells, and rows 2, 3, 5, 6 and 7 have apical ones.
            for (int i = 0; i < 8; i++) {
                for (int j = 0; j < pbZones; j++) {
                    if (Segments[i, j] == iType) { basalMidApical[j]++; }
                }
            }

            string pszFirst = null;
            string pszWall = null;
            int count = 0;
            int iCount = 0;

            // All six basal cells matching gives, for example, "There is akinesis of the entire
            // basal wall." When mid matches as well, the result is "basal to mid walls".
            if (basalMidApical[1] == 6) {
                pszWall = pszWall + "basal ";
                for (int i = 1; i < 7; i++) {
                    if (Segments[i, 1] == iType) { Segments[i, 1] = iType + 100; }
                }
                count++;
                iCount = iCount + 6;
            }
            if (basalMidApical[2] == 6) {
                if (count > 0) { pszWall += "to "; }
                pszWall += "mid ";

                for (int i = 1; i < 7; i++) {
                    if (Segments[i, 2] == iType) { Segments[i, 2] = iType + 100; }
                }
                count++;
                iCount = iCount + 6;
            }
            // The apical plane has only five cells, in rows 2, 3, 5, 6 and 7, so more than 4 means
            // all of them.
            if (basalMidApical[3] > 4) {
                if (count > 0) { pszWall += "to "; }
                pszWall = pszWall + "apical ";
                for (int i = 1; i < 7; i++) {
                    if (Segments[i, 3] == iType) { Segments[i, 3] = iType + 100; iCount++; }
                }
                count++;
            }
            // Scores 1 and 0 use their own wording, and every other type uses "There is <type> of
            // the entire ...".
            if (count > 0) {
                if (iType == 1) {
                    pszFirst = String.Format("The entire {0}{1} demonstrate normal motion. ", pszWall, pszWalls(count));
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire {0}{1} is not visualized. ", pszWall, pszWalls(count));
                } else {
                    pszFirst = String.Format("There is {0} of the entire {1}{2}. ", pszType, pszWall, pszWalls(count));
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
            }

            // Counted after the plane pass, so cells already marked no longer add to a wall's
            // total. atCount[i, 0] holds how many of row i's zones still match, and columns 1 to 3
            // flag which ones.
            int[,] atCount = new int[8, pbZones];  // 8  segments with apical cap and 3 planes per wall
            for (int i = 0; i < 8; i++) {
                atCount[i, 0] = atCount[i, 1] = atCount[i, 2] = atCount[i, 3] = 0;
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[i, j] == iType) {
                        atCount[i, 0]++;
                        atCount[i,j] = 1;
                    }
                }
            }
            // The anteroseptal wall has only basal and mid cells, so 2 matching zones means the
            // entire wall.
            if (atCount[1, 0] == 2) {  //anteroseptal
                if (iType == 1) {
                    pszFirst = String.Format("The basal to mid anteroseptal wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The basal to mid anteroseptal wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the basal to mid anteroseptal wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[1, j] == iType) {
                        Segments[1, j] = iType + 100;
                    }
                }
                iCount = iCount + 2;
            }
            // All three zones of the anterior wall match, so the sentence calls it the entire
            // wall.
            if (atCount[2, 0] == 3) {//anterior
                if (iType == 1) {
                    pszFirst = String.Format("The entire anterior wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire anterior wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the entire anterior wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[2, j] == iType) {
                        Segments[2, j] = iType + 100;
                    }
                }
                iCount = iCount + 3;
            }
            // Two of the three anterior zones, for every type except normal. For example, basal
            // and apical akinesis gives "There is akinesis of the basal to apical anterior wall."
            if ((atCount[2, 0] == 2) && (iType != 1)) {
                string pszWallZone = null;
                bool foundZone = false;
                if (atCount[2, 1] != 0) {
                    pszWallZone = "basal";
                    foundZone = true;
                }
                if (atCount[2, 2] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "mid";
                    foundZone = true;
                }
                if (atCount[2, 3] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "apical";
                    foundZone = true;
                }
                if (iType != 0) {
                    pszFirst = String.Format("There is {0} of the {1} anterior wall. ", pszType, pszWallZone);
                } else {
                    pszFirst = String.Format("The {0} anterior wall is not visualized. ", pszWallZone);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[2, j] == iType) {
                        Segments[2, j] = iType + 100;
                    }
                }
                iCount = iCount + 2;
            }
            // All three zones of the anterolateral wall match.
            if (atCount[3, 0] == 3) {
                if (iType == 1) {
                    pszFirst = String.Format("The entire anterolateral wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire anterolateral wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the entire anterolateral wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[3, j] == iType) {
                        Segments[3, j] = iType + 100;
                    }
                }
                iCount = iCount + 3;
            }
            // Two of the three anterolateral zones, worded the same way as the anterior case, with
            // the row's full wall name.
            if ((atCount[3, 0] == 2) && (iType != 1)) {
                string pszWallZone = null;
                String pszWmLbl = szWalls(3, 0);
                bool foundZone = false;
                if (atCount[3, 1] != 0) {
                    pszWallZone = "basal";
                    foundZone = true;
                }
                if (atCount[3, 2] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "mid";
                    foundZone = true;
                }
                if (atCount[3, 3] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "apical";
                    foundZone = true;
                }
                if (iType != 0) {
                    pszFirst = String.Format("There is {0} of the {1} {2} wall. ", pszType, pszWallZone, pszWmLbl);
                } else {
                    pszFirst = String.Format("The {0} {1} wall is not visualized. ", pszWallZone, pszWmLbl);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[3, j] == iType) {
                        Segments[3, j] = iType + 100;
                    }
                }
                iCount = iCount + 2;
            }
            // The inferolateral wall has only basal and mid cells, so 2 matching zones means the
            // entire wall.
            if (atCount[4, 0] == 2) {
                if (iType == 1) {
                    pszFirst = String.Format("The entire inferolateral wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire inferolateral wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the entire inferolateral wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[4, j] == iType) {
                        Segments[4, j] = iType + 100;
                    }
                }
                iCount = iCount + 3;
            }
            // All three zones of the inferior wall match.
            if (atCount[5, 0] == 3) {
                if (iType == 1) {
                    pszFirst = String.Format("The entire inferior wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire inferior wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the entire inferior wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[5, j] == iType) {
                        Segments[5, j] = iType + 100;
                    }
                }
                iCount = iCount + 3;
            }
            // Two of the three inferior zones, except for normal.
            if ((atCount[5, 0] == 2) && (iType != 1)) {
                string pszWallZone = null;
                bool foundZone = false;
                if (atCount[5, 1] != 0) {
                    pszWallZone = "basal";
                    foundZone = true;
                }
                if (atCount[5, 2] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "mid";
                    foundZone = true;
                }
                if (atCount[5, 3] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "apical";
                    foundZone = true;
                }
                if (iType != 0) {
                    pszFirst = String.Format("There is {0} of the {1} inferior wall. ", pszType, pszWallZone);
                } else {
                    pszFirst = String.Format("The {0} inferior wall is not visualized. ", pszWallZone);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[5, j] == iType) {
                        Segments[5, j] = iType + 100;
                    }
                }
                iCount = iCount + 2;
            }
            // All three zones of the inferoseptal wall match.
            if (atCount[6, 0] == 3) {
                if (iType == 1) {
                    pszFirst = String.Format("The entire inferoseptal wall demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The entire inferoseptal wall is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the entire inferoseptal wall. ", pszType);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[6, j] == iType) {
                        Segments[6, j] = iType + 100;
                    }
                }
                iCount = iCount + 3;
            }
            // Two of the three inferoseptal zones, except for normal.
            if ((atCount[6, 0] == 2) && (iType != 1)) {
                string pszWallZone = null;
                String pszWmLbl = szWalls(6, 0);
                bool foundZone = false;
                if (atCount[6, 1] != 0) {
                    pszWallZone = "basal";
                    foundZone = true;
                }
                if (atCount[6, 2] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "mid";
                    foundZone = true;
                }
                if (atCount[6, 3] != 0) {
                    if (foundZone) { pszWallZone += " to "; }
                    pszWallZone += "apical";
                    foundZone = true;
                }
                if (iType != 0) {
                    pszFirst = String.Format("There is {0} of the {1} {2} wall. ", pszType, pszWallZone, pszWmLbl);
                } else {
                    pszFirst = String.Format("The {0} {1} wall is not visualized. ", pszWallZone, pszWmLbl);
                }
                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[6, j] == iType) {
                        Segments[6, j] = iType + 100;
                    }
                }
                iCount = iCount + 2;
            }
            // The apical cap has a single apical cell, so one match covers it.
            if (atCount[7, 0] == 1) {
                if (iType == 1) {
                    pszFirst = String.Format("The apical cap demonstrates normal motion. ");
                } else if (iType == 0) {
                    pszFirst = String.Format("The apical cap is not visualized. ");
                } else {
                    pszFirst = String.Format("There is {0} of the apical cap. ", pszType);
                }

                pszString = pszString + pszFirst;
                csaStmnts.Add(pszFirst);
                for (int j = 1; j < pbZones; j++) {
                    if (Segments[7, j] == iType) {
                        Segments[7, j] = iType + 100;
                    }
                }
                iCount++;
            }
            // Cells still unmarked are grouped by plane. Any plane with at least two matching
            // walls gets one sentence listing them.
            count = 0;
            pszWall = "";
            int[] nplanes = new int[pbZones] { 0, 0, 0, 0 };
            String[] pszPlanes = { "", "basal", "mid", "apical" };
            for (int m = 1; m < 8; m++) {
                if (Segments[m, 1] == iType) { nplanes[1]++; }
                if (Segments[m, 2] == iType) { nplanes[2]++; }
                if (Segments[m, 3] == iType) { nplanes[3]++; }
            }

            for (int k = 1; k < pbZones; k++) {
                pszFirst = null;
                // For example, akinesis left in basal rows 2 and 5 gives "There is akinesis of the
                // basal anterior to basal inferior wall."
                if (nplanes[k] >= 2) {
                    int num = 0;
                    for (int m = 1; m < 8; m++) {
                        if (Segments[m, k] == iType) {
                            if (num != 0) {
                                pszFirst += " to " + pszPlanes[k] + " ";
                            }
                            pszFirst += szWalls(m, k);
                            num++;
                            Segments[m, k] = iType + 100;
                            iCount++;
                        }
                    }
                    String pszStmnt;
                    if (iType == 1) {
                        pszStmnt = String.Format("The {0} {1} wall demonstrates normal motion. ", pszPlanes[k], pszFirst);
                    } else if (iType == 0) {
                        pszStmnt = String.Format("The {0} {1} wall is not visualized. ", pszPlanes[k], pszFirst);
                    } else {
                        pszStmnt = String.Format("There is {0} of the {1} {2} wall. ", pszType, pszPlanes[k], pszFirst);
                    }
                    pszString = pszString + pszStmnt;
                    csaStmnts.Add(pszStmnt);
                }
            }

            // Each cell still matching is described on its own, for example "There is akinesis of
            // the mid anterior wall."
            for (int m = 1; m < 8; m++) {
                for (int k = 1; k < pbZones; k++) {
                    if (Segments[m, k] == iType) {
                        if (iType == 1) {
                            pszFirst = String.Format("The {0} {1} wall demonstrates normal motion. ", pszPlanes[k], szWalls(m, k));
                        } else if (iType == 0) {
                            pszFirst = String.Format("The {0} {1} wall is not visualized. ", pszPlanes[k], szWalls(m, k));
                        } else {
                            pszFirst = String.Format("There is {0} of the {1} {2} wall. ", pszType, pszPlanes[k], szWalls(m, k));
                        }
                        pszString = pszString + pszFirst;
                        csaStmnts.Add(pszFirst);
                        Segments[m, k] = iType + 100;
                        iCount++;
                    }
                }
            }

            // True when any sentence was produced for this type.
            return iCount != 0;
        }
    }
}
