// Stand-in for the control library's tree selection settings (TreeSelectionSettings).
namespace Infragistics.Controls.Menus
{
    public class TreeSelectionSettings
    {
        public TreeSelectionSettings()
        {
            NodeSelection = TreeSelectionType.Single;
        }

        public TreeSelectionType NodeSelection { get; set; }
    }
}
