/*
 * A WPF dialog that gathers preview settings from checkboxes and two radio buttons, then opens an
 * SRIPreview with this window as its argument. Choosing the preset style radio button disables the
 * individual display checkboxes, while choosing options re-enables them. Spell-check mode forces
 * the menu on and header, measurements and sign boxes off. Before the preview opens, the checkbox
 * states are made consistent with the chosen mode.
 */
using System.Windows;
using System.Windows.Controls;
using SRExchange;

namespace ObleRix
{
    public partial class PreviewOptions : Window
    {
        /// <summary>
        /// Set only by the SrExchange constructor, so it stays null when the parameterless one is
        /// used.
        /// </summary>
        internal SrExchange m_srx;

        public PreviewOptions()
        {
            // Controls exist only after InitializeComponent, so the defaults must follow it.
            InitializeComponent();
            chkShowHeader.IsChecked = true;
            chkShowMeasurements.IsChecked = true;
            chkShowSignCC.IsChecked = true;
            chkShowMenu.IsChecked = true;
            chkLineBreakMode.IsChecked = true;
            rbSRIStyle.IsChecked = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor so defaults are applied before the exchange is
        /// stored.
        /// </summary>
        public PreviewOptions(SrExchange srx) : this() => m_srx = srx;

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Spell-check mode is tested first, so it wins over the style radio button when both
            // are checked.
            if (chkSpellCheckMode.IsChecked == true)
            {
                rbSRIStyle.IsChecked = false;
                chkShowHeader.IsChecked = false;
                chkShowMeasurements.IsChecked = false;
                chkShowSignCC.IsChecked = false;
                chkShowMenu.IsChecked = true;
            }
            else if (rbSRIStyle.IsChecked == true)
            {
                chkShowMenu.IsChecked = false;
                chkShowHeader.IsChecked = chkShowMeasurements.IsChecked= chkShowSignCC.IsChecked = true;
                rbSRIStyle.IsChecked = true;
            }
                
            // ShowDialog blocks until the preview closes, and only then does this dialog close.
            new SRIPreview(this) { Owner = this.Owner }.ShowDialog();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => this.Close();

        private void rbSRIStyle_Checked(object sender, RoutedEventArgs e)
        {
            chkShowHeader.IsEnabled = false;
            chkShowMeasurements.IsEnabled = false;
            chkShowSignCC.IsEnabled = false;
            chkShowMenu.IsEnabled = false;
        }

        private void chkOptions_Checked(object sender, RoutedEventArgs e) => rbOptions.IsChecked = true;

        private void rbOptions_Click(object sender, RoutedEventArgs e)
        {
            chkShowHeader.IsEnabled = true;
            chkShowMeasurements.IsEnabled = true;
            chkShowSignCC.IsEnabled = true;
            chkShowMenu.IsEnabled = true;
            chkSpellCheckMode.IsEnabled = true;
        }

        private void chkSpellCheck_Checked(object sender, RoutedEventArgs e)
        {
            rbOptions.IsChecked = true;
            chkShowMenu.IsEnabled = true;
            chkShowMenu.IsChecked = true;
            chkShowHeader.IsEnabled = false;
            chkShowHeader.IsChecked = false;
            chkShowMeasurements.IsEnabled = false;
            chkShowMeasurements.IsChecked = false;
            chkShowSignCC.IsEnabled = false;
            chkShowSignCC.IsChecked = false;
        }

        /// <summary>
        /// Only the enabled states are restored, so the three boxes stay unchecked until the user
        /// ticks them again.
        /// </summary>
        private void chkSpellCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            chkShowMeasurements.IsEnabled = true;
            chkShowSignCC.IsEnabled = true;
            chkShowHeader.IsEnabled = true;
        }
    }
}
