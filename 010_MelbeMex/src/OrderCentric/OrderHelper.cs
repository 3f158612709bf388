/*
 * Sets up an order-source combo box from the lock string returned by Common.GetOrderSourceLock.
 * When a lock is set, the combo offers only the locked values and becomes read-only; otherwise its
 * editable text box is enabled and restyled for free typing.
 */
using System;
using System.Linq;
using SyroTec.Common;
using MelbeMex.AppClass;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace MelbeMex.OrderCentric
{
    class OrderHelper
    {
        public static void SetSourceLock(ComboBox comboSource,string existingValue = null)
        {
            String source = Common.GetOrderSourceLock();
            // The combo's template must already be applied, because this looks up the template's
            // editable text box.
            TextBox combo = (TextBox)comboSource.Template.FindName("PART_EditableTextBox", comboSource);
            if(!string.IsNullOrEmpty(existingValue))
            {
                // The stored value is shown first, so it is visible even when no lock applies.
                combo.Text = existingValue;
            }
            if (!string.IsNullOrEmpty(source))
            {
                String src = "";
                ObservableCollection<String> itemSource = new ObservableCollection<String>();
                // A pipe-separated lock such as "Web|Phone" gives two items, and a single name
                // gives one.
                if (source.Contains('|'))
                {
                    foreach (string x in source.ConvertStringWithPipeToList('|'))
                    {
                        itemSource.Add(x);
                        // The match ignores case, and src keeps the list's spelling, so "web"
                        // selects "Web".
                        if ((!string.IsNullOrEmpty(existingValue))&&( string.Compare(x, existingValue, true) == 0))
                        {
                            src=x;
                        }
                    }
                }
                else
                {
                    itemSource.Add(source);
                    if ((!string.IsNullOrEmpty(existingValue))&&( string.Compare(source, existingValue, true) == 0))
                    {
                        src=source;
                    }
                }

                comboSource.DataContext = itemSource;
                comboSource.ItemsSource = itemSource;
                comboSource.IsEditable = false;
                comboSource.IsReadOnly = true;
                // If no entry matches, nothing is selected.
                if(!string.IsNullOrEmpty(src))
                {
                    comboSource.SelectedItem = src;
                    combo.Text = src;
                }

            }
            else
            {
                // With no lock, the text box is left open for the user to type any source.
                combo.Focusable = true;
                combo.IsEnabled = true;
                combo.Foreground = Brushes.White;
                combo.Background = new SolidColorBrush(Functions.HexStringToColor("#FF575757"));
            }

        }
    }
}
