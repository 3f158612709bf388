using System;
using System.Linq;
using System.Text;
using System.Windows;
using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Edits the conclusions as free text. Save keeps the text as the conclusion group's free text;
    /// Rebuild drops the free text so the conclusions are built from the entries again.
    /// </summary>
    public partial class SRIconclEditFreeText : Window
    {
        private RptGroup _group;

        public bool isSaved { get; private set; }

        public bool isReBuild { get; private set; }

        public SRIconclEditFreeText(Report report, RptGroup group)
        {
            InitializeComponent();
            _group = group;
            // The existing free text, or else the conclusion sentences one per line.
            if (!string.IsNullOrEmpty(group.freeText))
            {
                txtFreeText.Text = group.freeText;
            }
            else if (report != null && report.subReports != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Report grp in report.subReports)
                {
                    if (grp.subReports == null)
                    {
                        if (!string.IsNullOrEmpty(grp.text))
                            sb.AppendLine(grp.text);
                        continue;
                    }
                    foreach (Report r in grp.GetMySubReports().Where(x => x.rptEnabled && !string.IsNullOrEmpty(x.text)))
                    {
                        sb.AppendLine(r.text);
                    }
                }
                txtFreeText.Text = sb.ToString().TrimEnd();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _group.freeText = txtFreeText.Text;
            isSaved = true;
            isReBuild = false;
            Close();
        }

        private void btnRebuild_Click(object sender, RoutedEventArgs e)
        {
            _group.freeText = null;
            isSaved = true;
            isReBuild = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isSaved = false;
            Close();
        }
    }
}
