/*
 * Creates a user control from its markup, keeping any exception from InitializeComponent inside
 * the constructor.
 */
using System.Windows.Controls;

namespace DalsaTro.User_Control
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
            }
        }       
    }
}
