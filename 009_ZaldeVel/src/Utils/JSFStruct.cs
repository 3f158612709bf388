using System;
using System.Runtime.InteropServices;

namespace ZaldeVel.Utils
{
    /// <summary>
    /// Container for the header layout found at the start of JSF image files.
    /// </summary>
    public class JSFStruct
    {
        /// <summary>
        /// Pack = 1 with sequential layout keeps every field at the exact byte offset it has in the
        /// file, with no padding, so reordering or resizing any field shifts everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct calvavexPIF_JPEGHEADER
        {
            /// <summary>
            /// The version decides the layout; dwNumPlanes and dwCompressionAlgorithm at the end
            /// are only meaningful for version 2.
            /// </summary>
            public UInt32 dwVersion;    // JPEG version number (1 or 2)
            public Int32 dwNumEntries;	// Number of header entries followed.

            // dwNumEntries Header Entries are defined as below
            // C-store PDU
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szDisplayDesc;    // Image display description
            /// <summary>
            /// ByValTStr fields are fixed-size ANSI buffers: SizeConst is a byte count and includes
            /// the terminating zero, so at most 127 characters come through here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientName;    // Image patient name
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPatientID;      // Image patient ID
            /// <summary>
            /// Dates are stored as integers, e.g. 20020116 for 16 January 2002, which
            /// ConvertIntstringToDateString can format after ToString().
            /// </summary>
            public Int32 iStudyDate;        // Study date in YYYYMMDD (4+2+2) format
            public Int32 iBirthDate;        // patient's birth date
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szGender;         // patient's gender
            public Int32 iAge;              // patient's age in YYYMMDD format
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInstitution;    // Image Institution
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szStudyInstanceUID;   // Unique Study Instance ID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szRefPhys;            // Referring Physican ID

            // MR portion	
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSeriesInstanceUID;  // Unique Series Instance ID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szReadPhys;           // Interpreting/Reading Physician ID
            /// <summary>
            /// Only the values listed here are named; other numbers are passed through unchanged.
            /// </summary>
            public UInt32 dwObjectType;         // Object Type			// 0: CT Image; 1: MR Image; 2: US image
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 60)]
            public string szFuture2;

            // Common portion
            public Int32 Xdim;	// Actual X dimension of image, includes column pad at end of row
            public Int32 Ydim;	// Actual Y dimension of image
            public Int32 Nimgs;	// Number of images acquired
            public Int32 iWinWidth;			// step1: show window width
            public Int32 iWinCenter;		// step2: show window level
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szImageType;      // 2 char type (CT or MR), 5th char JPEG type (16 or 24 bits)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szSopClassUID;    // SOP class UID for the image
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szSopInstanceUID; // SOP instance UID for the image
            public Int32 iStudyTime;        // Study Time in HHMMSS (2+2+2) format
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szAccessionNumber;			// Accession number
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szModality;					// modality associated with the image
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szManufacturer;				// Company name of the manufacturer
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szFuture3;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyDesc;					// Study description
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSeriesDesc;					// Series description
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDept;						// Department for this study
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPerformPhys;				// Physician performing this study
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szFuture4;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szScannerName;				// Scanner station name
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szAdmitDiagnosis;				// Admit diagnosis
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientSize;				// Patient size
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientWeight;				// Patient weight
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPatientComments;			// Patient comments

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szContrastBolusAgent;			// Contrast bolus agent
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szBodyPartExamined;			// Body part examined

            /// <summary>
            /// Doubles are 8 bytes with no alignment padding because of Pack = 1, so the text field
            /// after it starts right after its last byte.
            /// </summary>
            public double dSliceThickness;				// Slice thickness
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szKvp;						// Kilovoltage per peak
            public double dSliceSpace;					// Space between slices
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szGantryDetectorTilt;			// Detector tilt
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szTableHeight;				// Table height

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szExposureTime;				// X-ray Exposure time
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szXTubeCurrent;				// X-ray tube current
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPatientPos;         // Patient position
    
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szStudyID;            // Study ID associated with this object
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szSeriesNum;          // Series number of this object
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szPatientOrientation;	// Orientation of the patient
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImagePos;			// Image position
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImageOrientation;	// Image orientation
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szFrameOfRefUID;		// Frame of reference this object is in
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szTemporalRes;		// Temporal resolution of cardiac images, 0.0 if unknown
            public Int32 iImagesInAcquisition;	// Unkown = 0
            public double dSliceLoc;				// 0.0 if unknown
            public Int32 iNumStudyImages;		// Unknown = 0
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szImageComments;		// Image comments

            public Int32 iSamplesPerPixel;      // Unknown = 0
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szPhotometricInterpretation;		// Image color type
            public Int32 iNumFrames;				// Unknown = 0
            public double dPixelSpacing;			// 0.0 if unknown
            public Int32 iBitsAllocated;			// Unknown = 0
            public Int32 iBitsStored;			// Unknown = 0
            public Int32 iHighBit;				// Unknown = 0
            public Int32 iPixelRep;				
            /// <summary>
            /// Example: with slope 2 and intercept -1024, a stored value of 600 displays as 600 * 2
            /// - 1024 = 176.
            /// </summary>
            public double dRescaleIntercept;		// displayed pixel value = data * m + b, where m is slope and b is intercept
            public double dRescaleSlope;			// If unknown, m=1 and b=0
            public float fFrameRate;				// no clue even in DICOM

            // new V2.0 Fields
            public UInt32 dwNumPlanes;    // 0=sagittal, 1=coronal, 2=axial
            public UInt32 dwCompressionAlgorithm; // 1=lossy, 2=lossless, 3=lossless/lossy
            /// <summary>
            /// The trailing reserved block fixes the total header size; its length must shrink by
            /// exactly what any new field adds so the size stays the same.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1012)]
            public byte[] Future;	// Unused.
        }
        
    }
    
}
