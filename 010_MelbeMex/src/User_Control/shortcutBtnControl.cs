using System;
using System.Windows;
using System.Windows.Controls;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// A custom search (shortcut) button on the study list toolbar: a radio button showing
    /// labelText, with a context menu to remove it from the toolbar, rename or delete the
    /// shortcut (an entry is shown only when its handler is set).
    /// </summary>
    public class shortcutBtnControl : UserControl
    {
        public RadioButton contentBtn;

        /// <summary>
        /// The shortcut name; the label may add a live count, e.g. "CT (12)".
        /// </summary>
        public string ID { get; set; } = string.Empty;

        public ShortCutBtnClick ShortCutBtnClickEvent;

        public Action<object, RoutedEventArgs, object> removeClick;

        public Action<object, RoutedEventArgs, object> renameClick;

        public Action<object, RoutedEventArgs, object> deleteBtnClick;

        private MenuItem mnuRemove;

        private MenuItem mnuRename;

        private MenuItem mnuDelete;

        public shortcutBtnControl()
        {
            contentBtn = new RadioButton { Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            contentBtn.Click += contentBtn_Click;
            mnuRemove = new MenuItem { Header = "Remove" };
            mnuRemove.Click += (s, e) => removeClick?.Invoke(s, e, ID);
            mnuRename = new MenuItem { Header = "Rename" };
            mnuRename.Click += (s, e) => renameClick?.Invoke(s, e, ID);
            mnuDelete = new MenuItem { Header = "Delete" };
            mnuDelete.Click += (s, e) => deleteBtnClick?.Invoke(s, e, ID);
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(mnuRemove);
            menu.Items.Add(mnuRename);
            menu.Items.Add(mnuDelete);
            menu.Opened += (s, e) =>
            {
                mnuRemove.Visibility = removeClick == null ? Visibility.Collapsed : Visibility.Visible;
                mnuRename.Visibility = renameClick == null ? Visibility.Collapsed : Visibility.Visible;
                mnuDelete.Visibility = deleteBtnClick == null ? Visibility.Collapsed : Visibility.Visible;
            };
            contentBtn.ContextMenu = menu;
            Content = contentBtn;
        }

        public string labelText
        {
            get { return Convert.ToString(contentBtn.Content); }
            set { contentBtn.Content = value; }
        }

        private void contentBtn_Click(object sender, RoutedEventArgs e)
        {
            ShortCutBtnClickEvent?.Invoke(sender, e);
        }
    }
}
