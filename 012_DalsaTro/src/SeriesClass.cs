namespace DalsaTro
{
    /// <summary>
    /// One series (or document) of a study: a row of the upload panel's series grid.
    /// </summary>
    public class SeriesClass
    {
        public bool Selected { get; set; }

        public string seriesDesc { get; set; }

        public string DCMNumber { get; set; }

        public string StudyUID { get; set; }

        public string seriesUID { get; set; }

        public string SOPUID { get; set; }

        public string filepath { get; set; }

        public bool IsStatic { get; set; }
    }
}
