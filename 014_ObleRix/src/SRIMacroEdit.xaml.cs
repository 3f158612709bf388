/*
 * A WPF dialog edits macros stored in the "Macro_STRING" section of the exchange object's INI
 * file. Each macro value is a list of menu strings, read by splitting on '~' or '|' and written
 * back joined by '~'. Choosing a macro in the combo loads its parts into the presets list bound to
 * the grid, and the item buttons change that list while setting isDirty. Save checks the list,
 * writes it to the INI file and the macro table, then clears the cached list items of report
 * entries so they rebuild. Add New and Delete switch the window between a name-entry mode and the
 * list mode, and Delete warns about report entries that still use the macro.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SyroTec.Common;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for SRIMacroEdit.xaml
    /// </summary>
    public partial class SRIMacroEdit : Window
    {
        /// <summary>
        /// Exchange object that supplies the INI file, the macro table and the report sections; it
        /// is set once in the constructor.
        /// </summary>
        SrExchange srExch = null;

        // const string member
        const string macroSection = "Macro_STRING";

        // properties
        public BindingList<Data.SelectionItem> presets { get; internal set; }
        /// <summary>
        /// Selected macro name wrapped in '$', e.g. "$Colors$"; Save trims the '$' to get the INI
        /// key back.
        /// </summary>
        public string presetMacro { get; internal set; }

        // public member attributes
        public bool isDirty = false;

        /// <summary>
        /// Set while the selection is put back from code, so the change event this raises neither
        /// prompts nor reloads.
        /// </summary>
        bool skipcomboMacroStr_SelectionChanged = false;

        // constructor
        public SRIMacroEdit(Window owner, SrExchange srExch_in = null)
        {
            Owner = owner;
            srExch = srExch_in;
            presets = new BindingList<Data.SelectionItem>();

            // initialize the components (controls) of the window
            InitializeComponent();

            // Only keys whose value splits into at least two parts are listed, so "a~b" is listed
            // but "a" or an empty value is not.
            foreach (string str in srExch.iniFile.GetKeys(macroSection))
            {
                string content = srExch.iniFile.GetValue(str, macroSection);
                if (!string.IsNullOrEmpty(content)
                    && content.Split(new[] { '~', '|' }).Count() > 1)
                {
                    comboMacroStr.Items.Add(str);
                }
            }
        }

        // events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When opened from the item editor, the macro chosen there is preselected; setting
            // SelectedItem raises the selection handler, which loads its items.
            if (Owner is SRIEditItem)
            {
                SRIEditItem owner = (SRIEditItem)Owner;
                if (owner.comboMacroStr.SelectedItem != null
                    && comboMacroStr.Items.Count > 0)
                {
                    string str = owner.comboMacroStr.SelectedItem.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        comboMacroStr.SelectedItem = str;
                    }
                }
            }
        }
        private void comboMacroStr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string macro = comboMacroStr.SelectedItem as string;
            // A cleared selection, or a change made while the previous macro is being put back, is
            // ignored.
            if (string.IsNullOrEmpty(macro) || skipcomboMacroStr_SelectionChanged)
                return;

            // Unsaved edits belong to the macro being left, which RemovedItems supplies, so the
            // prompt names it before its items are replaced.
            if (isDirty && e.RemovedItems.Count > 0)
            {
                string prevMacro = e.RemovedItems[0].ToString();
                frmDialog frm = new frmDialog("Macro " + prevMacro + " was edited." + "\n" + "Do you want to save the macro?"
                    , null, false, false, true
                    , "Yes", "No", "");
                frm.ShowDialog();

                // Answering No drops the edits. Answering Yes when validation fails selects the
                // previous macro again under the guard, so the edited list stays in the grid.
                if (frm.IsOK && !Save())
                {
                    e.Handled = true;
                    skipcomboMacroStr_SelectionChanged = true;
                    comboMacroStr.SelectedItem = prevMacro;
                    skipcomboMacroStr_SelectionChanged = false;
                    return;
                }
            }

            // Both separators split items, so a stored "a|b~c" loads as three items and is saved
            // back as "a~b~c".
            var menu_strings = srExch.iniFile.GetValue(macro, macroSection).Split(new[] { '~', '|' });
            presets.Clear();
            presetMacro = "$" + macro + "$";
            foreach (string menu_str in menu_strings)
            {
                var item = new Data.SelectionItem(null);
                item.menuString = menu_str;
                presets.Add(item);
            }
        }
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            Data.SelectionItem item = presetsDataGrid.SelectedItem as Data.SelectionItem;
            // With no selection the new empty item is appended at the end; otherwise it is
            // inserted at the selected item's index, pushing that item down.
            int index = presets.Count;
            if (item != null)
                index = presets.IndexOf(item);

            isDirty = true;
            item = new Data.SelectionItem(null);
            presets.Insert(index, item);
            // Selecting and scrolling to the new row puts it in view so its text can be entered.
            presetsDataGrid.SelectedItem = item;
            presetsDataGrid.ScrollIntoView(item);
        }
        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            var item = presetsDataGrid.SelectedItem as Data.SelectionItem;
            if (item == null)
                return;

            isDirty = true;
            presets.Remove(item);
        }
        bool Save()
        {
            string validateErrMsg = null;
            // The list must be non-empty and have no item with empty text; the first empty item is
            // scrolled into view so it can be found.
            Data.SelectionItem emptyItem = presets.FirstOrDefault(p => string.IsNullOrEmpty(p.menuString));
            if (presets.Count == 0 || emptyItem != null)
            {
                validateErrMsg = "Update is aborted." + "\n" + "Macro requires items with text.";
                if (emptyItem != null)
                {
                    presetsDataGrid.ScrollIntoView(emptyItem);
                }
            }
            // presetMacro is only set once a macro has been chosen in the combo, so this catches a
            // save made with no macro chosen.
            if (validateErrMsg == null && string.IsNullOrEmpty(presetMacro))
            {
                validateErrMsg = "Macro cannot be empty.";
            }
            if (validateErrMsg != null)
            {
                frmDialog ofrm = new frmDialog(validateErrMsg);
                ofrm.ShowDialog();
                return false;
            }
            // isDirty is cleared only after validation has passed.
            isDirty = false;

            string content = string.Join("~", presets.Select(p => p.menuString));

            string macroName = presetMacro.Trim('$');
            srExch.iniFile.WriteValue(macroName, macroSection, content);
            var macroIndex = srExch.dbMacro.macros.FirstOrDefault(m => m.Key == macroName);
            // FirstOrDefault gives a default pair when no macro has the name, so a match with
            // default means a new macro, which is added with the content.
            if (macroIndex.Equals(default(KeyValuePair<string, string[]>)))
            {
                srExch.dbMacro.AddMacros(macroName, null, content);
            }
            else
            {
                var macroList = srExch.dbMacro.macros[macroName];
                // For an existing macro only the second slot of its array is replaced, and only
                // when the array has more than one element.
                if (macroList.Count() > 1)
                {
                    macroList[1] = content;
                }
            }

            // Every report entry with a cached list has the cache cleared and a "listItems" change
            // raised, so it rebuilds from the updated macro.
            foreach (RptSection rsec in srExch.rptSections)
            {
                foreach (RptEntry re in rsec.rptAllEntries)
                {
                    // clear listItems cache
                    if (re._listItemsCache != null)
                    {
                        re._listItemsCache = null;
                        re.RaiseEvent("listItems");
                    }
                }
            }
            return true;
        }
        private void MoveUpItem_Click(object sender, RoutedEventArgs e)
        {
            var item = presetsDataGrid.SelectedItem as Data.SelectionItem;
            if (item == null)
                return;

            int index = presets.IndexOf(item);
            // Returns when the item is already first, or when it is not in the list (-1).
            if (index <= 0)
                return;

            isDirty = true;
            presets.RemoveAt(index);
            // Removing and then inserting at index - 1 swaps the item with the one above it;
            // reselecting keeps the moved row highlighted.
            presets.Insert(--index, item);
            presetsDataGrid.SelectedItem = item;
        }
        private void MoveDownItem_Click(object sender, RoutedEventArgs e)
        {
            var item = presetsDataGrid.SelectedItem as Data.SelectionItem;
            if (item == null)
                return;

            int index = presets.IndexOf(item);
            if (index >= presets.Count - 1)
                return;

            isDirty = true;
            presets.RemoveAt(index);
            // After the removal, inserting at index + 1 places the item one row lower, e.g. index
            // 2 of 5 moves to 3.
            presets.Insert(++index, item);
            presetsDataGrid.SelectedItem = item;
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            if (!Save())
            {
                return;
            }
            // The Save button leaves isDirty true and the Close button leaves it false, so code
            // reading isDirty after the window closes can tell a save from a plain close.
            isDirty = true;
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isDirty = false;
            Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The button label also records the mode. Any label other than "OK" switches to name
            // entry and hides the combo and item panels, while "OK" applies the typed name.
            if (!btnAdd.Content.Equals("OK"))
            {
                macroLabel.Content = "Enter Macro";
                comboMacroStr.Visibility = Visibility.Collapsed;
                macroNameInput.Visibility = Visibility.Visible;
                btnAdd.Content = "OK";
                btnDelete.Content = "Cancel";
                itemPanel.Visibility = Visibility.Collapsed;
                bottomPanel.Visibility = Visibility.Collapsed;
                macroNameInput.textArea.Focus();
                return;
            }
            string macroName = macroNameInput.Text.Trim();
            // validate the name
            if (macroName.Any(x => !Char.IsLetterOrDigit(x)))
            {
                var frm = new frmDialog("Please remove non-alphanumeric chars.");
                frm.ShowDialog();
                return;
            }
            if (!string.IsNullOrEmpty(macroName))
            {
                // A new name only goes into the combo and nothing is written until Save. Selecting
                // it runs the selection handler, which reads that key's stored value.
                if (!comboMacroStr.Items.Contains(macroName))
                {
                    comboMacroStr.Items.Add(macroName);
                }
                comboMacroStr.SelectedItem = macroName;
                isDirty = true;
            }
            // Called while its label reads "Cancel", the delete handler restores the list layout.
            btnDelete_Click(null, null);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // "Cancel" means name-entry mode, so the else branch only restores the list layout
            // without deleting.
            if (!btnDelete.Content.Equals("Cancel"))
            {
                if (comboMacroStr.SelectedItem == null)
                    return;

                var macroName = comboMacroStr.SelectedItem.ToString();
                // Report entries refer to a macro by its name wrapped in '$', the same form
                // presetMacro holds.
                string listItems = "$" + macroName + "$";

                var entries = new List<RptEntry>();
                var sbEntries = new StringBuilder();
                foreach (RptSection rsec in srExch.rptSections)
                {
                    foreach (RptEntry re in rsec.rptAllEntries)
                    {
                        if (re._listItems == listItems)
                        {
                            entries.Add(re);
                            sbEntries.AppendLine(string.Format("[{0}]->[{1}]", re.realSection.section, re.entryID));
                        }
                    }
                }

                // Confirmation is asked only when some entry uses the macro, and it lists those
                // entries as [section]->[id]; an unused macro is deleted without a prompt.
                if (sbEntries.Length > 0)
                {
                    var frm = new frmDialog("Are you sure you want to delete the Macro?" + "\n" + "Macro is used in following entries:"
                        , null, false, false, true
                        , "Proceed", "Cancel", "") { finePrint = sbEntries.ToString() };
                    frm.ShowDialog();
                    if (!frm.IsOK)
                        return;
                }

                comboMacroStr.Items.Remove(macroName);
                comboMacroStr.SelectedIndex = 0;
                srExch.iniFile.WriteValueIfKeyExist(macroName, macroSection, null);

                // Entries that used the deleted macro lose their reference and cache, and raise
                // "listItems" so bound views refresh.
                foreach (RptEntry re in entries)
                {
                    re._listItems = null;
                    re._listItemsCache = null;
                    re.RaiseEvent("listItems");
                }
            }
            else
            {
                macroLabel.Content = "Macro List";
                macroNameInput.Visibility = Visibility.Collapsed;
                comboMacroStr.Visibility = Visibility.Visible;
                btnAdd.Content = "Add New";
                btnDelete.Content = "Delete";
                itemPanel.Visibility = Visibility.Visible;
                bottomPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
