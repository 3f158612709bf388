/*
 * A simple modal message box. Each text constructor routes to the eight-argument one, which builds
 * the window and shows the message through SetLabel. The Yes button closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalvaBex
{
    public partial class frmDialog : Window
    {   
        public bool IsNotShow;
        public bool IsOK;
        public bool IsCancel;
        public bool IsExtra;
        public bool IsExtra2;
        public bool bRequestAsYes;
        

        public frmDialog()
        {
            InitializeComponent();
        }

        public frmDialog(string info)
            : this(info,  "", false, false, false, "OK", "", "")
        {
            
        }
        public frmDialog(string info, bool noOK)
            : this(info, "", false, false, false, "OK", "", "")
        {
            // The noOK overload hides the Yes button, removing that way of closing the dialog.
            btnYes.Visibility = noOK ? Visibility.Collapsed : Visibility.Visible;

        }
        public frmDialog(string info, string checkboxContent, bool bShowCheckbox, bool bShowCancel, bool bShowNo, string textYes
                                  ,string textNo, string textCancel)
        {
            InitializeComponent();
            

            SetLabel(info);

            
        }

      

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void SetLabel(string stext)
        {
            // Underscores are doubled because a WPF Label treats a single underscore as an
            // access-key marker and would not display it.
            lblText.Content = stext.Replace("_","__");
        }
    }
}
