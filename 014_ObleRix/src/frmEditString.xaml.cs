/*
 * A small modal editor for one or two text values. The constructor fills the labels and boxes.
 * Save or Close sets isSaved and closes the window, and the caller reads the edited text back
 * through newText1 and newText2.
 */
using System.Windows;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmEditString.xaml
    /// </summary>
    public partial class frmEditString : Window
    {
        public string Section = "";
        public bool isSaved = false;

        public frmEditString()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The second row and the checkbox are made visible only when their label text is non-null;
        /// value2 is placed only together with label2.
        /// </summary>
        public frmEditString(string label1, string value1, string label2 = null, string value2 = null, string cbText = null) : this()
        {
            lblEdit1.Content = label1;
            txtEdit1.Text = value1;

            if (label2 != null)
            {
                dock2.Visibility = Visibility.Visible;
                lblEdit2.Content = label2;
                txtEdit2.Text = value2;
            }
            if (cbText != null)
            {
                cb1.Content = cbText;
                cb1.Visibility = Visibility.Visible;
            }
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            isSaved = true;
            Close();
        }
        /// <summary>
        /// Returns the box content even after Close, so isSaved is what tells a save from a cancel.
        /// </summary>
        public string newText1()
        {
            return txtEdit1.Text;
        }
        public string newText2()
        {
            return txtEdit2.Text;
        }
        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isSaved = false;
            Close();
        }
    }
}
