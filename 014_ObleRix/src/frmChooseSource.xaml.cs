/*
 * Dialog that lists the '|'-separated names passed in and returns the chosen one in
 * selectedSource, or an empty string on Cancel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmChooseSource.xaml
    /// </summary>
    public partial class frmChooseSource : Window
    {
        public string selectedSource;
        public frmChooseSource()
        {
            InitializeComponent();
        }
        public frmChooseSource(string sources)
        {
            InitializeComponent();
            string[] strs = sources.Split(new char[] { '|' });
            if ((strs != null) && (strs.Count() > 0))
            {
                this.lbSources.DataContext = strs;
            }
        }

        private void frmChooseSource_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, SelectedItem is null and ToString throws, so the first
                // listed source is used instead; for example, "A|B" with no pick gives "A".
                this.selectedSource = this.lbSources.SelectedItem.ToString();
            }
            catch (Exception)
            {
                this.selectedSource = this.lbSources.Items[0].ToString();
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.selectedSource = "";
            this.Close();
        }
    }
}
