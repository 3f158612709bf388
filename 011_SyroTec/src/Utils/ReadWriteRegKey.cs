/*
 * Reads, writes and deletes registry values. Every hive except LocalMachine goes through
 * Microsoft.Win32 and upper-cases the value name. LocalMachine goes through the native pqr_*
 * functions, which receive the name unchanged. Read returns null for a missing key or a failed
 * managed read, and String.Empty when the native query fails. Write and DeleteKey report success
 * as a bool.
 */
using System;
using static SyroTec.Utils.JalmetixQRC;
using System.Windows;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SyroTec.Utils
{
    /// <summary>
    /// Summary description for ReadWriteRegKey.
    /// </summary>
    public class ReadWriteRegKey
    {
        public static String Read(String subKey, String KeyName, RegistryKey baseRegistryKey, RegistryValueKind ValueType = RegistryValueKind.String)
        {
            if (baseRegistryKey != Registry.LocalMachine)
            {
                // Opening the registry key
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);
                // if the key isn't found, return null
                if (rk == null) return null;
                // Or else, read the value
                try
                {
                    // A missing value gives null, which Convert.ToString turns into "", not null.
                    return Convert.ToString(rk.GetValue(KeyName.ToUpper()));
                }
                catch
                {
                    return null;
                }
            }

            bool isLocalMachine = (baseRegistryKey == Registry.LocalMachine);
            // String reads use a MAX_PATH-byte buffer and DWORD reads use a 4-byte one. The type
            // and size are passed by ref to the native query.
            long type = (long)ValueType, bufSize = Structs.MAX_PATH;
            Byte[] buf = new Byte[bufSize];

            if (ValueType == RegistryValueKind.DWord)
            {
                bufSize = 4;
                buf = new Byte[bufSize];
            }

            if (ExternFunctions.pqr_QueryRegistryValue(isLocalMachine ? 1 : 0, subKey, KeyName, ref type, ref bufSize, buf) >= 0)
            {
                if (ValueType == RegistryValueKind.DWord)
                {
                    // A DWORD is rebuilt from its four bytes and returned as decimal text.
                    return BitConverter.ToInt32(buf, 0).ToString();
                }

                String retval = ConvertBytesToString(buf);
                int first = retval.IndexOf('\0');
                // The buffer is fixed-size, so the text is cut at the first NUL.
                if (first != -1) retval = retval.Substring(0, first);
                return retval;
            }

            return String.Empty;
        }

        public static bool Write(String subKey, String KeyName, Object Value, RegistryKey baseRegistryKey, RegistryValueKind ValueType)
        {
            if (baseRegistryKey != Registry.LocalMachine)
            {
                try
                {
                    // Setting
                    baseRegistryKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree)
                        .SetValue(KeyName.ToUpper(), Value, ValueType);
                }
                catch (Exception e)
                {
                    // A managed write failure shows a Windows Forms message box and returns false.
                    System.Windows.Forms.MessageBox.Show("write registry error:" + e.Message);
                    return false;
                }
                // save the value
                return true;
            }
            else
            {
                // For a DWORD the text must parse as an int, or int.Parse throws outside any try.
                string valuestr = Value.ToString();
                Byte[] buf = System.Text.Encoding.Default.GetBytes(valuestr);
                if (ValueType == RegistryValueKind.DWord)
                {    // to convert int to a byte array
                    buf = BitConverter.GetBytes(int.Parse(valuestr));
                }
                else
                if (ValueType == RegistryValueKind.String && !string.IsNullOrEmpty(valuestr))
                {  // string value need to be end with a 0 value
                    // A string gets one trailing zero byte, so "abc" becomes 4 bytes; an empty
                    // string skips this step.
                    byte[] newbuf = new byte[buf.Length + 1];
                    Array.Copy(buf, newbuf, buf.Length);
                    newbuf[newbuf.Length - 1] = 0;
                    buf = newbuf;
                }
                int bufSize = 1;
                if (buf.Length > 0)
                {
                    // Marshal.SizeOf of a byte is 1, so this equals the buffer length.
                    bufSize = Marshal.SizeOf(buf[0]) * buf.Length;
                }
                else
                {
                    // An empty value is sent as a single zero byte.
                    bufSize = 1;
                    buf = new byte[1];
                    buf[0] = 0;
                }

                // The bytes are copied to unmanaged memory for the native call and freed once it
                // returns.
                IntPtr ptrBuf = Marshal.AllocHGlobal(bufSize);
                Marshal.Copy(buf, 0, ptrBuf, bufSize);
                // Setting
                int type = (int)ValueType;
                // The first argument is always 1 here, since only LocalMachine reaches this
                // branch.
                int r = ExternFunctions.pqr_SetRegistryValue(1, subKey, KeyName, type, bufSize, ptrBuf);
                Marshal.FreeHGlobal(ptrBuf);
                if (r >= 0)
                    return true;
                return false;
            }
        }
        public static bool DeleteKey(String subKey, String KeyName, RegistryKey baseRegistryKey)
        {
            if (baseRegistryKey != Registry.LocalMachine)
            {
                // Setting
                try
                {
                    // A missing key counts as deleted; any other error, including a missing
                    // value, returns false.
                    RegistryKey rk = baseRegistryKey.OpenSubKey(subKey, true);
                    // The missing-key case returns true before any delete is tried.
                    if (rk == null) return true;
                    rk.DeleteValue(KeyName.ToUpper());
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            bool isLocalMachine = (baseRegistryKey == Registry.LocalMachine);
            // Only LocalMachine gets here, so isLocalMachine is always true and 1 is passed.
            if (ExternFunctions.pqr_DeleteRegistryValue(isLocalMachine ? 1 : 0, subKey, KeyName) >= 0)
                return true;
            return false;
        }
    }
}
