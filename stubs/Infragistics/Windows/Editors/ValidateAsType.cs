// Stand-in for the control library's ValidateAsType enum: the type a ValueConstraint parses an editor's text as.
namespace Infragistics.Windows.Editors
{
    public enum ValidateAsType
    {
        Unknown,
        Integer,
        Integer16,
        Integer32,
        Int32
    }
}
