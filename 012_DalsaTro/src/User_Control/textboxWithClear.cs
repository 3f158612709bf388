/*
 * Exposes SyroTec's textboxWithClear control unchanged under the DalsaTro.User_Control namespace.
 */
namespace DalsaTro.User_Control
{
    public class textboxWithClear : SyroTec.User_Control.textboxWithClear { }
}
