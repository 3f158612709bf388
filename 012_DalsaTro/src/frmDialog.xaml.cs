using System.Windows;
using System.Windows.Controls;

namespace DalsaTro
{
    /// <summary>
    /// Interaction logic for frmDialog.xaml
    /// </summary>
    public partial class frmDialog : Window
    {
        /// <summary>
        /// um dialog zu beschreiben, dass er nicht mehr angezeigt werden soll.
        /// muss nach aussen bekannt sein, damit auch diese infos im config gespeicht werden.
        /// </summary>
        public bool IsNotShow;

        /// <summary>
        /// Yes/OK gedreuckt
        /// </summary>
        public bool IsOK;

        /// <summary>
        /// cancel gedrueckt
        /// </summary>
        public bool IsCancel;

        /// <summary>
        /// frmDialog constructor
        /// </summary>
        public frmDialog()
        {
            // This constructor sets no texts, so every button and the label stay empty.
            InitializeComponent();
        }

        /// <summary>
        /// frmDialog constructor with parameters
        /// </summary>
        /// <param name="info">info text for dialog</param>
        /// <param name="checkboxContent">content for checkbox</param>
        /// <param name="bShowCheckbox">bool whether show checkbox</param>
        /// <param name="bShowCancel">bool whether show Cancel button</param>
        /// <param name="bShowNo">bool whether show No button</param>
        /// <param name="textYes">text in Yes/OK button</param>
        /// <param name="textNo">text in No button</param>
        /// <param name="textCancel">text in Cancel button</param>
        public frmDialog(string info, string checkboxContent, bool bShowCheckbox, bool bShowCancel, bool bShowNo,
             string textYes, string textNo, string textCancel)
        {
            InitializeComponent();

            lblText.Content         = info;
            // Collapsed instead of Hidden removes the control from layout, so SizeToContent
            // shrinks the window around the parts that remain.
            chkShow.Visibility      = bShowCheckbox ? Visibility.Visible : Visibility.Collapsed;
            chkShow.Content         = checkboxContent;
            btnCancel.Visibility    = bShowCancel   ? Visibility.Visible : Visibility.Collapsed;
            btnNo.Visibility        = bShowNo       ? Visibility.Visible : Visibility.Collapsed;
            // The Yes button has no XAML content and is never hidden, so it shows blank unless
            // textYes is given.
            btnYes.Content          = textYes;
            btnNo.Content           = textNo;
            btnCancel.Content       = textCancel;
        }

        /// <summary>
        /// handler for Nein Click event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        void btnNo_Click(object sender, RoutedEventArgs e)
        {
            IsOK        = false;
            // IsChecked is a nullable bool, so comparing to true turns an unset (null) state into
            // false instead of throwing.
            IsNotShow   = (chkShow.IsChecked == true);
            // Closing by the title bar or Escape skips these handlers, so IsOK, IsCancel and
            // IsNotShow keep their default false; Escape still raises btnCancel_Click because
            // btnCancel has IsCancel set.
            Close();
        }

        /// <summary>
        /// handler for Ja Click event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        void btnYes_Click(object sender, RoutedEventArgs e)
        {
            IsOK        = true;
            IsNotShow   = (chkShow.IsChecked == true);
            Close();
        }

        /// <summary>
        /// handler for Cancel Click event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is the only button that sets IsCancel; Yes and No leave it false, so callers
            // can tell No from Cancel by reading IsOK and IsCancel together.
            IsCancel    = true;
            IsOK        = false;
            IsNotShow   = (chkShow.IsChecked == true);
            Close();
        }
    }
}
