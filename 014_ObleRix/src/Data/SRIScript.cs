/*
 * Holds a report type's section name and its templates. SaveCopy builds a deep copy whose
 * templates point back to the copy.
 */
using System.Collections.ObjectModel;

namespace ObleRix.Data
{
    /// <summary>
    /// One report type of a facility with its templates in list order.
    /// </summary>
    public class SRIScript
    {
        public SRIScript()
        {
            _inicontents = new ObservableCollection<scriptIni>();
        }

        public string section { get; set; }

        internal ObservableCollection<scriptIni> _inicontents;

        /// <summary>
        /// Read-only, so callers edit the list's items but cannot swap the list itself.
        /// </summary>
        public ObservableCollection<scriptIni> inicontents
        {
            get { return _inicontents; }
        }

        public SRIScript SaveCopy()
        {
            SRIScript copy = new SRIScript { section = section };
            foreach (scriptIni sini in _inicontents)
            {
                // _parent is set to the copy rather than to the original, so each copied template
                // belongs to the copied report type.
                copy._inicontents.Add(new scriptIni { inifile = sini.inifile, description = sini.description, facility = sini.facility, section = sini.section, key = sini.key, _parent = copy });
            }
            return copy;
        }
    }
}
