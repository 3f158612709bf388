using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyroTec.User_Control
{
    /// <summary>
    /// A password box with a button that clears it; passes its password-changed, key-down and
    /// mouse-move events on to the owner. Built in code, like textboxWithClear, so each program
    /// names it by a subclass.
    /// </summary>
    public class passwordWithClear : UserControl
    {
        public event Action<object, RoutedEventArgs> PasswordChangedEvent;

        public event Action<object, KeyEventArgs> KeyDownClickEvent;

        public event Action<object, MouseEventArgs> pMouseMoveEvent;

        public PasswordBox passwordArea;

        private Button clearBtn;

        public passwordWithClear()
        {
            clearBtn = new Button { Content = "x", MinWidth = 20, Focusable = false };
            clearBtn.Click += clearBtn_Click;
            DockPanel.SetDock(clearBtn, Dock.Right);
            passwordArea = new PasswordBox();
            passwordArea.PasswordChanged += (s, e) => PasswordChangedEvent?.Invoke(s, e);
            passwordArea.KeyDown += (s, e) => KeyDownClickEvent?.Invoke(s, e);
            passwordArea.MouseMove += (s, e) => pMouseMoveEvent?.Invoke(s, e);
            DockPanel panel = new DockPanel();
            panel.Children.Add(clearBtn);
            panel.Children.Add(passwordArea);
            Content = panel;
        }

        public string Password
        {
            get { return passwordArea.Password; }
            set { passwordArea.Password = value; }
        }

        public void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            passwordArea.Clear();
            passwordArea.Focus();
        }
    }
}
