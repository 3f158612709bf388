// Stand-in for the control library's AllowFieldHiding enum: whether the user may hide a grid column.
namespace Infragistics.Windows.DataPresenter
{
    public enum AllowFieldHiding
    {
        Default,
        Always
    }
}
