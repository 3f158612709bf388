/*
 * Dialog for choosing a sign-on mode (IWA with an LDAP domain, SAML, or none) and writing it under
 * HKLM through ReadWriteRegKey. The two-argument constructor sets the radio buttons from the
 * current domain string and SAML flag before subscribing their Checked handlers. Those handlers
 * only enable the domain panel for IWA and disable it otherwise, and Closing unsubscribes them.
 * Save rejects reserved domain names, writes the registry values for whichever button is checked,
 * then sets isSaved and closes.
 */
using System;
using System.Windows;
using SyroTec.Common;
using SyroTec.Utils;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Input;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmSSOsetup.xaml
    /// </summary>
    public partial class frmSSOsetup : System.Windows.Window
    {
        /// <summary>
        /// This is true only after Save finishes its writes; the close button leaves it false.
        /// </summary>
        public Boolean isSaved;

        public frmSSOsetup()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();

            this.Closing += FrmSSOsetup_Closing;
            isSaved = false;
        }

        public frmSSOsetup(string regstr, Boolean isSaml) : this()
        {
            txtLDAPdomain.Text = regstr;

            if (!string.IsNullOrEmpty(regstr))
            {
                // A non-empty domain with isSaml true checks IWA first and then SAML, and the
                // domain panel is disabled while the text stays filled.
                rbIWA.IsChecked = true;
            }
            if (isSaml)
            {
                rbSaml.IsChecked = true;
                dockIWA.IsEnabled = false;
            }
            // NONE is selected only when neither a domain nor SAML is given.
            if (!isSaml && string.IsNullOrEmpty(regstr))
            {
                rbNONE.IsChecked = true;
                dockIWA.IsEnabled = false;
            }
            // The handlers are subscribed after the initial selection so that setting IsChecked
            // above does not run them, which is why IsEnabled is set directly instead.
            rbIWA.Checked += RbIWA_Checked;
            rbNONE.Checked += RbNONE_Checked;
            rbSaml.Checked += RbSaml_Checked;
        }

        private void RbSaml_Checked(object sender, RoutedEventArgs e)
        {
            this.dockIWA.IsEnabled = false;
        }

        private void RbNONE_Checked(object sender, RoutedEventArgs e)
        {
            this.dockIWA.IsEnabled = false;
        }

        private void RbIWA_Checked(object sender, RoutedEventArgs e)
        {
            this.dockIWA.IsEnabled = true;
        }

        /// <summary>
        /// Lets the user drag the window by pressing the left button anywhere on it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            string regstr = txtLDAPdomain.Text;
            if (!string.IsNullOrEmpty(regstr))
            {
                // The names saml, IWA and NONE are refused in any letter case, for example "Saml",
                // whatever mode is selected, and the dialog stays open.
                if (regstr.Equals("saml", StringComparison.OrdinalIgnoreCase) || regstr.Equals("IWA", StringComparison.OrdinalIgnoreCase) || regstr.Equals("NONE", StringComparison.OrdinalIgnoreCase))
                {
                    SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog("Reserved domain names");
                    dlg.ShowDialog();
                    return;
                }
            }

            // IsChecked is nullable, and a null state is handled the same as unchecked.
            if (rbIWA.IsChecked.HasValue)
            {
                if (rbIWA.IsChecked.Value)
                {
                    // IWA stores the typed domain, which may be empty, together with the mode IWA.
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "LdapDomain", regstr, Registry.LocalMachine, RegistryValueKind.String);
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "SSO", "IWA".ToUpper(), Registry.LocalMachine, RegistryValueKind.String);
                }
            }
            if (rbSaml.IsChecked.HasValue)
            {
                if (rbSaml.IsChecked.Value)
                {
                    // SAML writes only the mode and does not write LdapDomain.
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "SSO", "saml".ToUpper(), Registry.LocalMachine, RegistryValueKind.String);
                }
            }
            if (rbNONE.IsChecked.HasValue)
            {
                if (rbNONE.IsChecked.Value)
                {
                    // NONE writes empty strings to both SSO and LdapDomain.
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "SSO", string.Empty, Registry.LocalMachine, RegistryValueKind.String);
                    ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "LdapDomain", string.Empty, Registry.LocalMachine, RegistryValueKind.String);
                }
            }
            isSaved = true;
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Detaches the handlers attached by the two-argument constructor. Removing a handler that
        /// was never added, as after the parameterless constructor, has no effect.
        /// </summary>
        private void FrmSSOsetup_Closing(object sender, CancelEventArgs e)
        {
            rbIWA.Checked -= RbIWA_Checked;
            rbNONE.Checked -= RbNONE_Checked;
            rbSaml.Checked -= RbSaml_Checked;
        }
    }
}
