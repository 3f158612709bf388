using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace DicomImport
{
    /// <summary>
    /// Start of DicomImport: "DicomImport [/readonly] [file ...]". The files are loaded when the
    /// main window shows; /readonly opens them without Save, Send, Reload or editing.
    /// </summary>
    public partial class App : Application
    {
        public List<string> filenames = new List<string>();

        public bool readonlyMode = false;

        // Temp folders the .jsf/.img conversion wrote; removed on exit.
        public List<string> tempContainerPaths = new List<string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            foreach (string arg in e.Args)
            {
                if (string.Compare(arg, "/readonly", true) == 0)
                    readonlyMode = true;
                else
                    filenames.Add(arg);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            foreach (string path in tempContainerPaths)
            {
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
