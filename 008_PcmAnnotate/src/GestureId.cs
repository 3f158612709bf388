namespace PcmAnnotate
{
    /// <summary>
    /// The gesture kind in GestureInfo.id (user32 GID_*); WndProc only casts to it.
    /// </summary>
    public enum GestureId
    {
    }
}
