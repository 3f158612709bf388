using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The shortcut combo box of the study list; LivePreviewItem is the item under the mouse in
    /// the open drop-down (the one a drag starts from), else the selected item.
    /// </summary>
    public class shortcutComboBox : ComboBox
    {
        public object LivePreviewItem
        {
            get
            {
                DependencyObject element = Mouse.DirectlyOver as DependencyObject;
                while (element != null && !(element is ComboBoxItem))
                {
                    element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
                }
                ComboBoxItem item = element as ComboBoxItem;
                if (item != null && ItemsControl.ItemsControlFromItemContainer(item) == this)
                    return ItemContainerGenerator.ItemFromContainer(item);
                return SelectedItem;
            }
        }
    }
}
