// Stand-in for the control library's CustomizationType enum: which saved grid customizations to load.
namespace Infragistics.Windows.DataPresenter
{
    public enum CustomizationType
    {
        All
    }
}
