/*
 * Builds a table of the stored objects of one study. It asks the native study store for the file
 * list of one owner, study UID and date, then reads each object's header and the entries that
 * follow it out of unmanaged memory. The four-argument constructor does all the work once: it
 * builds a five-column, all-string schema, fills a table through GetSeriesTable and wraps that
 * table in an unfiltered, unsorted DataView. GetSeriesTable sizes a set of parallel arrays with
 * CountEntries, fills them one row at a time in a branch per object type, then turns them into
 * DataRows and frees the native list. While it reads attachment entries it also records in JPEGObj
 * which extensions share each file root, and uses that map to drop repeated XML rows.
 */
using System;
using System.Collections.Generic;
using SyroTec.Common;
using System.Runtime.InteropServices;
using System.Data;
using Common = SyroTec.Common;
using Utils = SyroTec.Utils;
using Settings = SyroTec.Settings;
using ExternFunctions = SyroTec.Utils.JalmetixQRC.ExternFunctions;
using Structs = SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Holds the object list of one study; all state is set by the four-argument constructor and is
    /// not refreshed afterwards.
    /// </summary>
    public class StudySeries
    {
        /// <summary>
        /// Owner, UID and dateint are passed unchanged to pqr_ListStudyFiles to choose which study
        /// is listed.
        /// </summary>
        private string m_Owner = "";
        private string m_UID = "";
        private string m_StudyKey = "";
        /// <summary>
        /// Empty template with the columns named in cols; GetSeriesTable clones it so every table
        /// starts with these columns and no rows.
        /// </summary>
        private DataTable m_schema = null;
        private DataView m_dv = null;
        /// <summary>
        /// Column names of every row; GetTableSchema makes each one a string column, and
        /// GetSeriesTable writes all five for each row it adds.
        /// </summary>
        private string[] cols =
        {
            "ObjectType",
            "filedesc",
            "filename",
            "fileExtension",
            "time"
        };
        /// <summary>
        /// Maps a file root (the name before its first dot) to its uppercase extensions joined by
        /// '|'; filled only while reading ADDITION_OBJECT entries and never cleared.
        /// </summary>
        Dictionary<string, string> m_JPEGObj = new Dictionary<string, string>();
        private int m_dateint = 0;
        /// <summary>
        /// Says how many series are in the study
        /// </summary>
        public int TotalSeries
        {
            // Counts the rows of the underlying table rather than of the view, so a RowFilter a
            // caller sets on SeriesDV does not change this number; m_dv is only assigned by the
            // four-argument constructor.
            get { return m_dv.Table.Rows.Count;}
        }
        /// <summary>
        /// The view built by the constructor; stays null after the parameterless constructor.
        /// </summary>
        public DataView SeriesDV
        {
            get { return m_dv; }
        }
        /// <summary>
        /// Gets the JPEG Object Key Value Pair.  That is containted with XML. 
        /// This is used to get XML and pdf/JPG in once pass.  
        /// Key value pair indicates how many extention types for 
        /// Index will be will be the ObjectFile Name
        /// XML|JPG|PDF JPEG = Object ID Key, XML JPG PDF is file extention splitted by '|'
        /// 902003.090.14:16:05.611|XML|JPG|PDF
        /// </summary>
        public Dictionary<string, string> JPEGObj
        {
            get { return m_JPEGObj; }
        }
        /// <summary>
        /// Sets no study and builds no schema, table or view.
        /// </summary>
        public StudySeries()
        {

        }
        /// <summary>
        /// Order matters: GetTableSchema must run before GetSeriesTable, which clones m_schema, and
        /// GetSeriesTable fills m_JPEGObj as a side effect, so JPEGObj is complete when the
        /// constructor returns.
        /// </summary>
        public StudySeries(string Owner, string UID, int dateint, string StudyKey)
        {
            m_Owner = Owner;
            m_UID = UID;
            m_dateint = dateint; 
            m_StudyKey = StudyKey;
            GetTableSchema();
            // An empty filter and sort with CurrentRows show every row in the order it was added.
            m_dv = new DataView(GetSeriesTable(), "", "", DataViewRowState.CurrentRows);
        }
        private void GetTableSchema()
        {
            m_schema = new DataTable();
            foreach (string cname in cols)
            {
                m_schema.Columns.Add(cname, typeof(string));
            }
        }
        /// <summary>
        /// Returns the most rows GetSeriesTable can write: each object counts as its dwNumEntries
        /// but at least one, because single-entry types write a row even when the count is zero.
        /// For three objects with 0, 1 and 4 entries the result is 1 + 1 + 4 = 6.
        /// </summary>
        private static int CountEntries(IntPtr ptr_files, int number_of_files)
        {
            IntPtr[] ptr = new IntPtr[number_of_files];
            // ptr_files points at a native array of number_of_files pointers, one per object
            // header.
            Marshal.Copy(ptr_files, ptr, 0, number_of_files);
            long total = 0;
            foreach (IntPtr p in ptr)
            {
                Structs.calvavexPIF_OBJECTHEADER hdr = (Structs.calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(p, typeof(Structs.calvavexPIF_OBJECTHEADER));
                // Summed as long so large entry counts are added up in 64 bits before the final
                // cast to int.
                total += Math.Max(1L, (long)hdr.dwNumEntries);
            }
            return (int)total;
        }
        /// <summary>
        /// Returns an empty table with the schema columns when the handle check fails or no files
        /// are listed; otherwise one row per written entry, in the order the native list gives the
        /// objects and their entries.
        /// </summary>
        private DataTable GetSeriesTable()
        {
            DataTable series_table = m_schema.Clone();

            int number_of_files = 0;

            // With an invalid handle the list is neither requested nor freed.
            if (!Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
            {
                return series_table;
            }
            // number_of_files is set by the call through ref; the returned block is released by
            // pqr_FreeStudyList at the end of this method.
            IntPtr ptr_files = ExternFunctions.pqr_ListStudyFiles(Settings.settings.Hhandle.GetHandle, m_Owner, m_UID, m_dateint, ref number_of_files);
            // With zero files no arrays are built and the table stays empty, but the list is still
            // freed below.
            if (number_of_files > 0)
            {
                IntPtr[] ptr;

                bool isSigned = false;

                string filename = "";
                string seriesuid = "";
                string ext = "";

                // These arrays are filled in step by fileslength, so index k in each one describes
                // the same row. The capacity covers every object and entry of the study.
                int capacity = CountEntries(ptr_files, number_of_files);
                string[] fnames = new string[capacity];
                string[] descs = new string[capacity];
                string[] exts = new string[capacity];
                string[] objtypes = new string[capacity];
                string[] dates = new string[capacity];
                // Text put before the 1-based entry number in the descriptions of multi-entry
                // objects.
                string seqText = "Sequence #";
                // Number of rows written so far; each branch increments it first and then writes
                // at index fileslength - 1.
                int fileslength = 0;

                ptr = new IntPtr[number_of_files];

                // The same pointer array CountEntries read; each element addresses one header
                // directly followed by its entries.
                Marshal.Copy(ptr_files, ptr, 0, number_of_files);
                for (int i = 0; i < number_of_files; i++)
                {
                    IntPtr pFileInfo = ptr[i];

                    Structs.calvavexPIF_OBJECTHEADER sgHdr = new Structs.calvavexPIF_OBJECTHEADER();
                    // The header is copied into a buffer of its marshalled size and freed right
                    // after PtrToStructure, so only the managed struct is kept.
                    IntPtr memory_hdr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)));
                    ExternFunctions.CopyMemory(memory_hdr, pFileInfo, Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)));
                    sgHdr = (Structs.calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(memory_hdr, typeof(Structs.calvavexPIF_OBJECTHEADER));
                    Marshal.FreeHGlobal(memory_hdr);
                    // Signed file have both timestamp and account
                    if ((!string.IsNullOrEmpty(sgHdr.szSignedAccountID)) && (!string.IsNullOrEmpty(sgHdr.szSignedTimeStamp)))
                    {
                        isSigned = true;
                    }
                    else
                    {
                        // Reset for each object so that one signed object does not mark the ones
                        // after it; the flag is passed to GetFileExtensionFromName.
                        isSigned = false;
                    }
                    filename = "";
                    // A blank or whitespace-only description becomes "<No Description>"; the
                    // trimmed text is passed through ConvertToUnicode and shared by every row of
                    // this object.
                    string filedesc = Common.Functions.ConvertToUnicode(sgHdr.szDescription.Trim() == "" ? "<No Description>" : sgHdr.szDescription.Trim());

                    uint objtype = sgHdr.dwObjectType;

                    //get /break series ids and set it to series_id
                    seriesuid = sgHdr.szSeriesInstanceUID.Split('\0')[0];   //series id

                    // Each case reads the entries after the header: SIMPLE, PICTURE, VIDEO and
                    // ENC_STUDY read only the first entry, the others loop over dwNumEntries. Type
                    // values not listed fall to default and add no rows.
                    switch ((Common.Constant.enmPIC_OBJECT_TYPE)objtype)
                    {
                        case Common.Constant.enmPIC_OBJECT_TYPE.SIMPLE_OBJECT:
                            Structs.calvavexPIF_OBJECTENTRY sgEntryS = new Structs.calvavexPIF_OBJECTENTRY();
                            int entrySizeS = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                            IntPtr memoryEntryS = Marshal.AllocHGlobal(entrySizeS);
                            // The first entry starts right after the header in the native block.
                            ExternFunctions.CopyMemory(memoryEntryS, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER))), entrySizeS);
                            sgEntryS = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryS, typeof(Structs.calvavexPIF_OBJECTENTRY));
                            Marshal.FreeHGlobal(memoryEntryS);

                            // Fixed-length native strings are cut at the first NUL, so
                            // "img.jpg\0\0" gives "img.jpg".
                            filename = sgEntryS.szFileName.Split('\0')[0];

                            // An entry with no name gets a placeholder name and extension chosen
                            // per type; here it is "No Image File" with IMG.
                            if (filename == "")
                            {
                                filename = "No Image File";
                                ext = "IMG";
                            }
                            else
                            {
                                ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                            }

                            // The stored filename joins object ID, numeric object type, file name
                            // and series UID with '|'; object "A1" of type 1 with file "x.jpg" in
                            // series "S" gives "A1|1|x.jpg|S".
                            filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;

                            System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTimeS = sgEntryS.ftLastWriteTime;
                            // dwLowDateTime is a signed int in ComTypes.FILETIME; the cast to uint
                            // keeps a low part of -1 as 4294967295 instead of subtracting one from
                            // the combined 64-bit value.
                            DateTime fileToDateTimeS = DateTime.FromFileTime((((Int64)lastWriteTimeS.dwHighDateTime) << 32) + (uint)lastWriteTimeS.dwLowDateTime);
                            string myTimeFormattedS = fileToDateTimeS.ToString("yyyy-MM-dd HH:mm:ss.fff");

                            fileslength = fileslength + 1;
                            descs[fileslength - 1] = filedesc;
                            objtypes[fileslength - 1] = objtype.ToString();
                            fnames[fileslength - 1] = filename;
                            exts[fileslength - 1] = ext;
                            dates[fileslength - 1] = myTimeFormattedS;

                            break;
                        case Common.Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT:

                            // Each entry is one attachment of the same object and may become one
                            // row.
                            for (int cnt = 0; cnt < (long)sgHdr.dwNumEntries; cnt++)
                            {
                                filename = "";
                                Structs.calvavexPIF_OBJECTENTRY sgEntryA = new Structs.calvavexPIF_OBJECTENTRY();
                                int entrySizeA = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                                IntPtr memoryEntryA = Marshal.AllocHGlobal(entrySizeA);
                                // Entry cnt lies at the header size plus cnt entry sizes; with a
                                // header of H bytes and entries of E bytes, entry 2 is read from
                                // pFileInfo + H + 2E.
                                ExternFunctions.CopyMemory(memoryEntryA, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + (entrySizeA * cnt)), entrySizeA);
                                sgEntryA = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryA, typeof(Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(memoryEntryA);

                                filename = sgEntryA.szFileName.Split('\0')[0];

                                // This placeholder carries a .JPG suffix, so the root and
                                // extension split below gives "NoImageFile" and "JPG"; every empty
                                // entry therefore shares that one root.
                                if (filename == "")
                                {
                                    filename = "NoImageFile.JPG";
                                    ext = "JPG";
                                }
                                else
                                {
                                    ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                                }

                                //JPEG Extension key should hold the extensions that belong to it.
                                string _fiRoot = "";
                                bool isDuplicate = false;
                                // Splits at the first dot, so "scan.v2.xml" gives root "scan" and
                                // extension "V2.XML"; a name with no dot uses the whole name as
                                // root and an empty extension.
                                int dotIndex = filename.IndexOf(".");
                                _fiRoot = dotIndex >= 0 ? filename.Substring(0, dotIndex) : filename;
                                // This raw suffix drives JPEGObj and the INI and XML checks, while
                                // the row's fileExtension column gets ext from
                                // GetFileExtensionFromName.
                                string _extension = dotIndex >= 0 ? filename.Substring(dotIndex + 1).ToUpper() : string.Empty;
                                // PDF entries are left out of JPEGObj and never count as
                                // duplicates; every other extension, INI included, is recorded
                                // under its root.
                                if (_extension.ToLower() != "pdf")
                                {
                                    if (m_JPEGObj.ContainsKey(_fiRoot))
                                    {
                                        // A root already seen marks this entry as a duplicate and
                                        // appends its extension: after "A.XML" and then "A.JPG",
                                        // the value for "A" is "XML|JPG".
                                        isDuplicate = true;
                                        var combinedExtensions = m_JPEGObj[_fiRoot];
                                        combinedExtensions = combinedExtensions + "|" + _extension;
                                        m_JPEGObj[_fiRoot] = combinedExtensions;
                                    }
                                    else
                                    {
                                        m_JPEGObj.Add(_fiRoot, _extension);
                                    }
                                }

                                //Attachment Folder is an overhead not being used at the moment, so we want to remove it as we pass the value to Datatable
                                if (!_extension.Equals("INI"))
                                {
                                    //Duplicate XML entries are not written to the datatable
                                    if (!isDuplicate || !_extension.Equals("XML"))
                                    {
                                        // Reached for every non-INI entry except an XML whose root
                                        // came earlier. For "A.JPG" then "A.XML" both go into
                                        // JPEGObj but only the JPG row is written; for "A.XML"
                                        // then "A.JPG" both rows are written; "A.INI" then "A.XML"
                                        // also drops the XML, because the INI entry registered the
                                        // root.
                                        fileslength = fileslength + 1;
                                        filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                                        DateTime fileToDateTime = DateTime.Now;
                                        System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime = sgEntryA.ftLastWriteTime;
                                        Int64 fileToDateInt = (((Int64)lastWriteTime.dwHighDateTime) << 32) + (uint)lastWriteTime.dwLowDateTime;
                                        string myTimeFormatted = "";
                                        // DateTime.FromFileTime throws ArgumentOutOfRangeException
                                        // for values outside its range; in this branch such a time
                                        // is replaced by the current local time and the row is
                                        // still written.
                                        try
                                        {
                                            fileToDateTime = DateTime.FromFileTime(fileToDateInt);
                                            myTimeFormatted = fileToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                        }
                                        catch
                                        {
                                            DateTime now = DateTime.Now;
                                            myTimeFormatted = now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                        }

                                        descs[fileslength - 1] = filedesc;
                                        objtypes[fileslength - 1] = objtype.ToString();
                                        fnames[fileslength - 1] = filename;
                                        exts[fileslength - 1] = ext;
                                        dates[fileslength - 1] = myTimeFormatted;
                                    }
                                }
                            }
                            break;
                        // MPAGE, FIGURE, ANNOTATION and INET read their entries the same way as
                        // ADDITION, but they write every entry without the JPEGObj checks and
                        // differ only in their placeholder extension.
                        case Common.Constant.enmPIC_OBJECT_TYPE.MPAGE_OBJECT:
                            for (int cnt = 0; cnt < (long)sgHdr.dwNumEntries; cnt++)
                            {
                                filename = "";
                                Structs.calvavexPIF_OBJECTENTRY sgEntryA = new Structs.calvavexPIF_OBJECTENTRY();
                                int entrySizeA = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                                IntPtr memoryEntryA = Marshal.AllocHGlobal(entrySizeA);
                                ExternFunctions.CopyMemory(memoryEntryA, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + (entrySizeA * cnt)), entrySizeA);
                                sgEntryA = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryA, typeof(Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(memoryEntryA);

                                filename = sgEntryA.szFileName.Split('\0')[0];
                                if (filename == "")
                                {
                                    filename = "No File Name";
                                    ext = "JPG";
                                }
                                else
                                {
                                    ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                                }

                                fileslength = fileslength + 1;
                                filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                                System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime = sgEntryA.ftLastWriteTime;
                                DateTime fileToDateTime = DateTime.FromFileTime((((Int64)lastWriteTime.dwHighDateTime) << 32) + (uint)lastWriteTime.dwLowDateTime);
                                string myTimeFormatted = fileToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                // Each entry gets its own description with a 1-based suffix:
                                // description "Scan" gives "Scan(Sequence #1)", "Scan(Sequence
                                // #2)" and so on.
                                descs[fileslength - 1] = filedesc + "(" + seqText + (cnt + 1).ToString() + ")";
                                objtypes[fileslength - 1] = objtype.ToString();
                                fnames[fileslength - 1] = filename;
                                exts[fileslength - 1] = ext;
                                dates[fileslength - 1] = myTimeFormatted;
                            }
                            break;
                        case Common.Constant.enmPIC_OBJECT_TYPE.FIGURE_OBJECT:
                            for (int cnt = 0; cnt < (long)sgHdr.dwNumEntries; cnt++)
                            {
                                filename = "";
                                Structs.calvavexPIF_OBJECTENTRY sgEntryA = new Structs.calvavexPIF_OBJECTENTRY();
                                int entrySizeA = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                                IntPtr memoryEntryA = Marshal.AllocHGlobal(entrySizeA);
                                ExternFunctions.CopyMemory(memoryEntryA, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + (entrySizeA * cnt)), entrySizeA);
                                sgEntryA = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryA, typeof(Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(memoryEntryA);

                                filename = sgEntryA.szFileName.Split('\0')[0];
                                // An empty name becomes "No File Name" with SNP here; the
                                // annotation branch uses ANT and the INET branch uses CPA.
                                if (filename == "")
                                {
                                    filename = "No File Name";
                                    ext = "SNP";
                                }
                                else
                                {
                                    ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                                }

                                fileslength = fileslength + 1;
                                filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                                System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime = sgEntryA.ftLastWriteTime;
                                DateTime fileToDateTime = DateTime.FromFileTime((((Int64)lastWriteTime.dwHighDateTime) << 32) + (uint)lastWriteTime.dwLowDateTime);
                                string myTimeFormatted = fileToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                descs[fileslength - 1] = filedesc + "(" + seqText + (cnt + 1).ToString() + ")";
                                objtypes[fileslength - 1] = objtype.ToString();
                                fnames[fileslength - 1] = filename;
                                exts[fileslength - 1] = ext;
                                dates[fileslength - 1] = myTimeFormatted;
                            }
                            break;
                        case Common.Constant.enmPIC_OBJECT_TYPE.ANNOTATION_OBJECT:
                            for (int cnt = 0; cnt < (long)sgHdr.dwNumEntries; cnt++)
                            {
                                filename = "";
                                Structs.calvavexPIF_OBJECTENTRY sgEntryA = new Structs.calvavexPIF_OBJECTENTRY();
                                int entrySizeA = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                                IntPtr memoryEntryA = Marshal.AllocHGlobal(entrySizeA);
                                ExternFunctions.CopyMemory(memoryEntryA, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + (entrySizeA * cnt)), entrySizeA);
                                sgEntryA = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryA, typeof(Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(memoryEntryA);

                                filename = sgEntryA.szFileName.Split('\0')[0];
                                if (filename == "")
                                {
                                    filename = "No File Name";
                                    ext = "ANT";
                                }
                                else
                                {
                                    ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                                }

                                fileslength = fileslength + 1;
                                filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                                System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime = sgEntryA.ftLastWriteTime;
                                DateTime fileToDateTime = DateTime.FromFileTime((((Int64)lastWriteTime.dwHighDateTime) << 32) + (uint)lastWriteTime.dwLowDateTime);
                                string myTimeFormatted = fileToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                descs[fileslength - 1] = filedesc + "(" + seqText + (cnt + 1).ToString() + ")";
                                objtypes[fileslength - 1] = objtype.ToString();
                                fnames[fileslength - 1] = filename;
                                exts[fileslength - 1] = ext;
                                dates[fileslength - 1] = myTimeFormatted;
                            }
                            break;
                        // Picture and video objects share one path that reads only the first
                        // entry, with TXT as the placeholder extension.
                        case Common.Constant.enmPIC_OBJECT_TYPE.PICTURE_OBJECT:
                        case Common.Constant.enmPIC_OBJECT_TYPE.VIDEO_OBJECT:
                            Structs.calvavexPIF_OBJECTENTRY sgEntryPV = new Structs.calvavexPIF_OBJECTENTRY();
                            int entrySizePV = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                            IntPtr memoryEntryPV = Marshal.AllocHGlobal(entrySizePV);
                            ExternFunctions.CopyMemory(memoryEntryPV, pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)), entrySizePV);
                            sgEntryPV = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryPV, typeof(Structs.calvavexPIF_OBJECTENTRY));
                            Marshal.FreeHGlobal(memoryEntryPV);

                            filename = sgEntryPV.szFileName.Split('\0')[0];
                            if (filename == "")
                            {
                                filename = "No File Name";
                                ext = "TXT";
                            }
                            else
                            {
                                ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                            }

                            filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                            System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTimeVD = sgEntryPV.ftLastWriteTime;
                            DateTime fileToDateTimeVD = DateTime.FromFileTime((((Int64)lastWriteTimeVD.dwHighDateTime) << 32) + (uint)lastWriteTimeVD.dwLowDateTime);
                            string myTimeFormattedVD = fileToDateTimeVD.ToString("yyyy-MM-dd HH:mm:ss.fff");

                            fileslength = fileslength + 1;

                            descs[fileslength - 1] = filedesc;
                            objtypes[fileslength - 1] = objtype.ToString();
                            fnames[fileslength - 1] = filename;
                            exts[fileslength - 1] = ext;
                            dates[fileslength - 1] = myTimeFormattedVD;

                            break;
                        case Common.Constant.enmPIC_OBJECT_TYPE.INET_OBJECT:
                            for (int cnt = 0; cnt < (long)sgHdr.dwNumEntries; cnt++)
                            {
                                filename = "";
                                Structs.calvavexPIF_OBJECTENTRY sgEntryA = new Structs.calvavexPIF_OBJECTENTRY();
                                int entrySizeA = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                                IntPtr memoryEntryA = Marshal.AllocHGlobal(entrySizeA);
                                ExternFunctions.CopyMemory(memoryEntryA, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + (entrySizeA * cnt)), entrySizeA);
                                sgEntryA = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryA, typeof(Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(memoryEntryA);

                                filename = sgEntryA.szFileName.Split('\0')[0];
                                if (filename == "")
                                {
                                    filename = "No File Name";
                                    ext = "CPA";
                                }
                                else
                                    ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                                fileslength = fileslength + 1;
                                filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                                System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime = sgEntryA.ftLastWriteTime;
                                DateTime fileToDateTime = DateTime.FromFileTime((((Int64)lastWriteTime.dwHighDateTime) << 32) + (uint)lastWriteTime.dwLowDateTime);
                                string myTimeFormatted = fileToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                descs[fileslength - 1] = filedesc + "(" + seqText + (cnt + 1).ToString() + ")";
                                objtypes[fileslength - 1] = objtype.ToString();
                                fnames[fileslength - 1] = filename;
                                exts[fileslength - 1] = ext;
                                dates[fileslength - 1] = myTimeFormatted;
                            }
                            break;
                        // Reads only the first entry; an empty name becomes "No Image File" with
                        // KEY.
                        case Common.Constant.enmPIC_OBJECT_TYPE.ENC_STUDY:
                            Structs.calvavexPIF_OBJECTENTRY sgEntryP = new Structs.calvavexPIF_OBJECTENTRY();
                            int entrySizeP = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));
                            IntPtr memoryEntryP = Marshal.AllocHGlobal(entrySizeP);
                            ExternFunctions.CopyMemory(memoryEntryP, (pFileInfo + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER))), entrySizeP);
                            sgEntryP = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(memoryEntryP, typeof(Structs.calvavexPIF_OBJECTENTRY));
                            Marshal.FreeHGlobal(memoryEntryP);

                            filename = sgEntryP.szFileName.Split('\0')[0];

                            if (filename == "")
                            {
                                filename = "No Image File";
                                ext = "KEY";
                            }
                            else
                            {
                                ext = Common.Functions.GetFileExtensionFromName(filename, isSigned);
                            }

                            filename = sgHdr.szObjectID + "|" + sgHdr.dwObjectType.ToString() + "|" + filename + "|" + seriesuid;
                            System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTimeP = sgEntryP.ftLastWriteTime;
                            DateTime fileToDateTimeP = DateTime.FromFileTime((((Int64)lastWriteTimeP.dwHighDateTime) << 32) + (uint)lastWriteTimeP.dwLowDateTime);
                            string myTimeFormattedP = fileToDateTimeP.ToString("yyyy-MM-dd HH:mm:ss.fff");

                            fileslength = fileslength + 1;
                            descs[fileslength - 1] = filedesc;
                            objtypes[fileslength - 1] = objtype.ToString();
                            fnames[fileslength - 1] = filename;
                            exts[fileslength - 1] = ext;
                            dates[fileslength - 1] = myTimeFormattedP;

                            break;
                        // Unknown type values write nothing and leave fileslength unchanged.
                        default:
                            break;
                    }
                }

                // Only the first fileslength slots are filled, so capacity left over by skipped
                // INI or XML entries, or by unknown types, does not become rows.
                for (int i = 0; i < fileslength; i++)
                {
                    DataRow drow = series_table.NewRow();
                    drow["ObjectType"] = objtypes[i];
                    drow["filedesc"] = descs[i];
                    drow["filename"] = fnames[i];
                    drow["fileExtension"] = exts[i];
                    drow["time"] = dates[i];
                    series_table.Rows.Add(drow);
                }
            }
            // Runs on both the empty and the filled path once all strings have been copied out; no
            // pointer taken from the list is used after this.
            ExternFunctions.pqr_FreeStudyList(ptr_files);

            return series_table;
        }
    }
}
