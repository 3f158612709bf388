// Stand-in for the control library's carousel list item (CarouselListBoxItem): an item of a carousel list box.
using System.Windows.Controls;

namespace Infragistics.Windows.Controls
{
    public class CarouselListBoxItem : ListBoxItem
    {
    }
}
