using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SyroTec.User_Control;

namespace ObleRix
{
    /// <summary>
    /// Window to view and edit a section item
    /// </summary>
    public partial class SRIEditSection : Window
    {
        /// <summary>
        /// Indicator for save.
        /// </summary>
        public bool isSave = false;

        /// <summary>
        /// Gets the sectionname.
        /// </summary>
        /// <value>
        /// The sectionname.
        /// </value>
        public string sectionname { get; private set; }
        /// <summary>
        /// Gets the title from view section window.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string title { get; private set; }
        /// <summary>
        /// Gets the optional .
        /// </summary>
        /// <value>
        /// The optional.
        /// </value>
        public bool optional { get; private set; }
        // Text shown in the name label
        public string labelName = "Section Name:";

        /// <summary>
        /// Disables the optional checkbox.
        /// </summary>
        public void DisableOptionalCheckbox()
        {
            // Hidden rather than Collapsed keeps the row's space in the layout.
            chkMandatory.Visibility = Visibility.Hidden;
        }
        
       
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SRIEditSection()
        {
            InitializeComponent();
        }
        public void SetNameReadOnly()
        {
            txtsection.SetReadonly();
            // If the title box has no tooltip, this yields just "(read only)".
            txtsection.ToolTip = txtTitle.ToolTip?.ToString() + "(read only)";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SRIEditSection"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fromSave">if set to <c>true</c> [from save].</param>
        /// <param name="templatetitle">The templatetitle.</param>
        /// <param name="optional_in">if set to <c>true</c> [optional_in].</param>
        public SRIEditSection(string name, bool fromSave = false, string templatetitle = "", bool optional_in = true) : this()
        {
            sectionname = name;
            title = templatetitle;
            optional = optional_in;
            // The checkbox shows the inverse of optional_in, so the default (true) leaves it
            // unchecked.
            chkMandatory.IsChecked = !optional; 
            if (fromSave)
            {
                txtsection.Text = sectionname;
                txtTitle.Text = title;
                btnsave.Content = "Save & Upload";
                dockDiagrams.Visibility = Visibility.Collapsed;
                templateTitle.Visibility = Visibility.Visible;

            }
            else
            {
                templateTitle.Visibility = Visibility.Collapsed;
                dockDiagrams.IsEnabled = false;
                // A null or empty name means a new section, so the button reads Insert.
                if (!string.IsNullOrEmpty(sectionname))
                {
                    btnsave.Content = "Update";
                    txtsection.Text = sectionname;
                }
                else
                    btnsave.Content = "Insert";
            }
        }

        // Close when clicked cancel button
        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isSave = false;
            Close();
        }

        // Check section not empty. close when clicked save button.
        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            // An empty name, or a caret in either the name or the title, keeps the dialog open
            // and leaves every property unchanged.
            if (string.IsNullOrWhiteSpace(txtsection.Text))
            {
                System.Windows.MessageBox.Show(string.Format(SyroTec.Common.Functions.GetString(17), labelName.TrimEnd(':')));
                return;
            }
            if (txtsection.Text.Contains("^") || txtTitle.Text.Contains("^"))
            {
                System.Windows.MessageBox.Show("Label or Value cannot be ^ !");
                return;
            }

            // The properties are only overwritten here, so after a cancel they still hold the
            // constructor values.
            sectionname = txtsection.Text;
            title = txtTitle.Text;   
            // The checkbox means mandatory, so optional is its inverse; an indeterminate (null)
            // state counts as optional.
            optional = (chkMandatory.IsChecked.HasValue) ? !chkMandatory.IsChecked.Value : true;
            isSave = true;
            Close();
        }      

        private void SRIEditSection_Loaded(object sender, RoutedEventArgs e)
        {
            // The label is applied on Loaded, so a caller can set labelName after construction but
            // before showing the window.
            lblname.Content = labelName;
        }
    }
}
