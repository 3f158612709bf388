using System;
using System.Runtime.InteropServices;

namespace PcmAnnotate
{
    /// <summary>
    /// user32 calls and messages for slate mode and touch gestures.
    /// </summary>
    internal static class NativeMethods
    {
        public const int SM_CONVERTIBLESLATEMODE = 0x2003;

        public const int WM_SETTINGCHANGE = 0x001A;

        public const int WM_GESTURENOTIFY = 0x011A;

        public const int WM_GESTURE = 0x0119;

        /// <summary>
        /// For SM_CONVERTIBLESLATEMODE, 0 means slate mode.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetGestureInfo(IntPtr hGestureInfo, out GestureInfo pGestureInfo);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseGestureInfoHandle(IntPtr hGestureInfo);
    }
}
