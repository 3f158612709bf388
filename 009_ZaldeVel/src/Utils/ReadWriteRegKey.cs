/*
 * Static registry helpers working under a caller-supplied base key. Read returns a value as a
 * string or null, Write creates the path and stores a typed value, and DeleteKey removes one
 * value; failures give null or false.
 */
using Microsoft.Win32;
using System;

namespace ZaldeVel.Utils
{
    public class ReadWriteRegKey
    {
        public static string Read(string subKey, string KeyName, RegistryKey baseRegistryKey)
        {

            RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);
            if (rk == null) return null;
            try
            {
                // Registry value names are case-insensitive, so upper-casing the name does not
                // change the match. A missing value reaches Convert.ToString as null and comes
                // back as an empty string, not null.
                return (Convert.ToString(rk.GetValue(KeyName.ToUpper())));
            }
            catch
            {
                return null;
            }
        }

        public static bool Write(string subKey, string KeyName, object Value, RegistryKey baseRegistryKey, RegistryValueKind ValueType)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                // CreateSubKey opens the path or creates any missing part, so Write never fails
                // just because the subkey is absent.
                RegistryKey sk1 = rk.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                sk1.SetValue(KeyName, Value, ValueType);

                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("write regsitry error:" + e.Message);
                return false;
            }
        }

        public static bool DeleteKey(string subKey, string KeyName, RegistryKey baseRegistryKey)
        {
            try
            {
                RegistryKey rk = baseRegistryKey
                    ;
                // This opens the subkey via CreateSubKey, so a missing path gets created.
                // DeleteValue throws for an absent value, which the catch turns into false.
                RegistryKey sk1 = rk.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (sk1 == null)
                    return true;
                else
                    sk1.DeleteValue(KeyName);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
