/*
 * Fills the About window's product and version fields from the running assembly's name and
 * version; OK only closes the window.
 */
using System.Reflection;
using System.Windows;

namespace DalsaTro
{
    /// <summary>
    /// The About box: program name and version.
    /// </summary>
    public partial class Diagram : Window
    {
        public Diagram()
        {
            InitializeComponent();
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            txtProduct.Text = name.Name;
            // The version prints as dotted numbers, such as 1.2.0.0.
            txtVersion.Text = "Version " + name.Version;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
