/*
 * Shows a message in a window with configurable Yes, No, Cancel and extra buttons plus an optional
 * checkbox, then reports the choice through public flags that the caller reads after the window
 * closes. Every constructor chains to the parameterless one, so every dialog gets the same owner.
 * Each button handler sets its flags and closes the window. OnClosing makes a close that did not
 * come through Window.Close count as Yes when bRequestAsYes is set.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SyroTec.Common
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class frmDialog : Window
    {
        /// <summary>
        /// Yes, No and Cancel copy the checkbox state into IsNotShow; the two extra buttons leave
        /// it untouched.
        /// </summary>
        public bool IsNotShow = false;
        public bool IsOK = false;
        public bool IsCancel = false;
        public bool IsExtra = false;
        public bool IsExtra2 = false;
        /// <summary>
        /// When true, a close that bypasses Window.Close, such as a close the window receives
        /// without its own code calling Close, sets IsOK as if Yes were pressed.
        /// </summary>
        public bool bRequestAsYes = false;
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the window loads.
        /// </summary>
        public string finePrint = "";
        public frmDialog()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
        }

        public frmDialog(string info) : this(info, "", false, false, false, "OK", "", "") { }
        /// <summary>
        /// Hiding Yes leaves the dialog without any visible button, since this chain also collapses
        /// No and Cancel.
        /// </summary>
        public frmDialog(string info, bool noOK) : this(info, "", false, false, false, "OK", "", "") 
        {
            if (noOK)
                btnYes.Visibility = Visibility.Collapsed;
            else
                btnYes.Visibility = Visibility.Visible;
        }

        public frmDialog(string info, string checkboxContent, bool bShowCheckbox, bool bShowCancel, bool bShowNo, string textYes, string  textNo = "", string textCancel = "") : this()
        {
            this.SetLabel(info);
            inputBox.Visibility = System.Windows.Visibility.Collapsed;

            if (bShowCheckbox)
                chkShow.Visibility = Visibility.Visible;
            else
                chkShow.Visibility = Visibility.Collapsed;
            chkShow.Content = checkboxContent;

            if (bShowCancel)
                btnCancel.Visibility = Visibility.Visible;
            else
                btnCancel.Visibility = Visibility.Collapsed;

            if (bShowNo)
                btnNo.Visibility = Visibility.Visible;
            else
                btnNo.Visibility = Visibility.Collapsed;

            // The literal words Yes and OK are replaced by strings from Functions.GetString; any
            // other text is shown as given.
            if (string.Equals(textYes , "Yes"))
                btnYes.Content = Functions.GetString(221);
            else if (string.Equals(textYes, "OK"))
                btnYes.Content = Functions.GetString(227);
            else
                btnYes.Content = textYes;

            // The default empty textNo matches neither key, so No gets empty content.
            if (string.Equals(textNo, "No"))
                btnNo.Content = Functions.GetString(222);
            else if (string.Equals(textNo, "Cancel"))
                btnNo.Content = Functions.GetString("resCancel");
            else
                btnNo.Content = textNo;

            btnCancel.Content = textCancel;
        }

        /// <summary>
        /// Shows the window without blocking, then forces a layout pass and a repaint.
        /// </summary>
        public void ShowEx()
        {
            this.Show();
            this.UpdateLayout();
            this.InvalidateVisual();
            this.Refresh();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            IsNotShow = chkShow.IsChecked.Value ? true : false;
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            IsOK = true;
            IsNotShow = chkShow.IsChecked.Value ? true : false;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            IsOK = false;
            IsNotShow = chkShow.IsChecked.Value ? true : false;
            this.Close();
        }

        private void btnExtra_Click(object sender, RoutedEventArgs e)
        {
            IsExtra = true;
            this.Close();
        }

        private void btnExtra2_Click(object sender, RoutedEventArgs e)
        {
            IsExtra2 = true;
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Searches the current call stack for Window.Close to tell whether the closing was
            // started by a Close call.
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackTrace().GetFrames()
                .FirstOrDefault(x => x.GetMethod() == typeof(Window).GetMethod("Close"));
            if (sf != null)
            {
                base.OnClosing(e);
                return;
            }
            {
                base.OnClosing(e);
                if (bRequestAsYes)
                {
                    IsOK = true;
                    IsNotShow = chkShow.IsChecked.Value ? true : false;
                }
            }
        }

        public void SetLabel(string stext)
        {
            // A WPF Label treats a single underscore as an access-key marker, so "a_b" becomes
            // "a__b" and shows as "a_b".
            this.lblText.Content = stext.Replace("_", "__");
        }

        private void ScimageDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(finePrint))
            {
                lblTextExt.Text = finePrint;
                lblTextExt.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns the dialog into a one-button notice that reuses the No button with the OK text, so
        /// clicking it leaves IsOK false.
        /// </summary>
        public void SetErrorInfo()
        {
            Title = Functions.GetString("resDataValidation");
            chkShow.Visibility = Visibility.Collapsed;

            btnYes.Visibility = Visibility.Collapsed;
            btnNo.Content = Functions.GetString(227);
            btnNo.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Collapsed;
        }
    }
}
