// Stand-in for the control library's unbound grid column (UnboundField): a column not tied to a data item property; its cells keep their own values.
namespace Infragistics.Windows.DataPresenter
{
    public class UnboundField : Field
    {
    }
}
