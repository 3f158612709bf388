// Stand-in for the control library's carousel list box (XamCarouselListBox): a list box whose items are carousel list items.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Controls
{
    public class XamCarouselListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CarouselListBoxItem();
        }
    }
}
