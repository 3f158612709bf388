/*
 * Exposes a native client library and several Windows system DLLs to .NET through P/Invoke
 * declarations and fixed-layout records. Login and ReLogin call a native connect routine. When it
 * returns a positive non-zero pointer, they wrap it in a Handle, whose constructor opens three
 * named data sources on that connection. Callers run SQL through Handle.ExecuteStatement, which
 * picks a data-source handle and a per-source lock by name. Each returned pointer goes to
 * FreeExecuteStatement, and Logout closes the data sources before disconnecting the connection.
 * Structs holds the records, buffer helpers and callback delegates that the ExternFunctions
 * declarations marshal to and from native memory.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace FenviBex.Utils
{
    /// <summary>
    /// Both login methods catch every exception and report any failure as a null Handle, so callers
    /// test for null rather than wrapping the call in try/catch.
    /// </summary>
    public static class JalmetixQRC
    {

        /// <summary>
        /// If credentials are failed, this function would fail and return null
        /// However, it does consume a limited resource which prevents the next login from happening until you login/logout successfully.
        /// Therefore, even when login fails, this function can throw an exception and then the subsequent ReLogin will never succeed.
        /// Our C++ code will work this way. Therefore we don't want this behavior to happen.
        /// 
        /// Therefore, we should always handle the exception, if one is thrown; ignore it and continue to the ReLogin function
        /// </summary>
        public static JalmetixQRC.Handle Login(string username, string password, string JalmetixServerURL, int JalmetixServerPort)
        {
            // The try also covers the Handle constructor, which opens data sources through native
            // calls, so an exception thrown there also ends as a null return.
            try
            {
                // Native code receives this 32-byte buffer during the connect call; the method
                // does not read it afterwards, so whatever is written into it is discarded.
                byte[] feedback = new byte[32];
                // The port is narrowed to ushort and then widened back to the int the import
                // expects, so values outside 0..65535 wrap: 70000 becomes 4464 and -1 becomes
                // 65535.
                IntPtr connectionHandle = JalmetixQRC.ExternFunctions.pqr_JalmetixWebConnect(JalmetixServerURL, (ushort)JalmetixServerPort, username, password, feedback);
                // Only a non-zero handle whose value is positive is wrapped.
                // Anything else counts as a failed login and yields null.
                if (connectionHandle != IntPtr.Zero && connectionHandle.ToInt64() > 0)
                    return new JalmetixQRC.Handle(connectionHandle);
                else
                    return null;
            }
            catch
            {
                // Any exception is reported the same way as rejected credentials, so a caller
                // cannot tell a thrown error from a refused login by the return value.
                return null;
            }
        }

        /// <summary>
        /// Same shape as Login, but it uses the alternate connect entry point, which takes no
        /// feedback buffer and declares the port as UInt16.
        /// </summary>
        public static JalmetixQRC.Handle ReLogin(string username, string password, string JalmetixServerURL, int JalmetixServerPort)
        {
            try
            {
                // The ushort cast wraps out-of-range ports exactly as in Login; for example, 65536
                // becomes 0.
                IntPtr connectionHandle = JalmetixQRC.ExternFunctions.pqr_SystemConnectAltLogin(JalmetixServerURL, (ushort)JalmetixServerPort, username, password);
                // ToInt64 reads the pointer as signed, so in a 64-bit process a pointer with its
                // top bit set counts as negative and yields null, just like a zero handle.
                if (connectionHandle != IntPtr.Zero && connectionHandle.ToInt64() > 0)
                    return new JalmetixQRC.Handle(connectionHandle);
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the interop layouts, buffer helpers and callback delegates. A ByValTStr field is a
        /// fixed-width ANSI character array stored inline in the record, because StructLayout
        /// defaults to CharSet.Ansi. A longer managed string is cut to SizeConst - 1 characters
        /// plus a terminator when marshaled to native memory.
        /// </summary>
        public static class Structs
        {
            // some constants used when marshaling string data
            private const int MAX_PATH = 260;

            /// <summary>
            /// Returns a zero-filled byte array whose length is the unmanaged size of t as computed
            /// by Marshal.SizeOf; for example, LASTINPUTINFO gives 8 bytes. A type that has no
            /// marshalable layout makes SizeOf throw ArgumentException.
            /// </summary>
            public static byte[] TypeBytes(Type t)
            {
                return new byte[Marshal.SizeOf(t)];
            }

            /// <summary>
            /// The array length equals the byte size, so the buffer holds four times as many bytes
            /// as the type needs. For SystemTime, a 16-byte layout gives int[16], which is 64
            /// bytes. That is always enough room for PinnedObject to read from.
            /// </summary>
            public static int[] TypeInt(Type t)
            {
                return new int[Marshal.SizeOf(t)];
            }

            /// <summary>
            /// Builds a new instance of t from the raw bytes at the start of data. data must span
            /// at least Marshal.SizeOf(t) bytes, that is, data.Length * 4 of them. A value type
            /// comes back boxed, so callers cast or unbox the result.
            /// </summary>
            public static object PinnedObject(int[] data, Type t)
            {
                // Pinning keeps the array at a fixed address while PtrToStructure reads from it;
                // without the pin, the garbage collector could move the array mid-read.
                GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    return Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), t);
                }
                finally
                {
                    // Freeing the handle in finally releases the pin even when PtrToStructure
                    // throws; otherwise the array would stay fixed in the managed heap.
                    pinned.Free();
                }
            }

            //from winmm.dll
            [StructLayout(LayoutKind.Sequential)]
            public struct MCI_GENERIC_PARMS
            {
                /// <summary>
                /// The single field is pointer-sized, so this record takes 4 bytes in a 32-bit
                /// process and 8 in a 64-bit one. It travels by ref through the second
                /// mciSendCommand overload.
                /// </summary>
                public IntPtr dwCallback;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct MCI_OPEN_PARMS
            {
                /// <summary>
                /// The record is passed by ref to the first mciSendCommand overload, so winmm's
                /// writes to it, such as the opened device id, are copied back into the caller's
                /// variable.
                /// </summary>
                public IntPtr dwCallback; // as MCI params structs
                public uint wDeviceID;
                /// <summary>
                /// The three string members are raw pointers, not strings. The caller must place
                /// each text in unmanaged memory, for example with Marshal.StringToHGlobalAnsi, and
                /// free it after the call.
                /// </summary>
                public IntPtr lpstrDeviceType;
                public IntPtr lpstrElementName;
                public IntPtr lpstrAlias;
            }

            /// <summary>
            /// WSAStartup fills this record through a ref parameter. Its two character arrays are
            /// inline and use the default sequential packing.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct WSADATA
            {
                public Int16 wVersion;
                public Int16 wHighVersion;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
                public String szDescription;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
                public String szSystemStatus;
                /// <summary>
                /// Reading these two fields raises a compiler warning because they are marked
                /// Obsolete. They must stay in the record, because removing either one would move
                /// dwVendorInfo to a different offset.
                /// </summary>
                [Obsolete]
                public Int32 wMaxSockets;
                [Obsolete]
                public Int32 wMAXUDPDG;
                /// <summary>
                /// The field is pointer-sized, so its offset and the total record size differ
                /// between 32-bit and 64-bit processes.
                /// </summary>
                public IntPtr dwVendorInfo;
            }

            /// <summary>
            /// Pack = 1 removes all padding, so every offset is the sum of the widths before it.
            /// dwSize takes bytes 0-3, szTitleOfRespect starts at 4, szLastName at 12 and
            /// szFirstName at 44. Changing any width shifts every later field.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public class PatientStruct
            {
                /// <summary>
                /// Nothing in this class computes dwSize; it keeps the 0 from its initializer until
                /// a caller assigns it.
                /// </summary>
                public uint dwSize = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
                public String szTitleOfRespect = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szLastName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szFirstName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
                public String szMiddleInitial = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szPatientID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szAddress = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szCity = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szState = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szZip = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szHomePhone = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szWorkPhone = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szEmail = "";
                public int iBirthDate = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
                public String szGender = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
                public String szOtherPatientNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szOccupation = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szHighestEducation = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szEthnicGroup = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szLivingArrangements = "";
                /// <summary>
                /// Because Pack = 1 applies, the 8-byte qwModalities that follows these two floats
                /// sits directly after them, with no alignment gap.
                /// </summary>
                public float fHeight = 0.0f;
                public float fWeight = 0.0f;
                public UInt64 qwModalities = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szInsuranceCompany = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szInsurancePlanCode = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szFamilyDoctor = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public String szPatientComments = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
                public String szFullName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 68)]
                public String szR2 = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szSSN = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szR3 = "";
                public uint dwModalities = 0;
                public int iRegistrationDate = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szOwner;
                public int iRegistrationTime;
                public uint dwStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szLastNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szFirstNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szMiddleInitialEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 144)]
                public String szFullNameEx = "";
                /// <summary>
                /// The class leaves this array null. Once assigned, it must hold exactly 3800
                /// bytes, because an embedded ByValArray whose length differs from SizeConst makes
                /// marshaling throw.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800)]
                public byte[] Future;

            }

            // Study structure
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StudyStructure
            {
                /// <summary>
                /// This value type has the same field list, order and widths as the StudyStruct
                /// class. Because it is passed with ref to pqr_AdvancedCreateAddStudy and to one
                /// pqr_GetStudyRoot overload, native writes are copied back into the caller's
                /// variable.
                /// </summary>
                public uint dwSize;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccountID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPatientID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szOwner;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReadPhys;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szRefPhys;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szTech;
                public int iStudyDate;
                public uint dwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szProcedureDesc;
                public uint dwActionStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSSN;
                public uint dwReserved2;
                public float fHeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szSeries;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyType;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccessionNumber;
                public uint dwOnlineStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szFilesPath;
                public float fWeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szArchiveInfo;
                public int iCreatedDate;
                public int iCreatedTime;
                public int iModifiedDate;
                public int iModifiedTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSource;
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szRemarks;
                public UInt64 qwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Reason;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string Priority;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Diagnosis;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string Location;
                public int inImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public string szNotes1;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public string szNotes2;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOwners;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOrders;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReaderID;
                public int iUpdateAuditFlag;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szRefPhysEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReferId;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szReadPhysEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szProcedureDescEx;
                public int iFollowupDate;
                public int iFollowupTime;
                /// <summary>
                /// A default StudyStructure leaves Future null. When assigned, the array must
                /// contain exactly 2424 bytes to match SizeConst.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2424)]
                public byte[] Future;
            }

            /// <summary>
            /// This is the reference-type twin of StudyStructure. As a class it crosses into native
            /// code as a pointer to a marshaled copy. Because its fields include strings, that copy
            /// travels inward by default, and no [Out] attribute is declared on its parameters
            /// here.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public class StudyStruct
            {
                /// <summary>
                /// dwSize and the other uninitialized numeric fields start at 0; the string fields
                /// start as empty strings from their initializers.
                /// </summary>
                public uint dwSize;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szAccountID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szPatientID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szStudyID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szInstanceUID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szOwner = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szReadPhys = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szRefPhys = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szTech = "";
                public int iStudyDate = 0;
                /// <summary>
                /// The record carries both a 32-bit dwModality and the 64-bit qwModality further
                /// down. They are separate fields, so setting one does not change the other.
                /// </summary>
                public uint dwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szProcedureDesc = "";
                public uint dwActionStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szSSN = "";
                public uint dwReserved2;
                public float fHeight = 0.0f;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szSeries = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szStudyType = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szAccessionNumber = "";
                public uint dwOnlineStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szFilesPath = "";
                public float fWeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szArchiveInfo = "";
                public int iCreatedDate;
                public int iCreatedTime;
                public int iModifiedDate;
                public int iModifiedTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szSource = "";
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szRemarks = "";
                public UInt64 qwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String Reason = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String Priority = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String Diagnosis = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String Location = "";
                public int inImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public String szNotes1 = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public String szNotes2 = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szLinkedOwners = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szLinkedOrders = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szReaderID = "";
                public int iUpdateAuditFlag;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public String szRefPhysEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szReferId = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public String szReadPhysEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szProcedureDescEx = "";
                public int iFollowupDate;
                public int iFollowupTime;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2424)]
                public byte[] Future;
            }

            /// <summary>
            /// This is a doubly linked node. Command holds the command payload, and lpPrev and
            /// lpNext are managed references to neighbouring entries of the same class.
            /// </summary>
            public class pqrPQR_CC_MULTILINE_ENTRY
            {
                public uint dwCommand;
                public pqrPQR_CC_MULTILINE_COMMAND Command;
                public pqrPQR_CC_MULTILINE_ENTRY lpPrev;
                public pqrPQR_CC_MULTILINE_ENTRY lpNext;
            }

            /// <summary>
            /// A C# struct is Sequential by default, so the fields are laid out in declaration
            /// order even without a StructLayout attribute.
            /// </summary>
            public struct pqrPQR_CC_MULTILINE_COMMAND
            {
                public UInt32 dwFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public String szCommand; //create path, launch exe, etc
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
                public String sszCmdLine; //keys in case of launch.
                public Int32 iPobIndex;
                public UInt32 dwPobType;
                /// <summary>
                /// SizeConst works out to MAX_PATH * 3 = 780 characters, three times the
                /// 260-character width given to szFileName.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH * 3)]
                public String szMasks;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
                public String szFileName; //for rename, delete
                /// <summary>
                /// At 4096 characters, this is the widest inline text in this record.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
                public String szData; //string data to be inserted into a file, used during "Download"
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3556)]
                public String szFuture;
            }

            /// <summary>
            /// One configuration entry. Its character arrays are inline, and lpMultiLineData is the
            /// only reference-typed member.
            /// </summary>
            public struct pqrPQR_CLIENT_CONFIG_ENTRY
            {
                public uint dwType;
                public uint dwTokenClientFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szEntryName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szDescription;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szShellExec;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public String szCmdLine;
                /// <summary>
                /// The constant expression evaluates to 64 / 4 = 16 characters.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64 / 4)]
                public String szStudyModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szObjectType;
                public uint dwSendDataSets;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szRequiredPobObjects;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szRunPath; //any writable path
                /// <summary>
                /// Boolean fields marshal as a 4-byte Win32 BOOL by default, not as a single byte.
                /// </summary>
                public Boolean bUseDosNames;
                public pqrPQR_CC_MULTILINE_ENTRY lpMultiLineData;
            };

            public struct pqrPQR_CLIENT_CONFIG_LIST
            {
                public uint dwEntries;
                /// <summary>
                /// The managed layout reserves room for exactly one inline entry after dwEntries.
                /// The count and the array length are independent, so a larger dwEntries does not
                /// add slots here.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
                public pqrPQR_CLIENT_CONFIG_ENTRY[] Entry;
            }

            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSPREP_QUERY_PARAMS
            {
                /// <summary>
                /// Every field before Future is a 4-byte int, so default packing adds no gaps.
                /// Future must hold exactly 1024 bytes when it is assigned.
                /// </summary>
                public uint dwSize;
                public int iToBirthDate;
                public int iToRegDate;
                public int iToStudyDate;
                public int iToCreatedDate;
                public int iToModifiedDate;
                public int iToAutoDeleteDate;
                public int iToRegTime;
                public int iToStudyTime;
                public int iToCreatedTime;
                public int iToModifiedTime;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
                public byte[] Future;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct calvavexPIF_OBJECTHEADER
            {
                /// <summary>
                /// UploadStudyFileWithNewName takes this header by ref, so any changes native code
                /// makes come back to the caller's copy.
                /// </summary>
                public uint dwVersion;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szObjectID;
                public int iStudyDate;
                public uint dwObjectType;
                /// <summary>
                /// The bool field marshals as a 4-byte BOOL, so the following fields start four
                /// bytes later than they would with a 1-byte bool.
                /// </summary>
                public bool bOverwrite;
                public uint dwNumEntries;
                public uint dwFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDescription;
                public int iAutoDeleteDate;
                public int iReserved;
                public int iArchiveVolumeID;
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
                /// <summary>
                /// Unlike the byte-array Future fields elsewhere, this tail is a 300-character
                /// inline string.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 300)]
                public string Future;
            }

            public struct calvavexPIF_OBJECTENTRY
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szFileName;
                /// <summary>
                /// FILETIME holds two 32-bit halves. ((long)dwHighDateTime &lt;&lt; 32) |
                /// (uint)dwLowDateTime gives a count that DateTime.FromFileTimeUtc turns into a
                /// date.
                /// </summary>
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
                public int iEntryIndex;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
                public string szObjectSig;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
                public string szReserved;
                public int iArchiveVolumeID;
                public uint dwObjectSize;
            }

            /// <summary>
            /// Pairs one header with a managed array of entries for use on the managed side. No
            /// DllImport signature shown here takes this type.
            /// </summary>
            public struct PIF_OBJECT
            {
                public calvavexPIF_OBJECTHEADER Header;
                public calvavexPIF_OBJECTENTRY[] Object;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct ADDSTUDYIMAGESHEADER
            {
                /// <summary>
                /// The entry count is kept in a header record of its own, which ADDSTUDYIMAGES
                /// embeds before its entry array.
                /// </summary>
                public int iNoEntries;
            }

            public struct ADDSTUDYIMAGESENTRY
            {
                public int iStudyDate;
                /// <summary>
                /// The expression evaluates to 32 * 2 = 64 characters, the same width given to
                /// szPatientID below.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32 * 2)]
                public string szOwner;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szAccession;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szStudyIUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32 * 2)]
                public string szPatientID;
            }

            [StructLayout(LayoutKind.Sequential)]
            public class ADDSTUDYIMAGES
            {
                /// <summary>
                /// The header is embedded inline, followed by room for exactly one entry.
                /// pqr_DisplayMultiStudyImages receives this object as a pointer.
                /// </summary>
                public ADDSTUDYIMAGESHEADER Header;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
                public ADDSTUDYIMAGESENTRY[] Entry;
            }
            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSMGPR_SORT_COLUMN
            {
                /// <summary>
                /// Default packing with a 4-byte bool gives this record 12 bytes: two ints and one
                /// BOOL.
                /// </summary>
                public int iColumn = 0;
                public int iTable = 0;
                public bool bAscending = false;
            }
            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSMGPR_SORT_COLUMNS
            {
                /// <summary>
                /// Only one Column field is declared, so the layout holds a single sort column
                /// whatever iNumSortColumns says.
                /// </summary>
                public int iNumSortColumns;
                public calvavexSMGPR_SORT_COLUMN Column;
            }
            [StructLayout(LayoutKind.Sequential)]
            public class AccountInfo
            {
                /// <summary>
                /// pqr_GetAccountInfo fills a raw byte[] rather than this class. Its bytes must be
                /// converted into this layout, much as PinnedObject converts an int buffer.
                /// </summary>
                public int iAccountType = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 240)]
                public String szFullname = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szNPI = "";
                /// <summary>
                /// The widths are spelled as products: 64 * 2 = 128 characters here, 32 * 2 = 64
                /// for szTelephone, 128 * 2 = 256 for szLinkedOwners and 64 * 4 = 256 for Future.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64 * 2)]
                public String szEmail = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32 * 2)]
                public String szTelephone = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szFax = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szPager = "";
                public uint dwAccountAccess = 0;
                public int iVirtualLink = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szVirtualAccountID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128 * 2)]
                public String szLinkedOwners = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szReadingGroup = "";
                public int iLicenseExpireDays = 0;
                public int iLastLogoutDate = 0;
                public int iLastLogoutTime = 0;
                public int iDistribution = 0;
                public int iLanguage = 0;
                public int iLastPasswordDate = 0;
                public int iLastPasswordTime = 0;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64 * 4)]
                public String Future = "";
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct LASTINPUTINFO
            {
                /// <summary>
                /// GetLastInputInfo expects cbSize to be set to the record size, which is 8, that
                /// is, Marshal.SizeOf(typeof(LASTINPUTINFO)), before the call.
                /// </summary>
                public UInt32 cbSize;
                /// <summary>
                /// dwTime is a millisecond tick count that wraps. Unchecked uint subtraction from
                /// the current tick count gives the idle time across a wrap: with a current tick of
                /// 5 and dwTime of 4294967291, the difference is 10.
                /// </summary>
                public UInt32 dwTime;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct SystemTime
            {
                /// <summary>
                /// Eight 16-bit fields in Win32 SYSTEMTIME order, with DayOfWeek placed before Day,
                /// for 16 bytes in total. pqr_GetServerTime fills two of these by ref.
                /// </summary>
                public UInt16 Year;
                public UInt16 Month;
                public UInt16 DayOfWeek;
                public UInt16 Day;
                public UInt16 Hour;
                public UInt16 Minute;
                public UInt16 Second;
                public UInt16 Millisecond;
            }

            [StructLayout(LayoutKind.Sequential)]
            public class IMG_JSF_CHANGE_HEADER_INFO
            {
                /// <summary>
                /// Each string width is a multiple of four, so the ints and floats fall on aligned
                /// offsets without padding. The whole record is 1908 bytes: 64 + 4 + 1184 + 8 + 128
                /// + 8 + 400 + 8 + 104. pqr_ModifyImgJsf receives it as a pointer.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szOwner = "";

                public int iStudyDate = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szStudyInstanceUID = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szFileName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szMRN = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szPatientName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szDOB = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szSex = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szAccession = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szReferringPhysician = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szExamCode = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szStudyDescription = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szSeriesDescription = "";

                public int iFirst = 0;

                public int iLast = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szNewStudyInstanceUID = "";

                public int iNewLevel = 0;

                public int iNewWidth = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szAltPatientID = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szBodyPart = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szReadingPhys = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szReasonForExam = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szPriority = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szSchedProcStepLocation = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szSchedPerformPhysicianName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szAdmittingDiagnosis = "";

                /// <summary>
                /// Two 4-byte floats in a row. The unit suffixes in their names are the only unit
                /// information the code carries.
                /// </summary>
                public float fWeightKg = 0.0f;

                public float fHeightCm = 0.0f;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
                public String szOtherPatientName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
                public String szFuture = "";
            }

            [StructLayout(LayoutKind.Sequential)]
            public class DICOM_JALMETIX_SEND_SERIES_INFO
            {
                /// <summary>
                /// The first four fields match IMG_JSF_CHANGE_HEADER_INFO's owner, study date,
                /// study instance UID and file name, with identical widths and order.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szOwner = "";

                public int iStudyDate = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szStudyInstanceUID = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szFileName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szHost = "";

                /// <summary>
                /// The port is a plain 4-byte int here, unlike the UInt16 ports of the connect
                /// imports.
                /// </summary>
                public int iPort = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szRemoteAE = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szLocalAE = "";

                public int iTransmitMode = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szDestOwner = ""; // aka destination group, legal value: [a-zA-Z0-9]

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szDestAccountID = ""; // create a copy of this series which is marked according to the provided Account ID

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szDestSource = ""; // this is the query result id. If provided, the system will make sure the sending node max <= 100 and merge the file from each thread into
                                                 // the same query result id to avoid file locking

                public int iDestStatus = 0; // if > 0, will be converted into 520 + (send arg) - default OE_QUEUED 
            }

            [StructLayout(LayoutKind.Sequential)]
            public class MOVE_STUDY_OBJECT_INFO
            {
                /// <summary>
                /// No initializers are given, so every string in this class starts as null, unlike
                /// most of the other classes here, which initialize their strings to empty.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szOwner;

                public int iFromStudyDate;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szFromStudyInstanceUID;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szFromStudyObjectID;

                public int iToStudyDate;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szToStudyInstanceUID;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szToStudyObjectID;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szToSeriesInstanceUID;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String szToStudyObjectDescription;

                /// <summary>
                /// Marshaled as a 4-byte BOOL between szToStudyObjectDescription and
                /// szSubObjectName.
                /// </summary>
                public Boolean bDonotDeleteOriginalObject;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szSubObjectName;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szToAcc;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String szToMRN;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 384)]
                public String szFuture;
            }

            [StructLayout(LayoutKind.Sequential)]
            public class DTXINFO
            {
                /// <summary>
                /// Native code delivers this record to the PDICOM_SERVERCALLBACK delegate, so each
                /// callback receives a freshly marshaled managed copy.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String cRemoteIP = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String cRemoteAE = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String cHostAE = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String cPatientName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public String cPid = "";

                /// <summary>
                /// The UID and SOP class fields are 100 characters wide; the widths of the other
                /// fields vary.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
                public String cSuid = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
                public String cSopClass = "";

                public int iNumImages = 0;

                public int iMessage = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public String cRemarks = "";
            }

            [StructLayout(LayoutKind.Sequential)]
            public class AUDITTRAIL_DATA
            {
                /// <summary>
                /// The expression evaluates to 256 / 4 = 64 characters. pqr_UpdateAuditTrail
                /// receives this record as a pointer.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256 / 4)]
                public String szlogin = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szOwner = "";

                public int iOpCode = 0;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public String szStudyIUID = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szStudyDate = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public String szRemark = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public String szClientIP = "";
            }

            /// <summary>
            /// Native code calls these delegates through function pointers with the stdcall
            /// convention. A delegate handed to code that keeps the pointer, such as
            /// pDicom_StartServer, must stay referenced from managed code, or the garbage collector
            /// may reclaim it while native code can still call it.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Boolean PDICOM_SERVERCALLBACK(DTXINFO dinfo);

            /// <summary>
            /// Used as the callback type of pqr_EnumerateStudies; the patient-and-study variant
            /// below serves the two EnumerateStudiesWithPatient imports.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Boolean SMGPR_ENUM_STUDIES_CB(StudyStruct s, byte[] appVal, uint recnum);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate Boolean SMGPR_ENUM_STUDIES_WP(PatientStruct p, StudyStruct s, byte[] appVal, uint recnum);
        }
        /// <summary>
        /// proper handle class that makes sure you call the right disconnect/logout function for you
        /// </summary>
        public class Handle
        {
            /// <summary>
            /// This is the native connection pointer from Login or ReLogin. Every data-source call
            /// passes it, and Logout sets it to zero.
            /// </summary>
            private IntPtr handle; 
            /// <summary>
            /// These two are opened by the constructor and never reopened. ExecuteStatement reuses
            /// the same values for the whole lifetime of the Handle.
            /// </summary>
            private IntPtr dbHandle_vpDemo, dbHandle_PatientData;
            /// <summary>
            /// There is one lock object per data source, so statements on the same source run one
            /// at a time while statements on different sources can run in parallel.
            /// </summary>
            private Object dbHandle_vpDemo_LockObj = new Object(), dbHandle_PatientData_LockObj = new Object();
            /// <summary>
            /// This starts at zero and is opened on first use by an "acctmgr" statement, so
            /// sessions that never query it make no native open call.
            /// </summary>
            private IntPtr dbHandle_AcctMgr = IntPtr.Zero;
            private Object dbHandle_AcctMgr_LockObj = new Object();
            /// <summary>
            /// The constructor also opens this source, so the lazy open in ExecuteStatement runs
            /// only when the constructor's open returned zero.
            /// </summary>
            private IntPtr dbHandle_Audit = IntPtr.Zero;
            private Object dbHandle_Audit_LockObj = new Object();

            /// <summary>
            /// The constructor opens three data sources on the new connection immediately. Their
            /// return values are stored without any check.
            /// </summary>
            public Handle(IntPtr hdl)
            {
                handle = hdl;
                this.dbHandle_PatientData = JalmetixQRC.ExternFunctions.pqr_smgdb_OpenDataSource(handle, "PrDatabase");
                this.dbHandle_vpDemo = JalmetixQRC.ExternFunctions.pqr_smgdb_OpenDataSource(handle, "vpDemo");
                this.dbHandle_Audit = JalmetixQRC.ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AuditTrail");
            }

            private void Set_PatientData_Handle()
            {
            }

            /// <summary>
            /// Executes the provided SQL statement. openDataSource_dsn can be vpDemo, PrDatabase, AcctMgr or Audit
            /// </summary>
            public IntPtr ExecuteStatement(string sql, ref int error, ref int nrecs, ref int size, string openDataSource_dsn)
            {
                IntPtr returnValue;
                IntPtr dbHandle;
                Object dbHandle_LockObj;
                // Matching is case-insensitive, so "vpDemo" and "VPDEMO" select the same handle. A
                // null DSN throws NullReferenceException here, before any native call is made.
                switch (openDataSource_dsn.ToLower())
                {
                    case "vpdemo":
                        {
                            dbHandle = dbHandle_vpDemo;
                            dbHandle_LockObj = dbHandle_vpDemo_LockObj;
                            break;
                        }
                    case "prdatabase":
                        {
                            dbHandle = dbHandle_PatientData;
                            dbHandle_LockObj = dbHandle_PatientData_LockObj;
                            break;
                        }
                    case "acctmgr":
                        {
                            // The "acctmgr" key opens the native source named "AcctData". The
                            // handle is then cached in dbHandle_AcctMgr for later statements.
                            if (dbHandle_AcctMgr == IntPtr.Zero)            //moved this here to minimize lock time. 
                                lock (dbHandle_AcctMgr_LockObj)             //Opens AcctMgr DB only during the first statement that refers to it
                                {
                                    dbHandle_AcctMgr = JalmetixQRC.ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AcctData");
                                }
                            dbHandle = dbHandle_AcctMgr;
                            dbHandle_LockObj = dbHandle_AcctMgr_LockObj;
                            break;
                        }
                    case "audit":
                        {
                            // This is the same lazy pattern as AcctMgr, but here the native name
                            // "AuditTrail" matches the one the constructor used.
                            if (dbHandle_Audit == IntPtr.Zero)            //Opens Audit Trail DB during the first statement that refers to it
                                lock (dbHandle_Audit_LockObj)
                                {
                                    dbHandle_Audit = JalmetixQRC.ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AuditTrail");
                                }
                            dbHandle = dbHandle_Audit;
                            dbHandle_LockObj = dbHandle_Audit_LockObj;
                            break;
                        }
                        
                    default:
                        {
                            // Any name other than the four keys throws before a lock is taken or
                            // native code is called.
                            throw new Exception("Unknown DSN: " + openDataSource_dsn);
                        }
                }
                // The lock chosen in the switch serializes native calls on one data-source handle.
                lock (dbHandle_LockObj)
                {
                    // The native call writes the error code, record count and data size through
                    // the ref parameters. The pointer it returns must later go to
                    // FreeExecuteStatement.
                    returnValue = JalmetixQRC.ExternFunctions.pqr_smgdb_ExecuteStatement(handle, dbHandle, sql, ref error, ref nrecs, ref size);
                }
                
                return returnValue;
            }

            /// <summary>
            /// Free's the memory allocated to run the sql statement
            /// </summary>
            public void FreeExecuteStatement(IntPtr result)
            {
                lock (new Object())
                {
                    // Pass each pointer returned by ExecuteStatement here once, after its data has
                    // been read.
                    JalmetixQRC.ExternFunctions.pqr_smgdb_FreeExecuteStatement(result);
                }
            }
            /// <summary>
            /// Logs out of Jalmetix
            /// </summary>
            public void Logout()
            {
                lock (new Object())
                {
                    // The sources are closed while handle is still set, because each close call
                    // takes the connection handle. dbHandle_AcctMgr is passed even if it is still
                    // zero because no AcctMgr statement ran.
                    JalmetixQRC.ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_vpDemo);
                    JalmetixQRC.ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_PatientData);
                    JalmetixQRC.ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_Audit);
                    JalmetixQRC.ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_AcctMgr);
                    // The connection is disconnected only after all four data sources are closed.
                    JalmetixQRC.ExternFunctions.pqr_Disconnect(handle);
                    // After logout, GetHandle returns IntPtr.Zero. The data-source fields keep
                    // their old values.
                    handle = IntPtr.Zero;
                }
            }
            /// <summary>
            /// Exposes the raw connection pointer so callers can pass it straight to the
            /// ExternFunctions imports.
            /// </summary>
            public IntPtr GetHandle { get { return handle; } }
        }

        // class that contains all extern dll functions
        /// <summary>
        /// All extern function calls are here.
        /// </summary>
        public static class ExternFunctions
        {
            /// <summary>
            /// No CharSet is specified, so strings go to native code as ANSI char pointers, and
            /// bool returns are read as a 4-byte BOOL. Without an EntryPoint, each method name must
            /// match the exported symbol exactly.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_PowerListConnect(string server, int port, string loginName, string password);

            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_PowerListCreds(string loginName, string password, bool bSet);

            /// <summary>
            /// This is the import ReLogin uses. Its port parameter is UInt16, while
            /// pqr_JalmetixWebConnect declares int.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_SystemConnectAltLogin(String server, UInt16 port, String loginName, String password);

            /// <summary>
            /// Port is passed by ref, so a value written by native code is copied back to the
            /// caller.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_PowerListServerNoUi(string ServerName, ref int Port, bool bSet);

            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_PowerListConnectEx(string lpserver, ushort port, string lploginname, string lptoken, uint dwflags);

            /// <summary>
            /// byte[] is blittable and is pinned for the duration of the call, so native writes
            /// into feedback land directly in the caller's array.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_JalmetixWebConnect(string server, int port, string loginName, string password, byte[] feedback);

            [DllImport("JalmetixQRC.dll")]
            public static extern void pqr_Disconnect(IntPtr handle);

            /// <summary>
            /// This overload and the one near the end of the class share one native entry point.
            /// This one fills a raw byte buffer; the other fills a StudyStructure passed by ref.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_GetStudyRoot(IntPtr handle, byte[] study, string owner, string studyInstanceUID);

            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_GetPatientStudyRoot(IntPtr handle, byte[] patient, byte[] study, string owner, string MRN, string ACC, int studyDate, string studyInstanceUID);

            /// <summary>
            /// The object count comes back through numobjects, and the list itself is an opaque
            /// native pointer.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_ListStudyFiles(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects);

            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_ListStudyFilesWithTimes(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects, IntPtr createdTime, IntPtr modifiedTime, IntPtr accessedTime);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_FreeStudyList(IntPtr pobject);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_smgdb_DeleteStudy(IntPtr handle, string szOwner, string szStudyIUID);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DeleteStudyObject(IntPtr handle, string lpowner, string lpinstanceuid, int istudydate, string lpobjectid);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DeleteStudySubObject(IntPtr handle, string lpowner, string lpinstanceuid, int istudydate, string lpobjectid, string lpsubobjectname);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_smgdb_DeletePatient(IntPtr handle, string Owner, string MRN);

            /// <summary>
            /// StudyStruct is a class, so this call receives a pointer to a marshaled copy of it.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UpdateStudy(IntPtr handle, Structs.StudyStruct lpstudy, int dwflags);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UpdateAuditTrail(IntPtr handle, Structs.AUDITTRAIL_DATA lpAuditData);
            
            /// <summary>
            /// The native side writes the account record into this byte buffer, whose size the
            /// caller chooses.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetAccountInfo(IntPtr handle, String lpszAccountID, byte[] lpAccountInfo);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetAccountType(IntPtr handle);

            /// <summary>
            /// The method name must stay spelled exactly as the native export, since there is no
            /// EntryPoint mapping to fall back on.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetAccoutAccess(IntPtr handle, String lpLogin);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ClearAccountAccess(IntPtr handle);

            [DllImport("JalmetixQRC.dll")]
            public static extern uint pqr_GetAccountAccessFromReg(String lpLogin);

            /// <summary>
            /// handle2 is a data-source handle from pqr_smgdb_OpenDataSource, which is what
            /// Handle.ExecuteStatement passes in.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_smgdb_ExecuteStatement(IntPtr handle, IntPtr handle2, string statement, ref int errCode, ref int nRecs, ref int dataSize);

            [DllImport("JalmetixQRC.dll")]
            public static extern void pqr_smgdb_FreeExecuteStatement(IntPtr OutPut);

            /// <summary>
            /// Handle calls this once per data source and caches the result for reuse.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_smgdb_OpenDataSource(IntPtr handle, String dsn);

            [DllImport("JalmetixQRC.dll")]
            public static extern void pqr_smgdb_CloseDataSource(IntPtr handle, IntPtr dbHandle);

            /// <summary>
            /// Receives the ADDSTUDYIMAGES object as a pointer, with its single inline entry.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_DisplayMultiStudyImages(IntPtr handle, Structs.ADDSTUDYIMAGES lpAddStudyImages, string lpszToken);

            /// <summary>
            /// The study date is an int here, as in most of the study-level imports.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DisplayImages(IntPtr handle, string lpcszAccessionNo, string lpcszOwner, string lpcszStudyIUID, string lpcszPatientID, int iStudyDate, string lpcszModality, int iPriors, string lpszToken);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DisplayImagesWithSeries(IntPtr handle, string lpcszAccessionNo, string lpcszOwner, string lpcszStudyIUID, string lpcszPatientID, int iStudyDate,
                string lpcszModality, string lpcszSeriesUID, string lpcszSeriesFileName, int iPriors, string lpszToken);

            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_LaunchApp(IntPtr handle, string lpcszOwner, int iStudyDate, string lpcszStudyIUID, string lpszFilename);

            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_ViewSnippets(IntPtr handle, string lpszOwner, int iStudyDate, string lpszStudyInstanceUID);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DownloadFileFromVirtualFolder(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, string szLocalFolder);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DownloadProfileFile(IntPtr handle, string lpfilename, string lppath, string lpnewfilename,
            IntPtr lpcallback /*pProfileDownloadUploadCallback*/, byte[] lpuserdata); //pass null for lpcallback

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UploadFileToVirtualFolder(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, bool bOverWrite);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UploadProfileFile(IntPtr handle, string lpfilename, string lpnewfilename,
                IntPtr lpcallback/*pProfileDownloadUploadCallback*/, byte[] lpuserdata); //pass null for lpcallback

            /// <summary>
            /// The callback is declared as a raw IntPtr, so a delegate would need
            /// Marshal.GetFunctionPointerForDelegate. That delegate must also stay referenced while
            /// the call runs.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DownloadStudyFileWithNewName(IntPtr handle, string lpfilename, String lpowner, String lpinstanceuid, int istudydate, 
                String lppath, String lpnewname, uint dwflags, String lpnewfilename, IntPtr lpcallback /*pDownloadUploadCallback*/, IntPtr lpuserdata);

            /// <summary>
            /// The header goes by ref, so native code can update the caller's
            /// calvavexPIF_OBJECTHEADER.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UploadStudyFileWithNewName(IntPtr handle, string lpfilename, String lpnewname, bool boverwriteifexists,
                String lpowner, string lpinstanceuid, int istudydate, String lpnewfilename, ref Structs.calvavexPIF_OBJECTHEADER lppobheader,
                IntPtr lpcallback/*pDownloadUploadCallback*/, System.IntPtr lpuserdata);

            /// <summary>
            /// The string array arrives in native code as a C array of ANSI char pointers and is
            /// marshaled inward only.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UploadJpegsAsImageObject(IntPtr handle, string sOwner, int iStudyDate, string sStudyInstanceUID, int iMode, string sSeriesDesc,
                    int iXdim, int iYdim, int iNumJpegs, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] lpnewFileNames);

            /// <summary>
            /// The native side fills the caller's byte buffer, up to iBufSize bytes.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ListFilesFromProfileOrVirtualFolder(IntPtr handle, string lpszVirtualFolder, string lpszSubFolder, string lpszFileExtension, int iMaxNumRequired, ref int lpiNumReturned, byte[] lpBuffer, int iBufSize);

            /// <summary>
            /// The typed delegate is converted to a stdcall function pointer. Passing it as an
            /// argument keeps it alive until this call returns.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_EnumerateStudiesWithPatient(IntPtr hqr, Structs.PatientStruct lppatient, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpqueryparams, uint dwmaxrecords, 
                uint dwskiprecords, Structs.calvavexSMGPR_SORT_COLUMNS lpsortcolumns, Structs.SMGPR_ENUM_STUDIES_WP lpcallback, byte[] lpuserdata);

            /// <summary>
            /// This is the same enumeration with an added 64-bit mask after the patient record and
            /// another after the study record.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_EnumerateStudiesWithPatientMasked(IntPtr hqr, Structs.PatientStruct lppatient, ulong qwpatientmask, Structs.StudyStruct lpstudy, 
                ulong qwstudymask, Structs.calvavexSPREP_QUERY_PARAMS lpqueryparams, uint dwmaxrecords,
                uint dwskiprecords, Structs.calvavexSMGPR_SORT_COLUMNS lpsortcolumns, Structs.SMGPR_ENUM_STUDIES_WP lpcallback, byte[] lpuserdata);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_EnumerateStudies(IntPtr hqr, Structs.StudyStruct lpstudy,
                Structs.calvavexSPREP_QUERY_PARAMS lpqueryparams, uint dwmaxrecords, uint dwskiprecords,
                Structs.calvavexSMGPR_SORT_COLUMNS lpsortcolumns, Structs.SMGPR_ENUM_STUDIES_CB lpcallback, byte[] lpuserdata);

            /// <summary>
            /// Takes the value-type StudyStructure by ref, so the caller's copy reflects native
            /// changes.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_AdvancedCreateAddStudy(IntPtr hqr, ref Structs.StudyStructure lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_AdvancedCreateMultiStudyToken(IntPtr hqr, string lpfiletoken, int inumparams, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams);

            /// <summary>
            /// Returns uint, whereas the same-named function without the series suffix returns int.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern uint pqr_AdvancedCreateMultiStudyToken_Series(IntPtr hqr, string lpfiletoken, int inumparams,
                Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams, string szSeriesUID, string szSeriesFileName);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DisplayImagesWithDlg(IntPtr hqr, string lpcszAccessionNo, string lpcszOwner, string lpcszStudyIUID, string lpcszPatientID, int iStudyDate);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_AddStudy(IntPtr hqr, Structs.StudyStruct lpstudy, Structs.PatientStruct lppatient);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_SendRetrieveRequest(IntPtr hqr, string szOwner, string szPatientID, string szInstanceUID);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ModifyImgJsf(IntPtr hqr, Structs.IMG_JSF_CHANGE_HEADER_INFO lpHeader);

            /// <summary>
            /// This list is only ever handled as an opaque IntPtr. The three imports below also
            /// take it as an IntPtr, so managed code never reads its layout.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_LoadProfileOptions();

            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_AccessProfileOption(IntPtr lplist, int ioption);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetNumProfileOptions(IntPtr lplist);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_RunProfileOptionEx(IntPtr hqr, Structs.PatientStruct lppatient, Structs.StudyStruct lpstudy, string lpobjectid, System.IntPtr lpoption, string lptoken);

            [DllImport("JalmetixQRC.dll")]
            public static extern void pqr_FreeProfileOptions(IntPtr lplist);

            /// <summary>
            /// Imported from a separate native DLL and takes no connection handle.
            /// </summary>
            [DllImport("JalmetixBurnMedia.dll")]
            public static extern int BurnMedia(string strRootFolderToBurn);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ShowNextUnreadStudy(IntPtr handle, int iViewer, bool bPriorDialog, ulong qwModalities);

            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_GetStudyRoot(IntPtr handle, ref Structs.StudyStructure lpstudy, string lpszOwner, string lpszStudyInstanceUID);

            /// <summary>
            /// Unlike the checkout and checkin calls below, this takes no connection handle.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_paGetPhysicalLicense(string lpcszAppName);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_paCheckoutLicense(IntPtr handle, string lpcszClientIP, string lpcszAppName, int iRenewSeconds, string lpcszUser);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_calvavexProtectInitModule();

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_paCheckinLicense(IntPtr handle, string lpcszClientIP, string lpcszAppName);

            /// <summary>
            /// All text arguments are marshaled as ANSI strings, and the study date is passed as an
            /// int.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_SendEmailOrFax(IntPtr handle, int iMode, string lpszFaxOrEmailAddress, string lpszSenderName, string lpszRecipientName,
                string lpszSubject, string lpszMessgeFilename, string lpszAttachment, string lpszOwner, string lpszSUID, int iStudyDate);

            /// <summary>
            /// Both SystemTime records are passed by ref and are filled in place.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern bool pqr_GetServerTime(IntPtr handle, ref Structs.SystemTime lgmt, ref Structs.SystemTime lpst);

            /// <summary>
            /// Each StringBuilder needs a capacity at least as large as the size value passed after
            /// it, since native code writes up to that many characters into it.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetNotes(IntPtr handle, string pszOwner, string pszAccount, string pszSUID, int iStudyDate, int iMode,
                System.Text.StringBuilder pszPrivate, int iPrivateSize, System.Text.StringBuilder pszPublic, int iPublicSize, System.Text.StringBuilder pszFuture1, int iFuture1Size, System.Text.StringBuilder pszFuture2, int iFuture2Size);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DicomJalmetixSendSeries(IntPtr handle, Structs.DICOM_JALMETIX_SEND_SERIES_INFO lpSeries);

            /// <summary>
            /// The data goes out as an ANSI string, and its length is passed as a separate
            /// argument.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_TcpIpSendDataFromClient(string lpszHost, int iPort, string lpData, int iLength);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DownloadFromReportBank(IntPtr handle, string filename, string owner, String mrn, String accession, int iStudyDate);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_SubmitCMoveRequest(IntPtr handle, string mrn, string accession, string SUID, int iStudyDate);

            /// <summary>
            /// The study date is an int here, but the next import takes it as a string.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_GetCachePath(IntPtr handle, string Owner, string UID, int iStudyDate, byte[] CachePath); 

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_CreateCachePathOnServer(IntPtr handle, string Owner, string UID, string StudyDate, byte[] CachePath);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_MoveStudyObject(IntPtr handle, Structs.MOVE_STUDY_OBJECT_INFO lpMoveInfo);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_TriggerBackup(IntPtr handle, string pszOwner, string pszSUID, int iStudyDate);

            /// <summary>
            /// Explicit CharSet.Ansi gives the same string marshaling as the default used by the
            /// other imports.
            /// </summary>
            [DllImport("JalmetixQRC.dll", CharSet = CharSet.Ansi)]
            public static extern int pqr_PackDcmForCloud(string pcDcmname, string pcOutname);

            [DllImport("JalmetixQRC.dll", CharSet = CharSet.Ansi)]
            public static extern int pqr_DicomFilesUploadToJalmetixNode(string pcFolder, string pcHost, int Port, string pcChannel, string pcOwner,
                string pcSource, int iDynamic, string pcMRNPrefix, string pcACCPrefix);

            /// <summary>
            /// Resolves to the ANSI variant of the kernel32 function. A null key removes the whole
            /// section from the file.
            /// </summary>
            [DllImport("kernel32")]
            public static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

            /// <summary>
            /// retVal needs a capacity of at least size characters. The return value is the number
            /// of characters copied.
            /// </summary>
            [DllImport("kernel32")]
            public static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

            /// <summary>
            /// The caller allocates the buffer, for example with Marshal.AllocHGlobal(nSize). It
            /// receives key=value strings separated by nulls and ending with a double null.
            /// </summary>
            [DllImport("kernel32")]
            public static extern int GetPrivateProfileSection(string section, IntPtr lpReturnedString, int nSize, string lpFileName);

            /// <summary>
            /// Same buffer convention as GetPrivateProfileSection: each section name is
            /// null-terminated, and the list ends with an extra null.
            /// </summary>
            [DllImport("kernel32")]
            public static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, int nSize, string lpFileName);

            /// <summary>
            /// Maps to RtlMoveMemory, which copies Length bytes and handles overlapping source and
            /// destination ranges.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, Int32 Length);

            /// <summary>
            /// A non-zero return is an MCI error code, which can be turned into text with
            /// mciGetErrorString.
            /// </summary>
            [DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Ansi)]
            public static extern int mciSendString(string lpstrCommand, System.Text.StringBuilder lpstrReturnString,
                int uReturnLength, IntPtr hwndCallback);

            /// <summary>
            /// These two overloads differ only in the parameter record. Both pass it by ref, so
            /// values written by winmm come back to the caller.
            /// </summary>
            [DllImport("winmm.dll")]
            public static extern int mciSendCommand(uint deviceId, int command, int flags, ref Structs.MCI_OPEN_PARMS param);

            [DllImport("winmm.dll")]
            public static extern int mciSendCommand(uint deviceId, int command, int flags, ref Structs.MCI_GENERIC_PARMS param);

            /// <summary>
            /// cchErrorText gives the buffer size in characters, so the StringBuilder must have at
            /// least that capacity.
            /// </summary>
            [DllImport("winmm.dll")]
            public static extern bool mciGetErrorString(int fdwError, System.Text.StringBuilder lpszErrorText, int cchErrorText);
            /// <param name="wVersionRequested">The WORD value indicates the highest version of Windows Sockets specification that the caller
            /// can use . The high order byte specifies the minor version ( revision) number and the low-order byte specifies the major
            /// version number.</param>
            /// <param name="wsaData">A pointer to the WSADATA data structure that is to receive details of the Windows Sockets
            /// implementation</param>           
            [DllImport("ws2_32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern int WSAStartup(Int16 wVersionRequested, ref Structs.WSADATA wsaData);

            /// <summary>
            /// The GetLastInputInfo function retrieves the time of the last input event.
            /// </summary>
            /// <param name="plii">Pointer to the LASTINPUTINFO structure</param>
            /// <returns>true on success false is failure. If the function fail the value of the 
            /// member will remain unchanged</returns>
            /// <see cref="http://msdn.microsoft.com/library/aa993856.aspx"/>
            [DllImport("user32.dll")]
            public static extern bool GetLastInputInfo(ref Structs.LASTINPUTINFO plii);            

            // Checks the internet connection   
            [DllImport("wininet.dll")]
            public static extern bool InternetGetConnectedState(out int flags, int ReservedValue);

            
            //// Start TCPServer: iPort -1 means use 104
            [DllImport("JalmetixDicom.dll")]
            public static extern int pDicom_StartServer(int iPort, string pcServerAE, Structs.PDICOM_SERVERCALLBACK pCallback);
            
            /// <summary>
            /// Stops the server started by pDicom_StartServer. The callback delegate given to
            /// StartServer should stay referenced until this call has returned.
            /// </summary>
            [DllImport("JalmetixDicom.dll")]
            public static extern int pDicom_StopServer();
        }
    }
}
