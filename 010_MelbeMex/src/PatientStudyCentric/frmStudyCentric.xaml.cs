/*
 * Rebuilds the per-study child rows of the dataset's second table from the object list a native
 * query library returns, and handles the study grid's scrolling, sorting, filtering, record setup
 * and layout persistence. AddImageRecordsToChildTable clears the study's old child rows, asks the
 * library for the study's objects, reads each object's header and entries out of unmanaged memory,
 * and packs the usable objects six to a row. Sorting writes the new order into the shared model
 * and filter state and starts a prefetch, while filter changes refresh the record count in the
 * progress bar. The grid layout is read from and written to an XML file under the settings INI
 * path and uploaded when the window closes, unless the log-off flag says that already happened.
 */
namespace MelbeMex.PatientStudyCentric
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using MelbeMex.User_Control;
    using SyroTec;
    using SyroTec.Common;
    using SyroTec.Utils;
    using Settings = SyroTec.Settings;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;

    /// <summary>
    /// Interaction logic for frmStudyCentric.xaml
    /// </summary>
    public partial class frmStudyCentric : Window
    {
        #region Private Methods

        /// <summary>
        /// Returns the number of child rows added for the study: 0 when the library handle fails
        /// validation or no objects come back. Each row holds the study key in column 0, then six
        /// slots of four columns each (object type, description, composite file name, extension),
        /// 25 columns in all.
        /// </summary>
        private int AddImageRecordsToChildTable(int dateint, string instanceId, string StudyKey, string Owner, string statusID)
        {
            // The view filters the dataset's second table so only rows of this study are touched;
            // rows deleted through it are removed from that table.
            DataView dv = new DataView(m_dsPowerConsole.Tables[1]);

            int icount;
            // Single quotes are doubled because DataView filter expressions use quoted string
            // literals, so a key such as O'Neil becomes O''Neil and the expression still parses.
            dv.RowFilter = "StudyKey='" + StudyKey.Replace("'", "''") + "'";
            foreach (DataRowView drv in dv)
            {
                try
                {
                    // The study's old rows are removed before the handle is checked, so a failed
                    // validation still leaves the study with no child rows.
                    drv.Delete();
                }
                catch (Exception ex)
                {
                    // A row that throws on delete is skipped, so one failure does not stop the
                    // removal of the others.
                    continue;
                }
            }
            // icount is also the return value, so it must be 0 on the path where the library
            // reports no objects.
            icount = 0; //iCount must initialize to 0
            int pNumStudies = 0; //need to initialize to count
            int r = 0; //return value

            // Without a valid handle the native list call is never made, and the method returns 0
            // from r.
            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, null, 10))
            {
                return r;
            }
            // The call fills pNumStudies with the number of objects and returns a pointer to an
            // array of that many pointers, each pointing to an object header followed by its
            // entries. The list is released by pqr_FreeStudyList at the end of the method.
            IntPtr pStud = JalmetixQRC.ExternFunctions.pqr_ListStudyFiles(Settings.settings.Hhandle.GetHandle, Owner, instanceId, dateint, ref pNumStudies);
            // When no objects come back, no rows are added and only the list is freed.
            if (pNumStudies > 0)
            {
                bool bUseableObject = false;
                bool bIsSigned = false;
                String description = "";
                String seriesinstanceuid = "";
                String filename = "";
                String fileExtension = "";
                // The four grids share one layout: usable object number n (from 1) goes to row
                // (n-1)/6 and column (n-1)%6, so at most 100 rows of six objects fit.
                String[,] Filenames = new String[100, 6]; //create an array for 6 columns
                String[,] Descriptions = new String[100, 6]; //create an array for 6 columns
                String[,] FileExtensions = new String[100, 6];
                UInt32[,] ObjectType = new UInt32[100, 6];
                // tmpIC counts only usable objects, so the slot an object lands in depends on how
                // many usable objects came before it, not on its index in the native list.
                int tmpIC = 0;

                IntPtr[] IntPtrArray;
                // The managed array is sized from the count the library reported, so Marshal.Copy
                // reads exactly that many pointers.
                IntPtrArray = new IntPtr[pNumStudies];

                IntPtr ptrObjEntry;

                //Copy the array of unmanaged object pointers into a managed array
                Marshal.Copy(pStud, IntPtrArray, 0, pNumStudies);

                //Now decode the object headers to see the filenames
                for (int i = 0; i < pNumStudies; i++)
                {
                    // Each element points to one object's header, and its entries start directly
                    // after it in the same block.
                    IntPtr ptrObjHdr = IntPtrArray[i];
                    JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER objHeader = new JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER();
                    // The header is copied into a buffer of exactly the managed struct size before
                    // being read, and that buffer is freed right after the read.
                    IntPtr ptrObjHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)));

                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjHeader, ptrObjHdr, Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)));
                    objHeader = (JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(ptrObjHeader, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER));
                    Marshal.FreeHGlobal(ptrObjHeader);

                    // An object counts as signed only when both the signing account ID and the
                    // signing time stamp are non-empty; this flag changes how
                    // GetFileExtensionFromName reads names and how addition objects pick their
                    // file.
                    if (!string.IsNullOrEmpty(objHeader.szSignedAccountID) && !string.IsNullOrEmpty(objHeader.szSignedTimeStamp))
                        bIsSigned = true;
                    else
                        bIsSigned = false;

                    // filename is reset per object because the multi-entry cases below append to
                    // it with "+" and would otherwise carry names over from the previous object.
                    filename = "";
                    String type = "";

                    uint typeEnum = objHeader.dwObjectType;
                    // The fixed-size native string may hold padding after its terminator, so only
                    // the text before the first '\0' is kept.
                    String[] sStuidArray = objHeader.szSeriesInstanceUID.Split(new Char[] { '\0' });
                    seriesinstanceuid = sStuidArray[0];
                    switch (typeEnum)
                    {
                        case (uint)Constant.enmPIC_OBJECT_TYPE.SIMPLE_OBJECT:
                        case (uint)Constant.enmPIC_OBJECT_TYPE.MPAGE_OBJECT:
                            // Only multi-image simple and multi-page objects get an image-count
                            // prefix. Example: a multi-page object with 3 images and description
                            // "Echo" shows as "[3] Echo", while one with 600 images gets no
                            // prefix.
                            if (objHeader.iNumImages > 1)
                            {
                                if (objHeader.iNumImages <= 512 && typeEnum == (uint)Constant.enmPIC_OBJECT_TYPE.MPAGE_OBJECT)
                                    type = "[" + objHeader.iNumImages.ToString() + "] ";
                                else if (typeEnum == (uint)Constant.enmPIC_OBJECT_TYPE.SIMPLE_OBJECT)
                                    type = "[" + objHeader.iNumImages.ToString() + "] ";

                            }
                            else type = "";
                            break;
                        default:
                            break;
                    }

                    // A blank or whitespace-only description is shown as "<No Description>", after
                    // any count prefix.
                    description = type + (objHeader.szDescription.Trim() == "" ? "<No Description>" : objHeader.szDescription.Trim());

                    // Only the cases below that set this flag give the object a slot; type 0 and
                    // unknown types are left out and do not advance tmpIC.
                    bUseableObject = false;
                    switch (typeEnum)
                    {
                        case 0:
                            break;
                        // A simple object takes its file name from its first entry only.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.SIMPLE_OBJECT:
                            {
                                bUseableObject = true;
                                int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                // The first entry sits right after the header, so its address is
                                // the header pointer plus the header struct size.
                                JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)), EntrySize);
                                JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(ptrObjEntry);
                                sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                filename = sStuidArray[0];
                                if (filename == "")
                                {
                                    // An empty name is replaced by a placeholder with an IMG
                                    // extension, so the slot always carries a file name.
                                    filename = "NoImageFile.IMG";
                                    fileExtension = "IMG";
                                }
                                else
                                {
                                    fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                }
                                // The stored file name is a pipe-joined composite of object ID,
                                // numeric object type, file name and series instance UID. Example:
                                // object "A1" of type 2 with file "X.JPG" and UID "1.2" gives
                                // "A1|2|X.JPG|1.2".
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;

                        // For an addition object every entry is read. Upper-case image names are
                        // joined with "+", INI and XML entries are skipped, and any other entry's
                        // name replaces what was gathered so far.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT:
                            {
                                bUseableObject = true;
                                for (int k = 0; k < objHeader.dwNumEntries; k++)
                                {
                                    int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                    // Entry k starts at header size plus k times the entry size
                                    // past the header pointer, so entries must be laid out back to
                                    // back.
                                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + (EntrySize * k), EntrySize);
                                    JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    Marshal.FreeHGlobal(ptrObjEntry);
                                    sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                    String TempFileName = sStuidArray[0].ToUpper();
                                    if ((TempFileName.Contains(".INI")) || (TempFileName.Contains(".XML")))
                                        continue;
                                    if ((TempFileName.Contains(".JPG")) || (TempFileName.Contains(".TIF")) || (TempFileName.Contains(".GIF")) || (TempFileName.Contains(".BMP")) || (TempFileName.Contains(".PNG")))
                                    {
                                        // A name of four characters or less, such as ".JPG" alone,
                                        // is not added and falls through to be treated as a
                                        // non-image entry.
                                        if (TempFileName.Length > 4)
                                        {
                                            if (filename == "")
                                            {
                                                filename = TempFileName;
                                            }
                                            else
                                            {
                                                // Example: entries a.jpg and b.png give
                                                // "A.JPG+B.PNG", and the extension follows the last
                                                // image added.
                                                filename = filename + "+" + TempFileName;
                                            }
                                            fileExtension = Functions.GetFileExtensionFromName(TempFileName, bIsSigned);
                                            continue;
                                        }
                                    }
                                    // A non-image entry keeps its original case and replaces any
                                    // image names joined before it.
                                    filename = sStuidArray[0];
                                    if (filename == "")
                                    {
                                        filename = "NoImageFile.JPG";
                                        fileExtension = "JPG";
                                    }
                                    else
                                    {
                                        fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                        if (bIsSigned)
                                        {
                                            // if it is signed...don't revert to browing. use only the s0 waveform
                                            if (fileExtension.StartsWith("DOC") || fileExtension.StartsWith("PDF"))
                                                break;
                                        }
                                    }

                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;
                        // A multi-page object keeps only its JSF entries, joined with "+"; if none
                        // were found by the last entry, a JSF placeholder is used.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.MPAGE_OBJECT:
                            {
                                bUseableObject = true;
                                for (int k = 0; k < objHeader.dwNumEntries; k++)
                                {
                                    int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + (EntrySize * k), EntrySize);
                                    JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    Marshal.FreeHGlobal(ptrObjEntry);
                                    sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                    String TempFileName = sStuidArray[0].ToUpper();
                                    if ((TempFileName.Contains(".JSF")))
                                    {
                                        if (TempFileName.Length > 4)
                                        {
                                            if (filename == "")
                                            {
                                                filename = TempFileName;
                                            }
                                            else
                                            {
                                                filename = filename + "+" + TempFileName;
                                            }
                                        }
                                    }
                                    // The placeholder is only applied on the last entry, so
                                    // earlier empty iterations still pass an empty name to
                                    // GetFileExtensionFromName.
                                    if (filename == "" && k == objHeader.dwNumEntries - 1)
                                    {
                                        filename = "NoFileName.JSF";
                                        fileExtension = "JSF";
                                    }
                                    else
                                    {
                                        fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                    }
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;
                        // A figure object joins every entry name longer than four characters,
                        // upper-cased, with the SNP placeholder used when none qualify.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.FIGURE_OBJECT:
                            {
                                bUseableObject = true;
                                for (int k = 0; k < objHeader.dwNumEntries; k++)
                                {
                                    int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + (EntrySize * k), EntrySize);
                                    JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    Marshal.FreeHGlobal(ptrObjEntry);
                                    sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                    String TempFileName = sStuidArray[0].ToUpper();
                                    if ((TempFileName.Length > 4))
                                    {
                                        if (filename == "")
                                        {
                                            filename = TempFileName;
                                        }
                                        else
                                        {
                                            filename = filename + "+" + TempFileName;
                                        }
                                    }
                                    if (filename == "" && k == objHeader.dwNumEntries - 1)
                                    {
                                        filename = "NoFileName.SNP";
                                        fileExtension = "SNP";
                                    }
                                    else
                                    {
                                        fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                    }
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;
                        // Annotation names are lower-cased before the ".ant" test, so matching is
                        // case-insensitive and the stored names stay lower case.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.ANNOTATION_OBJECT:
                            {
                                bUseableObject = true;
                                for (int k = 0; k < objHeader.dwNumEntries; k++)
                                {
                                    int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + (EntrySize * k), EntrySize);
                                    JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    Marshal.FreeHGlobal(ptrObjEntry);
                                    sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                    String TempFileName = sStuidArray[0].ToLower();
                                    if ((TempFileName.Contains(".ant")))
                                    {
                                        if (TempFileName.Length > 4)
                                        {
                                            if (filename == "")
                                            {
                                                filename = TempFileName;
                                            }
                                            else
                                            {
                                                filename = filename + "+" + TempFileName;
                                            }
                                        }
                                    }
                                    if (filename == "" && k == objHeader.dwNumEntries - 1)
                                    {
                                        filename = "NoFileName.ANT";
                                        fileExtension = "ANT";
                                    }
                                    else
                                    {
                                        fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                    }
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }

                            break;
                        // Picture and video objects read one entry and add a fifth pipe field with
                        // that entry's last-write time.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.PICTURE_OBJECT:
                        case (uint)Constant.enmPIC_OBJECT_TYPE.VIDEO_OBJECT:
                            {
                                bUseableObject = true;
                                JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = new JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY();
                                int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)), EntrySize);
                                objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(ptrObjEntry);
                                sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                filename = sStuidArray[0];
                                if (filename == "")
                                {
                                    filename = "NoFileName.TXT";
                                    fileExtension = "TXT";
                                }
                                else
                                {
                                    fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;

                                System.Runtime.InteropServices.ComTypes.FILETIME Secs = objEntry.ftLastWriteTime;
                                // The two 32-bit halves are joined into one 64-bit file time; the
                                // low half is cast to uint so a value with its top bit set is not
                                // sign-extended into the high half. FromFileTime converts to local
                                // time.
                                DateTime lastWriteTime = DateTime.FromFileTime((((long)Secs.dwHighDateTime) << 32) + (uint)Secs.dwLowDateTime);
                                string lastWriteTimeText = lastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                                // Example: "A1|5|clip.avi|1.2|2021-03-04 10:15:30.250"; the
                                // millisecond part keeps entries with the same second apart.
                                filename = filename + "|" + lastWriteTimeText;
                                ++tmpIC;
                            }
                            break;
                        // Internet objects collect lower-case CPA and XML entry names joined with
                        // "+".
                        case (uint)Constant.enmPIC_OBJECT_TYPE.INET_OBJECT:
                            {
                                bUseableObject = true;
                                for (int k = 0; k < objHeader.dwNumEntries; k++)
                                {
                                    int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                    JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + (EntrySize * k), EntrySize);
                                    JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                    Marshal.FreeHGlobal(ptrObjEntry);
                                    sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                    String TempFileName = sStuidArray[0].ToLower();
                                    if ((TempFileName.Contains(".cpa")) || (TempFileName.Contains(".xml")))
                                    {
                                        if (TempFileName.Length > 4)
                                        {
                                            if (filename == "")
                                            {
                                                filename = TempFileName;
                                            }
                                            else
                                            {
                                                filename = filename + "+" + TempFileName;
                                            }
                                        }
                                    }
                                    if (filename == "" && k == objHeader.dwNumEntries - 1)
                                    {
                                        filename = "NoFileName.CPA";
                                        fileExtension = "CPA";
                                    }
                                    // The extension here always comes from
                                    // GetFileExtensionFromName, including right after the CPA
                                    // placeholder is set.
                                    fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;
                        // An encrypted study uses its first entry's name, or the text "No File
                        // Name" with a KEY extension when that name is empty.
                        case (uint)Constant.enmPIC_OBJECT_TYPE.ENC_STUDY:
                            {
                                bUseableObject = true;
                                int EntrySize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                ptrObjEntry = Marshal.AllocHGlobal(EntrySize);
                                JalmetixQRC.ExternFunctions.CopyMemory(ptrObjEntry, ptrObjHdr + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)), EntrySize);
                                JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY objEntry = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(ptrObjEntry, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                                Marshal.FreeHGlobal(ptrObjEntry);
                                sStuidArray = objEntry.szFileName.Split(new Char[] { '\0' });
                                filename = sStuidArray[0];
                                if (filename == "")
                                {
                                    filename = "No File Name";
                                    fileExtension = "KEY";
                                }
                                else
                                {
                                    fileExtension = Functions.GetFileExtensionFromName(filename, bIsSigned);
                                }
                                filename = objHeader.szObjectID + "|" + objHeader.dwObjectType.ToString() + "|" + filename + "|" + seriesinstanceuid;
                                ++tmpIC;
                            }
                            break;
                        default: break;
                    }

                    // Objects are stored only once at least one usable object has been counted and
                    // the current one is usable; the % 6 < 6 part always holds.
                    if (tmpIC >= 1 && (bUseableObject) && ((tmpIC - 1) % 6 < 6))//6 columns in my table
                    {
                        Descriptions[(tmpIC - 1) / 6, (tmpIC - 1) % 6] = description;
                        ObjectType[(tmpIC - 1) / 6, (tmpIC - 1) % 6] = typeEnum;
                        Filenames[(tmpIC - 1) / 6, (tmpIC - 1) % 6] = filename;
                        FileExtensions[(tmpIC - 1) / 6, (tmpIC - 1) % 6] = fileExtension;
                    }
                }

                // Rows are the ceiling of the total object count over six, counting unusable
                // objects too. Example: 13 objects give 3 rows; if only 10 are usable, the last
                // two slots of row 2 and all of row 3 stay null with type 0.
                icount = (pNumStudies % 6 == 0 ? pNumStudies / 6 : (pNumStudies / 6) + 1);//another 6 columns in my table

                for (int i = 0; i < icount; i++)
                {
                    DataRow dr = m_dsPowerConsole.Tables[1].NewRow();
                    dr[0] = StudyKey;
                    int col = 1;
                    // Slot j fills columns 1+4j through 4+4j. Example: j = 2 fills columns 9 to
                    // 12.
                    for (int j = 0; j < 6; j++)
                    {
                        dr[col] = ObjectType[i, j];
                        col++;
                        // Descriptions and file names pass through ConvertToUnicode before
                        // storage; types and extensions are written as they are.
                        dr[col] = Functions.ConvertToUnicode(Descriptions[i, j]);
                        col++;
                        dr[col] = Functions.ConvertToUnicode(Filenames[i, j]);
                        col++;
                        dr[col] = FileExtensions[i, j];
                        col++;
                    }
                    m_dsPowerConsole.Tables[1].Rows.Add(dr);
                }
            }
            // The native list is freed after its headers and entries have been copied out, and
            // never before.
            JalmetixQRC.ExternFunctions.pqr_FreeStudyList(pStud);
            return icount;
        }

        #endregion Private Methods



        #region UI Events

        /// <summary>
        /// Turns the grid's first-displayed and last-displayed record commands into scrolling by
        /// one visible page and keeps the active record at the same place in view.
        /// </summary>
        private void xamDataGrid_Study_ExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            // found the source of the command
            XamDataGrid xamGrid = sender as XamDataGrid;

            // Only a XamDataGrid sender is handled; other senders leave the command to run
            // unchanged.
            if (xamGrid == null)
                return;

            //how many rows do I want to scroll
            int scrollByCount = xamGrid.GetRecordsInView(false).Count();

            //what is the position of the record
            int recordPosition = 0;
            if (xamGrid.ActiveRecord != null)
            {
                // IndexOf gives -1 when the active record is outside the current view.
                recordPosition = xamGrid.GetRecordsInView(false).ToList().IndexOf(xamGrid.ActiveRecord);
            }
            //determine the command
            if (e.Command == DataPresenterCommands.RecordFirstDisplayed)
            {
                // The offset is lowered by the number of records in view, and the default command
                // is cancelled so the active record does not jump to the first row.
                xamGrid.ScrollInfo.SetVerticalOffset(xamGrid.ScrollInfo.VerticalOffset - scrollByCount);
                e.Cancel = true;
            }
            //Scroll Down
            if (e.Command == DataPresenterCommands.RecordLastDisplayed)
            {
                // The same page size is added to scroll down, again replacing the default move to
                // the last displayed row.
                xamGrid.ScrollInfo.SetVerticalOffset(xamGrid.ScrollInfo.VerticalOffset + scrollByCount);
                e.Cancel = true;
            }
            //ensure the same record is still active
            if (recordPosition > 0)
            {
                // Only a position above 0 is restored, so a record that was in the first visible
                // slot, or not in view, is not reactivated; a view with fewer records after
                // scrolling can make ElementAt throw.
                xamGrid.GetRecordsInView(false).ElementAt(recordPosition).IsActive = true;
            }
        }

        private void xamDataGrid_Study_Sorting(object sender, SortingEventArgs e)
        {

        }

        /// <summary>
        /// Each sorted field of the "FieldLayout" layout is copied into fsd and turned into an
        /// order string such as "PatientName Asc" in the shared model, then prefetch is rerun. With
        /// several sorted fields the last one's string remains, and prefetch runs once per field.
        /// </summary>
        private void xamDataGrid_Study_Sorted(object sender, SortedEventArgs e)
        {
            try
            {
                foreach (FieldSortDescription sd in xamDataGrid_Study.FieldLayouts["FieldLayout"].SortedFields)
                {
                    fsd = new FieldSortDescription();
                    fsd.Direction = sd.Direction;
                    fsd.FieldName = sd.FieldName;
                    OrderString = sd.FieldName + " " + (sd.Direction == ListSortDirection.Ascending ? "Asc" : "Desc");
                    m_sModel.OrderString = OrderString;
                    // The prefetch-changed flag is set before setupPrefetchWork so the new order
                    // is picked up.
                    m_utFilter.isPrefetchChanged = true;
                    setupPrefetchWork();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sorting:" + ex.Message, "Study Worklike 2953",
                           MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // After the error message is closed, the UI thread blocks for five seconds before
                // returning.
                System.Threading.Thread.Sleep(5000);
            }

        }

        /// <summary>
        /// Stops the user from moving the "actionstatus" field; all other fields can be moved
        /// freely.
        /// </summary>
        private void xamDataGrid_Study_FieldPositionChanging(object sender, FieldPositionChangingEventArgs e)
        {
            if (e.Field.Name == "actionstatus")
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Copies the changed filter's field name and conditions into a new RecordFilter added to
        /// the "FieldLayout" layout, then shows the model's retrieved record number in the progress
        /// bar.
        /// </summary>
        private void xamDataGrid_Study_RecordFilterChanged(object sender, RecordFilterChangedEventArgs e)
        {
            RecordFilter rf = new RecordFilter();
            rf.FieldName = e.RecordFilter.FieldName;
            // clone the conditions
            foreach (Infragistics.Windows.Controls.ICondition condition in e.RecordFilter.Conditions)
            {
                // The same condition objects are added to the new filter, not copies of them.
                rf.Conditions.Add(condition);
            }
            xamDataGrid_Study.FieldLayouts["FieldLayout"].RecordFilters.Add(rf);

            DisplayRecordNumberInProgressBar(m_sModel.RetrieveRecordNumber);
        }

        /// <summary>
        /// When refreshSort is set, each record is moved to its sorted place as it is initialized,
        /// so new records follow the active sort.
        /// </summary>
        private void xamDataGrid_Study_InitializeRecordDirect(object sender, InitializeRecordEventArgs e)
        {
            if (this.refreshSort)
            {
                e.Record.RefreshSortPosition();
            }
        }

        /// <summary>
        /// A missing file or any load error is ignored, and the grid keeps the layout it already
        /// has.
        /// </summary>
        private void LoadGridLayout(string xmlpath)
        {
            if (File.Exists(xmlpath))
            {
                try
                {
                    using (System.IO.FileStream input = new System.IO.FileStream(xmlpath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        xamDataGrid_Study.LoadCustomizations(input, CustomizationType.All);
                        input.Close();
                    }
                }
                catch
                {
                }
            }
        }
        private void SaveGridLayout(string xmlpath)
        {
            // FileMode.Create replaces any existing layout file; errors are not caught here and
            // reach the caller.
            using (System.IO.FileStream output = new System.IO.FileStream(xmlpath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                xamDataGrid_Study.SaveCustomizations(output, false);
                output.Close();
            }
        }

        /// <summary>
        /// The grid layout Loaded downloaded and loaded is saved, and uploaded for the next log in;
        /// at log off that is done before the login ends.
        /// </summary>
        private void frmStudyCentric_Closed(object sender, EventArgs e)
        {
            // Saving is skipped when m_LogOff is set.
            if (!m_LogOff)
                SaveAndUploadGridLayout();
        }

        /// <summary>
        /// Saves the layout to StudyCentric.DataGrid.xml under the INI path and uploads that file;
        /// a failure in either step is only logged, so closing goes on.
        /// </summary>
        private void SaveAndUploadGridLayout()
        {
            try
            {
                SaveGridLayout(Settings.settings.INIPath + "StudyCentric.DataGrid.xml");
                MelbeMex.AppClass.GetSetSettingfile.UploadLayoutFile("StudyCentric.DataGrid.xml");
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("frmStudyCentric_Closed", ex);
            }
        }

        /// <summary>
        /// Encodes a value as a set flag and its text: a non-empty string gives "1|text", a
        /// non-zero int "1|5" for 5, true gives "1|1". Empty strings, 0 and false give "0|", and
        /// any other type, null included, gives an empty string.
        /// </summary>
        private string filterStr(object fld)
        {
            string fdtStr = string.Empty;
            if (fld is string)
            {
                // A null string fails the is string test above, so this branch only sees non-null
                // strings.
                fdtStr = fld as string;
                if (!string.IsNullOrEmpty(fdtStr))
                    fdtStr = "1|" + fdtStr;
                else
                    fdtStr = "0|";

            }
            else if (fld is int)
            {
                int num = (int)fld;
                if (num != 0)
                    fdtStr = "1|" + num.ToString();
                else
                    fdtStr = "0|";
            }
            else if (fld is bool)
            {
                if ((bool)fld == true)
                    fdtStr = "1|1";
                else
                    fdtStr = "0|";
            }
            return fdtStr;
        }
        #endregion UI Events
    }
}
