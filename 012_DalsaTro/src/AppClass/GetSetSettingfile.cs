/*
 * Reads a module file path from the local-machine registry and, when present, stores its folder in
 * the ref argument and the shared settings.
 */
using Microsoft.Win32;
using FenviBex.Utils;
using System;

namespace DalsaTro.AppClass
{
    public class GetSetSettingfile
    {
        public static void GetPicomViewerPath(ref string szAppPath)
        {
            string szPath = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "ModuleFile", Registry.LocalMachine);
            if (szPath != null)
            {
                // Keeps the trailing backslash, so C:\A\b.exe yields C:\A\.
                szAppPath = szPath.Substring(0, szPath.LastIndexOf('\\') + 1);
                SharedLibraries.ShareTypes.settings.PicomViewerPath = szAppPath;
            }
        }
    }
}
