// Stand-in for the control library's cell element (CellValuePresenter): hosts the cell's editor, writes the edited value back to the data item and raises the grid's cell events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    public class CellValuePresenter : ContentControl
    {
        private readonly Cell _cell;

        private readonly ValueEditor _editor;

        internal CellValuePresenter(Cell cell)
        {
            _cell = cell;
            DataContext = cell.Record;
            Focusable = false;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            Style style = cell.Field.CellValuePresenterStyleResolved;
            if (style != null)
            {
                Style = style;
            }
            _editor = new ValueEditor();
            _editor.ShowEditor(cell.ValueType);
            _editor.IsReadOnly = cell.IsReadOnly;
            _editor.Value = cell.Value;
            _editor.ValueChanged += Editor_ValueChanged;
            _editor.GotKeyboardFocus += Editor_GotKeyboardFocus;
            _editor.LostKeyboardFocus += Editor_LostKeyboardFocus;
            _editor.PreviewKeyDown += Editor_PreviewKeyDown;
            Content = _editor;
        }

        public Field Field
        {
            get { return _cell.Field; }
        }

        internal Cell Cell
        {
            get { return _cell; }
        }

        internal bool IsInEditMode
        {
            get { return _editor.IsKeyboardFocusWithin && !_editor.IsReadOnly; }
        }

        /// <summary>Puts the keyboard in the cell's editor.</summary>
        public void StartEditMode()
        {
            if (!_editor.IsReadOnly && _editor.InputElement != null)
            {
                _editor.InputElement.Focus();
            }
        }

        /// <summary>Shows the data item's current value unless the user is editing the cell.</summary>
        internal void Refresh()
        {
            if (!_editor.IsKeyboardFocusWithin)
            {
                _editor.Value = _cell.Value;
            }
        }

        /// <summary>Writes the editor's value to the data item if it differs, then raises CellUpdated.</summary>
        internal bool Commit()
        {
            object value = _editor.Value;
            if (Equals(value, _cell.Value) || _editor.IsReadOnly)
            {
                return false;
            }
            // This stub writes the value with no cancelable CellUpdating event first, unlike the
            // library's XamDataGrid, which raises CellUpdating before the write and CellUpdated
            // after it.
            try
            {
                _cell.Value = value;
            }
            catch (Exception)
            {
                _editor.Value = _cell.Value;
                return false;
            }
            _cell.Record.Grid.RaiseCellUpdated(new CellUpdatedEventArgs(_cell));
            return true;
        }

        private void Editor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_editor.ChangedByUser)
            {
                _cell.Record.Grid.RaiseCellChanged(new CellChangedEventArgs(_cell, _editor));
            }
        }

        private void Editor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject old = e.OldFocus as DependencyObject;
            if (old != null && (old == _editor || _editor.IsAncestorOf(old)))
            {
                return;
            }
            XamDataGrid grid = _cell.Record.Grid;
            if (!_cell.Record.IsActive)
            {
                _cell.Record.IsActive = true;
            }
            grid.RaiseCellActivated(new CellActivatedEventArgs(_cell));
            if (!_editor.IsReadOnly)
            {
                // Only EditModeStarted is raised here, unlike the library, which first raises a
                // cancelable EditModeStarting and, on leaving the cell, EditModeEnding and
                // EditModeEnded.
                grid.RaiseEditModeStarted(new EditModeStartedEventArgs(_cell));
            }
        }

        private void Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject next = e.NewFocus as DependencyObject;
            if (next != null && (next == _editor || _editor.IsAncestorOf(next)))
            {
                return;
            }
            Commit();
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }
            else if (e.Key == Key.Escape)
            {
                _editor.Value = _cell.Value;
            }
        }
    }
}
