using System.Collections.Generic;

namespace SyroTec.HelpViewer
{
    /// <summary>
    /// One help link of the help index: its title, shown in the list, and its URL.
    /// </summary>
    public class HelpURLs
    {
        public static List<HelpURLs> mydataSource;

        public string title { get; set; }

        public string url { get; set; }

        public HelpURLs(string title, string url)
        {
            this.title = title;
            this.url = url;
        }

        public override string ToString()
        {
            return title;
        }
    }
}
