/*
 * Flag enums whose members carry the Win32 CreateFile values for the share mode, creation
 * disposition and desired access arguments.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows;
using Microsoft.Win32.SafeHandles;

namespace SyroTec.Utils
{
    [Flags]
    public enum FileShareMode : uint
    {
        /// <summary>
        /// Zero refuses other opens of the file while the handle is open.
        /// </summary>
        Zero = 0x00000000,
        FILE_SHARE_DELETE = 0x00000004,
        FILE_SHARE_READ = 0x00000001,
        FILE_SHARE_WRITE = 0x00000002
    }

    [Flags]
    public enum FileCreationDisposition : uint
    {
        CREATE_NEW = 0x00000001,
        CREATE_ALWAYS = 0x00000002,
        OPEN_EXISTING = 0x00000003,
        OPEN_ALWAYS = 0x00000004,
        TRUNCATE_EXISTING = 0x00000005
    }

    [Flags]
    public enum FileDesiredAccess : uint
    {
        GENERIC_READ = 0x80000000,

        GENERIC_WRITE = 0x40000000,

        GENERIC_EXECUTE = 0x20000000,

        GENERIC_ALL = 0x10000000
    }
}
