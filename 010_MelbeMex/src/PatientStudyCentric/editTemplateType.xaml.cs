using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Asks for the name of a new report type, or a new name for Type. outType stays empty when
    /// the dialog is cancelled or the name is unchanged.
    /// </summary>
    public partial class editTemplateType : Window
    {
        public BindingList<ReportTemplateTitleClass> TemplateTypes = new BindingList<ReportTemplateTitleClass>();
        public String Type = String.Empty;
        public String outType = String.Empty;

        public editTemplateType()
        {
            InitializeComponent();
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

        private void editTemplateType_Loaded(object sender, RoutedEventArgs e)
        {
            txtType.Text = Type;
            txtType.Focus();
        }

        /// <summary>
        /// A type is a section of the PDC file, so the name may not be empty, hold brackets, name
        /// the selection section or repeat another type.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string name = txtType.Text.Trim();
            if (name.Equals(Type))
            {
                Close();
                return;
            }
            if (name.Length == 0 || name.IndexOfAny(new char[] { '[', ']' }) >= 0 || name == "SelectedReportTypeandTemplate" || name == "SelectedTemplate"
                || TemplateTypes.Any(x => x.title.Equals(name)))
            {
                new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resReportTypeNameErr")).ShowDialog();
                return;
            }
            outType = name;
            Close();
        }
    }
}
