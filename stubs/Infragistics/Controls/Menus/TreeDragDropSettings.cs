// Stand-in for the control library's tree drag-and-drop settings (TreeDragDropSettings): whether nodes may be dragged onto other nodes.
namespace Infragistics.Controls.Menus
{
    public class TreeDragDropSettings
    {
        public bool AllowDragDrop { get; set; }
    }
}
