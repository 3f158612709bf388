/*
 * Managed mirror of user32 GESTUREINFO, filled by NativeMethods.GetGestureInfo. Its fields must
 * keep the native order and sequential layout.
 */
using System;
using System.Runtime.InteropServices;

namespace PcmAnnotate
{
    /// <summary>
    /// user32 GESTUREINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GestureInfo
    {
        public int size;

        public int flags;

        public int id;

        public IntPtr hwndTarget;

        public short locationX;

        public short locationY;

        public int instanceId;

        public int sequenceId;

        public long arguments;

        public int extraArgs;
    }
}
