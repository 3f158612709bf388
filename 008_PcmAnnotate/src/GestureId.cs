namespace PcmAnnotate
{
    /// <summary>
    /// GestureInfo.id values (user32 GID_*).
    /// </summary>
    public enum GestureId
    {
        Begin = 1,
        End = 2,
        Zoom = 3,
        Pan = 4,
        Rotate = 5,
        TwoFingerTap = 6,
        PressAndTap = 7,
    }
}
