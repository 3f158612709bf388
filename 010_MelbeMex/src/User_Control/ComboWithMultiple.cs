namespace MelbeMex.User_Control
{
    /// <summary>
    /// The multi-select combo of the order forms: a ComboWithCheckboxes.
    /// </summary>
    public class ComboWithMultiple : ComboWithCheckboxes { }
}
