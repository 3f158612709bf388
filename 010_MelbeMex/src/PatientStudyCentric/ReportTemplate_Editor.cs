using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The templates of one report type for the template editor: the rows of its grid and the
    /// template behind each row, read as the reading panel reads them (ReportTemplate).
    /// </summary>
    public class ReportTemplate_Editor
    {
        public Dictionary<ReportTemplateTitleClass, ReportTemplateClass> template = new Dictionary<ReportTemplateTitleClass, ReportTemplateClass>();
        public BindingList<ReportTemplateTitleClass> TemplateTitles = new BindingList<ReportTemplateTitleClass>();
        public String reportTemplateDefault = String.Empty;

        public ReportTemplate_Editor(string type)
        {
            ReportTemplate reportTemplate = new ReportTemplate(type);
            foreach (ReportTemplateClass rpt in reportTemplate.template.Values)
            {
                rpt.reportType = type;
                ReportTemplateTitleClass title = new ReportTemplateTitleClass { title = rpt.title };
                template.Add(title, rpt);
                TemplateTitles.Add(title);
            }
            reportTemplateDefault = reportTemplate.reportTemplateDefault;
        }
    }
}
