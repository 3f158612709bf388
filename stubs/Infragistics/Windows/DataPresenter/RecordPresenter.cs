// Stand-in for the control library's row element (RecordPresenter): shows a record and, when it is expanded, its child records. This one shows the group row of a child list.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class RecordPresenter : ContentControl
    {
        private readonly Record _record;

        internal readonly StackPanel ChildArea;

        internal RecordPresenter(Record record)
        {
            _record = record;
            record.Presenter = this;
            DataContext = record;
            Focusable = false;
            ChildArea = new StackPanel();
        }

        public Record Record
        {
            get { return _record; }
        }

        public static RecordPresenter FromRecord(Record record)
        {
            return record != null ? record.Presenter : null;
        }

        /// <summary>The group row of a child list: its label (left out when it is the row's only list) above the child rows.</summary>
        internal virtual void Build()
        {
            StackPanel panel = new StackPanel();
            if (_record.ParentDataRecord.ChildRecords.Count > 1)
            {
                System.Windows.Controls.Primitives.ToggleButton toggle = new System.Windows.Controls.Primitives.ToggleButton
                {
                    Content = _record.ExpandableField.HeaderText,
                    IsChecked = _record.IsExpanded,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Focusable = false
                };
                toggle.Click += (s, e) => _record.IsExpanded = toggle.IsChecked == true;
                panel.Children.Add(toggle);
            }
            panel.Children.Add(ChildArea);
            Content = panel;
            RefreshChildren();
        }

        /// <summary>Shows the record's state (selection, expansion); the group row shows none.</summary>
        internal virtual void UpdateState()
        {
        }

        /// <summary>Fills the child area while the record is expanded (a lone child list always shows with its row).</summary>
        internal void RefreshChildren()
        {
            UpdateState();
            ChildArea.Children.Clear();
            bool shown = _record.IsExpanded;
            if (_record.RecordType == RecordType.ExpandableFieldRecord && _record.ParentDataRecord.ChildRecords.Count == 1)
            {
                shown = true;
            }
            if (!shown)
            {
                return;
            }
            _record.Grid.FillRecords(ChildArea, _record.ChildRecords, _record.RecordType == RecordType.ExpandableFieldRecord);
        }
    }
}
