using System.Linq;
using System.Windows;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// The item editor of one entry: the macro ([Macro_STRING]) its list items come from, kept in
    /// the entry as "$name$". The macros themselves are edited in SRIMacroEdit, opened with this
    /// window as owner.
    /// </summary>
    public partial class SRIEditItem : Window
    {
        const string macroSection = "Macro_STRING";

        private RptEntry entry;

        private SrExchange srExch;

        public SRIEditItem(RptEntry entry, SrExchange srExch)
        {
            InitializeComponent();
            this.entry = entry;
            this.srExch = srExch;
            lblEntry.Content = entry.menuString;
            LoadMacros();
        }

        private void LoadMacros()
        {
            comboMacroStr.Items.Clear();
            comboMacroStr.Items.Add(string.Empty);
            foreach (string str in srExch.iniFile.GetKeys(macroSection))
            {
                comboMacroStr.Items.Add(str);
            }
            string current = entry._listItems;
            if (!string.IsNullOrEmpty(current) && current.StartsWith("$") && current.EndsWith("$") && current.Length > 1)
                current = current.Trim('$');
            else
                current = string.Empty;
            comboMacroStr.SelectedItem = comboMacroStr.Items.Cast<string>().FirstOrDefault(s => s == current) ?? string.Empty;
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
            string macro = comboMacroStr.SelectedItem as string;
            string listItems = string.IsNullOrEmpty(macro) ? null : "$" + macro + "$";
            if (listItems != entry._listItems)
            {
                entry._listItems = listItems;
                entry._listItemsCache = null;
                entry.RaiseEvent("listItems");
            }
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
