using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenviBex.Utils
{
    // Class for reading and writing content from and to INI files
    public class ReadWriteINIfile {
        // Method which returns all of content from the selected section as a string array
        public static string[] ReadSection(string section, string filename) {
            StringBuilder sb = new StringBuilder();
            // Fixed 2048-byte buffer; a longer section is cut off by GetPrivateProfileSection, so
            // later entries are lost.
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(2048);
            try {
                int res = JalmetixQRC.ExternFunctions.GetPrivateProfileSection(section, pReturnedString, 2048, filename);
                int i=0;
                // Stops one short of the returned count, dropping a trailing null so the split
                // below does not yield an extra empty entry.
                while (i<(res-1)) {
                    // Each byte is cast straight to a char, which only holds for single-byte
                    // (ANSI) text; multi-byte characters come out garbled.
                    sb.Append((char) Marshal.ReadByte(pReturnedString, i));
                    i++;
                }
            }
            finally {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            // Entries in the buffer are separated by null characters; new char[1] is a one-element
            // array holding '\0'.
            return sb.ToString().Split (new char[1]);;
        }

        // Method which returns all of section names from a specific file as a string array
        public static string[] GetSections(string filename) {
            StringBuilder sb = new StringBuilder();
            // Section names use a larger 10240-byte buffer, read and split the same way as
            // ReadSection.
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(10240);
            try {
                int res = JalmetixQRC.ExternFunctions.GetPrivateProfileSectionNames(pReturnedString, 10240, filename);
                int i=0;
                while (i<(res-1)) {
                    sb.Append((char) Marshal.ReadByte(pReturnedString, i));
                    i++;
                }
            }
            finally {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            return sb.ToString().Split (new char[1]);
        }

        // Method which checks if a specific section exists in a file
        public static bool SectionExist(string section, string filename) {
            int res = 0;
            StringBuilder sb = new StringBuilder();
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(2048);
            try {
                // A count of zero covers both a missing section and one with no entries, so an
                // empty section reports false.
                res = JalmetixQRC.ExternFunctions.GetPrivateProfileSection(section, pReturnedString, 2048, filename);
            }
            finally {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            if (res == 0) {
                return false;
            }
            return true;
        }

        // Method which returns the key value from a specific section
        public static string ReadString (string section, string key, string fileName) {
            // Values longer than 254 characters are truncated; a missing key yields the empty
            // string default.
            StringBuilder value = new StringBuilder(255);
            JalmetixQRC.ExternFunctions.GetPrivateProfileString(section, key, "", value, 255, fileName);
            return value.ToString();
        }

        // Method which stores or creates a key value inside a specific section
        public static int SaveSectionValue(string section, string key, string value, string filename) {
            return JalmetixQRC.ExternFunctions.WritePrivateProfileString (section, key, value, filename);
        }

        // Method which deletes a specific key and the relating value from an ini file
        public static int DeleteSectionValue(string section, string key, string filename) {
            // Passing null as the value tells WritePrivateProfileString to remove the key.
            return JalmetixQRC.ExternFunctions.WritePrivateProfileString (section, key, null, filename);
        }
    }
}
