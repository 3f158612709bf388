using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Undoes a change of the preferences: the values as the dialog opened are written back. The
    /// logos are left as they are.
    /// </summary>
    public class preferencesUndo : UndoAction
    {
        private SrExchange srExch;

        private Preference pref;

        public preferencesUndo(SrExchange srExch, Preference pref)
        {
            this.srExch = srExch;
            this.pref = pref;
        }

        public override string Description
        {
            get { return "Preferences"; }
        }

        public override void Undo()
        {
            prefReport.WritePreference(srExch, pref, -1);
        }
    }
}
