/*
 * An undo record for Add Group: the base constructor pushes it onto the UndoManager stack as it is
 * made, and Undo takes the group back out of its section.
 */
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Undoes Add Group: the group leaves its section again.
    /// </summary>
    public class addGroupUndo : UndoAction
    {
        private RptSection section;

        private RptGroup group;

        public addGroupUndo(RptSection section, RptGroup group)
        {
            this.section = section;
            this.group = group;
        }

        public override string Description
        {
            // The group's name is read each time the text is asked for, so a later rename shows
            // here.
            get { return "Add Group " + group.menuString; }
        }

        public override void Undo()
        {
            section.RemoveGroup(group);
        }
    }
}
