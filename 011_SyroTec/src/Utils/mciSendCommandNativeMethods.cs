/*
 * Declares the winmm.dll MCI entry points and the constants and parameter blocks they need for
 * recording, saving and playing wave audio. A caller fills one of the blocks, allocates it in
 * unmanaged memory and passes its pointer as dwParam2 of mciSendCommand, together with a command
 * and flag bits. MCI_OPEN returns the device id in MCI_OPEN_PARMS.wDeviceID, and every later
 * command on that device uses it as mciId.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SyroTec.Utils
{
    /// <summary>
    /// The Windows multimedia (MCI) command interface of winmm.dll, for recording and playing
    /// wave audio: the commands, their flags and parameter blocks.
    /// </summary>
    public static class mciSendCommandNativeMethods
    {
        /// <summary>
        /// These command message numbers go in uMsg.
        /// </summary>
        public const uint MCI_OPEN = 0x0803;
        public const uint MCI_CLOSE = 0x0804;
        public const uint MCI_PLAY = 0x0806;
        public const uint MCI_SEEK = 0x0807;
        public const uint MCI_STOP = 0x0808;
        public const uint MCI_PAUSE = 0x0809;
        public const uint MCI_SET = 0x080D;
        public const uint MCI_RECORD = 0x080F;
        public const uint MCI_SAVE = 0x0813;
        public const uint MCI_STATUS = 0x0814;
        public const uint MCI_RESUME = 0x0855;
        public const uint MCI_DELETE = 0x0856;

        /// <summary>
        /// These flags are OR'd into dwParam1; MCI_FROM and MCI_TO make the device read dwFrom and
        /// dwTo of the block.
        /// </summary>
        public const uint MCI_NOTIFY = 0x00000001;
        public const uint MCI_WAIT = 0x00000002;
        public const uint MCI_FROM = 0x00000004;
        public const uint MCI_TO = 0x00000008;

        public const uint MCI_OPEN_ELEMENT = 0x00000200;
        public const uint MCI_OPEN_TYPE = 0x00002000;

        /// <summary>
        /// This value equals MCI_OPEN_ELEMENT; a flag's meaning depends on the command it is sent
        /// with.
        /// </summary>
        public const uint MCI_RECORD_OVERWRITE = 0x00000200;
        public const uint MCI_SAVE_FILE = 0x00000100;

        /// <summary>
        /// MCI_STATUS_ITEM says that dwItem is set; LENGTH and POSITION are values for dwItem, not
        /// flags.
        /// </summary>
        public const uint MCI_STATUS_ITEM = 0x00000100;
        public const uint MCI_STATUS_LENGTH = 0x00000001;
        public const uint MCI_STATUS_POSITION = 0x00000002;

        /// <summary>
        /// Each of these flags makes MCI_SET apply the matching field of MCI_WAVE_SET_PARMS.
        /// </summary>
        public const uint MCI_WAVE_SET_FORMATTAG = 0x00010000;
        public const uint MCI_WAVE_SET_CHANNELS = 0x00020000;
        public const uint MCI_WAVE_SET_SAMPLESPERSEC = 0x00040000;
        public const uint MCI_WAVE_SET_AVGBYTESPERSEC = 0x00080000;
        public const uint MCI_WAVE_SET_BLOCKALIGN = 0x00100000;
        public const uint MCI_WAVE_SET_BITSPERSAMPLE = 0x00200000;

        /// <summary>
        /// Returns 0 on success; any other value is an error code that mciGetErrorString can turn
        /// into text.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern uint mciSendCommand(uint mciId, uint uMsg, uint dwParam1, IntPtr dwParam2);

        /// <summary>
        /// Writes at most cchText characters into pszText and returns false for an unknown code.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Ansi)]
        public static extern bool mciGetErrorString(uint mcierr, StringBuilder pszText, int cchText);

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_GENERIC_PARMS
        {
            public IntPtr dwCallback;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_OPEN_PARMS
        {
            public IntPtr dwCallback;
            public int wDeviceID;
            /// <summary>
            /// The string fields point to unmanaged ANSI strings, which the caller has to allocate
            /// and keep alive until the call returns.
            /// </summary>
            public IntPtr lpstrDeviceType;
            public IntPtr lpstrElementName;
            public IntPtr lpstrAlias;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_WAVE_SET_PARMS
        {
            public IntPtr dwCallback;
            public uint dwTimeFormat;
            public uint dwAudio;
            public uint wInput;
            public uint wOutput;
            public ushort wFormatTag;
            /// <summary>
            /// The reserved fields pad each 16-bit field to 32 bits, matching the native layout.
            /// </summary>
            public ushort wReserved2;
            public ushort nChannels;
            public ushort wReserved3;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wReserved4;
            public ushort wBitsPerSample;
            public ushort wReserved5;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_RECORD_PARMS
        {
            public IntPtr dwCallback;
            public uint dwFrom;
            public uint dwTo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_SAVE_PARMS
        {
            public IntPtr dwCallback;
            /// <summary>
            /// This points to the ANSI file name and is read with MCI_SAVE_FILE.
            /// </summary>
            public IntPtr lpfilename;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_STATUS_PARMS
        {
            public IntPtr dwCallback;
            /// <summary>
            /// The result of MCI_STATUS is written here.
            /// </summary>
            public IntPtr dwReturn;
            public uint dwItem;
            public uint dwTrack;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_PLAY_PARMS
        {
            public IntPtr dwCallback;
            public uint dwFrom;
            public uint dwTo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_SEEK_PARMS
        {
            public IntPtr dwCallback;
            public uint dwTo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MCI_WAVE_DELETE_PARMS
        {
            public IntPtr dwCallback;
            public uint dwFrom;
            public uint dwTo;
        }
    }
}
