using System.Collections.Generic;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Undoes a change of a section's prerequisite procedures: the list as it was comes back.
    /// </summary>
    public class prerequisiteEntriesUndo : UndoAction
    {
        private RptSection section;

        private List<RptEntry> preReqEntries;

        public prerequisiteEntriesUndo(RptSection section)
        {
            this.section = section;
            if (section.preReqEntries != null)
                preReqEntries = new List<RptEntry>(section.preReqEntries);
        }

        public override string Description
        {
            get { return "Prerequisite Procedures of " + section.menuString; }
        }

        public override void Undo()
        {
            section.preReqEntries = preReqEntries;
        }
    }
}
