/*
 * Asks for a new section's name, type and mandatory flag. The type list passed to the constructor
 * is bound to comboType when the window loads. Save copies the three inputs into public fields and
 * sets isSaved for the caller to read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SRExchange;
using ObleRix.Data;



namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmNewSection.xaml
    /// </summary>
    public partial class frmNewSection : Window
    {
        private List<secType> _secTypelist;
        public string Section = "";
        public bool isSaved = false;
        public bool isMandatory = false;
        public RptSection.SectType secType;

        public frmNewSection()
        {
            InitializeComponent();
        }
        public frmNewSection(List<secType> secTypelist) : this()
        {
            _secTypelist = secTypelist;
        }
        /// <summary>
        /// The list items are shown by their desc member and yield their val member as
        /// SelectedValue. The first item is preselected, so a type is chosen whenever the list is
        /// not empty.
        /// </summary>
        private void SRIAddSection_Loaded(object sender, RoutedEventArgs e)
        {
            comboType.ItemsSource = _secTypelist;
            comboType.DisplayMemberPath = "desc";
            comboType.SelectedValuePath = "val";
            comboType.SelectedIndex = 0;
        }

        /// <summary>
        /// An empty name shows a message and keeps the window open; Section then holds the empty
        /// text and isSaved stays false.
        /// </summary>
        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            Section = txtLabel.Text;
            if (string.IsNullOrEmpty(Section))
            {
                MessageBox.Show("Section Name cannot be blank.");
                return;
            }
            secType = (RptSection.SectType)comboType.SelectedValue;
            isSaved = true;
            isMandatory = chkMandatory.IsChecked.Value;
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isSaved = false;
            Close();
        }
    }
}
