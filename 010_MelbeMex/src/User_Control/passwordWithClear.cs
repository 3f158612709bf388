/*
 * Re-exports SyroTec.User_Control.passwordWithClear under this namespace, adding no members.
 */
namespace MelbeMex.User_Control
{
    public class passwordWithClear : SyroTec.User_Control.passwordWithClear { }
}
