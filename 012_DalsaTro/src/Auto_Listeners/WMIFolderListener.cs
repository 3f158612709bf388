using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Windows.Media.Animation;

namespace DalsaTro.Auto_Listeners
{
    /// <summary>
    /// This class is used to listen for any changes in the given local folder.
    /// First we create a File System Watcher to monitor a local folder for file changes that we specifiy.
    /// Then if the file or folder that we are monitoring undergoes a change, we call our function for handling the changes( Fsw_Changed ).
    /// </summary>
    public class WMIFolderListener : IDisposable
    {
        private string m_Folder;
        private System.IO.FileSystemWatcher fsw;

        public System.Action folderChanged;

        /// <summary>
        /// If the folder does not exist, no watcher is created and folderChanged never fires;
        /// RenableWatcher then does nothing.
        /// </summary>
        public WMIFolderListener(string sfolder)
        {
            if (!System.IO.Directory.Exists(sfolder))
                return;

            m_Folder = sfolder;
            CreateFolderListener();
        }

        private void disposeFSW()
        {
            lock (this)
            {
                if (fsw != null)
                {
                    fsw.Changed -= Fsw_Changed;
                    fsw.Dispose();
                    fsw = null;
                }
            }
        }

        private void CreateFolderListener()
        {
            if (fsw != null)
                disposeFSW();
            try
            {
                fsw = new FileSystemWatcher(m_Folder);

                // Only last-write changes to the DICOMDIR file raise events; creation, rename or
                // deletion of it are not watched.
                fsw.NotifyFilter = NotifyFilters.LastWrite;
                fsw.Filter = "DICOMDIR";
                fsw.Changed += Fsw_Changed;

                fsw.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
                // A failure while creating the watcher leaves fsw null, so the listener stays
                // silent instead of throwing from the constructor.
                if (fsw != null)
                    disposeFSW();
            }

        }

        /// <summary>
        /// If the file system watcher is set not to raise any events then set it so it does.
        /// </summary>
        public void RenableWatcher()
        {
            if (fsw != null && !fsw.EnableRaisingEvents)
                fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Turning raising off before calling folderChanged collapses the burst of Changed events
        /// one write produces into a single callback. Events stay off until RenableWatcher is
        /// called.
        /// </summary>
        private void Fsw_Changed(object sender, FileSystemEventArgs e)
        {
            lock (this)
            {
                if (!fsw.EnableRaisingEvents)
                    return;

                fsw.EnableRaisingEvents = false;

                folderChanged?.Invoke();
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Stops and releases the watcher, so no folderChanged follows a turned-off option.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposeFSW();

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
