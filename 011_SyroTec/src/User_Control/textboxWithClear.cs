using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SyroTec.User_Control
{
    /// <summary>
    /// A text box with a button that clears it; Text can be bound. Built in code, not XAML, so that
    /// each program can name it by a subclass in its own User_Control namespace (a XAML control
    /// can't be loaded through a subclass from another assembly).
    /// </summary>
    public class textboxWithClear : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(textboxWithClear),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TextBox textArea;

        private Button clearBtn;

        public textboxWithClear()
        {
            clearBtn = new Button { Content = "x", MinWidth = 20, Focusable = false };
            clearBtn.Click += clearBtn_Click;
            DockPanel.SetDock(clearBtn, Dock.Right);
            textArea = new TextBox();
            textArea.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            DockPanel panel = new DockPanel();
            panel.Children.Add(clearBtn);
            panel.Children.Add(textArea);
            Content = panel;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public void SetReadonly()
        {
            textArea.IsReadOnly = true;
            clearBtn.IsEnabled = false;
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            Text = string.Empty;
            textArea.Focus();
        }
    }
}
