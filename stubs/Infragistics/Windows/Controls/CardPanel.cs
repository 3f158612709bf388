// Stand-in for the control library's card panel (CardPanel): lays its children out as cards, left to right, wrapping to the next row.
using System.Windows.Controls;

namespace Infragistics.Windows.Controls
{
    public class CardPanel : WrapPanel
    {
    }
}
