using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalsaTro.User_Control
{
    /// <summary>
    /// A password box with a button that clears it; passes its password-changed, key-down and
    /// mouse-move events on to the owner.
    /// </summary>
    public partial class passwordWithClear : UserControl
    {
        public event Action<object, RoutedEventArgs> PasswordChangedEvent;

        public event Action<object, KeyEventArgs> KeyDownClickEvent;

        public event Action<object, MouseEventArgs> pMouseMoveEvent;

        public passwordWithClear()
        {
            InitializeComponent();
        }

        private void passwordArea_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordChangedEvent?.Invoke(sender, e);
        }

        private void passwordArea_KeyDown(object sender, KeyEventArgs e)
        {
            KeyDownClickEvent?.Invoke(sender, e);
        }

        private void passwordArea_MouseMove(object sender, MouseEventArgs e)
        {
            pMouseMoveEvent?.Invoke(sender, e);
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            passwordArea.Clear();
            passwordArea.Focus();
        }
    }
}
