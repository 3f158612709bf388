using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

#region Namespaces
#endregion

namespace SRExchange
{
    public class srPicomQRC
    {
        #region Variables

        #region QRC_PIC.H definitions
#pragma warning disable 1591
        public const int PO_OBJECTTYPE_IMAGE = 1;
        public const int PO_OBJECTTYPE_JPEG = 2;
        public const int PO_OBJECTTYPE_PATIENT_MEMO = 3;
        public const int PO_OBJECTTYPE_CPA = 4;
        public const int PO_OBJECTTYPE_PHYSICIAN_MEMO = 5;
        public const int PO_OBJECTTYPE_JPEG_SEQUENCE = 6;
        public const int PO_OBJECTTYPE_SNIPPET = 7;
        public const int PO_OBJECTTYPE_RF = 8;
        public const int PO_OBJECTTYPE_STUDY_INFO_DBE = 9;
        public const int PO_OBJECTTYPE_ANNOTATION = 10;
        public const int PO_OBJECTTYPE_REPORT = 16;
        public const int PO_OBJECTTYPE_EKG = 17;
#pragma warning restore 1591
        #endregion
        #endregion
        
        #region QRC_PIC.H Structures
        /// <summary>
        /// Explicit offsets place the 8-byte dRef at offset 4 with no alignment padding, and the
        /// int and float members at 24 through 40 share storage, so each pair is two readings of
        /// the same four bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PIF_JPEGENTRY
        {
            [FieldOffset(0)] public uint dwImageNum;
            [FieldOffset(4)] public double dRef;
            [FieldOffset(12)] public int iCompression;
            [FieldOffset(16)] public uint dwObjectSize;
            [FieldOffset(20)] public uint dwOffset;
            [FieldOffset(24)] public int iImageLoc; //Used as SliceLoc which should be an float
            /// <summary>
            /// Writing fSliceLoc overwrites iImageLoc and vice versa; only one reading of the pair
            /// is meaningful for a given entry.
            /// </summary>
            [FieldOffset(24)] public float fSliceLoc;
            [FieldOffset(28)] public int iCurrentImage;
            [FieldOffset(32)] public int Xpos; //Used as ImagePos which should be an float
            [FieldOffset(32)] public float fXpos;
            [FieldOffset(36)] public int Ypos;
            [FieldOffset(36)] public float fYpos;
            [FieldOffset(40)] public int Zpos;
            [FieldOffset(40)] public float fZpos;
        };
        
        /// <summary>
        /// Fields are laid out in order and string sizes are byte counts of fixed ANSI buffers,
        /// each holding one character less than its size because of the terminator; resizing or
        /// reordering any field shifts every later offset in the file header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PIF_JPEGHEADER
        {
            public uint dwVersion; // HDR 6 -3116
            public uint dwNumEntries;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string szDisplayDesc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szStudyInstanceUIDEx;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientID;
            public int iStudyDate;
            public int iBirthDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szGender;
            public int iAge;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInstitution;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szStudyInstanceUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szRefPhys;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSeriesInstanceUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szReadPhys;
            public uint dwObjectType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 52)]
            public string szReasonForStudy;
            public uint dwIconOffset;
            public uint dwIconSize;
            public int Xdim;
            public int Ydim;
            public int Nimgs;
            public int iWinWidth;
            public int iWinCenter;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szImageType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSopClassUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szSopInstanceUID;
            public int iStudyTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szAccessionNumber;
            //PIC sets the first 15 chars of szSeriesID to szModality [PatRef #3230]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szModality;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szManufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTech;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyDesc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSeriesDesc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDept;
            // 32 bytes ( 264 total)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPerformPhys;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyPriorityID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szScheduledStudyLocation;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szScannerName;
            // 160 bytes  ( 520 total)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szAdmitDiagnosis;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientWeight;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPatientComments;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szContrastBolusAgent;
            // 250 ( 772 total )
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szBodyPartExamined;
            public double dSliceThickness;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szKvp;
            public double dSliceSpace;
            // 68 bytes ( 840 )
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szGantryDetectorTilt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szTableHeight;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szExposureTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szXTubeCurrent;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientPos;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSeriesNum;
            // 140 bytes ( 980 )
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPatientOrientation;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImagePos;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImageOrientation;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szFrameOfRefUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTemporalRes;
            // 224 bytes ( 1204 )
            public int iImagesInAcquisition;
            public double dSliceLoc;
            public int iNumStudyImages;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImageComments;
            // 20 bytes
            public int iSamplesPerPixel;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szPhotometricInterpretation;
            public int iNumFrames;
            // 28 bytes ( 1248 )
            public double dPixelSpacing;
            public int iBitsAllocated;
            public int iBitsStored;
            public int iHighBit;
            public int iPixelRep;
            public double dRescaleIntercept;
            public double dRescaleSlope;
            public float fFrameRate;
            //->Added for US file structure
            public uint dwNumPlanes;
            public uint dwCompressionAlgorithm;
            public uint dwDicomHeaderOffset; // Offset from begining of file to first header in DICOM file
            public uint dwDicomHeaderSize; // Total size of DICOM file
            // 16 bytes ( 1292 )
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szVisitID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szRequestedProcID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szRequestedProcDescription;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szPatientIdIssuer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientIdOther;
            // 24 bytes ( Size = 1380 bytes )
            public int iHeartRate;
            public int iNumRegions;
            /// <summary>
            /// Exactly four region records are always marshalled here, regardless of iNumRegions,
            /// which tells how many of them carry data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public US_REGION[] usRegions;
            // 16 ( 1508 )
            public float fPositionerPrimaryAngle;
            public float fPositionerSecondaryAngle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szStationName; //16
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szPatinetIdIssuer;//32//1424
            //PIF 11.0 = 1492
            public int iXPixelAspectRatio;
            public int iYPixelAspectRatio;
            //END PIF 11.0

            //PIF 17.0 1544
            public int iImageDate;
            public int iImageTime;
            public int iElapsedTimeMsec; // From start of series 
            //END PIF 17.0
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
            public string szOtherPatientName;
            // 20 bytes ( Size 1584)
            public int iInstanceNum;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string cOriginalSopClass;
            public int iStageNumber;
            public int iViewNumber;
            //424 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 424)]
            public byte[] Future;
        }


        [StructLayout(LayoutKind.Sequential)]
        public struct PIF_JPEGOBJECT
        {
            public PIF_JPEGHEADER Header;
            /// <summary>
            /// Only the first entry is marshalled with the header; further entries follow it in
            /// native memory and have to be read by offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public PIF_JPEGENTRY[] Jpeg; //Actual site overlays these with a derived jpeg struct..?
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct PIF_JPEGSEQUENCE
        {
            public PIF_JPEGHEADER Header;
            /// <summary>
            /// As with the JPEG object, only the first sequence entry is part of the marshalled
            /// structure; the rest follow contiguously.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public PIF_JPEGSEQUENCEENTRY[] Sequence; //Actual site overlays these with a derived jpeg struct..?
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct PIF_JPEGSEQUENCEENTRY
        {
            public uint dwImageNum;
            public uint dwFrameSkip;
            public int iCompression;
            public uint dwObjectSize;
            public uint dwOffset;
        }

        /// <summary>
        /// Packing of 1 removes all padding so managed offsets match the byte offsets noted on each
        /// field; any size change invalidates every offset noted after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = nPack)]
        public struct SMGPR_STUDY
        {
            public uint dwSize; // 0
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szAccountID; // 4
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szMRN; // 36
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyID; // 68
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szStudyInstanceUID; //100
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szOwner; //228
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szReadPhys; //244 - obsolete 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szRefPhys; //276 - obsolete
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTech; //308
            public int iStudyDate; // 340
                // 14 bytes - obsolete
            public uint dwModality; //344 - Historically only $OB and $ECG stored here 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szProcedureDesc; //348 - Danger storing more than 63 chracters
            public uint dwActionStatus; // 412
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSSN; //--416 Maps to the Account field in PICOM
            public uint dwReserved2; // 448
            public float fHeight; // 452
                // 28 bytes - obsolete
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szSeries; // 484
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyType; //500 - rarely used
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szAccessionNumber; //532
            public uint dwOnlineStatus; // 564
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szFilesPath; // 568
            public float fWeight; // 824
                // 28 bytes - obsolete
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szArchiveInfo; // 856
            public int iCreatedDate; // 1112
            public int iCreatedTime; // 1116
            public int iModifiedDate; // 1120
            public int iModifiedTime; // 1124
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSource; // 1128
            public int iStudyTime; // 1160
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szRemarks; //1164
            //20 - Obsolete
            public ulong qwModality; // 1228
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Reason; //1232
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Priority; //1296
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Diagnosis; //1312
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Location; //1376
            public int inImages; // 1408
                // End 4.6 comapatible
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public string szNotes1; // 1412
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public string szNotes2; // 1660
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szLinkedOwners; // 1908
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szLinkedOrders; // 2164 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szReaderID; // 2420

            //*** 2.5 Additions ***
            public int iUpdateAuditFlag; // 2452
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szRefPhysEx; // 2456
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szReferId;//2536
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szReadPhysEx;//2568
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szProcedureDescEx;//2648

            //*** 2.6 Additions ***
            public int iFollowupDate; //2776 
            public int iFollowupTime; //2780 
            // Total new: 372 (Total 3188) // total old - 2816
            // Use up all available space in a 4096 byte header
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2424)]
            public byte[] Future; // 2784
        };


        /// <summary>
        /// Sequential layout with natural alignment gives 52 bytes per region and 208 for the four
        /// held in the file header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct US_REGION
        {
            public ushort wRegionSpatialFormat;
            public ushort wRegionDataType;
            public uint dwRegionFlags;

            public uint dwRegionLocationMinX0;
            public uint dwRegionLocationMinY0;
            public uint dwRegionLocationMaxX1;
            public uint dwRegionLocationMaxY1;

            public int iReferencePixelX0;
            public int iReferencePixelY0;

            public ushort wPhysicalUnitsXDirection;
            public ushort wPhysicalUnitsYDirection;

            public float fReferencePixelPhysicalValueX;
            public float fReferencePixelPhysicalValueY;

            public float fPhysicalDeltaX;
            public float fPhysicalDeltaY;
        }

        /// <summary>
        /// The entry layout follows the header directly in the native list buffer; its marshalled
        /// size sets the stride between entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct calvavexPIF_OBJECTENTRY
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szFileName;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public int iEntryIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szObjectSig;
            public int iNumImages;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
            public string szReserved;
            public int iArchiveVolumeID;
            public uint dwObjectSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct calvavexPIF_OBJECTHEADER
        {
            public uint dwVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szInstanceUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szObjectID;
            public int iStudyDate;
            public uint dwObjectType;
            /// <summary>
            /// A bool marshals by default as a 4-byte Win32 BOOL, which keeps the following fields
            /// at their native offsets.
            /// </summary>
            public bool bOverwrite;
            public uint dwNumEntries;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szDescription;
            public int iAutoDeleteDate;
            public int iReserved;
            public int iArchiveVolumeID;

            // 2005-05-03 Added to facilitate reconstruction of PIF file structure from CD
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szSeriesInstanceUID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szGender;
            public int iBirthDate;
            public int iBlockSizeFlag;
            public int iIMGAorJSFA;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szOwner;
            public int iSuggestedNameBase;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSignedBy;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSignedAccountID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szControlFilename;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string szSignedTimeStamp;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSopClassUID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szObjectSig;
            public int iNumImages;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPobname;
            public int iCreatedDate;
            public int iCreatedTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szCreatedBy;
            // Used to store extra info for special structures (e.g. Fema structures)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
            //Used for Booleans
            public byte[] Future;

        }
        #endregion

        #region PIC.DLL functions

        /// <summary>
        /// Used only by the study record layout; the other structures keep default alignment.
        /// </summary>
        const int nPack = 1;
        /// <summary>
        /// Matches the fixed count of region records in the file header.
        /// </summary>
        const int US_REGIONS_NUM = 4;

        /// <summary>
        /// Strings in these imports marshal as ANSI by default, so characters outside the system
        /// code page are not preserved.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern void pqr_Disconnect(IntPtr handle);
        [DllImport("PicomQRC.dll")]
        public static extern int pqr_GetAccountType(IntPtr handle);

        [DllImport("PicomQRC.dll")]
        public static extern int pqr_DownloadStudyFile(IntPtr handle, string lpfilename, string lpowner, string lpinstanceuid, int istudydate, string lppath, IntPtr lpnewfilename, IntPtr lpcallback, IntPtr lpuserdata);


        /// <summary>
        /// The returned pointer must be released with pqr_FreeStudyList once the objects have been
        /// read.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern IntPtr pqr_ListStudyFiles(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects);

        [DllImport("PicomQRC.dll")]
        public static extern IntPtr pqr_ListStudyFilesWithTimes(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects,
            IntPtr createdTime, IntPtr modifiedTime, IntPtr accessedTime);
        
        [DllImport("PicomQRC.dll")]
        public static extern int pqr_FreeStudyList(IntPtr pobject);

        [DllImport("PicomQRC.dll")]
        public static extern bool pqr_BreakIMG(string imagePath, string downloadPath, int one);

        /// <summary>
        /// File names are passed as an array of ANSI string pointers; iNumJpegs gives the native
        /// side the array length.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern int pqr_UploadJpegsAsImageObject(IntPtr handle, string sOwner, int iStudyDate,
            string sStudyInstanceUID, int iMode, string sSeriesDesc, int iXdim, int iYdim,
            int iNumJpegs, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)]string[] lpnewFileNames);

        /// <summary>
        /// The object header is passed by reference so the native side may read and fill it during
        /// upload.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern int pqr_UploadStudyFileWithNewName(IntPtr handle, string lpfilename, string lpnewname, bool boverwriteifexists, String lpowner, string lpinstanceuid, int istudydate, string lpnewfilename, ref calvavexPIF_OBJECTHEADER lppobheader, IntPtr lpcallback, IntPtr lpuserdata);

        /// <summary>
        /// The caller supplies a buffer at least the size of SMGPR_STUDY for the native side to
        /// fill.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern bool pqr_GetStudyRoot(IntPtr handle, IntPtr study, string owner, string studyInstanceUID);

        #region Patient Measurment calls 
        /// <summary>
        /// Results come back through the reference parameters; the int return is the call status.
        /// </summary>
        [DllImport("PicomQRC.dll")]
        public static extern int pqr_GetBostonZscore(IntPtr hQR, int iRegNum, float fMeasurement,
           float fBsa, float fAgeYears, int iSex, ref float fZscore, ref float fMinCI, ref float fMaxCI,
           ref float fYmean);

        [DllImport("PicomQRC.dll")]
        public static extern double pqr_GetPhnZscore(string pcMeasureName, double fValue, double fBsa);
        #endregion 

        #region Database Access
        /********************************************************************************
            function:    pqr_smgdb_OpenDataSource
            description:   Obtains a handle to an already opened database.
            
            returns: A valid handle to the datasource or NULL if unsuccessful (checking LastError is recommended)
            
            lpszdsn - a string which efines the data source may be either a DSN from the ODBC manager or an 
                explicit connection string e.g. "DSN=picom;UID=Master_UID;PWD=Master_PWD;"
        
        ********************************************************************************/
        [DllImport("PicomQRC.dll")]
        public static extern IntPtr pqr_smgdb_OpenDataSource(IntPtr hpicomqr, string lpszdsn);

        /********************************************************************************
            function:    pqr_smgdb_CloseDataSource
            description:   closes an already open database.
          
            hDB - The database handle to close - this handle is then invalid.
        
        ********************************************************************************/
        [DllImport("PicomQRC.dll")]
        public static extern void pqr_smgdb_CloseDataSource(IntPtr hpicomqr, IntPtr hDB);

        /********************************************************************************
            function:   pqr_smgdb_ExecuteStatement
            
            description:   Executes an SQL statment string on a given datasource and returns
                            the result in a byte array. 
            
            hQR - The nore patient query connection handle as obtained with some other QR functions e.g open_connection
            
            hDB - Handle of the DSN as obtained erlier with pqr_smgdb_OpenDataSource
        
        ********************************************************************************/
        [DllImport("PicomQRC.dll")]
        public static extern IntPtr pqr_smgdb_ExecuteStatement(IntPtr hQR, IntPtr hDB, string lpszStatement, ref int lpiErrorCode, ref int lpiNumRecords, ref int lpiDataSize);

        /********************************************************************************
            function:   pqr_smgdb_FreeExecuteStatement Used to free the databuffer
            
            description:    Frees the data buffer returned when executing SQL statements on a database.
        
        ********************************************************************************/
        [DllImport("PicomQRC.dll")]
        public static extern void pqr_smgdb_FreeExecuteStatement(IntPtr lpszOutData);
        #endregion Database Access

        #region Windows API
        /*********************************************************
        ---CopyMemory---
        Part of the kernel32 Windows API., copies a block of bytes from one place to another.

        Source - The pointer to the source buffer.
        Destination - The pointer to the destination buffer.
        Length - the size in bytes of the data that is to be copied.


        *********************************************************/
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
        //kernel32
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        /// <summary> Brings the thread that created the specified window into the foreground and activates the window.
        /// Keyboard input is directed to the window, and various visual cues are changed for the user. The system assigns a slightly higher priority to
        /// the thread that created the foreground window than it does to other threads.</summary>
        /// <param name="hWnd"> A handle to the window that should be activated and brought to the foreground</param>
        /// <returns>If the window was brought to the foreground, the return value is true. If the window was not brought to the foreground,
        /// the return value is false.</returns>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary> Copies the text of the specified window's title bar (if it has one) into a buffer. If the specified window is a control, the text of the
        /// control is copied.</summary>
        /// <param name="hWnd">  A handle to the window or control containing the text.</param>
        /// <param name="text"> StringBuilder - The buffer that will receive the text. </param>
        /// <param name="count"> int - The maximum number of characters to copy to the buffer, including the null character.
        /// If the text exceeds this limit, it is truncated. </param>
        /// <returns> If the function succeeds, the return value is the length, in characters, of the copied string,
        /// not including the terminating null character. If the window has no title bar or text, if the title bar is empty,
        /// or if the window or control handle is invalid, the return value is zero.</returns>
        [DllImport("user32.dll")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// Retrieves a handle to a window whose class name and window name match the specified strings.
        /// The function searches child windows, beginning with the one following the specified child window.
        /// </summary>
        /// <param name="hWndParent">A handle to the parent window whose child windows are to be searched.</param>
        /// <param name="hWndChildAfter">A handle to a child window. The search begins with the next child window in the Z order. The child window must be a direct child window of hwndParent, not just a descendant window.</param>
        /// <param name="lpClassName">The class name or a class atom created by a previous call to the RegisterClass or RegisterClassEx function. The atom must be placed in the low-order word of lpszClass; the high-order word must be zero.</param>
        /// <param name="lpWindowName">The window name (the window's title). If this parameter is NULL, all window names match.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpClassName, string lpWindowName);


        #endregion Windows API

        #endregion

        #region Methods
        /// <summary>
        /// The list is always created by the constructor, so callers can iterate it without a null
        /// check.
        /// </summary>
        public class StudyFiles
        {
            public List<PifObject> pifObj;

            internal StudyFiles()
            {
                if (pifObj == null)
                    pifObj = new List<PifObject>();
            }
        }

        /// <summary>
        /// Holds one native object header together with its entries in file order.
        /// </summary>
        public class PifObject
        {
            public calvavexPIF_OBJECTHEADER Header;
            public List<calvavexPIF_OBJECTENTRY> Entries;
            
            /// <summary>
            /// Entries starts as an empty list, never null, so objects with zero entries need no
            /// special handling.
            /// </summary>
            public PifObject()
            {
                if (Entries == null)
                    Entries = new List<calvavexPIF_OBJECTENTRY>();
            }
        }

        public static bool ValidatePqrHandle(IntPtr handle)
        {
            // Zero and -1 are both treated as "no connection" and rejected without any native
            // call.
            if ((handle == IntPtr.Zero) || (handle.Equals(new IntPtr(-1))))
                return false;

            // A positive account type is the only sign accepted that the connection is still live.
            if (pqr_GetAccountType(handle) > 0)
                return true;

            // A dead connection is disconnected before reporting failure; any exception from that
            // call is swallowed so validation itself never throws.
            try
            {
                pqr_Disconnect(handle);
            }
            catch
            {
            }
            // The handle parameter is passed by value, so this assignment is local to the method.
            handle = new IntPtr(-1);
            return false;
        }

        /// <summary>
        /// Returns null for missing owner, missing UID or an unusable handle, otherwise a possibly
        /// empty set of objects.
        /// </summary>
        public static StudyFiles GetStudyFiles(IntPtr handlerQRC, string owner, string studyUID, DateTime studyDate)
        {
            StudyFiles studyFiles = null;
            int iStudyDate = 0;
            // The archive takes dates as yyyyMMdd integers, for example 15 March 2021 becomes
            // 20210315.
            if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(studyUID) || !Int32.TryParse(studyDate.ToString("yyyyMMdd"), out iStudyDate))
            {
                return studyFiles;
            }

            if (!srPicomQRC.ValidatePqrHandle(handlerQRC))
            {
                return studyFiles;
            }
            int iNumObjects = 0;
            IntPtr pFileObject = pqr_ListStudyFilesWithTimes(handlerQRC, owner, studyUID, iStudyDate, ref iNumObjects,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // From this point the caller gets a non-null StudyFiles, possibly with an empty list;
            // null is returned only for missing owner or UID or an unusable handle.
            studyFiles = new StudyFiles();

            if (iNumObjects > 0)
            {
                // The native list is an array of iNumObjects pointers, one per object, not an
                // array of structures, so the pointers are copied out first and each one is
                // followed separately.
                IntPtr[] fileBuffer = new IntPtr[iNumObjects];
                Marshal.Copy(pFileObject, fileBuffer, 0, iNumObjects);
                // Each native element is one header immediately followed by its dwNumEntries
                // entries, so entry j starts at header size + entry size * j; with a 100-byte
                // header and 300-byte entries, entry 2 starts 700 bytes past the element pointer.
                int size = Marshal.SizeOf(typeof(calvavexPIF_OBJECTENTRY));
                // One scratch buffer each for header and entry is reused for every object, so
                // allocation does not grow with the object count; both are released only after the
                // loop.
                IntPtr headerBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(calvavexPIF_OBJECTHEADER)));
                IntPtr entryBuffer = Marshal.AllocHGlobal(size);
                for (int i = 0; i < iNumObjects; i++)
                {
                    IntPtr originalPointer = fileBuffer[i];

                    CopyMemory(headerBuffer, originalPointer, Marshal.SizeOf(typeof(calvavexPIF_OBJECTHEADER)));
                    calvavexPIF_OBJECTHEADER pifObjectheader = (calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(headerBuffer, typeof(calvavexPIF_OBJECTHEADER));
                    PifObject pifobj = new PifObject();
                    pifobj.Header = pifObjectheader;
                    studyFiles.pifObj.Add(pifobj);

                    // The entry count comes from the native header and is trusted as given to
                    // decide how far past the header to read.
                    for (int j = 0; j < pifObjectheader.dwNumEntries; j++)
                    {
                        // The offset is computed from the managed marshal sizes, so these struct
                        // definitions must match the native byte layout exactly or every entry
                        // after the first is read from the wrong place.
                        CopyMemory(entryBuffer, originalPointer + Marshal.SizeOf(typeof(calvavexPIF_OBJECTHEADER)) + size * j, size);

                        calvavexPIF_OBJECTENTRY pifObjectentry = (calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(entryBuffer, typeof(calvavexPIF_OBJECTENTRY));
                        pifobj.Entries.Add(pifObjectentry);
                    }
                }
                Marshal.FreeHGlobal(entryBuffer);
                Marshal.FreeHGlobal(headerBuffer);
            }

            // The list is handed back even when no objects were reported, so the native call's
            // pointer is always released here.
            pqr_FreeStudyList(pFileObject);
            return studyFiles;
        }

        public static SMGPR_STUDY GetStudy(IntPtr handle, string owner, string studyUID)
        {
            SMGPR_STUDY st = new SMGPR_STUDY();

            if (!ValidatePqrHandle(handle))
            {
                return st;
            }

            // The native call fills this unmanaged block, which is sized from the packed managed
            // layout and must match the native record size.
            IntPtr hglobal = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SMGPR_STUDY)));
            // If the lookup fails the caller receives an all-default record, the same value
            // returned for an unusable handle.
            if (pqr_GetStudyRoot(handle, hglobal, owner, studyUID))
                st = (SMGPR_STUDY)Marshal.PtrToStructure(hglobal, typeof(SMGPR_STUDY));
            Marshal.FreeHGlobal(hglobal);
            return st;
        }

        /// <summary>
        /// Returns the full path of the saved file, or null when the handle is unusable or the
        /// native download reports a nonzero code.
        /// </summary>
        public static string DownloadStudyFile(IntPtr handle, string owner, string studyUID, DateTime studyDate, string fileRequested, string dwnldPath = null)
        {
            string filePath = null;
            // The folder and file name are joined by plain concatenation, so a supplied download
            // path needs a trailing separator; the temp path from Path.GetTempPath already ends in
            // one.
            string wkDir = string.IsNullOrEmpty(dwnldPath) ? Path.GetTempPath() : dwnldPath;

            // Any existing copy at the target path is removed first, before the handle is checked,
            // so a stale file is never returned as the download.
            System.IO.File.Delete(wkDir+fileRequested);
            if (!srPicomQRC.ValidatePqrHandle(handle))
            {
                return filePath;
            }

            // The native call writes the name it actually saved under into this 254-byte ANSI
            // buffer, which may differ from the requested name.
            IntPtr lpfilename = Marshal.AllocHGlobal(254);
            int date = Convert.ToInt32(studyDate.ToString("yyyyMMdd"));
            // Only a zero return counts as success; any other code leaves the result null.
            if (pqr_DownloadStudyFile(handle, fileRequested, owner, studyUID, date, wkDir, lpfilename, IntPtr.Zero, IntPtr.Zero) == 0)
            {
                string filename = Marshal.PtrToStringAnsi(lpfilename);
                filePath = wkDir + filename;
            }
            // The name buffer is freed on both success and failure paths.
            Marshal.FreeHGlobal(lpfilename);
            return filePath;
        }

        /// <summary>
        /// Keeps the short and extended UID fields consistent with the 63-character limit of the
        /// short field.
        /// </summary>
        public static void SetStudyInstanceUID(ref PIF_JPEGHEADER header, string szStudyInstanceUID)
        {
            // The short UID field holds at most 63 characters plus its terminator, so a longer UID
            // goes whole into the 80-byte extended field and only its first 63 characters into the
            // short one; a 70-character UID keeps all 70 in szStudyInstanceUIDEx.
            if (!string.IsNullOrEmpty(szStudyInstanceUID) && szStudyInstanceUID.Length > 63)
            {
                header.szStudyInstanceUIDEx = szStudyInstanceUID;
                header.szStudyInstanceUID = szStudyInstanceUID.Substring(0, 63);
            }
            else
            {
                // UIDs of 63 characters or fewer, including null or empty, go only into the short
                // field and leave szStudyInstanceUIDEx unchanged.
                header.szStudyInstanceUID = szStudyInstanceUID;
            }
        }
        #endregion Methods
    }
}
