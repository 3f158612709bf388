namespace SyroTec.Common
{
    /// <summary>
    /// The reading panel's preview page: besides IPreviewPage, the to-do and conclusion links, the
    /// CC boxes, the sign link and the measurement table's collapse that its script calls back.
    /// </summary>
    public interface IReadingPreviewPage : IPreviewPage
    {
        string CC1 { get; set; }

        string CC2 { get; set; }

        string CC3 { get; set; }

        void LaunchSectionEx(string name, bool forceRefresh = true);

        void ConclusionFreeText();

        void SignReport();

        void collapseSection();
    }
}
