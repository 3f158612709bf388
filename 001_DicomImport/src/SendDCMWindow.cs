/*
 * Dialog that sends the current image, series or study to a remote DICOM host and keeps a list of
 * named host settings. Settings live in one DataSet whose "Host" table, keyed by Description, is
 * read from and written to an XML file under the user's local application data. The dropdown lists
 * the descriptions, and choosing one fills the host, port and AE fields. Send first saves the
 * current fields as the selected host, then queues each chosen file on a SendDCM, sends them and
 * closes the window on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Dicom;
using System.IO;
using System.Data;

namespace DicomImport
{
    /// <summary>
    /// Interaction logic for SendDCMWindow.xaml
    /// </summary>
    public partial class SendDCMWindow : Window
    {
        /// <summary>
        /// Host settings, loaded by ReadSetting and rewritten in full on every save or remove.
        /// </summary>
        DataSet dsSetting;
        /// <summary>
        /// Files to send, rebuilt by SelectFiles from the radio choice.
        /// </summary>
        List<DicomFile> files;
        MainWindow mw;
        public SendDCMWindow(MainWindow mw)
        {
            InitializeComponent();
            dsSetting = new DataSet();
            // Settings are read before mw is stored, so they do not depend on the main window;
            // SelectFiles uses mw and so must come after the assignment.
            ReadSetting();
            this.mw = mw;
            if (mw != null)
            {
                SelectFiles();
                if (files != null && files.Count() > 0)
                {
                    string xferSyntax = files[0].FileMetaInfo.TransferSyntax.UID.ToString();
                    // When the UID text has a '[' after its first character, the label moves the
                    // part from the bracket onto a second indented line, e.g. "X [Y]" shows "X "
                    // with "[Y]" below it.
                    int sqBkt = xferSyntax.IndexOf('[');
                    if (sqBkt > 0)
                    {
                        xferSyntax = "Transfer Syntax:\t" + xferSyntax.Substring(0, sqBkt)+ "\n\t\t" + xferSyntax.Substring(sqBkt);
                    }
                    else
                    {
                        xferSyntax = "Transfer Syntax: " + xferSyntax;
                    }
                    TransferSyntaxLabel.Text = xferSyntax;
                }
            }
        }

        /// <summary>
        /// The files to send, as the Study/Series/Image choice says (Image: the current file).
        /// </summary>
        private void SelectFiles()
        {
            if (isStudyImages.IsChecked == true)
            {
                files = mw.GetDCMFiles(DicomTag.StudyInstanceUID);
            }
            else if (isSeriesImages.IsChecked == true)
            {
                files = mw.GetDCMFiles(DicomTag.SeriesInstanceUID);
            }
            else
            {
                files = new List<DicomFile>();
                files.Add(mw.currFile);
            }
        }

        public void ReadSetting()
        {
            try
            {
                // GetXMLPath creates the folder first, so on a first run only the file is absent,
                // and that case leaves the DataSet empty.
                dsSetting.ReadXml(GetXMLPath());
            }
            catch (System.IO.FileNotFoundException)
            {
                
            }
            // InitXML runs after the read so the Host table and all its columns exist even when
            // the file was missing or lacked some of them.
            InitXML();
            foreach(DataRow row in dsSetting.Tables["Host"].Rows)
            {
                int idx = descDropDown.Items.Add(row["Description"]);
                // A row whose Selected text is "true" in any letter case becomes the selection; if
                // several rows are marked, the last one read wins.
                if (row["Selected"] != null && String.Compare(row["Selected"].ToString(), "true", true) == 0)
                    descDropDown.SelectedIndex = idx;

            }
        }
        private string GetXMLPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NorreDor\\DicomImport";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            path = path + "\\DicomImport.xml";
            return path;
        }
        private void InitXML()
        {
            dsSetting.DataSetName = this.ToString();
            DataTable dt = dsSetting.Tables["Host"];
            if (dt == null)
            {
                dt = dsSetting.Tables.Add("Host");
            }
            if (dt.Columns["Description"] == null)
                dt.Columns.Add("Description");

            if (dt.Columns["HostIP"] == null)
                dt.Columns.Add("HostIP");

            if (dt.Columns["Port"] == null)
                dt.Columns.Add("Port");

            if (dt.Columns["LocalAE"] == null)
                dt.Columns.Add("LocalAE");

            if (dt.Columns["RemoteAE"] == null)
                dt.Columns.Add("RemoteAE");

            if (dt.Columns["Selected"] == null)
            {
                // Selected is a bool written as an XML attribute of each Host row rather than as a
                // child element.
                DataColumn atSelected = new DataColumn("Selected", typeof(bool), "", MappingType.Attribute);
                dt.Columns.Add(atSelected);
            }
            // Keying on Description lets Rows.Find look a row up by the dropdown text and keeps
            // descriptions unique within the table.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["Description"] };
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                this.Close();
            }
        }

        private void descDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing to fill when the selection was cleared.
            if (e.AddedItems.Count == 0) return;
            string desc = e.AddedItems[0].ToString();
            // Dropdown items are built from Description values, so this finds the row the chosen
            // item came from.
            DataRow row = dsSetting.Tables["Host"].Rows.Find(desc);
            host.Text = row["HostIP"].ToString();
            port.Text = row["Port"].ToString();
            localAE.Text = row["LocalAE"].ToString();
            remoteAE.Text = row["RemoteAE"].ToString();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Re-enables the owner, which this cast expects to be the MainWindow.
            MainWindow mw = (MainWindow)this.Owner;
            mw.IsEnabled = true;
        }

        private void SetCurrent(DataRow row)
        {
            // Clears the mark on every row already in the table before marking the given one, so
            // after a save exactly one row carries it.
            foreach (DataRow aRow in dsSetting.Tables["Host"].Rows)
            {
                if (aRow["Selected"] != null)
                    aRow["Selected"] = DBNull.Value;
            }
            row["Selected"] = true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (descDropDown.Text == "")
            {
                MessageBox.Show("Description cannot be blank. Enter a description.");
                descDropDown.Focus();
                return;
            }
            SaveButton.IsEnabled = false;
            InitXML();
            DataTable dt = dsSetting.Tables["Host"];
            bool alreadyExist = false;
            // An existing description updates its row in place; a new one gets a fresh row, added
            // to the table and the dropdown only after its fields are set.
            DataRow row = dt.Rows.Find(descDropDown.Text);
            if (row == null)
                row = dt.NewRow();
            else
                alreadyExist = true;
            row["Description"] = descDropDown.Text;
            row["HostIP"] = host.Text;
            row["Port"] = port.Text;
            row["LocalAE"] = localAE.Text;
            row["RemoteAE"] = remoteAE.Text;
            SetCurrent(row);
            if (!alreadyExist)
            {
                dt.Rows.Add(row);
                descDropDown.Items.Add(descDropDown.Text);
            }
            // Writes the whole DataSet, replacing the previous file contents.
            dsSetting.WriteXml(GetXMLPath());
            SaveButton.IsEnabled = true;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveButton.IsEnabled = false;
            InitXML();
            DataTable dt = dsSetting.Tables["Host"];
            // Nothing is removed when the typed description matches no saved row.
            DataRow row = dt.Rows.Find(descDropDown.Text);
            if (row == null)
            {
                RemoveButton.IsEnabled = true;
                return;
            }
            dt.Rows.Remove(row);
            descDropDown.Items.Remove(descDropDown.Text);
            host.Text = "";
            port.Text = "";
            localAE.Text = "";
            remoteAE.Text = "";
            dsSetting.WriteXml(GetXMLPath());
            RemoveButton.IsEnabled = true;
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank description ends the send silently, before anything is saved.
            if (descDropDown.Text == "")
                return;
            SendButton.IsEnabled = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait; ;
            try
            {
                // Saves the current fields as the selected host before sending; the handler never
                // reads its arguments, so passing nulls works.
                SaveButton_Click(null, null);
                SendDCM dcmSender = new SendDCM();
                dcmSender.ipAddress = host.Text;
                // Throws if the port text is not a whole number; the message is shown below and
                // the window stays open.
                dcmSender.port = Convert.ToInt32(port.Text);
                dcmSender.remoteAE = remoteAE.Text;
                dcmSender.localAE = localAE.Text;
                // Reselects files so the radio choice at the moment of sending applies, not the
                // one from when the window opened.
                SelectFiles();
                foreach (DicomFile file in files)
                {
                    dcmSender.PushCStore(file);
                }
                // Every file is queued first and all are sent in this one call.
                dcmSender.Send();
            }
            catch (Exception err)
            {
                // Send reports socket errors itself; any other failure, such as a rejected
                // association, is shown here.
                MessageBox.Show(err.Message);
                // The finally block still restores the cursor and the Send button after this
                // return.
                return;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                SendButton.IsEnabled = true;
            }
            // Reached only when every file was queued and Send returned without throwing.
            this.Close();
        }
    }
}
