using System.Windows.Controls;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// A search field of the study filter.
    /// </summary>
    public class filterTextBox : TextBox
    {
        public string TextValue
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
