// Stand-in for the control library's platform marker attribute XamWidget, placed on the library's own classes (007_InfragisticsControls).
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class XamWidgetAttribute : Attribute
    {
    }
}
