/*
 * A topmost waiting window that shows a message and closes on double-click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace SyroTec.Common
{
    public partial class Waiting : Window
    {
        /// <summary>
        /// Text over ten characters is drawn at 60% of the font size in DemiBold, so 20 becomes 12;
        /// any failure while setting up is ignored.
        /// </summary>
        public Waiting(string text = null, Window ownerWin = null)
        {
            try
            {
                InitializeComponent();
                this.Topmost = true;
                if (!string.IsNullOrEmpty(text))
                {
                    this.waitText.Text = text;
                    if (text.Length > 10)
                    {
                        this.waitText.FontSize = this.waitText.FontSize * 0.6;
                        this.waitText.FontWeight = FontWeights.DemiBold;
                    }
                }
            }
            catch
            {

            }
        }
        private void frmWaiting_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //because frmWaiting was created from a thread, the following DoCloseDlg() won't really close the frm.
            System.Windows.Application.Current.Dispatcher.Invoke(new MethodInvoker(() =>
            {
                this.Topmost = false;
                this.Close();
            }));
        }
    }
}
