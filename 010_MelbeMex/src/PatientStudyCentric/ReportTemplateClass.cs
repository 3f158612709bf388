using System;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One report template of a template type, as kept in the PDC file: "title=file;description;
    /// macro flag;status flag".
    /// </summary>
    public class ReportTemplateClass
    {
        public String title = String.Empty;
        public String filename = String.Empty;
        public String fileDesc = String.Empty;
        public String reportType = String.Empty;
        public Boolean AllowMacro = true;
        public Boolean AllowStatusUpdate = false;
    }
}
