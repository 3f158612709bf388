/*
 * Hosts the report-section designer: a grid of section names and, in a frame beside it, an
 * SRIEntry grid for the active section. setSections rebuilds the SRI lookup tables and a new
 * SRIEntry; activating a row calls LoadSection, which looks the name up in both tables. That is
 * why renames and undo must keep EntryDictionary, secTypeName and the grid's names in step.
 * Context-menu and toolbar handlers edit sections, groups and tables and set the dirty flag.
 * Saving validates the template, may back it up, writes it under TEMPPATH, uploads it and updates
 * the script index file.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace ObleRix
{
    using System.IO;
    using System.Text;
    using Infragistics.Windows;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using SyroTec.Common;
    using SyroTec.Settings;
    using SyroTec.Utils;
    using ObleRix.Data;
    using SRExchange;

    /// <summary>
    /// Interaction logic for SRIMain.xaml
    /// </summary>
    public partial class SRImain : UserControl
    {

        /// <summary>
        /// The template being edited. Every handler reads or changes sections, tables and settings
        /// through it.
        /// </summary>
        SrExchange srExch;  // Structured reporting data
        /// <summary>
        /// Rebuilt by every setSections call. Its SectionNames collection is the sections grid's
        /// data source.
        /// </summary>
        SRI SRIdata;

        /// <summary>
        /// Assigned the same dictionary object as SRIdata.secTypeName, so changes made here are
        /// changes to SRIdata's map.
        /// </summary>
        Dictionary<string, RptSection.SectType> secTypeName; //

        /// <summary>
        /// The same object as SRIdata.EntryDic: section name to section, used by LoadSection and
        /// the menu handlers.
        /// </summary>
        Dictionary<string, RptSection> EntryDictionary;

        /// <summary>
        /// Replaced by each setSections call; the old instance is unhooked from SetDirtyCallback
        /// first.
        /// </summary>
        SRIEntry m_utSRIEntry = null;  // instance entry Grid
        scriptIni sini;
        RptSection.SectType sectype;
        
        /// <summary>
        /// Read by tbrExpandCollapse_click: while false, an expand on a finding section goes only
        /// one level deep.
        /// </summary>
        bool _expandall = false;                 //  Expand All Entry Grid

        /// <summary>
        /// Name of the section that was last loaded or acted on. While it is empty, the sections
        /// grid activates its first row when it loads.
        /// </summary>
        string _CurrentSection = "";
        string _source;
        /// <summary>
        /// Raised after a successful save under a new name, with the full local path of the new
        /// file.
        /// </summary>
        public EventHandler<string> SaveAsListener;
        /// <summary>
        /// Raised with the backup file name that the user picked in the restore window.
        /// </summary>
        public EventHandler<string> RestoreBackupAction;

        #region ListView
        List<secType> secTypelist = new List<secType>();
        #endregion

        #region Set Value
        /// <summary>
        /// tbrExpandCollapse_click compares the button's Content with this text to choose between
        /// expanding and collapsing, so the caption is also the toggle's state.
        /// </summary>
        private string txtexpand = "Expand";
        private string txtcollapse = "Collapse";
        #endregion

        /// <summary>
        /// Used by the main constructor below, which chains to it so the XAML parts exist before
        /// they are touched.
        /// </summary>
        public SRImain()
        {
            InitializeComponent();

        }
        

        ReadSRIScript SRIscript;

        /// <summary>
        /// source is passed on to every UploadFile call; owner becomes the owner of the macro
        /// editor.
        /// </summary>
        public SRImain(SrExchange _srexch, ReadSRIScript _SRIscript, scriptIni _sini, Window owner, String source = "")
            : this()
        {
            srExch = _srexch;
            // The undo records belong to one template: one opened or restored starts with none.
            UndoManager.Instance.Clear();

            // Presets are switched on directly below, and the toggle button that would change this
            // is hidden.
            tbrAllowEntryPreset.Visibility = Visibility.Collapsed;
            srExch.designerEnableEntryPreset = true;

            // The template's own plurality is kept so that btnSaveSRI_click can put it back before
            // writing, while the editor works with 3.
            savedPlurality = srExch.plurality;
            if (srExch.plurality > 0)
            {
                //Plurality only keep line3~5, remove Default to Other Lines, Default to Right Lines, Default to Left Lines
                srExch.plurality = 3;        
            }
                 
             
            SRIscript = _SRIscript;
            sini = _sini;
            _source = source;

                // The table builder button is always shown.
                tbrTableBuild.Visibility = Visibility.Visible;
                
            // tbrMacro_Click uses this window as the macro editor's owner, not the window that
            // holds this control.
            myOwner = owner;
        }

         

        /// <summary>
        /// Sections are built before the restore check, and the restore check doesn't depend on
        /// them.
        /// </summary>
        private void SRImain_Loaded(object sender, RoutedEventArgs e)
        {
            this.setSections();
            // For report.ini the search pattern is "report.*.bak" in BackupFolder, the same place
            // CreateBackupFile uploads to.
            List<string> backupFile = RestoreBackup.GetFilesFromServer(Path.GetFileNameWithoutExtension(sini.inifile) + ".*.bak", BackupFolder);

            // Restore is shown only if at least one backup was found; a null result counts as
            // none.
            tbrRestore.Visibility = backupFile != null && backupFile.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            btnHelp.Visibility = settings.IsHelpSupported ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Also called after a delete, a reload and a save under a new name. Each call discards the
        /// old tables and entry grid and builds new ones.
        /// </summary>
        private void setSections()
        {
            System.ComponentModel.BindingList<RptSection> rpts = srExch.rptSections;

            SRIdata = new SRI(rpts);

            secTypeName = SRIdata.secTypeName;
            EntryDictionary = SRIdata.EntryDic;

            // The data source is cleared before the new SectionNames collection is bound, so the
            // old collection is detached first.
            xamDataGrid_Sections.DataSource = null;
            xamDataGrid_Sections.DataSource = SRIdata.SectionNames;

            // The old entry grid's callback is removed so that it no longer marks this control
            // dirty after being replaced.
            if (m_utSRIEntry != null)
            {
                m_utSRIEntry.setDirtyCallback -= SetDirtyCallback;
            }
            m_utSRIEntry = new SRIEntry(secTypeName, srExch);
            m_utSRIEntry.setDirtyCallback = SetDirtyCallback;
            // In OB fetal mode the new entry grid gets its OB record filter before any section is
            // loaded into it.
            if (srExch.IsOBFetalMode())
            {
                m_utSRIEntry.SetRecordFilterOB();
            }
            xamDataGrid_Sections.UpdateLayout(); 
        } // End setSections

        /// <summary>
        /// Runs only when no section has been chosen. An empty grid just takes focus.
        /// </summary>
        private void xamDataGrid_Sections_Loaded(object sender, RoutedEventArgs e)
        {
            if (xamDataGrid_Sections.Records != null && String.IsNullOrEmpty(this._CurrentSection))
            {
                if (xamDataGrid_Sections.Records != null && xamDataGrid_Sections.Records.Count > 0)
                {
                    // Making the first row active selects the first section; m_drp is then set to
                    // that row's presenter for the menu handlers.
                    xamDataGrid_Sections.Records[0].IsActive = true;
                    DataRecord record = (xamDataGrid_Sections.ActiveRecord as DataRecord);
                    this.m_drp = (RecordPresenter.FromRecord(record) as DataRecordPresenter);  //  Get Record
                    this._CurrentSection = record.DataItem.ToString();
                }
                xamDataGrid_Sections.Focus();
            }
        }

        /// <summary>
        /// Presenter of the section row the user last clicked or right-clicked. The menu handlers
        /// read the section name from its DataItem.
        /// </summary>
        DataRecordPresenter m_drp;

        private void DRP_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            m_drp = sender as DataRecordPresenter;
        }

        /// <summary>
        /// Finds the row under the pointer by walking up from the clicked element, selects and
        /// activates it, and only then builds its menu.
        /// </summary>
        private void DRP_MouseRightButtonDown(Object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.m_drp = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter;
                if (this.m_drp != null)
                {
                    this.m_drp.IsSelected = true;
                    this.m_drp.IsActive = true;
                }
                var currentRecord = m_drp.DataRecord;

                // Only ordinary data rows get a menu, not the add-row or other record kinds.
                if ( currentRecord != null && !currentRecord.IsAddRecord && currentRecord.RecordType == RecordType.DataRecord )
                {
                    m_drp.ContextMenu = SectionContextMenu(currentRecord.DataItem.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DRP_MouseRightButtonDown eror:" + ex.Message);
            }
        }

        #region SharedContextMenu

        /// <summary>
        /// Builds the menu for one section. Modify is left out for measurement sections when the
        /// database is "Vascular". Add Group, after a separator, appears only for sections with no
        /// groups or for finding and indication sections. A name missing from EntryDictionary
        /// throws KeyNotFoundException.
        /// </summary>
        ContextMenu SectionContextMenu(String sec)
        {
            ContextMenu menu = new ContextMenu();
            menu.Style = (Style)this.FindResource("defaultContextMenu");

            RptSection section = EntryDictionary[sec];

            MenuItem item = null;

            if (!(srExch.database == "Vascular" && section.secType == RptSection.SectType.measurment))
            {
                item = new MenuItem();
                item.Header = Functions.GetString("resModifySection");
                item.Click += menuModifySection_Click;
                menu.Items.Add(item);
            }

            if (section.rptGroups == null || section.rptGroups.Count == 0 || section.secType == RptSection.SectType.finding || section.secType == RptSection.SectType.indication)
            {
                Separator myseparator = new Separator();
                myseparator.Style = (Style)FindResource("defaultSeparator");
                menu.Items.Add(myseparator);
                item = new MenuItem();
                item.Header = Functions.GetString("resAddGrp");
                item.Click += menuAddGrp_Click;
                menu.Items.Add(item);
            }

            return menu;
        }
        #endregion

        /// <summary>
        /// Lists the section types that can still be added. Procedure, indication, finding,
        /// conclusion and information are offered only while none exists. Miscellaneous is always
        /// offered. Measurement is offered while there are at most two: with 2 it is listed, with 3
        /// it is not.
        /// </summary>
        private List<secType> getComboSource(System.ComponentModel.BindingList<RptSection> _rptSections)
        {
            List<secType> comboSource = new List<secType>();

            // 1 is procedure - only 1 procedure section
            if (_rptSections.Where(x => x.secType == RptSection.SectType.procedure).Count() <= 0)
            {
                secType st = new secType();
                st.val = RptSection.SectType.procedure;
                st.desc = "Procedure";
                comboSource.Add(st);
            }

            // 2 is indication - only 1 indication
            if (_rptSections.Where(x => x.secType == RptSection.SectType.indication).Count() <= 0)
            {
                secType st = new secType();
                st.val = RptSection.SectType.indication;
                st.desc = "Indication";
                comboSource.Add(st);
            }

            // 3 is measurement ---- And Pelvic
            if (_rptSections.Where(x => x.secType == RptSection.SectType.measurment).Count() <= 2)
            {
                secType st = new secType();
                st.val = RptSection.SectType.measurment;
                st.desc = "Measurment";
                comboSource.Add(st);
            }

            // 4 is finding ---- And Pelvic 
            if (_rptSections.Where(x => x.secType == RptSection.SectType.finding).Count() <= 0)
            {
                secType st = new secType();
                st.val = RptSection.SectType.finding;
                st.desc = "Finding";
                comboSource.Add(st);
            }

            // 6 is Other ; allow multiple 
            {
                secType st = new secType();
                st.val = RptSection.SectType.misc;
                st.desc = "Miscellaneous";
                comboSource.Add(st);
            }

            // 5 is conclusion ---- And Pelvic 
            if (_rptSections.Where(x => x.secType == RptSection.SectType.conclusion).Count() <= 0)
            {
                secType st = new secType();
                st.val = RptSection.SectType.conclusion;
                st.desc = "Conclusion";
                comboSource.Add(st);
            }
            if (_rptSections.Where(x => x.secType == RptSection.SectType.information).Count() <= 0)
            {
                secType st = new secType();
                st.val = RptSection.SectType.information;
                st.desc = "Information";
                comboSource.Add(st);
            }
            return comboSource;
        }

        /// <summary>
        /// Adds a group to the clicked section, after asking the user for a name in a dialog.
        /// </summary>
        private void menuAddGrp_Click(object sender, RoutedEventArgs e)
        {
            _CurrentSection = m_drp.DataRecord.DataItem.ToString();

            RptSection section = EntryDictionary[_CurrentSection];

            SRIEditSection editsec = new SRIEditSection("", false, "", true);
            editsec.labelName = "Group Name:";
            editsec.ShowDialog();
            if (editsec.isSave == true)
            {
                // The duplicate test is an exact, case-sensitive match on group menu strings. A
                // match shows a message and adds nothing.
                if (section.rptGroups != null && section.rptGroups.Where(x => x.menuString.Equals(editsec.sectionname)).FirstOrDefault() != null)        // Check duplicate group
                {
                    frmDialog instance = new frmDialog("Group " + editsec.sectionname + " already existed.",
                                                                    "", false, false, false, "OK", "", "");
                    instance.ShowDialog();
                    return;
                }

                RptGroup group = section.AddGroup(editsec.sectionname);

                // Undo is recorded for every section except the exchange's main finding section,
                // which gets a notice instead.
                if (srExch.mainFNDG != null && section == srExch.mainFNDG)
                {
                    frmDialog instance = new frmDialog("Undo is not supported for finding sections");
                    instance.ShowDialog();
                }
                else
                {
                    new addGroupUndo(section, group);
                }
                // The caption is forced to Expand so that the toggle call below expands the entry
                // grid and turns the caption into Collapse.
                tbrExpandCollapse.Content = txtexpand;
                tbrExpandCollapse_click(null, null);

                // The data source is cleared before the section is assigned again, so the entry
                // grid reloads and shows the new group.
                m_utSRIEntry.xamDataGrid_Entry.DataSource = null;
                m_utSRIEntry.currentSection = EntryDictionary[_CurrentSection];

                // Set only when the dialog was saved; cancelling leaves the dirty flag alone.
                dirty = true;
            }
        }

        /// <summary>
        /// Edits the clicked section's name and optional flag.
        /// </summary>
        private void menuModifySection_Click(object sender, RoutedEventArgs e)
        {
            _CurrentSection = m_drp.DataRecord.DataItem.ToString();
            RptSection section = EntryDictionary[_CurrentSection];
            SRIEditSection editsec = new SRIEditSection(section.menuString, false, string.Empty, section.optional);
            editsec.labelName = "Section Name:";

            var sectionType = section.secType;
            // Procedure, indication, finding and conclusion sections keep their names; only the
            // optional flag can be changed.
            if (sectionType == RptSection.SectType.procedure ||
            sectionType == RptSection.SectType.indication || sectionType == RptSection.SectType.finding ||
            sectionType == RptSection.SectType.conclusion)
            {
                editsec.SetNameReadOnly();
                editsec.Title = "Modify Section Mandatory";
            }

            editsec.ShowDialog();

            if (editsec.isSave == true)
            {
                // Set before the duplicate check, so a rename that is rejected as a duplicate
                // still leaves unsaved changes flagged.
                dirty=true;

                // When the optional flag changed, the duplicate-name check is skipped. It runs
                // only when the flag is unchanged; the section itself does not count as a
                // duplicate, so an unchanged name passes.
                if (section.optional != editsec.optional)
                {
                    section.optional = editsec.optional;
                }
                else if (srExch.rptSections.Where(x => x != section && x.menuString.Equals(editsec.sectionname)).FirstOrDefault() != null)        // Check duplicate section
                {
                    frmDialog instance = new frmDialog("Section " + section.menuString + " already existed.",
                                                                   "", false, false, false, "OK", "", "");
                    instance.ShowDialog();
                    return;
                }

                // Renaming re-keys every place that holds the name: undo record, type map, grid
                // cell and entry index. tbrUndo_click reverses the same steps.
                if (!String.Equals(section.menuString , editsec.sectionname ))
                {
                    new renameSectionMenuStringUndo(section, editsec.sectionname);

                    String oldname = section.menuString;
                    String newname = editsec.sectionname;

                    // The type is moved from the old key to the new one; the indexer replaces any
                    // type already stored under the new name.
                    secTypeName.Remove(oldname);

                    section.menuString = newname;  
                
                    secTypeName[newname] = section.secType;

                    // Update the value in grid
                    this.m_drp.DataRecord.SetCellValue(this.m_drp.DataRecord.Cells[0].Field, newname);
                    this.m_drp.DataRecord.RefreshCellValue(this.m_drp.DataRecord.Cells[0].Field);

                    // _CurrentSection still holds the old name here, so the old key is removed and
                    // the section is added under its new menu string.
                    EntryDictionary.Remove(_CurrentSection); 
                    EntryDictionary.Add(section.menuString , section);
                }
            }
        }

        /// <summary>
        /// Removes the clicked section after a Yes/No confirmation, then rebuilds every table and
        /// the entry grid through setSections.
        /// </summary>
        private void menuDeleteSection_Click(object sender, RoutedEventArgs e)
        {
            _CurrentSection = m_drp.DataRecord.DataItem.ToString();
            RptSection section = EntryDictionary[_CurrentSection];

            StringBuilder sb = new StringBuilder();
            sb.Append("Do you want to delete section: ");
            sb.Append(section.menuString);
            sb.Append("? No Undo is provided");

            frmDialog instance = new frmDialog(sb.ToString(), "", false, false, true, "Yes", "No", "");            
            instance.ShowDialog();

            if (instance.IsOK)
            {
                dirty = true;

                // The section is removed from the exchange's list directly; the index is rebuilt
                // from that list just after.
                srExch.rptSections.Remove(section);
                this.setSections();

                // After the rebuild, the first remaining section, if any, becomes active and is
                // loaded through RecordActivated.
                if (xamDataGrid_Sections.Records.Count > 0)
                    xamDataGrid_Sections.Records[0].IsActive = true;
                xamDataGrid_Sections.Focus();
            }
        }


        /// <summary>
        /// Only ordinary data rows load a section, not add-rows or other record kinds.
        /// </summary>
        private void xamDataGrid_Sections_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            var activeRecord = ((XamDataGrid)sender).ActiveRecord as DataRecord;
            if (activeRecord != null && activeRecord.RecordType == RecordType.DataRecord)
            {
                LoadSection(activeRecord.DataItem as string);
            }
        }

        /// <summary>
        /// Shows one section in the entry grid under a wait cursor. Any error is caught and shown
        /// in a message box.
        /// </summary>
        private void LoadSection(string section)
        {
            using (new SyroTec.WaitCursor())
            {
                try
                {
                    if (!String.IsNullOrEmpty(section))
                    {
                            _CurrentSection = section;
                            // Both lookups throw for a name missing from secTypeName or
                            // EntryDictionary; the catch below reports it.
                            sectype = this.secTypeName[_CurrentSection];
                            m_utSRIEntry.sectype = sectype;
                            tbrExpandCollapse.IsEnabled = true;

                            // The data source is cleared before the section is assigned, so the
                            // entry grid rebuilds from the new section.
                            m_utSRIEntry.xamDataGrid_Entry.DataSource = null;
                            m_utSRIEntry.currentSection = EntryDictionary[_CurrentSection];

                            // For non-finding sections, the global auto-expand setting expands
                            // everything; otherwise ExpandEntryFirstLevel decides how far to open.
                            if( sectype != RptSection.SectType.finding )
                            {
                                if (srExch.SSettings.AutoExpandFindingsGlobal)
                                {
                                    tbrExpandCollapse.Content = txtcollapse;
                                    m_utSRIEntry.xamDataGrid_Entry.Records.ExpandAll(true);
                                }
                                else
                                ExpandEntryFirstLevel(m_utSRIEntry.xamDataGrid_Entry);

                            }
                            else
                            {
                                // The caption is set to the opposite of the wanted result, because
                                // the toggle call acts on it. With auto-expand on, Expand leads
                                // the toggle to expand one level and show Collapse. With it off,
                                // Collapse leads the toggle to collapse all and show Expand.
                                if (srExch.SSettings.AutoExpandFindingsGlobal)
                                {
                                    tbrExpandCollapse.Content = txtexpand;
                                }
                                else
                                {
                                    tbrExpandCollapse.Content = txtcollapse;
                                }
                                tbrExpandCollapse_click(null, null);
                            }
                            
                            // The frame shows the same SRIEntry instance each time; only its
                            // section and data change.
                            SRIentryFrame.Navigate(m_utSRIEntry);
                            m_utSRIEntry.SetColumnWidth();                            
                    }

                    // The row whose text equals the name is selected even when the name was empty;
                    // then no row matches and nothing is selected.
                    var record = xamDataGrid_Sections.Records.FirstOrDefault(r => (r as DataRecord).DataItem.ToString() == section);
                    if (record!=null)
                       record.IsSelected = true;

                    this.xamDataGrid_Sections.Focus();                    
                }
                catch (Exception ee)
                {
                    MessageBox.Show("Error in xamDataGrid_Sections_RecordActived :" + ee.Message);
                }
               
            }//end using

        }

        /// <summary>
        /// When the first selected record has a parent record, only the children under that
        /// parent's first child collection are expanded. Otherwise ExpandAll is called on the
        /// top-level records.
        /// </summary>
        private void ExpandEntryFirstLevel(XamDataGrid grid)
        {
            if (grid.SelectedItems.Records.Count>0 &&
                grid.SelectedItems.Records[0].ParentDataRecord!=null)
            {
                grid.SelectedItems.Records[0].ParentDataRecord.ChildRecords[0].ChildRecords.ExpandAll(false);
            }
            else
                grid.Records.ExpandAll(false);
        }

        /// <summary>
        /// Opens only the first top-level record; an empty grid is left as it is.
        /// </summary>
        private void ExpandEntryFirstNode(XamDataGrid grid)
        {
            if (grid.Records.Count>0)
            {
                grid.Records[0].IsExpanded = true; 
            }            
        }      
     

        /// <summary>
        /// Toggles the entry grid between expanded and collapsed, using the button's caption as the
        /// state.
        /// </summary>
        private void tbrExpandCollapse_click(object sender, RoutedEventArgs e)
        {
            if ( tbrExpandCollapse.Content.Equals(txtexpand))
            {
                    // Measurement sections are not expanded unless the section is named
                    // "Biometry", but the caption still flips. Finding sections expand one level
                    // while _expandall is false.
                    if (sectype!=RptSection.SectType.measurment || _CurrentSection == "Biometry")  // OB-GYN section has measurement, no biometry
                    {
                        if (sectype == RptSection.SectType.finding && !_expandall)
                        {
                            ExpandEntryFirstLevel(m_utSRIEntry.xamDataGrid_Entry);
                        }
                        else
                        {
                            m_utSRIEntry.xamDataGrid_Entry.Records.ExpandAll(true);
                        }
                    }

                    tbrExpandCollapse.Content = txtcollapse;
            }
            else
            {
                // The same measurement rule holds for collapsing: only "Biometry" among
                // measurement sections is collapsed.
                if (sectype != RptSection.SectType.measurment || _CurrentSection == "Biometry")               // OB-GYN section has measurement, no biometry
                    m_utSRIEntry.xamDataGrid_Entry.Records.CollapseAll(true);

                tbrExpandCollapse.Content = txtexpand;
            }
        }

        /// <summary>
        /// Changes are marked only when the preferences dialog reports them.
        /// </summary>
        private void tbrSetting_Click(object sender, RoutedEventArgs e)
        {
            SRIpreference2 setting = new SRIpreference2(srExch);
            setting.Owner = Window.GetWindow(this);
            setting.ShowDialog();
            if (setting.Dirty)
                dirty = true;
        }        

        /// <summary>
        /// The dialog gets the saved plurality, not the working value of 3. If it reports a change,
        /// the exchange's new plurality becomes what the next save writes.
        /// </summary>
        private void tbrOBSetting_Click(object sender, RoutedEventArgs e)
        {
            SRIOBpreference setting = new SRIOBpreference(srExch, savedPlurality);
            setting.Owner = Window.GetWindow(this);
            setting.ShowDialog();
            if (setting.Saved)
                dirty = true;
            if (setting.PluralityChanged)
                savedPlurality = srExch.plurality;
        }
        // Validate access to the INI file.    Shows meaningful messages if it fails.

        public static void ValidateINIFile(string inifilepath)
        {
            // Parsing the file with a second exchange object reports errors without touching
            // srExch. If the constructor throws, the user gets a message and no list of errors.
            SrExchange validateexch = null;
            try
            {
                validateexch = new SrExchange(inifilepath, true);
            }
            catch
            {
                MessageBox.Show("Structured Reporting script parsing error 30. Please correct errors in your template.");
            }
            if ( validateexch != null && validateexch.assertMsgs!=null && validateexch.assertMsgs.Count>0 )
            {
                var sb = new StringBuilder();
                // The break comes after appending, so at most nine messages (indexes 0 to 8) are
                // listed. With 12 messages, nine lines are shown and then "<more>". With exactly
                // nine, all are shown and "<more>" is still added.
                int maxerror = 8;
                for (int i=0;i<validateexch.assertMsgs.Count;i++)
                {
                    // Underscores are doubled so that they show as text and are not read as
                    // access-key markers.
                    sb.AppendLine(validateexch.assertMsgs[i].Replace("_","__"));
                    if ( i >= maxerror )
                    {
                        break;
                    }
                }
                if ( validateexch.assertMsgs.Count> maxerror )
                {
                    sb.AppendLine("<more>");
                }
                
                frmDialog f = new frmDialog("Please correct errors in template:\n  " + System.IO.Path.GetFileName(inifilepath))
                {
  Title = "SrDesigner , validation errors in template",
                    finePrint = sb.ToString()
                };
                f.ShowDialog();
            }
            // Dispose runs only when the constructor succeeded; a failed parse leaves nothing to
            // release.
            if (validateexch!=null)
                    validateexch.Dispose();

        }

        /// <summary>
        /// Returns false to stop the save. It collects selected input-box entries that hold a
        /// value, from every section as defined.
        /// </summary>
        bool VerifyEntriesForValues()
        {
            List<RptEntry> checkList = new List<RptEntry>();
            String checkValueString = String.Empty;
            foreach (RptSection rptSection in srExch.sectionsAsDefined)
            {
                foreach ( var entry in rptSection.rptAllEntries.Where( en=> en.selected && en.controlType==RptEntry.ControlType.inputbox && en._inputValue != null ))
                {
                    checkList.Add(entry);

                    // Each line reads like "[section] id name has value 5 unit-range", one line
                    // per entry, joined by newlines.
                    string checkValue = String.Format("[{0}] {1} {2} has value {3} {4}"
                                                , rptSection.section
                                                , entry.entryID
                                                , entry.menuString
                                                , entry._inputValue.Value
                                                , entry.unitRange);
                    if (!string.IsNullOrEmpty(checkValueString)) { checkValueString += "\n"; }
                    checkValueString += checkValue;
                }
            }

            if ( ! String.IsNullOrEmpty(checkValueString) )
            {
                frmDialog instance = new frmDialog("Template contains entries with numeric values.\nThese values will be in the template.\nPLEASE VERIFY if this is correct.", "Clear ALL values", true, false, true, "Yes", "No", "");
                instance.finePrint = checkValueString;
                // The checkbox starts ticked. Answering Yes with it still ticked unselects every
                // listed entry, so none of their values are saved.
                instance.chkShow.IsChecked = true;
                instance.ShowDialog();

                // Answering No stops the save. Answering Yes with the box unticked keeps the
                // values and allows the save.
                if (!instance.IsOK) { return false; }        // Not allowed to save

                if (instance.chkShow.IsChecked.Value)
                {
                    foreach (var entry in checkList)
                    {
                        entry.selected = false;   // drop the values
                    }


                }
            }



            return true;
        }


        // Save the ini file with better plurality values.
        //
        int savedPlurality = 0;

        /// <summary>
        /// Saves the template locally and uploads it. Validation only reports problems; it does not
        /// stop the save.
        /// </summary>
        public void btnSaveSRI_click(object sender, RoutedEventArgs e)
        {

            ValidateINIFile( settings.TEMPPATH + sini.inifile );
                      
            // The template's own plurality is put back before writing; the working value of 3 is
            // not what gets saved.
            this.srExch.plurality = this.savedPlurality;

            if (!VerifyEntriesForValues()) { return; }

            SRIEditSection sec = new SRIEditSection(sini.inifile, true, sini.description, true);

            sec.Owner = Window.GetWindow(this);                            // Position popup window on center of parent window.

            sec.DisableOptionalCheckbox();
            sec.Title = "Upload to Server";
            sec.labelName = "Template Name:";
            sec.ShowDialog();
            if (sec.isSave == false)
            {
                return;
            }

            string sFname = sec.sectionname;
            // A name typed as "report" becomes "report.ini"; "report.ini" is kept as it is.
            if (!sFname.EndsWith(".ini"))
            {
                sFname += ".ini";
            }

            bool isNewSave = false;
            // A different name means Save As. A file already holding the target name is deleted
            // first, and if it can't be deleted the save stops with a message.
            if (!string.Equals(sini.inifile, sFname))
            {
                isNewSave = true;
                if (File.Exists(settings.TEMPPATH + sFname))
                {
                    try
                    {
                        File.Delete(settings.TEMPPATH + sFname);
                    }
                    catch (Exception)
                    {
                        frmDialog instance = new frmDialog("The new template name exists, and cannot be overwritten!",
                                                            "", false, false, false, "OK", "", "");
                        instance.ShowDialog();
                        return;
                    }
                }
                srExch.Save(true, settings.TEMPPATH + sFname);
            }
            else
            {
                // Saving in place first backs up the current file, so the Restore list has
                // something to offer.
                CreateBackupFile();
                srExch.Save(true);
            }


            String newOwner = settings.OWNER;
            // The upload folder is OWNER, or OWNER\facility for any facility other than "General".
            if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General") newOwner = newOwner + "\\" + sini.facility;

            if (GetSetSettingfile.UploadFile(settings.TEMPPATH, sFname, newOwner, _source))      // The owner  
            {
                // Runs before sini.inifile and sini.description change, because ReviseScript
                // compares the new values against the old ones.
                ReviseScript(sFname,sec.title);
                frmDialog instance = new frmDialog("The template file has been saved & uploaded to server!",
                                                            "", false, false, false, "OK", "", "");
                instance.ShowDialog();
                if (isNewSave)
                {
                    try
                    {
                        // After a Save As, the old local file is removed; if that fails, the old
                        // file stays and the save still counts.
                        File.Delete(settings.TEMPPATH + sini.inifile);
                    }
                    catch { }
                    sini.inifile = sFname;
                }
                if (!string.Equals(sini.description, sec.title))
                {
                    sini.description = sec.title;
                }
                if (isNewSave)
                {
                    // Rename value in combo box and reload updated list of file.
                    if (SaveAsListener != null) { SaveAsListener(this, settings.TEMPPATH + sFname); }
                    // The tables are rebuilt after a Save As, once listeners have been told the
                    // new path.
                    this.setSections();
                }
                // Cleared only after a successful upload. A failed upload leaves the changes
                // flagged as unsaved.
                dirty = false;
                this.tbrRestore.Visibility = Visibility.Visible;
            }
            else
            {
                frmDialog instance = new frmDialog("Uploaded to server failed!",
                                            "", false, false, false, "OK", "", "");
                instance.ShowDialog();
            }

        }

        private void CreateBackupFile()
        {
            // For report.ini this gives report.<yyyyMMdd><HHmmss>.bak, using the 24-hour HH field.
            // It matches the report.*.bak pattern that the Restore list searches.
            string bakFile = Path.GetFileNameWithoutExtension(sini.inifile) + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
            try
            {
                // The copy overwrites any file with the same name. The local copy is deleted only
                // after its upload succeeds. Attributes are reset first so that a read-only copy
                // can be deleted.
                File.Copy(settings.TEMPPATH + sini.inifile, settings.TEMPPATH + bakFile, true);
                String newOwner = settings.OWNER;
                if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General") newOwner = newOwner + "\\" + sini.facility;
                if (GetSetSettingfile.UploadFile(settings.TEMPPATH, bakFile, newOwner, _source))
                {
                    File.SetAttributes(settings.TEMPPATH + bakFile, FileAttributes.Normal);
                    File.Delete(settings.TEMPPATH + bakFile);
                }
            }
            catch { }
        }

        /// <summary>
        /// The server folder CreateBackupFile uploads the backups to: OWNER, or OWNER\facility for
        /// a facility other than "General".
        /// </summary>
        private string BackupFolder
        {
            get { return !string.IsNullOrEmpty(sini.facility) && sini.facility != "General" ? settings.OWNER + "\\" + sini.facility : settings.OWNER; }
        }

        /// <summary>
        /// Only picks a backup; loading it is left to the RestoreBackupAction subscriber. Nothing
        /// happens when no file is picked.
        /// </summary>
        public void btnRestoreSRI_click(object sender, RoutedEventArgs e)
        {
            RestoreBackup restoreBackupWindow = new RestoreBackup(Path.GetFileNameWithoutExtension(sini.inifile) + ".*.bak", BackupFolder);
            restoreBackupWindow.ShowDialog();
            if (!string.IsNullOrEmpty(restoreBackupWindow.SelectedFile))
            {
                if (RestoreBackupAction != null) { RestoreBackupAction(this, restoreBackupWindow.SelectedFile); }
            }
        }

        /// <summary>
        /// Updates the script index after an upload. It finds the parent script entry of the
        /// current template by searching each facility's script types.
        /// </summary>
        private void ReviseScript(string newname, string newdesc)
        {
            SRIScript parentScript = null;
            foreach (SRIFacilityScript facScript in SRIscript.ListScripts)
            {
                parentScript = facScript.srTypes.FirstOrDefault(t => t.inicontents.Contains(sini));
                if (parentScript != null) break;
            }

            // Templates listed under "Unpublished Local Templates" never change the index or
            // upload logos.
            if (parentScript != null && parentScript.section == "Unpublished Local Templates") return;

            // Upload logo files to the user's owner folder.
            string logoOwner = "";
            if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General")
            {
                logoOwner = settings.OWNER + "\\" + sini.facility;
            }
            else
            {
                logoOwner = settings.OWNER;
            }

            if (!string.IsNullOrEmpty(prefReport.LogoFiles))
            {
                // Each logo file is listed in one string, separated by '|', and uploaded even when
                // the name and description are unchanged.
                foreach (string logoFile in prefReport.LogoFiles.Split('|'))
                {
                    GetSetSettingfile.UploadFile(settings.TEMPPATH, logoFile, logoOwner, _source);
                }
            }

            string SRIfilename = ReadSRIScript.JalmetixSRIScripts;
            String owner = "";
            if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General") owner = settings.OWNER + "\\" + sini.facility;
            else owner = settings.OWNER;

            // With the same name and description, only the logos are uploaded; the index is not
            // touched.
            if (newname.Equals(sini.inifile) && sini.description.Equals(newdesc)) return;

            String SRIsection = sini.section;
            // Facility templates live in an index section named "facility^section"; "General"
            // templates use the section name alone.
            if (!string.IsNullOrEmpty(sini.facility) && sini.facility != "General") SRIsection = sini.facility + "^" + SRIsection;

            // A new description alone rewrites the existing key's line as "file|description".
            if (newname.Equals(sini.inifile) && !sini.description.Equals(newdesc))
            {
                ReadSRIScript.SaveLine(SRIsection, sini.key, sini.inifile + "|" + newdesc, settings.TEMPPATH + SRIfilename);
            }
            else if (!newname.Equals(sini.inifile))
            {
                // A new name adds a new key, one above the parent's last key with three digits:
                // after "007" comes "008". With no parent, or an empty one, the key is "001".
                string newkey = "001";
                if (parentScript != null && parentScript.inicontents.Count > 0)
                {
                    int maxKey = Int32.Parse(parentScript.inicontents[parentScript.inicontents.Count - 1].key);
                    newkey = String.Format("{0:D3}", maxKey + 1);
                }
                sini.key = newkey;
                ReadWriteINIfile.SaveSectionValue(SRIsection, newkey, newname + "|" + newdesc, settings.TEMPPATH + SRIfilename, true);
            }

            string section = "ReportType";
            List<string> reportTypeLines = ReadWriteINIfile.ReadSection(section, settings.TEMPPATH + SRIfilename).ToList();

            // Each ReportType line that points at "Unpublished Local Templates" is removed by its
            // first three characters, and that whole section is removed with it.
            foreach (string t in reportTypeLines)
            {
                if (t.Contains("=Unpublished Local Templates"))
                {
                    ReadWriteINIfile.DeleteSectionValue(section, t.Substring(0, 3), settings.TEMPPATH + SRIfilename);
                    ReadWriteINIfile.DeleteSectionValue("Unpublished Local Templates", null, settings.TEMPPATH + SRIfilename);
                }
            }
            // The index file is uploaded to the same folder as the template.
            GetSetSettingfile.UploadFile(settings.TEMPPATH, SRIfilename, owner, _source);
        }

        #region OB-GYN drag&drop

        private void DragSource_Drop(object sender, Infragistics.DragDrop.DropEventArgs e)
        {

        }
        private void DragSource_DragStart(object sender, Infragistics.DragDrop.DragDropStartEventArgs e)
        {
            

        }


        private void CardPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {

           
        }



        private void DragSource_DragOver(object sender, Infragistics.DragDrop.DragDropMoveEventArgs e)
        {
         

        }

        DataRecordPresenter dp, dragOver;
        int currentIndex;
        int overIndex;

        #endregion  /// end of OB-GYN drag and drop 

        /// <summary>
        /// Throws away every in-memory change and reloads the template from its local file.
        /// </summary>
        private void tbrReload_click(object sender, RoutedEventArgs e)
        {
            frmDialog instance = null;
            
            // Asks only when there is something to undo. Cancel, or any answer other than OK,
            // leaves everything as it was.
            if (UndoManager.Instance.Peek() != "Nothing to Undo")
            {
                instance = new frmDialog("Warning, all undo information will be lost, continue ? ", "", false, true, false, "OK", "" , "Cancel");
            
                instance.ShowDialog();


                if (instance.IsCancel || instance.IsOK == false) return;
            }

            // The undo records belong to the state being discarded, so they are cleared before the
            // reload.
            UndoManager.Instance.Clear();
            srExch.Init(settings.TEMPPATH + sini.inifile);
            this.setSections();

            SRIentryFrame.Navigate(m_utSRIEntry);
            m_utSRIEntry.SetColumnWidth();
        }

        /// <summary>
        /// Asks for confirmation, then removes the newest undo record.
        /// </summary>
        private void tbrUndo_click(object sender, RoutedEventArgs e)
        {
            String tp = UndoManager.Instance.Peek();

            if (tp == "Nothing to Undo")
            {
                frmDialog instance = new frmDialog("Nothing to Undo");
                instance.ShowDialog();
                return;
            }

            frmDialog instance2 = new frmDialog("Undo Action is " + tp, "", false, true, false, "OK", "", "Cancel");
            instance2.ShowDialog();
            if (instance2.IsOK)
            {
              

                // Only a section rename needs its name tables synced here; other undo types get no
                // further update in this handler.
                var undoaction = UndoManager.Instance.Pop(false);

                {
                    if (undoaction is renameSectionMenuStringUndo)          
                    {
                        // sProperty holds the name given by the rename and sOldValue the name from
                        // before it.
                        string newVal = (undoaction as renameSectionMenuStringUndo).sProperty;
                        string oldVal = (undoaction as renameSectionMenuStringUndo).sOldValue;

                        // This reverses the steps of the rename in menuModifySection_Click: the
                        // type map and entry index go back to the old key.
                        RptSection section = EntryDictionary[newVal];

                        secTypeName.Remove(newVal);
                        secTypeName[oldVal] = section.secType;

                        EntryDictionary.Remove(newVal);
                        EntryDictionary.Add(oldVal, section);

                        for (int i = 0; i < SRIdata.SectionNames.Count; i++)
                        {
                            if (SRIdata.SectionNames[i] == newVal)
                            {
                                // Replacing the item in the bound ObservableCollection changes the
                                // name shown in the sections grid.
                                SRIdata.SectionNames[i] = oldVal;
                                break;
                            }
                        }
                       
                    }
                }
            }
        }

        /// <summary>
        /// Hooked to each new SRIEntry, so edits made in the entry grid mark the template as
        /// unsaved.
        /// </summary>
        private void SetDirtyCallback(object sender, EventArgs e)
        {
            dirty = true;
        }

        /// <summary>
        /// Set by edits, dialogs and undo-less operations, and cleared only by a successful upload.
        /// </summary>
        internal bool dirty = false;
        Window myOwner;

        /// <summary>
        /// Yes runs the full save, including its own dialogs, any of which can still stop it.
        /// Discard just returns and leaves the flag set.
        /// </summary>
        public void CheckDirty()
        {
            if (dirty)
            {
                frmDialog instance = new frmDialog("You have unsaved changes. Do you want to Save Your Changes?",
                                                         "", false, true, false, "Yes", "", "Discard");
                instance.Title = "Unsaved Changes";
                instance.ShowDialog();

                if (instance.IsOK)
                {
                    btnSaveSRI_click(this, new RoutedEventArgs());
                }
            }

        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            SyroTec.HelpViewer.HelpMediator.ShowHelp("SRDesigner", settings.HelpURL);
            return;
        }

        private void tbrPreview_click(object sender, RoutedEventArgs e)
        {
            PreviewOptions previewOpt=new PreviewOptions(srExch);
            previewOpt.Owner = Window.GetWindow(this);
            previewOpt.ShowDialog();
        }

        // Table Editing
        private void tbrTableBuild_Click(object sender, RoutedEventArgs e)
        {
            // A template that already has tables is sent to the table builder, after a warning
            // that it has no undo. The handler then returns whatever the user chose, so no new
            // table is created.
            if( this.srExch.rptTables != null && this.srExch.rptTables.Count() > 0)
            {
                // we have our old style tables, we must use the table builder !!!!!!
                frmDialog instance2 = new frmDialog("No UNDO is provided for table builder, please save a copy of this template before proceeding.", "", false, true, false, "PROCEED", "", "CANCEL");
                instance2.ShowDialog();

                if (instance2.IsOK)
                {
                    frmTableBuilder dtable = new frmTableBuilder(this.srExch, this.srExch.rptTables);

                    dtable.Owner = Window.GetWindow(this);
                    dtable.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dtable.ShowDialog();

                }
                return;  // do not make more than one

            } 


            if (this.srExch.IsOBFetalMode())
            {
                // In OB fetal mode a new default "Biometry Table" of style STYLBIO is opened in
                // its own editor and added only when the editor returns OK.
                RptTable ob = RptTable.CreateNewDefaultTable("Biometry Table", "STYLBIO", this.srExch  );

                frmTableEditorStyleBIO dlg = new frmTableEditorStyleBIO(this.srExch, ob   );
                dlg.Owner = Window.GetWindow(this);
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dlg.ShowDialog();

                if (dlg.isOK)
                {
                    this.srExch.rptTables.Add(dlg.currentTable);
                }
            }
            else
            {

                frmTableEditor dtable = new frmTableEditor(this.srExch  );

                dtable.Owner = Window.GetWindow(this);
                dtable.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dtable.ShowDialog();

                // The new table is added to the exchange only if the editor was confirmed. These
                // additions do not set the dirty flag.
                if (dtable.isOK )    
                {

                    this.srExch.rptTables.Add(dtable.currentTable);
                }

            }
           


        }


        // Macros - show existing 
        private void tbrMacro_Click(object sender, RoutedEventArgs e)
        {

            // Owned by the window passed to the constructor, not by the window that holds this
            // control.
            SRIMacroEdit macro = new SRIMacroEdit(this.myOwner,  this.srExch  );
            macro.ShowDialog();
        }


        /// <summary>
        /// Toggles whether entry presets are enabled in the designer
        /// and reloads the current section.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbrAllowEntryPreset_Click(object sender, RoutedEventArgs e)
        {
            // With no current section, the name is taken from the last clicked row, if there is
            // one. With neither, the lookup below throws.
            if (string.IsNullOrEmpty(_CurrentSection))
            {
                if (m_drp?.DataRecord?.DataItem != null)
                    _CurrentSection = m_drp.DataRecord.DataItem.ToString();
            }
            RptSection sect = EntryDictionary[_CurrentSection];

            // Toggle settings affects behaviour
            this.srExch.designerEnableEntryPreset = this.tbrAllowEntryPreset.IsChecked.Value  ;
            

            // Reloading applies the new preset setting to the entry grid of the section being
            // shown.
            LoadSection(_CurrentSection );  // reload this section
        }
    }
}
