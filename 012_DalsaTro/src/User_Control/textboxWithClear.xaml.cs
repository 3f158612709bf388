using System.Windows;
using System.Windows.Controls;

namespace DalsaTro.User_Control
{
    /// <summary>
    /// A text box with a button that clears it; Text can be bound.
    /// </summary>
    public partial class textboxWithClear : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(textboxWithClear),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public textboxWithClear()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            Text = string.Empty;
            textArea.Focus();
        }
    }
}
