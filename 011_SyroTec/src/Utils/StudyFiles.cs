using static SyroTec.Utils.JalmetixQRC.Structs;
using System.Collections.Generic;

namespace SyroTec.Utils
{
    /// <summary>
    /// Object which contains all file contents of 1 study
    /// </summary>
    public class StudyFiles
    {
        /// <summary>
        /// Per SM object include the object need to be pushed to SMR node,
        /// the object header contains the package object size and CRC
        /// </summary>
        public List<PifObject> pifObj = null;

        /// <summary>
        /// The null check always passes here, since the field initializer has just set pifObj to
        /// null.
        /// </summary>
        internal StudyFiles()
        {
            if (pifObj == null)
            {
                pifObj = new List<PifObject>();
            }
        }
    }

    /// <summary>
    /// jalmetix object struct composerd with a list fof struct obecjt entry
    /// </summary>
    public class PifObject
    {
        public JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER Header;
        public List<JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY> Entries;

        /// <summary>
        /// Entries always starts as an empty list; Header stays at its default until set.
        /// </summary>
        public PifObject()
        {
            if (Entries == null)
            {
                Entries = new List<calvavexPIF_OBJECTENTRY>();
            }
        }

    }
}
