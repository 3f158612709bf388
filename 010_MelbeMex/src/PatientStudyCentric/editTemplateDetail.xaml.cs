using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Edits one template of a report type and writes it to the PDC file as
    /// "title=file;description;MACRO|NOMACRO;STATUSUPDATE|NOSTATUSUPDATE". On OK the template
    /// passed in takes the new values and is UpdatedReportTemplate; isChanged tells the caller.
    /// </summary>
    public partial class editTemplateDetail : Window
    {
        ReportTemplateClass m_template;
        string m_pdcfile;

        public BindingList<ReportTemplateTitleClass> TemplateTypes;
        public BindingList<ReportTemplateTitleClass> TemplateTitles;
        public bool isChanged = false;
        public ReportTemplateClass UpdatedReportTemplate;

        public editTemplateDetail(ReportTemplateClass template, string pdcfile)
        {
            InitializeComponent();
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
            m_template = template;
            m_pdcfile = pdcfile;
        }

        private void editTemplateDetail_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Text = m_template.title;
            txtFile.Text = m_template.filename;
            txtDesc.Text = m_template.fileDesc;
            chkMacro.IsChecked = m_template.AllowMacro;
            chkStatusUpdate.IsChecked = m_template.AllowStatusUpdate;
        }

        /// <summary>
        /// The fields are joined with ';' and the title is the key, so neither may hold those
        /// characters; a title may not repeat another template of the type. A renamed template's
        /// old key is removed.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string title = txtTitle.Text.Trim();
            string file = txtFile.Text.Trim();
            string desc = txtDesc.Text.Trim();
            if (title.Length == 0 || file.Length == 0 || title.IndexOfAny(new char[] { ';', '=' }) >= 0 || file.Contains(";") || desc.Contains(";")
                || (!title.Equals(m_template.title) && TemplateTitles != null && TemplateTitles.Any(x => x.title.Equals(title))))
            {
                new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resTemplateNameErr")).ShowDialog();
                return;
            }

            if (!string.IsNullOrEmpty(m_template.title) && !title.Equals(m_template.title))
                ReadWriteINIfile.DeleteSectionValue(m_template.reportType, m_template.title, m_pdcfile);
            m_template.title = title;
            m_template.filename = file;
            m_template.fileDesc = desc;
            m_template.AllowMacro = chkMacro.IsChecked == true;
            m_template.AllowStatusUpdate = chkStatusUpdate.IsChecked == true;
            ReadWriteINIfile.SaveSectionValue(m_template.reportType, title,
                file + ";" + desc + ";" + (m_template.AllowMacro ? "MACRO" : "NOMACRO") + ";" + (m_template.AllowStatusUpdate ? "STATUSUPDATE" : "NOSTATUSUPDATE"), m_pdcfile, true);

            UpdatedReportTemplate = m_template;
            isChanged = true;
            Close();
        }
    }
}
