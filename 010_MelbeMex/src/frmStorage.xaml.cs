/*
 * A message window owned by the application's owner window. The string constructor puts the
 * message into its label, and OK simply closes the window.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using MelbeMex.AppClass;
using System.Windows;
using SyroTec.Common;

namespace MelbeMex
{
    public partial class frmStorage : Window
    {
        public frmStorage() 
        {
            InitializeComponent();
            Owner = Functions.GetOwnerWindow();
        }
        
        public frmStorage(string msg) : this()
        {
            lblText.Content = msg;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }

    

}
