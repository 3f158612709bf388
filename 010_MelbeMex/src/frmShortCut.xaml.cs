/*
 * A dialog that either names a new shortcut or picks an existing one to update. The caller fills
 * ButtonNameList before showing it and, after it closes, reads IsOK, sName and IsSaveSorting. In
 * rename mode the new or update choice is hidden.
 */
using SyroTec.Common;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace MelbeMex
{
    public partial class frmshortcut : Window
    {
        bool m_rename;
        /// <summary>
        /// Must be filled before the window loads, because Loaded binds the combo to it. It also
        /// serves as the duplicate-name check for new shortcuts.
        /// </summary>
        public ObservableCollection<string> ButtonNameList;
        public bool IsOK;
        public bool IsSaveSorting;
        /// <summary>
        /// Stays empty when the dialog is cancelled.
        /// </summary>
        public string sName = "";

        public frmshortcut(bool bRename)
        {
            InitializeComponent();
            Owner = Functions.GetOwnerWindow();
            lblError.Visibility = Visibility.Hidden;
            ButtonNameList = new ObservableCollection<string>();
            m_rename = bRename;
        }

        /// <summary>
        /// Lets the user drag the window from any point; exceptions from the drag are swallowed.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch
            {
            }
        }

        private void frmShortCut_Loaded(object sender, RoutedEventArgs e)
        {
            comboButton.ItemsSource = ButtonNameList;

            if (m_rename == true)
                RadioGrid.Visibility = Visibility.Collapsed;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            IsSaveSorting = false;
            Close();
        }

        /// <summary>
        /// A new name is checked in order: empty after trimming, already in ButtonNameList
        /// (case-sensitive), then the reserved "Manual Search" in any case. For example, "  Chest
        /// " becomes "Chest" and is rejected if the list holds "Chest". If neither radio button is
        /// checked, IsOK still becomes true with sName unchanged.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (rbNew.IsChecked == true)
            {
                // The trimmed text is written back into the box, so the user sees what gets saved.
                textShortCut.Text = textShortCut.Text.Trim();
                if (textShortCut.Text == string.Empty)
                {
                    lblError.Visibility = Visibility.Visible;
                    lblError.Content = Functions.GetString(87);
                    return;
                }
                else if (ButtonNameList.Contains(textShortCut.Text))
                {
                    lblError.Visibility = Visibility.Visible;
                    lblError.Content = Functions.GetString(90);
                    return;
                }
                else if (textShortCut.Text.Equals("Manual Search", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    lblError.Visibility = Visibility.Visible;
                    lblError.Content = Functions.GetString(234);
                    return;
                }
                else
                {
                    sName = textShortCut.Text;
                }
            }
            else if (rbUpdate.IsChecked == true)
            {
                if (comboButton.SelectedIndex < 0)
                {
                    lblError2.Visibility = Visibility.Visible;
                    lblError2.Content = Functions.GetString(87);
                    return;
                }
                sName = comboButton.SelectedItem.ToString();
            }

            IsOK = true;
            IsSaveSorting = chkSorting.IsChecked.Value;
            Close();
        }

        private void textShortCut_Textchanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Hides only the new-name error; the update error label stays as it was.
            if (textShortCut.Text != "")
            {
                lblError.Visibility = Visibility.Hidden;
            }
        }

        private void rbUpdate_Click(object sender, RoutedEventArgs e)
        {
            creatNewContent.Visibility = Visibility.Collapsed;
            updateContent.Visibility = Visibility.Visible;
        }

        private void rbNew_Click(object sender, RoutedEventArgs e)
        {
            updateContent.Visibility = Visibility.Collapsed;
            creatNewContent.Visibility = Visibility.Visible;
        }
    }
}
