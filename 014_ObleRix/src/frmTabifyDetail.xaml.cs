/*
 * Edits the column count and CSS classes of a TabifyFindingsInfo. On load the controls are filled
 * from the info passed in. Save builds a fresh TabifyFindingsInfo for the same finding section in
 * tfiSaved and leaves tfiOriginal untouched. isSaved and isDeleted report which button closed the
 * window.
 */
using System.Windows;
using System.Windows.Input;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmTabifyDetail.xaml
    /// </summary>
    public partial class frmTabifyDetail : Window
    {
        public bool isSaved = false;
        public bool isDeleted = false;
        public TabifyFindingsInfo tfiOriginal;
        public TabifyFindingsInfo tfiSaved;

        public frmTabifyDetail()
        {
            InitializeComponent();
        }
        public frmTabifyDetail(TabifyFindingsInfo tfi) : this()
        {
            tfiOriginal = tfi;
        }
        /// <summary>
        /// When defaultAll is set, the default column string is chosen and all three default
        /// checkboxes are ticked. Otherwise the stored count is selected as text and the custom
        /// class texts are shown with the boxes unticked. Nothing is filled when no info was
        /// passed.
        /// </summary>
        private void tabifyDetail_Loaded(object sender, RoutedEventArgs e)
        {
            if (tfiOriginal != null)
            {
                if (tfiOriginal.defaultAll)
                {
                    comboCols.SelectedItem = TabifyFindingsInfo.defaultColString;
                    chkEvenClass.IsChecked = true;
                    chkTableClass.IsChecked = true;
                    chkOddClass.IsChecked = true;
                }
                else
                {
                    string val = tfiOriginal.columnCount.ToString();
                    comboCols.SelectedItem = val;
                    chkEvenClass.IsChecked = false;
                    chkTableClass.IsChecked = false;
                    chkOddClass.IsChecked = false;
                    txtTableClass.Text = tfiOriginal.tableClass;
                    txtEvenCSS.Text = tfiOriginal.rowClassEven;
                    txtOddCSS.Text = tfiOriginal.rowClassOdd;
                }
            }
        }

        /// <summary>
        /// Each non-default choice clears defaultAll: a column count other than the default string,
        /// or any unticked class box. A ticked box stores the default class and ignores its text;
        /// an unticked one stores the trimmed text. For example, picking 3 columns with all boxes
        /// ticked saves columnCount 3, the three default classes and defaultAll false.
        /// </summary>
        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            isSaved = true;
            tfiSaved = new TabifyFindingsInfo(tfiOriginal.findingSection);

            if (comboCols.SelectedItem.ToString() != TabifyFindingsInfo.defaultColString)
            {
                tfiSaved.defaultAll = false;
                // Apart from the default string, the combo items must be numeric text for
                // int.Parse to succeed.
                tfiSaved.columnCount = int.Parse(comboCols.SelectedItem.ToString());
            }

            if ((bool)chkTableClass.IsChecked)
            {
                tfiSaved.tableClass = TabifyFindingsInfo.defaultTable;
            }
            else
            {
                tfiSaved.defaultAll = false;
                tfiSaved.tableClass = txtTableClass.Text.Trim();
            }
            if ((bool)chkEvenClass.IsChecked)
            {
                tfiSaved.rowClassEven = TabifyFindingsInfo.defaultEven;
            }
            else
            {
                tfiSaved.defaultAll = false;
                tfiSaved.rowClassEven = txtEvenCSS.Text.Trim();
            }
            if ((bool)chkOddClass.IsChecked)
            {
                tfiSaved.rowClassOdd = TabifyFindingsInfo.defaultOdd;
            }
            else
            {
                tfiSaved.defaultAll = false;
                tfiSaved.rowClassOdd = txtOddCSS.Text.Trim();
            }
            Close();
        }
        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isSaved = false;
            isDeleted = false;
            Close();
        }

        private void txtTableClass_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Delete sets only isDeleted; isSaved keeps its prior value.
        /// </summary>
        private void btndelete_Click(object sender, RoutedEventArgs e)
        {
            isDeleted = true;
            this.Close();
        }
    }
}
