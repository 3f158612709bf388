using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Undoes a section rename. Made before the rename: sOldValue is the name then, sProperty the
    /// new name.
    /// </summary>
    public class renameSectionMenuStringUndo : UndoAction
    {
        private RptSection section;

        public string sProperty;

        public string sOldValue;

        public renameSectionMenuStringUndo(RptSection section, string newValue)
        {
            this.section = section;
            sProperty = newValue;
            sOldValue = section.menuString;
        }

        public override string Description
        {
            get { return "Rename Section " + sOldValue + " to " + sProperty; }
        }

        public override void Undo()
        {
            section.menuString = sOldValue;
        }
    }
}
