using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace ZaldeVel.Utils
{
    /// <summary>
    /// static class for reading INI file
    /// </summary>
    public class ReadWriteINIfile
    {
        /// <summary>
        /// Reads one section and return value as string[] array where the each item is
        /// the whole line like key=value
        /// </summary>
        /// <param name="section"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string[] ReadSection(string section, string filename)
        {

            // Reads a section's raw "key=value\0key=value\0\0" block; the buffer is 2048 bytes, so
            // a longer section is cut off.
            StringBuilder sb = new StringBuilder();
            IntPtr ptr = Marshal.AllocCoTaskMem(1 * 2048);
            try
            {
                int sectionLen = FenviBex.Utils.JalmetixQRC.ExternFunctions.GetPrivateProfileSection(section, ptr, 2048, filename);
                // Stopping one byte early drops the last terminator so the split does not end with
                // an empty item; an empty or missing section returns a single empty string.
                for (int i = 0; i < (sectionLen - 1); i++)
                {
                    // Each byte is widened to one char, so only single-byte ANSI text comes back
                    // correctly.
                    sb.Append((char)Marshal.ReadByte(ptr, i));
                }
            }
            finally
            {
              // Freed in finally so the unmanaged buffer is released even if reading throws.
              Marshal.FreeCoTaskMem(ptr);
            }
            return (sb.ToString().Split('\0'));
        }

        public static string[] GetSections(string filename)
        {

            StringBuilder sb = new StringBuilder();

            // Section names are returned as a zero-separated list; 10240 bytes bounds how many
            // names can be read.
            IntPtr ptr = Marshal.AllocCoTaskMem(1 * 10240);
            try
            {
                int sectionLen = FenviBex.Utils.JalmetixQRC.ExternFunctions.GetPrivateProfileSectionNames(ptr, 10240, filename);
                for (int i = 0; i < (sectionLen - 1); i++)
                {
                    sb.Append((char)Marshal.ReadByte(ptr, i));
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }

            return sb.ToString().Split('\0');
        }

        /// <summary>
        /// A section counts as present only if it has at least one line; an existing but empty
        /// section reports false.
        /// </summary>
        public static bool SectionExist(string section, string filename)
        {
            int sectionLen = 0;
            StringBuilder sb = new StringBuilder();
            IntPtr ptr = Marshal.AllocCoTaskMem(1 * 2048);
            try
            {
                sectionLen = FenviBex.Utils.JalmetixQRC.ExternFunctions.GetPrivateProfileSection(section, ptr, 2048, filename);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
            
            return sectionLen !=0;
        }
        
        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static string ReadString(string section, string key, string fileName)
        {
            StringBuilder temp = new StringBuilder(255);
            // The value is capped at 254 characters plus the terminator; a missing key gives the
            // empty default.
            FenviBex.Utils.JalmetixQRC.ExternFunctions.GetPrivateProfileString(section, key, "", temp, 255, fileName);
            return temp.ToString();
        }

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <param name="Section">Section name</param>
        /// <param name="Key">Key Name</param>
        /// <param name="Value">Value Name</param>
        /// <param name="filename">filename of the ini file</param>
        /// <returns></returns>
        public static int SaveSectionValue(string section, string key, string value, String filename)
        {
            return FenviBex.Utils.JalmetixQRC.ExternFunctions.WritePrivateProfileString(section, key, value, filename);

        }
        /// <summary>
        /// Delet section value in the INI files
        /// </summary>
        /// <param name="Section">section name</param>
        /// <param name="Key">key name</param>
        /// <param name="filename">file name</param>
        /// <returns></returns>
        public static int DeleteSectionValue(string section, string key, String filename)
        {
            // Passing null as the value makes the API remove the key from the section instead of
            // writing it.
            return FenviBex.Utils.JalmetixQRC.ExternFunctions.WritePrivateProfileString(section, key, null, filename);

        }
    }
}
