using System;
using Microsoft.Win32;

namespace FenviBex.Utils
{
 public class ReadWriteRegKey {

  /// <summary>
  /// Returns null when the subkey is missing, the read throws, or the value is not a string.
  /// </summary>
  public static string Read(string subKey, string KeyName, RegistryKey baseRegistryKey)
  {
   // Opening the registry key
   RegistryKey rk = baseRegistryKey.OpenSubKey (subKey);
   // If the RegistrySubKey doesn't exist . then return null
   if (rk == null) return null;
   try
   {
    // If the RegistryKey exists I get its value
    // or null is returned.
    return (string) rk.GetValue(KeyName.ToUpper());
   }
   catch {
    return null;
   }
  }
  

  
  public static bool Write(string subKey, string KeyName, object Value, RegistryKey baseRegistryKey, 
            RegistryValueKind ValueType)
  {
   try
   {
    // Setting
    RegistryKey rk = baseRegistryKey.CreateSubKey(subKey);
    // Save the value
    rk.SetValue(KeyName.ToUpper(), Value, ValueType);
    
    return true;
   }
   catch {
    return false;
   }
  }
  

  
  public static bool DeleteKey(string subKey, string KeyName, RegistryKey baseRegistryKey) {
   try
   {
    // Setting
    RegistryKey rk = baseRegistryKey.OpenSubKey(subKey, true);
    // If the RegistrySubKey doesn't exist . then return true
    if (rk == null) return true;
    // If the RegistryKey exists I delete it
    rk.DeleteValue(KeyName.ToUpper());
    
    return true;
   }
   catch {
    return false;
   }
  }
  
 }
}
