using System.Collections.Generic;

namespace SyroTec.Common
{
    /// <summary>
    /// A word the spelling check did not know, with the words it suggests instead.
    /// </summary>
    public class ReadingPanelSpellCheck
    {
        public string word;

        public List<string> suggestWords;
    }
}
