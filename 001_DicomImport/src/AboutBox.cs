/*
 * A fixed dialog built in code that shows a logo, the product name and the running assembly's
 * version; Enter, Escape and OK all close it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DicomImport
{
    /// <summary>
    /// About box of the program: logo, product name and version, OK.
    /// </summary>
    public class AboutBox : Form
    {
        internal PictureBox logoPictureBox;
        private Label labelProductName;
        private Label labelVersion;
        private Button okButton;

        public AboutBox()
        {
            InitializeComponent();
            this.labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeComponent()
        {
            this.logoPictureBox = new PictureBox();
            this.labelProductName = new Label();
            this.labelVersion = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            // logoPictureBox
            this.logoPictureBox.Location = new Point(12, 12);
            this.logoPictureBox.Size = new Size(96, 96);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            // labelProductName
            this.labelProductName.Location = new Point(120, 12);
            this.labelProductName.Size = new Size(250, 20);
            this.labelProductName.Text = "NorreDor DICOM Import";
            // labelVersion
            this.labelVersion.Location = new Point(120, 40);
            this.labelVersion.Size = new Size(250, 20);
            // okButton
            this.okButton.DialogResult = DialogResult.Cancel;
            this.okButton.Location = new Point(295, 85);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "&OK";
            this.okButton.Click += (s, e) => this.Close();
            // AboutBox
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new Size(384, 120);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About NorreDor DICOM Import";
            this.ResumeLayout(false);
        }
    }
}
