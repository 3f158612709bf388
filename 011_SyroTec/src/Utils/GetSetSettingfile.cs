/*
 * Works out the viewer and permanent-study folders of the native client and moves report
 * templates, profile files and layout files between local folders and the server's virtual folders
 * through the native pqr_ functions of JalmetixQRC. All state is shared through the static
 * settings class: the results of the path lookups are written into it, and every server transfer
 * first checks settings.Hhandle and then passes its handle to the native call. Templates whose
 * names start with "srwip_" stay on this machine; they are copied to and from SrwipPath instead of
 * going through the server.
 */
using System;
using System.Data;
using System.Windows;
using System.IO;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace SyroTec.Utils
{
    public class GetSetSettingfile
    {
        // The server's virtual folder of the report templates, and the local folder of the
        // designer's unpublished ("srwip_") templates.
        public static readonly string PicomSRIvirtualFolder = "VirtualJalmetixSR";

        /// <summary>
        /// This field is static and writable, and both srwip branches read it, so changing it moves
        /// the place where unpublished templates are looked for and stored.
        /// </summary>
        public static string SrwipPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "PicomClient" + Path.DirectorySeparatorChar + "srwip";

        public static void GetPicomViewerPath(ref string szAppPath)
        {
            string szPath = ReadWriteRegKey.Read(
                    "SOFTWARE\\NorreDor\\TokClient",
                    "ModuleFile",
                Microsoft.Win32.Registry.LocalMachine,
                    Microsoft.Win32.RegistryValueKind.String);

            // When the registry value is missing, neither szAppPath nor settings.PicomViewerPath
            // is touched.
            if (szPath != null)
            {
                // Keeps the folder part, including its last backslash: "C:\a\b.exe" gives "C:\a\".
                // A value with no backslash gives an empty string, because LastIndexOf returns -1
                // and adding 1 makes the length 0.
                szAppPath = szPath.Substring(0, szPath.LastIndexOf('\\') + 1);
                settings.PicomViewerPath = szAppPath;
            }
        }

        public static bool DownloadFile(string szSubFolder,string fileName, string localfolder, ref string error, string source = "")
        {
            // A srwip template is copied from the local folder, not the server, but only when that
            // folder exists; otherwise the name falls through to the server download.
            if (fileName.StartsWith("srwip_", StringComparison.CurrentCultureIgnoreCase) && System.IO.Directory.Exists(SrwipPath))
            {
                File.Copy(Path.Combine(SrwipPath, fileName), Path.Combine(localfolder, fileName), true);
                // Success means the copy exists in localfolder afterwards; error is not set on
                // this path.
                return File.Exists(Path.Combine(localfolder, fileName));
            }

            bool success = false;

            //Check if the handle has been initialized correctly here
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
            {
                // The user sees a message box; error stays unchanged and the method returns false.
                MessageBox.Show("Invalid handle!");
                return success;
            }


            int nResult = 0;
            // Only the V2 native call is used, so a client without V2 support fails at once with
            // an explanatory error.
            if (Functions.IsSupportDownloadV2())
            {
                try
                {
                     nResult = JalmetixQRC.ExternFunctions.pqr_DownloadFileFromVirtualFolderV2(settings.Hhandle.GetHandle, fileName, szSubFolder, PicomSRIvirtualFolder, localfolder, source);
                    success = (nResult >= 0);
                }
                catch(Exception ex)
                {
                    // Also catches the interop exceptions thrown when the native DLL or its entry
                    // point can't be loaded.
                    error = "PicomQRC not found, wrong version, or other download problem: " + ex.Message;
                    return success;
                }
            }
            else
            {
                error = "PicomQRC is not the right version, V2 download support is required";
                return success;
            }


            // Codes -2 to -8 each pick a localized message formatted with fileName: for example,
            // -5 uses GetString(95). Any other negative code (such as -1) returns false and leaves
            // error as it was.
            if (nResult == -2)
            {
                error = String.Format(Functions.GetString(92), fileName);
            }
            if (nResult == -3)
            {
                error = String.Format(Functions.GetString(93), fileName);
            }
            if (nResult == -4)
            {
                error = String.Format(Functions.GetString(94), fileName);
            }
            if (nResult == -5)
            {
                error = String.Format(Functions.GetString(95), fileName);
            }
            if (nResult == -6)
            {
                error = String.Format(Functions.GetString(96), fileName);
            }
            if (nResult == -7)
            {
                error = String.Format(Functions.GetString(97), fileName);
            }
            if (nResult == -8)
            {
                error = String.Format(Functions.GetString(98), fileName);
            }

            return success;
        }

        public static bool UploadFile(string path, string fileName, string subfolder, string source)
        {
            // A srwip template never reaches the server; the folder is created when needed and the
            // result is whether the copy exists.
            if (fileName.StartsWith("srwip_", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!Directory.Exists(SrwipPath))
                {
                    Directory.CreateDirectory(SrwipPath);
                }
                File.Copy(Path.Combine(path, fileName), Path.Combine(SrwipPath, fileName), true);
                return File.Exists(Path.Combine(SrwipPath, fileName));
            }


            bool result = false;
            // The two parts are joined by plain concatenation, so path has to end with a
            // separator.
            string sourceName = path + fileName;

            if (!File.Exists(sourceName)) return result;
            // Missing and zero-length files are refused before the server is contacted, with no
            // message.
            if (new FileInfo(sourceName).Length == 0) return result;

            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
            {
                MessageBox.Show("Invalid handle!");
                return result;
            }

            // The source is appended after a tilde: subfolder "A" with source "B" is sent as
            // "A~B".
            string fullsource = subfolder;
            if(!string.IsNullOrEmpty(source))
                fullsource = subfolder + "~" + source;

            int retVal = 0;
            // Makes at most two attempts and stops at the first result that is not negative.
            for (int i = 0; i < 2 && !result; i++)
            {
                retVal = JalmetixQRC.ExternFunctions.pqr_UploadFileToVirtualFolderV2(settings.Hhandle.GetHandle, sourceName, fullsource, PicomSRIvirtualFolder, true, true);
                result = retVal >= 0;

            }

            // Only the code of the last attempt decides the text of the message box.
            if (!result)
            {
                string sErr = "Upload To Server Failed!";
                if (retVal == -6)
                {
                    sErr += " Please logout and check advanced login settings. Currently attempting to upload to '" + fullsource + "' Source folder.";
                }
                else if (retVal == -1)
                {
                    sErr += " Unable to Access File.";
                }
                else if (retVal == -9)
                {
                    sErr += " Could not read file.";
                }
                else
                {
                    sErr += " ErrorCode : " + retVal.ToString();
                }

                System.Windows.MessageBox.Show(sErr, "Upload Failed");
            }			

            return result;
        }

        /// <summary>
        /// The native client's permanent study folder (ending with a backslash) into
        /// settings.PICOMONLINE_Permanent_Path.
        /// </summary>
        public static void GetPicomPermanentPath()
        {
            // The native call fills a 260-byte ANSI buffer; an empty result stays empty and gets
            // no backslash.
            byte[] path = new byte[260];
            JalmetixQRC.ExternFunctions.pqr_GetTempPath(path.Length, path);
            string szPath = Functions.ConvertBytesToString(path).Trim();
            if (szPath != string.Empty && !szPath.EndsWith("\\"))
                szPath += "\\";
            settings.PICOMONLINE_Permanent_Path = szPath;
        }

        /// <summary>
        /// Whether studies are cached locally ([Power List] "Enable Local Cache" of PCLayout.ini;
        /// only "0" turns it off) into settings.bCacheMode.
        /// </summary>
        public static void GetLocalCachePath()
        {
            string value = ReadWriteINIfile.ReadString("Power List", "Enable Local Cache", settings.INIPath + "PCLayout.ini");
            // Every value except "0", including an empty one, turns the cache on.
            settings.bCacheMode = value.Trim() != "0";
        }

        /// <summary>
        /// Downloads a file of the user's profile into localfolder.
        /// </summary>
        public static bool DownloadFile(string fileName, string localfolder, string source)
        {
            // Unlike the other overloads, a bad handle fails silently here.
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
                return false;
            byte[] newName = new byte[260];
            return JalmetixQRC.ExternFunctions.pqr_DownloadProfileFile(settings.Hhandle.GetHandle, fileName, localfolder, newName, IntPtr.Zero, source) >= 0;
        }

        /// <summary>
        /// Downloads a file from a virtual folder of the server (its subfolder under the source).
        /// </summary>
        public static bool DownloadFile(string szSubFolder, string fileName, string virtualFolder, string localfolder, string source)
        {
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
                return false;
            // This is the same V2 call as the first overload, but it uses the caller's virtual
            // folder and does not translate error codes.
            return JalmetixQRC.ExternFunctions.pqr_DownloadFileFromVirtualFolderV2(settings.Hhandle.GetHandle, fileName, szSubFolder, virtualFolder, localfolder, source) >= 0;
        }

        /// <summary>
        /// Uploads a layout file of the INI folder to the user's profile on the server.
        /// </summary>
        public static bool UploadLayoutFile(string fileName, string source = "")
        {
            // settings.INIPath must end with a separator, and the file is stored in the profile
            // under the same name it has locally.
            string sourceName = settings.INIPath + fileName;
            if (!File.Exists(sourceName))
                return false;
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
                return false;
            return JalmetixQRC.ExternFunctions.pqr_UploadProfileFile(settings.Hhandle.GetHandle, sourceName, fileName, IntPtr.Zero, source) >= 0;
        }
    }
}
