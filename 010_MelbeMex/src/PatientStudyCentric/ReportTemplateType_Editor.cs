using System;
using System.ComponentModel;
using System.Linq;

using SyroTec.Utils;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The report types of the PDC file (every section but the saved selection) for the template
    /// editor, with the stored default type and Send ORU flag.
    /// </summary>
    public class ReportTemplateType_Editor
    {
        public BindingList<ReportTemplateTitleClass> ReportTypeList = new BindingList<ReportTemplateTitleClass>();
        public String reportTypeDefault = String.Empty;
        public bool SendORUDeafult = false;

        public ReportTemplateType_Editor()
        {
            String filepath = Settings.settings.INIPath + Settings.settings.PDCFileName;
            foreach (string type in ReadWriteINIfile.GetSections(filepath).Where(tmp => tmp != "SelectedReportTypeandTemplate" && tmp != "SelectedTemplate"))
            {
                ReportTypeList.Add(new ReportTemplateTitleClass { title = type });
            }
            reportTypeDefault = ReadWriteINIfile.ReadString("SelectedReportTypeandTemplate", "SelectedReportType", filepath);
            // The editor stores "TRUE" or "FALSE".
            SendORUDeafult = ReadWriteINIfile.ReadString("SelectedReportTypeandTemplate", "ShowSendORU", filepath) == "TRUE";
        }
    }
}
