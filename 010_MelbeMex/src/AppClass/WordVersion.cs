using Microsoft.Win32;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// Whether Microsoft Word is installed (its COM class registered).
    /// </summary>
    public static class WordVersion
    {
        /// <summary>
        /// Sets settings.IsSupportWord from the registry and returns it.
        /// </summary>
        public static bool SupportWord()
        {
            bool installed = false;
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"Word.Application\CurVer"))
                {
                    installed = key != null && !string.IsNullOrEmpty(key.GetValue("") as string);
                }
            }
            catch
            {
            }
            SyroTec.Settings.settings.IsSupportWord = installed;
            return installed;
        }
    }
}
