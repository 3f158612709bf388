using System.Collections.Generic;
using SRExchange;

namespace SyroTec.Common
{
    /// <summary>
    /// The preview page ObjectForScriptingHelper calls back into: the reading panel's and the
    /// designer's previewpage.
    /// </summary>
    public interface IPreviewPage
    {
        SrExchange srexchange { get; }

        Dictionary<Report, string> rptsecLookup { get; }

        int _selectedLogo { get; set; }

        List<string> igNoreList { get; }

        bool _isSpellCheck { get; set; }

        void updateSection(RptBase rptBase);
    }
}
