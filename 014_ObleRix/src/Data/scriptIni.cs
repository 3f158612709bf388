namespace ObleRix.Data
{
    /// <summary>
    /// One template of the JalmetixSRScripts list: a line "key=inifile|description" of a report
    /// type section.
    /// </summary>
    public class scriptIni
    {
        public string inifile { get; set; }

        public string description { get; set; }

        public string facility { get; set; }

        public string section { get; set; }

        public string key { get; set; }

        /// <summary>
        /// The report type that lists this template.
        /// </summary>
        public SRIScript _parent;
    }
}
