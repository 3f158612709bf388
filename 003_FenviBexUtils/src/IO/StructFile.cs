using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FenviBex.IO
{
    /// <summary>
    /// A file read or written as a run of fixed-size structures, each laid out as Marshal lays out
    /// its type (the object archive and JPEG header files of the disc).
    /// </summary>
    public class StructFile
    {
        private string m_FileName;

        private Type m_StructType;

        private FileStream m_Stream;

        public StructFile(string fileName, Type structType)
        {
            m_FileName = fileName;
            m_StructType = structType;
        }

        public void Open(FileMode mode, FileAccess access, FileShare share)
        {
            m_Stream = new FileStream(m_FileName, mode, access, share);
        }

        /// <summary>
        /// Reads the next structure of the given type; null when the rest of the file is shorter
        /// than one structure.
        /// </summary>
        public object GetNextStructureValue(Type structType)
        {
            byte[] buffer = new byte[Marshal.SizeOf(structType)];
            int read = 0;
            int n;
            while (read < buffer.Length && (n = m_Stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += n;
            }
            if (read < buffer.Length)
            {
                return null;
            }
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), structType);
            }
            finally
            {
                handle.Free();
            }
        }

        public void WriteStructure(object structure)
        {
            byte[] buffer = new byte[Marshal.SizeOf(m_StructType)];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            m_Stream.Write(buffer, 0, buffer.Length);
        }

        public void Close()
        {
            if (m_Stream != null)
            {
                m_Stream.Close();
                m_Stream = null;
            }
        }
    }
}
