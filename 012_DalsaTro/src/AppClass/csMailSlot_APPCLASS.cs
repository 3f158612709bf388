/*
 * Declares state only: a slot name, two handle fields that start at IntPtr.Zero, a thread field
 * and an event that carries a string.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Threading;

namespace DalsaTro.AppClass
{
    public class csMailSlot_APPCLASS
    {
        public event Action<string> UploadImagesFromSpecificFolder = null;
        private string m_SlotName = String.Empty;
        private IntPtr hMailslot = IntPtr.Zero;
        private IntPtr hMailslot_Send = IntPtr.Zero;
        private Thread readThread;
    }
}
