// Stand-in for the control library's data row element (DataRecordPresenter): a row of cell presenters, an expander when the row has child records, and the child rows below.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Windows.DataPresenter
{
    public class DataRecordPresenter : RecordPresenter
    {
        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xE8, 0xFF));

        private static readonly Brush ActiveBrush = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE));

        private readonly Dictionary<Field, CellValuePresenter> _cells = new Dictionary<Field, CellValuePresenter>();

        private Grid _row;

        private ToggleButton _expander;

        internal DataRecordPresenter(DataRecord record)
            : base(record)
        {
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(Presenter_MouseLeftButtonDown), true);
        }

        public DataRecord DataRecord
        {
            get { return (DataRecord)Record; }
        }

        public bool IsActive
        {
            get { return Record.IsActive; }
            set { Record.IsActive = value; }
        }

        public bool IsSelected
        {
            get { return Record.IsSelected; }
            set { Record.IsSelected = value; }
        }

        internal override void Build()
        {
            DataRecord record = DataRecord;
            FieldLayout layout = record.FieldLayout;
            XamDataGrid grid = record.Grid;
            Style style = layout.Settings != null && layout.Settings.DataRecordPresenterStyle != null
                ? layout.Settings.DataRecordPresenterStyle
                : (grid.FieldLayoutSettings != null ? grid.FieldLayoutSettings.DataRecordPresenterStyle : null);
            if (style != null)
            {
                Style = style;
            }
            _row = grid.CreateRowGrid(layout);
            if (layout.HasExpandableFields && (record.HasChildren || grid.LoadsChildrenOnExpand))
            {
                _expander = new ToggleButton { Width = 16, Height = 16, Padding = new Thickness(0), Focusable = false, VerticalAlignment = VerticalAlignment.Center };
                _expander.Click += (s, e) => Record.IsExpanded = _expander.IsChecked == true;
                _row.Children.Add(_expander);
            }
            int column = 1;
            foreach (Field field in layout.Fields)
            {
                if (!field.IsShown)
                {
                    continue;
                }
                CellValuePresenter cell = new CellValuePresenter(record.Cells[field]);
                Grid.SetColumn(cell, column++);
                _row.Children.Add(cell);
                _cells[field] = cell;
            }
            StackPanel panel = new StackPanel();
            panel.Children.Add(_row);
            ChildArea.Margin = new Thickness(18, 0, 0, 0);
            panel.Children.Add(ChildArea);
            Content = panel;
            RefreshChildren();
        }

        internal CellValuePresenter GetCellPresenter(Field field)
        {
            CellValuePresenter cell;
            return _cells.TryGetValue(field, out cell) ? cell : null;
        }

        internal IEnumerable<CellValuePresenter> CellPresenters
        {
            get { return _cells.Values; }
        }

        internal void RefreshCell(Field field)
        {
            CellValuePresenter cell = GetCellPresenter(field);
            if (cell != null)
            {
                cell.Refresh();
            }
        }

        /// <summary>Shows selection and activation in the row's background, and expansion in the expander.</summary>
        internal override void UpdateState()
        {
            if (_row == null)
            {
                return;
            }
            _row.Background = Record.IsSelected ? SelectedBrush : (Record.IsActive ? ActiveBrush : Brushes.Transparent);
            if (_expander != null)
            {
                _expander.IsChecked = Record.IsExpanded;
                _expander.Content = Record.IsExpanded ? "-" : "+";
            }
        }

        private void Presenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source != this && Utilities.GetAncestorFromType(source, typeof(DataRecordPresenter), true) != this)
            {
                return;
            }
            Record.Grid.OnRecordClicked(Record);
        }
    }
}
