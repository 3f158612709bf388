using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// The entry grid of the editor: the groups of the current section with their entries. Any
    /// change is reported through setDirtyCallback.
    /// </summary>
    public partial class SRIEntry : Page
    {
        private RptSection _currentSection;

        /// <summary>
        /// Set for OB fetal templates: groups the designer keeps hidden (fetus D) are left out.
        /// </summary>
        private bool filterOB;

        public EventHandler setDirtyCallback;

        public RptSection.SectType sectype;

        public SRIEntry(Dictionary<string, RptSection.SectType> secTypeName, SrExchange srExch)
        {
            InitializeComponent();
        }

        public RptSection currentSection
        {
            get { return _currentSection; }
            set
            {
                _currentSection = value;
                if (_currentSection == null || _currentSection.rptGroups == null)
                    xamDataGrid_Entry.DataSource = null;
                else if (filterOB)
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
            if (setDirtyCallback != null)
                setDirtyCallback(this, EventArgs.Empty);
        }
    }
}
