/*
 * Publish dialog that collects a data folder, a request folder and a label file path, each typed
 * or picked through a Windows Forms browse dialog. The three values live in static fields, so they
 * carry over between instances. The constructor pre-fills the text boxes from them, and Publish
 * writes the two folders back. Publish closes with isOK set only when both folders are non-empty;
 * otherwise it shows an error dialog and the window stays open. The caller reads isOK after the
 * window closes to tell Publish from Cancel.
 */
using SyroTec.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Binding = System.Windows.Data.Binding;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Grid = System.Windows.Controls.Grid;
using System.Runtime.CompilerServices;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmPublishDisc.xaml
    /// </summary>
    public partial class frmPublishDisc : System.Windows.Window
    {
        /// <summary>
        /// Only Publish sets this to true, after its check passes; Cancel or closing from the title
        /// bar leaves it false, since bool fields default to false.
        /// </summary>
        public Boolean isOK;
        /// <summary>
        /// These are static so the last chosen paths survive between dialog instances; a null value
        /// just shows an empty box.
        /// </summary>
        public static string dataFolder;
        public static string requestFolder;
        public static string printLabel;

        public frmPublishDisc()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();

            txtDataFolder.Text = dataFolder;
            txtRqstFolder.Text = requestFolder;
            txtPrintLabel.Text = printLabel;

        }

        private void btnDataBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = Functions.GetString("resSelectDataF");
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtDataFolder.Text = dlg.SelectedPath;
            }
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // The typed folders are stored before validation, so even a rejected attempt
            // overwrites the static values.
            dataFolder = txtDataFolder.Text;
            requestFolder = txtRqstFolder.Text;
            // Only null or empty text is rejected; this check does not test whether the folders
            // exist.
            if (string.IsNullOrEmpty(dataFolder) || string.IsNullOrEmpty(requestFolder))
            {
                Window updWnd = new frmDialog(Functions.GetString("resPublishErr"));
                updWnd.Title = Functions.GetString("resPublishErrTitle");
                updWnd.ShowDialog();
                return;
            }
            isOK = true;
            this.Close();
        }

        private void btnRqstBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = Functions.GetString("resSelectRqstF");
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtRqstFolder.Text = dlg.SelectedPath;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;
            this.Close();
        }

        private void btnLblBrowse_Click(object sender, RoutedEventArgs e)
        {
            // With CheckFileExists set, the dialog will not accept the name of a file that does
            // not exist.
            System.Windows.Forms.OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = Functions.GetString("resPublishBrowse");
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPrintLabel.Text = dlg.FileName;
                // The label path is stored as soon as a file is chosen, because Publish does not
                // read txtPrintLabel.
                printLabel = txtPrintLabel.Text;
            }
        }
    }
}
