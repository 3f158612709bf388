namespace SyroTec.Settings
{
    /// <summary>
    /// The views of settings.SelectedViewIndex.
    /// </summary>
    public enum SelectedCameraViewIndex
    {
        StudyListing = 0
    }
}
