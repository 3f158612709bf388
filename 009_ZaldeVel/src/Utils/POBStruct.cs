using System;
using System.Runtime.InteropServices;

namespace ZaldeVel.Utils
{
    /// <summary>
    /// Layouts for the object archive files: a fixed 1300-byte header followed by dwNumEntries
    /// entries of 264 bytes each.
    /// </summary>
    class POBStruct
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct calvavexPIF_OBJECTHEADER
        {
            /// <summary>
            /// The offset and size pairs on each field are the file's byte layout; with Pack = 1
            /// they must stay in step with the declared types.
            /// </summary>
            public UInt32 dwVersion;                                //0,4
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szInstanceUID;                            //4,128	  // SOP Instance UID - Defines file name when saved to disk
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szObjectID;                               //132,128  // Unique object patient ID
            public Int32 iStudyDate;                                //260,4    // Study Date in YYYYMMDD (4+2+2)
            public UInt32 dwObjectType;                             //264,4    // PIF Object Type
            /// <summary>
            /// A C# bool is marshaled as a 4-byte Win32 BOOL by default, which is why this field
            /// takes 4 bytes and the next starts at 272.
            /// </summary>
            public bool bOverwrite;                                 //268,4   // Overwrite previously saved objects with same SOP Instance UID.
            public UInt32 dwNumEntries;                             //272, 4  // Number of objects
            public UInt32 dwFlags;	                                //276,4    // additional features required
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szDescription;                            //280,64   // Description of this object
            public Int32 iAutoDeleteDate;		                    //344,4    // Flag sent to JALMETIX 5000 to auto-delete this object after expiration (YYYYMMDD), this date must be before the auto-delete date in JALMETIX 5000.
            public Int32 iReserved;		                            //348,4    // Reserved
            public Int32 iArchiveVolumeID;		                    //352,4    // Archive volume ID number where this object resides. =0 if unknown
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szSeriesInstanceUID;		                //356,128   // Series Instance ID number
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyID;                                //484,32    // Study ID. It is unique among objects of the same patient ID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientName;                            //516,128   // Patient Name
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientID;                              //644,32    // Patient ID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szGender;                                 //676,8     // Patient Gender
            public Int32 iBirthDate;                                //684,4     // Patient Birth Date
            public Int32 iBlockSizeFlag;		                    //688,4            // Block Size Flag
            public Int32 iIMGAorJSFA;		                        //692,4    // 01/16/02 Store object type (0=JSF,1=IMGA)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szOwner;                                  //696,32     // object ownership type
            /// <summary>
            /// This field has no offset note; it occupies 728 to 731, so szSignedBy starts at 732.
            /// </summary>
            public Int32 iSuggestedNameBase;	                    // 05/31/02 Suggested name of file (CT/CR/JAN 12, 2002)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSignedBy;                               //732,64  // Signature ID for signed object
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSignedAccountID;                        //796,32   // Unique Acct ID for signed object
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szControlFilename;                        //828,64     // Archive Control File Name Where PIF is stored
	        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string szSignedTimeStamp;		                //892,24        // Time Signed
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSopClassUID;                            //916,64    // SOP Class UID for the object
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szObjectSig;                              //980,20	   // raw data signature
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPobname;                                //1000,32   // File name where PIF stored
            /// <summary>
            /// Creation date is listed as yyyyddmm, not the YYYYMMDD used by the other date fields,
            /// so it cannot be passed straight to the YYYYMMDD converter.
            /// </summary>
            public Int32 iCreatedDate;                              //1032,4   // Creation date in yyyyddmm format (int)
            public Int32 iCreatedTime;                              //1036,4   // Creation time in hhmmssmmm format (int)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szCreatedBy; 	                            // 1040,64       // Signature ID of signee that created PIF
            /// <summary>
            /// The 196 unused bytes bring the header to exactly 1300 bytes (1104 + 196).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr,SizeConst=196)]
	        public string Future;		                            //1104,196 // Unused (0's are stored in these bytes)
        }//1300 bytes

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct calvavexPIF_OBJECTENTRY
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szFileName;                               //0,128  // Filename O/S compatible (like 00000000.000) 
            /// <summary>
            /// FILETIME is two 32-bit halves (low then high) counting 100-nanosecond ticks, taking
            /// 8 bytes.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime; //128,8 // defines acquisition date+time
            public Int32 iEntryIndex;	                                       //136,4   // not applicable
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szObjectSig;                                   //140,20  // Signature for this object - SHA1 encoded
            public Int32 iNumImages;		                                //160,4    // Number of images in this object.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
            public string szReserved;                                   //164,92  // Not applicable

            public Int32 iArchiveVolumeID;//256,4
            /// <summary>
            /// Bytes 260 to 263; ends the entry at 264 bytes.
            /// </summary>
            public UInt32 dwObjectSize;	
        }//264 bytes

        /// <summary>
        /// This struct cannot be marshaled in one read: the entry array is a reference field with
        /// no fixed size, so the header and each of the dwNumEntries entries are read separately.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct PIF_OBJECT
        {
            public calvavexPIF_OBJECTHEADER Header;

            public calvavexPIF_OBJECTENTRY[] Object;
        }
    }
}
