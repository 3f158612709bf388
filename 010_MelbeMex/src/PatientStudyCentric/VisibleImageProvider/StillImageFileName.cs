namespace MelbeMex.PatientStudyCentric.VisibleImageProvider
{
    /// <summary>
    /// The name of one still image file on the remote device or on the local disk.
    /// </summary>
    public class StillImageFileName
    {
        public string FileName;
    }
}
