/*
 * Exposes the SyroTec textboxWithClear under the MelbeMex namespace and adds no members of its
 * own.
 */
namespace MelbeMex.User_Control
{
    public class textboxWithClear : SyroTec.User_Control.textboxWithClear { }
}
