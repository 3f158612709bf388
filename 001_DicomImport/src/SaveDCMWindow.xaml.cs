/*
 * Writes each DicomFile the main window holds back over the path it came from and reads it back.
 * The reopened object replaces the old one in MainWindow.dcmFiles and in the tree's DcmHdr rows,
 * and then every row's oldVal is cleared so no edit shows as pending. Closing the dialog by any
 * route re-enables the owner MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Dicom;

namespace DicomImport
{
    /// <summary>
    /// Saves every loaded file with its edits over the file. The tree then points at the saved
    /// files and shows no pending change.
    /// </summary>
    public partial class SaveDCMWindow : Window
    {
        public SaveDCMWindow()
        {
            InitializeComponent();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = (MainWindow)this.Owner;
            // This is null when the tree's source is not a List<DcmHdr>; the files are still
            // saved, and only the tree update is skipped.
            List<DcmHdr> items = mw.dcmTree.ItemsSource as List<DcmHdr>;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // An index loop is used because the slot is replaced inside the loop, which would
                // make a foreach over the List throw.
                for (int i = 0; i < mw.dcmFiles.Count; i++)
                {
                    DicomFile dcmFile = mw.dcmFiles[i];
                    string target = dcmFile.File.Name;
                    dcmFile.Save(target);
                    // The saved file is read back, so the tree and later reloads use what is on disk.
                    DicomFile savedFile = DicomFile.Open(target);
                    // The tree's rows are pointed at the reopened object, so later edits go to the
                    // file as saved.
                    if (items != null)
                        DcmHdr.ReplaceDcmFileRef(dcmFile, savedFile, items);
                    mw.dcmFiles[i] = savedFile;
                }
                // Marks are cleared only after every file is saved, so an exception partway
                // through leaves them all shown.
                if (items != null)
                    ClearOldValues(items);
            }
            catch (Exception ex)
            {
                // On failure the cursor is reset before the message, and the dialog stays open.
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message);
                return;
            }
            Mouse.OverrideCursor = null;
            this.Close();
        }

        /// <summary>
        /// Each header's rows are reset, then its child headers recursively, covering every level
        /// of the tree.
        /// </summary>
        private static void ClearOldValues(List<DcmHdr> hdrs)
        {
            foreach (DcmHdr hdr in hdrs)
            {
                if (hdr.dcmItems != null)
                    ClearOldValues(hdr.dcmItems);
                ClearOldValues(hdr.nodes);
            }
        }

        /// <summary>
        /// The walk goes into sequence rows, so edited elements nested inside sequences are cleared
        /// as well.
        /// </summary>
        private static void ClearOldValues(List<DcmItem> dcmItems)
        {
            foreach (DcmItem di in dcmItems)
            {
                di.oldVal = null;
                if (di.seq != null)
                    ClearOldValues(di.seq);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Closed fires for Save, Cancel, Escape and the close box alike.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            MainWindow mw = (MainWindow)this.Owner;
            mw.IsEnabled = true;
        }
    }
}
