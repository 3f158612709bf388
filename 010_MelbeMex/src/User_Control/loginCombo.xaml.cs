using System;
using System.Windows.Controls;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The server combo of the login window, bound to the login view model's server list and
    /// selected server; tells the owner when the user picks another server.
    /// </summary>
    public partial class loginCombo : UserControl
    {
        public Action ComboSelectionChangedEvent;

        private Login m_login;

        public loginCombo()
        {
            InitializeComponent();
            comboserver.SelectionChanged += comboserver_SelectionChanged;
        }

        public Login login
        {
            get { return m_login; }
            set
            {
                m_login = value;
                DataContext = value;
            }
        }

        public string SelectedItem
        {
            get { return comboserver.SelectedItem as string; }
        }

        // While the owner changes the server list, picking is not reported.
        public void removeComboServer_SelectionChanged()
        {
            comboserver.SelectionChanged -= comboserver_SelectionChanged;
        }

        public void restoreComboServer_SelectionChanged()
        {
            comboserver.SelectionChanged += comboserver_SelectionChanged;
        }

        private void comboserver_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboserver.SelectedItem != null && ComboSelectionChangedEvent != null)
                ComboSelectionChangedEvent();
        }
    }
}
