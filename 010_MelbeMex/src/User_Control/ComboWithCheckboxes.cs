/*
 * A combo box whose items each render as a check box, bound two-way to the item's IsSelected and
 * showing its Title. Choosing an item never leaves a selection, and the editable but read-only
 * text is always rebuilt from the checked items. Each Checked or Unchecked of a box writes the
 * state back to its Node, recomputes the text, then raises ComboSelectionChangedEvent with the
 * same sender and args.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// A combo box of Node items with a check box each; Text shows the titles of the checked
    /// items joined with ",", and ComboSelectionChangedEvent tells the owner of each change.
    /// </summary>
    public class ComboWithCheckboxes : ComboBox
    {
        public Action<object, RoutedEventArgs> ComboSelectionChangedEvent;

        public ComboWithCheckboxes()
        {
            IsEditable = true;
            IsReadOnly = true;
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            // TwoWay lets a click on the box set the Node's IsSelected directly; check_Changed
            // sets it again from the box's state.
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            check.SetBinding(ContentControl.ContentProperty, new Binding("Title"));
            check.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(check_Changed));
            check.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(check_Changed));
            ItemTemplate = new DataTemplate { VisualTree = check };
        }

        // Picking a row only toggles its check box; the text stays the list of checked titles.
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Resetting to -1 raises SelectionChanged once more; that inner call finds -1 already
            // and only refreshes the text, so there is no loop.
            if (SelectedIndex != -1)
                SelectedIndex = -1;
            UpdateText();
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            UpdateText();
        }

        private void check_Changed(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the toggled CheckBox, whose DataContext is the Node of that row
            // through the item template.
            CheckBox box = e.OriginalSource as CheckBox;
            Node node = box == null ? null : box.DataContext as Node;
            if (node != null)
                node.IsSelected = box.IsChecked == true;
            UpdateText();
            if (ComboSelectionChangedEvent != null)
                ComboSelectionChangedEvent(sender, e);
        }

        private void UpdateText()
        {
            List<string> titles = new List<string>();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    Node node = item as Node;
                    if (node != null && node.IsSelected)
                        titles.Add(node.Title);
                }
            }
            // Example: checked titles A and C give "A,C". No checked item, or no ItemsSource,
            // gives an empty text; items that are not Node are skipped.
            Text = string.Join(",", titles);
        }
    }
}
