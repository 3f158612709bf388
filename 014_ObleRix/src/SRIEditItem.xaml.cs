using System.Linq;
using System.Windows;
using SyroTec.Common;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// The item editor of one entry: its name and, on an input entry, the macro ([Macro_STRING])
    /// its list items come from, kept in the entry as "$name$". The macros themselves are edited
    /// in SRIMacroEdit, opened with this window as owner. Opened on a group, OK adds the entry to
    /// it.
    /// </summary>
    public partial class SRIEditItem : Window
    {
        const string macroSection = "Macro_STRING";

        private RptEntry entry;

        private RptGroup group;

        private SrExchange srExch;

        // The macro the entry held when the list was loaded ("" for none or an own list).
        private string shownMacro;

        /// <summary>
        /// Set when OK saved the entry.
        /// </summary>
        public bool isSaved = false;

        public SRIEditItem(RptEntry entry, SrExchange srExch)
        {
            InitializeComponent();
            this.entry = entry;
            this.srExch = srExch;
            txtEntry.Text = entry.menuString;
            LoadMacros();
            // 016 reads and writes the list items of the input entries only (a CAL entry's field
            // holds its mode), so the macro is offered on those alone.
            if (!new[] { RptEntry.EntryType.BDR, RptEntry.EntryType.BMS, RptEntry.EntryType.MOB, RptEntry.EntryType.MMR }.Contains(entry.entryType))
                macroRow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A new entry of the group, a check box entry as 016 adds them.
        /// </summary>
        public SRIEditItem(RptGroup group, SrExchange srExch)
        {
            InitializeComponent();
            this.group = group;
            this.srExch = srExch;
            LoadMacros();
            macroRow.Visibility = Visibility.Collapsed;
        }

        private void LoadMacros()
        {
            comboMacroStr.Items.Clear();
            comboMacroStr.Items.Add(string.Empty);
            foreach (string str in srExch.iniFile.GetKeys(macroSection))
            {
                comboMacroStr.Items.Add(str);
            }
            string current = entry?._listItems;
            if (!string.IsNullOrEmpty(current) && current.StartsWith("$") && current.EndsWith("$") && current.Length > 1)
                current = current.Trim('$');
            else
                current = string.Empty;
            comboMacroStr.SelectedItem = comboMacroStr.Items.Cast<string>().FirstOrDefault(s => s == current) ?? string.Empty;
            shownMacro = current;
        }

        private void btnMacro_Click(object sender, RoutedEventArgs e)
        {
            // Macros may be added or deleted there; the pick made here stays if it still exists.
            string selected = comboMacroStr.SelectedItem as string;
            SRIMacroEdit macro = new SRIMacroEdit(this, srExch);
            macro.ShowDialog();
            LoadMacros();
            if (!string.IsNullOrEmpty(selected) && comboMacroStr.Items.Contains(selected))
                comboMacroStr.SelectedItem = selected;
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtEntry.Text))
            {
                MessageBox.Show(string.Format(Functions.GetString(17), "Entry"));
                return;
            }
            if (entry == null)
                entry = group.AddEntry(RptEntry.EntryType.BRM);
            if (entry.menuString != txtEntry.Text)
                entry.menuString = txtEntry.Text;
            // The list changes only when a macro is picked or the entry's macro cleared; an own
            // list stays.
            string macro = comboMacroStr.SelectedItem as string ?? string.Empty;
            string listItems = string.IsNullOrEmpty(macro) ? null : "$" + macro + "$";
            if (macro != shownMacro && listItems != entry._listItems)
            {
                entry._listItems = listItems;
                entry._listItemsCache = null;
                entry.RaiseEvent("listItems");
            }
            isSaved = true;
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
