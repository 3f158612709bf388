/*
 * Hosts the loading animation control and ignores any exception thrown while its markup loads.
 */
using System.Windows.Controls;

namespace SyroTec.Common
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            try
            {
                InitializeComponent();
            }
            catch { }
        }

    }
}
