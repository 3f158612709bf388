// Stand-in for the control library's InvalidValueBehavior enum: what an editor does on leaving it with text that fails its constraint.
namespace Infragistics.Windows.Editors
{
    public enum InvalidValueBehavior
    {
        /// <summary>Tell the user the text is not valid, then go back to the last valid value.</summary>
        DisplayErrorMessage,
        /// <summary>Go back to the last valid value without a message.</summary>
        RetainValue
    }
}
