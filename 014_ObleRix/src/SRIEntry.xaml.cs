using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// The entry grid of the editor: the groups of the current section with their entries. Its
    /// context menu opens the editors of what the row holds (an entry, a group) and of the
    /// section. Any change is reported through setDirtyCallback.
    /// </summary>
    public partial class SRIEntry : Page
    {
        private RptSection _currentSection;

        private SrExchange srExch;

        /// <summary>
        /// What the row the menu was opened on holds: an RptGroup, an RptEntry, or null.
        /// </summary>
        private object menuRow;

        /// <summary>
        /// Set for OB fetal templates: groups the designer keeps hidden (fetus D) are left out.
        /// </summary>
        private bool filterOB;

        public EventHandler setDirtyCallback;

        public RptSection.SectType sectype;

        public SRIEntry(Dictionary<string, RptSection.SectType> secTypeName, SrExchange srExch)
        {
            InitializeComponent();
            this.srExch = srExch;
        }

        public RptSection currentSection
        {
            get { return _currentSection; }
            set
            {
                _currentSection = value;
                // Cleared first, so the grid rebinds also to the same groups (an entry was added).
                xamDataGrid_Entry.DataSource = null;
                if (_currentSection == null || _currentSection.rptGroups == null)
                    return;
                if (filterOB)
                    xamDataGrid_Entry.DataSource = _currentSection.rptGroups.Where(g => g.isInitialVisible != "no").ToList();
                else
                    xamDataGrid_Entry.DataSource = _currentSection.rptGroups;
            }
        }

        public void SetRecordFilterOB()
        {
            filterOB = true;
        }

        /// <summary>
        /// The name columns take the width of the page, so long menu strings show in full.
        /// </summary>
        public void SetColumnWidth()
        {
            if (ActualWidth <= 0)
                return;
            foreach (FieldLayout layout in xamDataGrid_Entry.FieldLayouts)
            {
                Field field = layout.Fields["menuString"];
                if (field != null)
                    field.Width = new FieldLength(ActualWidth - 40);
            }
        }

        private void xamDataGrid_Entry_CellUpdated(object sender, CellUpdatedEventArgs e)
        {
            SetDirty();
        }

        private void SetDirty()
        {
            if (setDirtyCallback != null)
                setDirtyCallback(this, EventArgs.Empty);
        }

        /// <summary>
        /// The row under the mouse becomes active; the menu offers what it holds. The section's
        /// procedures are offered on any row but those of the procedure section.
        /// </summary>
        private void xamDataGrid_Entry_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataRecordPresenter drp = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordPresenter), false) as DataRecordPresenter;
            menuRow = null;
            if (drp != null && drp.DataRecord != null)
            {
                drp.IsActive = true;
                menuRow = drp.DataRecord.DataItem;
            }
            RptGroup group = menuRow as RptGroup;
            menuEditItem.IsEnabled = menuEditRule.IsEnabled = menuAddRule.IsEnabled = menuRow is RptEntry;
            menuAddItem.IsEnabled = menuSelectMeasurements.IsEnabled = group != null;
            // 016 reads a hide spec back onto a findings group, or onto the first group of another
            // section; sentence specs only in findings.
            menuHideSpec.IsEnabled = group != null && _currentSection.rptGroups.Contains(group) && (group.groupSection != null || _currentSection.rptGroups[0] == group);
            menuSentenceSpec.IsEnabled = group != null && sectype == RptSection.SectType.finding;
            menuTabify.IsEnabled = TabifyInfo(group) != null;
            menuSelectProcedures.IsEnabled = _currentSection != null && sectype != RptSection.SectType.procedure;
        }

        private void ShowDialog(Window dialog)
        {
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        private void menuEditItem_Click(object sender, RoutedEventArgs e)
        {
            SRIEditItem dialog = new SRIEditItem((RptEntry)menuRow, srExch);
            ShowDialog(dialog);
            if (dialog.isSaved)
                SetDirty();
        }

        private void menuEditRule_Click(object sender, RoutedEventArgs e)
        {
            frmEditRule dialog = new frmEditRule((RptEntry)menuRow);
            ShowDialog(dialog);
            if (dialog.isOK)
                SetDirty();
        }

        private void menuAddRule_Click(object sender, RoutedEventArgs e)
        {
            frmAddRule dialog = new frmAddRule((RptEntry)menuRow);
            ShowDialog(dialog);
            if (dialog.isOK)
                SetDirty();
        }

        /// <summary>
        /// A new entry of the group: 016 saves a group through its entries, so an empty group is
        /// lost on Save.
        /// </summary>
        private void menuAddItem_Click(object sender, RoutedEventArgs e)
        {
            SRIEditItem dialog = new SRIEditItem((RptGroup)menuRow, srExch);
            ShowDialog(dialog);
            if (dialog.isSaved)
            {
                currentSection = _currentSection;
                SetDirty();
            }
        }

        /// <summary>
        /// 016 keeps a group's hide spec under the ID of its section as 1-based positions in
        /// GetMyRptEntries; the dialog takes and returns entry IDs.
        /// </summary>
        private void menuHideSpec_Click(object sender, RoutedEventArgs e)
        {
            RptGroup group = (RptGroup)menuRow;
            string id = group.realSection.SectionID;
            List<RptEntry> entries = group.GetMyRptEntries().ToList();
            string[] spec;
            int pos = 0;
            srExch.HideSpecs.TryGetValue(id, out spec);
            frmHideSpec dialog = new frmHideSpec(group, spec?.Select(p => int.TryParse(p, out pos) && pos > 0 && pos <= entries.Count ? entries[pos - 1].entryID : p).ToArray());
            ShowDialog(dialog);
            if (dialog.isOK)
            {
                srExch.RemoveHideSpec(id);
                srExch.SaveHideSpecs(id, dialog.rptValues.Select(v => (entries.FindIndex(en => en.entryID == v) + 1).ToString()).ToArray());
                SetDirty();
            }
        }

        /// <summary>
        /// The specs of the template that join entries of this group; the dialog writes its
        /// changes into the exchange.
        /// </summary>
        private void menuSentenceSpec_Click(object sender, RoutedEventArgs e)
        {
            RptGroup group = (RptGroup)menuRow;
            List<RptEntry> entries = group.GetMyRptEntries().ToList();
            frmSentenceSpec dialog = new frmSentenceSpec(group, srExch.sentenceSpecs?.Where(ss => ss.rptEntries.Any(entries.Contains)).ToList());
            ShowDialog(dialog);
            if (dialog.isOK)
                SetDirty();
        }

        private void menuSelectMeasurements_Click(object sender, RoutedEventArgs e)
        {
            frmSelectMeasurements dialog = new frmSelectMeasurements(srExch, (RptGroup)menuRow);
            ShowDialog(dialog);
            if (dialog.isChanged)
            {
                currentSection = _currentSection;
                SetDirty();
            }
        }

        /// <summary>
        /// The findings table layout the template holds for this group's section, if any.
        /// </summary>
        private TabifyFindingsInfo TabifyInfo(RptGroup group)
        {
            if (group == null || group.groupSection == null || srExch.tabifyFindings == null)
                return null;
            return srExch.tabifyFindings.FirstOrDefault(tf => tf.findingSection == group.groupSection.section);
        }

        private void menuTabify_Click(object sender, RoutedEventArgs e)
        {
            TabifyFindingsInfo info = TabifyInfo((RptGroup)menuRow);
            frmTabifyDetail dialog = new frmTabifyDetail(info);
            ShowDialog(dialog);
            if (dialog.isSaved)
                srExch.tabifyFindings[srExch.tabifyFindings.IndexOf(info)] = dialog.tfiSaved;
            else if (dialog.isDeleted)
                srExch.tabifyFindings.Remove(info);
            if (dialog.isSaved || dialog.isDeleted)
                SetDirty();
        }

        private void menuSelectProcedures_Click(object sender, RoutedEventArgs e)
        {
            frmSelectProcedures dialog = new frmSelectProcedures(srExch, _currentSection);
            ShowDialog(dialog);
            if (dialog.isChanged)
                SetDirty();
        }
    }
}
