/*
 * A WPF dialog for managing report types and the templates under each type, all stored as sections
 * and keys of a settings file that is downloaded when the window loads and uploaded again when it
 * closes. Loading fills the type grid. Activating a type row loads that type's templates into the
 * second grid and a title-to-details map. The add, edit and delete buttons change those lists and
 * write the matching keys back to the file. A right-click menu on either grid records the chosen
 * type and template. On close, the chosen template and the send option are saved, and the file is
 * padded before upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelbeMex.AppClass;
using System.ComponentModel;
using System.IO;
using SyroTec.Utils;
namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for TemplateEditor.xaml
    /// </summary>
    public partial class TemplateEditor : Window
    {
        /// <summary>
        /// Title of the type last activated, right-clicked or added; type rows matching it are
        /// activated as the grid initializes them.
        /// </summary>
        string defaultype = "";
        string defaultemplate = "";
        /// <summary>
        /// Type title last known to be written as SelectedReportType in the file, before any
        /// fallback to the first type, so renames and deletes can tell whether the saved selection
        /// points at the type they change.
        /// </summary>
        string storedtype = "";
        BindingList<ReportTemplateTitleClass> TemplateTypes = new BindingList<ReportTemplateTitleClass>();
        BindingList<ReportTemplateTitleClass> TemplateTitles = new BindingList<ReportTemplateTitleClass>();
        /// <summary>
        /// Details for each template of the currently activated type, keyed by the title objects
        /// shown in TemplateTitles, so a grid row's item finds its details directly.
        /// </summary>
        Dictionary<ReportTemplateTitleClass, ReportTemplateClass> m_template = new Dictionary<ReportTemplateTitleClass, ReportTemplateClass>();

        ReportTemplateTitleClass selectType;
        ReportTemplateTitleClass selectTemplate;
        ReportTemplateClass templateDetail;
        string pdcfile = "";
        string pdcname = "MelbeMex.pdc";
        /// <summary>
        /// Only the first type activated takes the saved default template into the text box; later
        /// activations leave that text alone.
        /// </summary>
        bool bFirst = true;
        public TemplateEditor()
        {
            InitializeComponent();
            // Dragging the window from anywhere on its surface; any exception from DragMove is
            // swallowed so a stray click cannot fault the handler.
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch
            { }
        }
        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TEmplateEditor_Loaded(object sender, RoutedEventArgs e)
        {
            bool bContinue = false;

            // The local path is fixed before either download, so later reads and writes use it
            // even when both downloads fail and the grids stay empty.
            pdcfile = (SyroTec.Settings.settings.INIPath + pdcname);
            // Two download calls are tried in turn, and the second runs only if the first returns
            // false; either success names this file as the current settings file.
            if(MelbeMex.AppClass.GetSetSettingfile.DownloadFile(pdcname, SyroTec.Settings.settings.INIPath, ""))
            {
                SyroTec.Settings.settings.PDCFileName = pdcname;
                bContinue = true;
            }
            else if (MelbeMex.AppClass.GetSetSettingfile.DownloadFile("", pdcname, "RadReportTemplates", SyroTec.Settings.settings.INIPath, MelbeMex.AppClass.Common.AccountSourceLock_Source))
            {
                SyroTec.Settings.settings.PDCFileName = pdcname;
                bContinue = true;
            }
            else
                bContinue = false;

            if (bContinue)
            {
                ReportTemplateType_Editor editType = new ReportTemplateType_Editor();
                // The saved type is kept in storedtype before any fallback. For example, with no
                // saved type and types "A","B", storedtype stays empty while defaultype becomes
                // "A", so row "A" is activated without being recorded as the stored choice.
                defaultype = editType.reportTypeDefault;
                storedtype = defaultype;
                TemplateTypes = editType.ReportTypeList;
                chkSendORU.IsChecked = editType.SendORUDeafult;
                if (string.IsNullOrEmpty(defaultype) && TemplateTypes.Count > 0)
                {
                    defaultype = TemplateTypes[0].title;
                }
            }
            else
            {
                TemplateTypes = new BindingList<ReportTemplateTitleClass>();
                xamDataGrid_Template.DataSource = new BindingList<ReportTemplateTitleClass>();
            }
            // Binding the list makes the grid raise InitializeRecord per row, which activates the
            // default type and through RecordActivated loads its templates.
            xamDataGrid_Type.DataSource = TemplateTypes;
        }

        private void TEmplateEditor_Closed(object sender, EventArgs e)
        {
            // SelectedTemplate is taken from the text box, not from defaultemplate, so only a
            // template confirmed through the menu, or loaded as the saved default, is stored.
            ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedTemplate", txtdefaultTmp.Text.Trim(), pdcfile, false);
            ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "ShowSendORU", (((bool)chkSendORU.IsChecked == true) ? "TRUE" : "FALSE"), pdcfile, true);
            // Appends lines of spaces while the file is non-empty but under 256 bytes. A 200-byte
            // file grows one line at a time until it reaches at least 256 bytes; an empty file, or
            // one already 256 bytes or more, is left as is.
            bool bcontinue = true;
            String value = "                        ";
            while (bcontinue)
            {
                FileInfo info = new FileInfo(pdcfile);
                Int64 fsize = info.Length;
                if (fsize > 0 && fsize < 256)
                {
                    FileStream fs = new FileStream(pdcfile, FileMode.Append, FileAccess.Write);
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(value);
                        sw.Close();
                    }
                    fs.Close();
                }
                else
                {
                    bcontinue = false;
                }
            }
            // Upload runs after the padding so the sent file carries the saved values and the
            // extra lines.
            MelbeMex.AppClass.GetSetSettingfile.UploadLayoutFile((pdcname),"");
        }      

        private void xamDataGrid_Type_InitializeRecord(object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
            if (e.Record is Infragistics.Windows.DataPresenter.DataRecord)
            {
                // Activating the matching record here is what selects the default type when the
                // grid fills.
                if (((ReportTemplateTitleClass)((Infragistics.Windows.DataPresenter.DataRecord)e.Record).DataItem).title.Equals(defaultype))
                {
                    e.Record.IsActive = true;                    
                }
            }
        }

        private void xamDataGrid_Type_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord dr = (Infragistics.Windows.DataPresenter.DataRecord)xamDataGrid_Type.ActiveRecord;

            if (dr == null)
                return;

            selectType = (ReportTemplateTitleClass)dr.DataItem;
            // Activation makes this type the target of later menu and rename actions and replaces
            // the template map and list with those read for this title.
            defaultype = selectType.title;
            ReportTemplate_Editor editTemplate = new ReportTemplate_Editor(selectType.title);
            m_template = editTemplate.template;
            TemplateTitles = editTemplate.TemplateTitles;
            if(bFirst)
            {
                defaultemplate = editTemplate.reportTemplateDefault;
                txtdefaultTmp.Text = defaultemplate;

                // The fallback to the first template only affects which row is activated in the
                // template grid; the text box keeps the saved value, which may be empty.
                if (string.IsNullOrEmpty(defaultemplate) && TemplateTitles.Count > 0)
                {
                    defaultemplate = TemplateTitles[0].title;
                }
                
                bFirst = false;
            }

            // Rebinding the template grid runs its InitializeRecord for each row, activating the
            // row whose title equals defaultemplate.
            xamDataGrid_Template.DataSource = TemplateTitles;
        }
        private void DRP_Type_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the record row under the click by walking up from the clicked element, and
            // activates it so the right-clicked row becomes the active one.
            Infragistics.Windows.DataPresenter.DataRecordPresenter presenter = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(Infragistics.Windows.DataPresenter.DataRecordPresenter), false) as Infragistics.Windows.DataPresenter.DataRecordPresenter;
            if (presenter != null)
            {
                presenter.IsActive = true;
            }

            Infragistics.Windows.DataPresenter.DataRecord dr = presenter.DataRecord;
            if (null != dr && !dr.IsAddRecord)
            {
                if (dr.RecordType.ToString() == "DataRecord")
                {
                    // The clicked type is stored before the menu opens, because the menu handler
                    // reads defaultype rather than the row.
                    defaultype = ((ReportTemplateTitleClass)dr.DataItem).title;
                    presenter.ContextMenu = getContextMenu("Select Type");
                }
            }

        }
        /// <summary>
        /// Builds a one-item menu whose header text is also the key menuSetDefault_Click uses to
        /// choose its action, so both strings must match exactly.
        /// </summary>
        ContextMenu getContextMenu(string name)
        {
            ContextMenu cm = new ContextMenu();
            cm.Style = (Style)this.FindResource("defaultContextMenu");
            MenuItem m = new MenuItem();
            m.Header = name;
            m.Click += new RoutedEventHandler(menuSetDefault_Click);
            cm.Items.Add(m);
            return cm;
        }

        void menuSetDefault_Click(object sender, RoutedEventArgs e)
        {
            string namestr =(e.Source as MenuItem).Header.ToString();
            // "Select Type" writes the type to the file at once and marks it as stored.
            if(namestr.Equals("Select Type"))
            {
                ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedReportType", defaultype, pdcfile, true);
                storedtype = defaultype;
            }
            if (namestr.Equals("Select Template"))
            {
                // "Select Template" also stores the current type, then shows the template in the
                // text box; the template itself reaches the file only when the window closes.
                ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedReportType", defaultype, pdcfile, true);
                storedtype = defaultype;
                txtdefaultTmp.Text = defaultemplate;
            }
        }

        private void xamDataGrid_Template_InitializeRecord(object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
            if (e.Record is Infragistics.Windows.DataPresenter.DataRecord)
            {
                if (((ReportTemplateTitleClass)((Infragistics.Windows.DataPresenter.DataRecord)e.Record).DataItem).title.Equals(defaultemplate))
                {
                    e.Record.IsActive = true; 
                }
            }
        }

        private void xamDataGrid_Template_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord dr = (Infragistics.Windows.DataPresenter.DataRecord)xamDataGrid_Template.ActiveRecord;

            if (dr == null)
                return;

            selectTemplate = (ReportTemplateTitleClass)dr.DataItem;
            // Indexing throws if the activated item has no entry in the map, so the list and the
            // map must stay in step.
            templateDetail = m_template[selectTemplate];
            defaultemplate = selectTemplate.title;
        }
        private void DRP_Template_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecordPresenter presenter = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(Infragistics.Windows.DataPresenter.DataRecordPresenter), false) as Infragistics.Windows.DataPresenter.DataRecordPresenter;
            if (presenter != null)
            {
                presenter.IsActive = true;
            }

            Infragistics.Windows.DataPresenter.DataRecord dr = presenter.DataRecord;
            if (null != dr && !dr.IsAddRecord)
            {
                if (dr.RecordType.ToString() == "DataRecord")
                {
                    // Same as the type grid: the clicked template is stored before the menu opens
                    // so the handler can use defaultemplate.
                    defaultemplate = ((ReportTemplateTitleClass)dr.DataItem).title;
                    presenter.ContextMenu = getContextMenu("Select Template");
                }
            }

        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current type list; a type is added only when it returns a
            // non-empty outType, and nothing is written to the file here.
            editTemplateType typeEditor = new editTemplateType();
            typeEditor.TemplateTypes = TemplateTypes;
            typeEditor.ShowDialog();
            if (!string.IsNullOrEmpty(typeEditor.outType))
            {
                ReportTemplateTitleClass type = new ReportTemplateTitleClass();
                type.title = typeEditor.outType;
                defaultype = typeEditor.outType;
                TemplateTypes.Add(type);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (selectType == null)
                return;
            editTemplateType typeEditor = new editTemplateType();
            typeEditor.TemplateTypes = TemplateTypes;
            typeEditor.Type = selectType.title;
            typeEditor.ShowDialog();
            if (string.IsNullOrEmpty(typeEditor.outType))
                return;


            // Renaming moves the whole section: the old section is deleted and each loaded
            // template is rewritten under the new name as
            // "filename;fileDesc;MACRO|NOMACRO;STATUSUPDATE|NOSTATUSUPDATE", e.g.
            // "a.doc;Chest;MACRO;NOSTATUSUPDATE". This relies on m_template holding this type's
            // templates, which holds while the selected type is also the activated one.
            var Result = TemplateTypes.Where(x => x.title.Equals(selectType.title)).First();

            if(Result != null)
            {
                
                ReadWriteINIfile.DeleteSectionValue(selectType.title, null, pdcfile);
                foreach (ReportTemplateTitleClass title in m_template.Keys)
                {
                    ReportTemplateClass currTemplate = m_template[title];

                    String macroStr = (!currTemplate.AllowMacro) ? "NOMACRO" : "MACRO";
                    String bFlagUpdate = (!currTemplate.AllowStatusUpdate) ? "NOSTATUSUPDATE" : "STATUSUPDATE";
                    ReadWriteINIfile.SaveSectionValue(typeEditor.outType, title.title,
                            currTemplate.filename + ";" + currTemplate.fileDesc + ";" + macroStr + ";" + bFlagUpdate, pdcfile,false);
                }
                // A stored selection or pending default that named the old title is moved to the
                // new title so it does not point at a deleted section.
                if (storedtype.Equals(selectType.title))
                {
                    ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedReportType", typeEditor.outType, pdcfile,false);
                    storedtype = typeEditor.outType;
                }
                if (defaultype.Equals(selectType.title))
                {
                    defaultype = typeEditor.outType; 
                }
                selectType.title = typeEditor.outType;
                Result.title = typeEditor.outType;
            }  
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (selectType == null)
                return;
            

            SyroTec.Common.frmDialog frmD = new SyroTec.Common.frmDialog(string.Format(SyroTec.Common.Functions.GetString("resDeleteTemplateType"), selectType.title), "", false, false, true, "Yes", "No", "");
            frmD.ShowDialog();

            if (frmD.IsOK)
            {
                // When the deleted type is the stored one, both the saved type and template are
                // blanked in the file before the section goes.
                if (storedtype.Equals(selectType.title))
                {
                    storedtype = "";
                    ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedReportType", "", pdcfile, false);
                    ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedTemplate", "", pdcfile, false);
                }
                ReadWriteINIfile.DeleteSectionValue(selectType.title, null, pdcfile);
                // Templates shown belong to the deleted type, so the list and map are emptied to
                // keep them in step.
                TemplateTitles.Clear();
                m_template.Clear();
                var Result = TemplateTypes.Where(x => x.title.Equals(selectType.title)).First();
                try
                {
                    TemplateTypes.Remove(Result);
                }
                catch
                { }
            }
        }

        private void btnAddT_Click(object sender, RoutedEventArgs e)
        {
            if (selectType == null)
                return;

            ReportTemplateClass template = new ReportTemplateClass();
            // The new template is tied to the selected type; the dialog receives the settings path
            // and both title lists.
            template.reportType = selectType.title;
            editTemplateDetail td = new editTemplateDetail(template, pdcfile) {TemplateTypes = TemplateTypes, TemplateTitles = TemplateTitles};
            td.ShowDialog();
            if (td.isChanged)
            {
                
                // A title already in the list is not added again, so a duplicate leaves the list
                // and map unchanged.
                var Result = TemplateTitles.Where(x => x.title.Equals(td.UpdatedReportTemplate.title)).FirstOrDefault();
                if (Result == null)
                {
                    ReportTemplateClass outtemplate = td.UpdatedReportTemplate;
                    ReportTemplateTitleClass title1 = new ReportTemplateTitleClass();
                    title1.title = outtemplate.title;
                    defaultemplate = outtemplate.title;
                    // The same title object goes into the map and the list, which lets
                    // RecordActivated find its details.
                    m_template.Add(title1, outtemplate);                    
                    TemplateTitles.Add(title1);
                }
            }
        }

        private void btnEditT_Click(object sender, RoutedEventArgs e)
        {
            if (templateDetail == null)
                return;
            string oldTitle = templateDetail.title;
            editTemplateDetail td = new editTemplateDetail(templateDetail, pdcfile) { TemplateTypes = TemplateTypes, TemplateTitles = TemplateTitles };
            td.ShowDialog();
            if (td.isChanged)
            {
                // Only a title not already in the list is processed here; when the edited title
                // equals an existing one, including the unchanged title, the list and map stay as
                // they are.
                var Result = TemplateTitles.Where(x => x.title.Equals(td.UpdatedReportTemplate.title)).FirstOrDefault();
                if (Result == null)
                {
                    m_template.Remove(selectTemplate);
                    ReportTemplateClass outtemplate = td.UpdatedReportTemplate;
                    ReportTemplateTitleClass title1 = new ReportTemplateTitleClass();
                    title1.title = outtemplate.title;
                   
                    // The existing title object is renamed in place and reused as the new key, so
                    // the grid row keeps pointing at a map entry.
                    ReportTemplateTitleClass title = TemplateTitles.Where(x => x.title.Equals(oldTitle)).FirstOrDefault();
                    if (title != null)
                    {
                        title.title = outtemplate.title;
                    }
                    m_template.Add(title != null ? title : title1, outtemplate);
                    // If the renamed template was the pending default, the text box follows it so
                    // the new title is saved on close.
                    if (defaultemplate.Equals(oldTitle))
                    {
                        defaultemplate = outtemplate.title;
                        txtdefaultTmp.Text = outtemplate.title;
                    }
                }
            }

        }

        private void btnDeleteT_Click(object sender, RoutedEventArgs e)
        {
            if (selectTemplate == null)
                return;

            
            SyroTec.Common.frmDialog frmD = new SyroTec.Common.frmDialog(string.Format(SyroTec.Common.Functions.GetString("resDeleteTemplateTemplate"), selectTemplate.title), "", false, false, true, "Yes", "No", "");
            frmD.ShowDialog();

            if (frmD.IsOK)
            {
                // SelectedTemplate is blanked only when the deleted template is the current
                // default, which after activation is usually the selected row.
                if(defaultemplate.Equals(selectTemplate.title))
                {
                    ReadWriteINIfile.SaveSectionValue("SelectedReportTypeandTemplate", "SelectedTemplate", "", pdcfile, false);
                }
                m_template.Remove(selectTemplate);
                // Removes just this template's key from the selected type's section, leaving the
                // type's other templates in place.
                ReadWriteINIfile.DeleteSectionValue(selectType.title, selectTemplate.title, pdcfile);
                var Result = TemplateTitles.Where(x => x.title.Equals(selectTemplate.title)).FirstOrDefault();
                try
                {
                    TemplateTitles.Remove(Result);
                }
                catch
                { }
            }            
        }

       
    }
}
