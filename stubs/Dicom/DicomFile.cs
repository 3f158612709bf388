// Stand-in for the DICOM toolkit's Part-10 file (namespace Dicom), written from the callers in 001 and
// 012: Open reads the 128-byte preamble, "DICM", the meta group and the dataset (explicit or implicit
// VR little endian, sequences, encapsulated pixel data); Save writes the file back in its transfer
// syntax. Also the small types reached through it: FileReadOption, FileReference, the meta information
// with its transfer syntax and UID, and DicomFileException.
using System;
using System.IO;

namespace Dicom
{
    public enum FileReadOption
    {
        Default
    }

    public class FileReference
    {
        public string Name { get; private set; }

        public FileReference(string name)
        {
            Name = name;
        }
    }

    public class DicomFile
    {
        public FileReference File { get; protected set; }

        public DicomFileMetaInformation FileMetaInfo { get; protected set; }

        public DicomDataset Dataset { get; protected set; }

        public DicomFile()
        {
            FileMetaInfo = new DicomFileMetaInformation();
            Dataset = new DicomDataset();
        }

        public static DicomFile Open(string fileName)
        {
            return Open(fileName, FileReadOption.Default);
        }

        public static DicomFile Open(string fileName, FileReadOption readOption)
        {
            DicomFile file = new DicomFile();
            file.Read(fileName);
            return file;
        }

        /// <summary>
        /// Reads the file. A file that is not Part-10 or that ends early throws DicomFileException,
        /// which holds this file with what was read.
        /// </summary>
        protected void Read(string fileName)
        {
            File = new FileReference(fileName);
            try
            {
                DicomFileFormat.Read(System.IO.File.ReadAllBytes(fileName), FileMetaInfo, Dataset);
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is InvalidDataException || ex is ArgumentException)
            {
                throw new DicomFileException(this, "Reading " + fileName + ": " + ex.Message);
            }
        }

        public void Save(string fileName)
        {
            byte[] bytes = DicomFileFormat.Write(FileMetaInfo, Dataset);
            System.IO.File.WriteAllBytes(fileName, bytes);
        }
    }

    public class DicomFileMetaInformation : DicomDataset
    {
        public DicomTransferSyntax TransferSyntax
        {
            get { return new DicomTransferSyntax(new DicomUID(Get<string>(DicomTag.TransferSyntaxUID, DicomTransferSyntax.ImplicitVRLittleEndianUID))); }
        }
    }

    public class DicomTransferSyntax
    {
        internal const string ImplicitVRLittleEndianUID = "1.2.840.10008.1.2";

        public DicomUID UID { get; private set; }

        public DicomTransferSyntax(DicomUID uid)
        {
            UID = uid;
        }

        internal bool IsExplicitVR
        {
            get { return UID.UID != ImplicitVRLittleEndianUID; }
        }
    }

    public class DicomUID
    {
        public string UID { get; private set; }

        public DicomUID(string uid)
        {
            UID = uid;
        }

        /// <summary>The name of a known transfer syntax with the UID in brackets, else the UID.</summary>
        private string Name
        {
            get
            {
                switch (UID)
                {
                    case "1.2.840.10008.1.2": return "Implicit VR Little Endian";
                    case "1.2.840.10008.1.2.1": return "Explicit VR Little Endian";
                    case "1.2.840.10008.1.2.2": return "Explicit VR Big Endian";
                    case "1.2.840.10008.1.2.4.50": return "JPEG Baseline (Process 1)";
                    case "1.2.840.10008.1.2.4.70": return "JPEG Lossless, Non-Hierarchical, First-Order Prediction";
                    case "1.2.840.10008.1.2.4.90": return "JPEG 2000 Image Compression (Lossless Only)";
                    case "1.2.840.10008.1.2.4.91": return "JPEG 2000 Image Compression";
                    case "1.2.840.10008.1.2.5": return "RLE Lossless";
                    default: return null;
                }
            }
        }

        public override string ToString()
        {
            return Name == null ? UID : Name + " [" + UID + "]";
        }
    }

    public class DicomFileException : Exception
    {
        public DicomFile File { get; private set; }

        public DicomFileException(DicomFile file, string message) : base(message)
        {
            File = file;
        }
    }
}
