/*
 * Defines a delegate with the same signature as a WPF routed-event handler.
 */
namespace MelbeMex.User_Control
{
    public delegate void ShortCutBtnClick(object sender, System.Windows.RoutedEventArgs e);
}
