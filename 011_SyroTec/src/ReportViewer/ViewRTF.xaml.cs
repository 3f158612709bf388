using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SyroTec.ReportViewer
{
    /// <summary>
    /// Shows a report document (RTF) read-only; the PDF button hands the file with its study
    /// (owner, UID, study date) to the caller's converter.
    /// </summary>
    public partial class ViewRTF : Page
    {
        private string _file;
        private string _type;
        private string _owner;
        private string _uid;
        private int _studyDate;
        private Action<string, string, string, string, int> _convert;

        public ViewRTF()
        {
            InitializeComponent();
        }

        public ViewRTF(string file, string type, string owner, string uid, int studyDate, Action<string, string, string, string, int> convert)
            : this()
        {
            _file = file;
            _type = type;
            _owner = owner;
            _uid = uid;
            _studyDate = studyDate;
            _convert = convert;
            if (File.Exists(file))
            {
                using (FileStream fs = File.OpenRead(file))
                {
                    TextRange range = new TextRange(rtbReport.Document.ContentStart, rtbReport.Document.ContentEnd);
                    range.Load(fs, DataFormats.Rtf);
                }
            }
        }

        private void btnPDF_Click(object sender, RoutedEventArgs e)
        {
            _convert?.Invoke(_file, _type, _owner, _uid, _studyDate);
        }
    }
}
