// Stand-in for the DICOM toolkit's tag type (namespace Dicom), written from the callers in 001 and 012:
// a (group,element) pair with the named tags they use, Parse of the "(GGGG,EEEE)" text that ToString
// gives, equality by value, and a small data dictionary (name and VR) for the tags met here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dicom
{
    public sealed class DicomTag : IComparable<DicomTag>
    {
        private static readonly Dictionary<uint, DicomDictionaryEntry> dictionary = new Dictionary<uint, DicomDictionaryEntry>();

        /// <summary>
        /// The first two tags, and the three offset tags, are internal here, so only the public
        /// ones can be named outside this assembly. The toolkit exposes all its named tags
        /// publicly.
        /// </summary>
        internal static readonly DicomTag FileMetaInformationGroupLength = Known(0x0002, 0x0000, "UL", "File Meta Information Group Length");
        internal static readonly DicomTag TransferSyntaxUID = Known(0x0002, 0x0010, "UI", "Transfer Syntax UID");
        internal static readonly DicomTag OffsetOfTheFirstDirectoryRecordOfTheRootDirectoryEntity = Known(0x0004, 0x1200, "UL", "Offset of the First Directory Record of the Root Directory Entity");
        public static readonly DicomTag DirectoryRecordSequence = Known(0x0004, 0x1220, "SQ", "Directory Record Sequence");
        internal static readonly DicomTag OffsetOfTheNextDirectoryRecord = Known(0x0004, 0x1400, "UL", "Offset of the Next Directory Record");
        internal static readonly DicomTag OffsetOfReferencedLowerLevelDirectoryEntity = Known(0x0004, 0x1420, "UL", "Offset of Referenced Lower-Level Directory Entity");
        public static readonly DicomTag ReferencedFileID = Known(0x0004, 0x1500, "CS", "Referenced File ID");
        public static readonly DicomTag ReferencedSOPClassUIDInFile = Known(0x0004, 0x1510, "UI", "Referenced SOP Class UID in File");
        public static readonly DicomTag StudyDate = Known(0x0008, 0x0020, "DA", "Study Date");
        public static readonly DicomTag SeriesDate = Known(0x0008, 0x0021, "DA", "Series Date");
        public static readonly DicomTag StudyTime = Known(0x0008, 0x0030, "TM", "Study Time");
        public static readonly DicomTag SeriesTime = Known(0x0008, 0x0031, "TM", "Series Time");
        public static readonly DicomTag AccessionNumber = Known(0x0008, 0x0050, "SH", "Accession Number");
        public static readonly DicomTag Modality = Known(0x0008, 0x0060, "CS", "Modality");
        public static readonly DicomTag ReferringPhysicianName = Known(0x0008, 0x0090, "PN", "Referring Physician's Name");
        public static readonly DicomTag StudyDescription = Known(0x0008, 0x1030, "LO", "Study Description");
        public static readonly DicomTag SeriesDescription = Known(0x0008, 0x103E, "LO", "Series Description");
        public static readonly DicomTag PerformingPhysicianName = Known(0x0008, 0x1050, "PN", "Performing Physician's Name");
        public static readonly DicomTag PatientName = Known(0x0010, 0x0010, "PN", "Patient's Name");
        public static readonly DicomTag PatientID = Known(0x0010, 0x0020, "LO", "Patient ID");
        public static readonly DicomTag PatientBirthDate = Known(0x0010, 0x0030, "DA", "Patient's Birth Date");
        public static readonly DicomTag PatientSex = Known(0x0010, 0x0040, "CS", "Patient's Sex");
        public static readonly DicomTag BodyPartExamined = Known(0x0018, 0x0015, "CS", "Body Part Examined");
        public static readonly DicomTag ProtocolName = Known(0x0018, 0x1030, "LO", "Protocol Name");
        public static readonly DicomTag StudyInstanceUID = Known(0x0020, 0x000D, "UI", "Study Instance UID");
        public static readonly DicomTag SeriesInstanceUID = Known(0x0020, 0x000E, "UI", "Series Instance UID");
        public static readonly DicomTag StudyID = Known(0x0020, 0x0010, "SH", "Study ID");
        public static readonly DicomTag SeriesNumber = Known(0x0020, 0x0011, "IS", "Series Number");
        public static readonly DicomTag InstanceNumber = Known(0x0020, 0x0013, "IS", "Instance Number");

        // Dictionary entries for other tags met in the files: their VR (implicit VR files) and name.
        static DicomTag()
        {
            Known(0x0002, 0x0001, "OB", "File Meta Information Version");
            Known(0x0002, 0x0002, "UI", "Media Storage SOP Class UID");
            Known(0x0002, 0x0003, "UI", "Media Storage SOP Instance UID");
            Known(0x0002, 0x0012, "UI", "Implementation Class UID");
            Known(0x0002, 0x0013, "SH", "Implementation Version Name");
            Known(0x0002, 0x0016, "AE", "Source Application Entity Title");
            Known(0x0004, 0x1130, "CS", "File-set ID");
            Known(0x0004, 0x1202, "UL", "Offset of the Last Directory Record of the Root Directory Entity");
            Known(0x0004, 0x1212, "US", "File-set Consistency Flag");
            Known(0x0004, 0x1410, "US", "Record In-use Flag");
            Known(0x0004, 0x1430, "CS", "Directory Record Type");
            Known(0x0004, 0x1511, "UI", "Referenced SOP Instance UID in File");
            Known(0x0004, 0x1512, "UI", "Referenced Transfer Syntax UID in File");
            Known(0x0008, 0x0005, "CS", "Specific Character Set");
            Known(0x0008, 0x0008, "CS", "Image Type");
            Known(0x0008, 0x0016, "UI", "SOP Class UID");
            Known(0x0008, 0x0018, "UI", "SOP Instance UID");
            Known(0x0008, 0x0023, "DA", "Content Date");
            Known(0x0008, 0x0033, "TM", "Content Time");
            Known(0x0008, 0x0070, "LO", "Manufacturer");
            Known(0x0008, 0x0080, "LO", "Institution Name");
            Known(0x0008, 0x1010, "SH", "Station Name");
            Known(0x0008, 0x1090, "LO", "Manufacturer's Model Name");
            Known(0x0008, 0x1140, "SQ", "Referenced Image Sequence");
            Known(0x0008, 0x1150, "UI", "Referenced SOP Class UID");
            Known(0x0008, 0x1155, "UI", "Referenced SOP Instance UID");
            Known(0x0010, 0x1000, "LO", "Other Patient IDs");
            Known(0x0010, 0x1010, "AS", "Patient's Age");
            Known(0x0010, 0x1020, "DS", "Patient's Size");
            Known(0x0010, 0x1030, "DS", "Patient's Weight");
            Known(0x0020, 0x0012, "IS", "Acquisition Number");
            Known(0x0028, 0x0002, "US", "Samples per Pixel");
            Known(0x0028, 0x0004, "CS", "Photometric Interpretation");
            Known(0x0028, 0x0008, "IS", "Number of Frames");
            Known(0x0028, 0x0010, "US", "Rows");
            Known(0x0028, 0x0011, "US", "Columns");
            Known(0x0028, 0x0030, "DS", "Pixel Spacing");
            Known(0x0028, 0x0100, "US", "Bits Allocated");
            Known(0x0028, 0x0101, "US", "Bits Stored");
            Known(0x0028, 0x0102, "US", "High Bit");
            Known(0x0028, 0x0103, "US", "Pixel Representation");
            Known(0x7FE0, 0x0010, "OW", "Pixel Data");
        }

        public ushort Group { get; private set; }

        public ushort Element { get; private set; }

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        private static DicomTag Known(ushort group, ushort element, string vr, string name)
        {
            DicomTag tag = new DicomTag(group, element);
            dictionary[tag.Key] = new DicomDictionaryEntry(name, DicomVR.Parse(vr));
            return tag;
        }

        internal uint Key
        {
            get { return ((uint)Group << 16) | Element; }
        }

        internal bool IsPrivate
        {
            get { return (Group & 1) == 1; }
        }

        /// <summary>
        /// Name and VR of the tag; group lengths, private and unlisted tags get a general entry
        /// with VR UN (UL for a group length).
        /// </summary>
        public DicomDictionaryEntry DictionaryEntry
        {
            get
            {
                DicomDictionaryEntry entry;
                // Only the tags registered through Known are found here. Any other standard tag
                // falls through to the general entries below, for example Study Time if it were
                // not listed would read as Unknown with VR UN. In an implicit VR file such a tag
                // is then read as UN. The toolkit's full data dictionary names every standard tag,
                // so the same file can read differently there.
                if (dictionary.TryGetValue(Key, out entry))
                    return entry;
                if (Element == 0)
                    return new DicomDictionaryEntry("Group Length", DicomVR.UL);
                return new DicomDictionaryEntry(IsPrivate ? "Private Tag" : "Unknown", DicomVR.UN);
            }
        }

        /// <summary>
        /// Reads "(GGGG,EEEE)", "GGGG,EEEE" or "GGGGEEEE" (hexadecimal).
        /// </summary>
        public static DicomTag Parse(string s)
        {
            string hex = s.Trim().Trim('(', ')').Replace(",", "");
            if (hex.Length != 8)
                throw new FormatException("Not a DICOM tag: " + s);
            return new DicomTag(ushort.Parse(hex.Substring(0, 4), NumberStyles.HexNumber), ushort.Parse(hex.Substring(4, 4), NumberStyles.HexNumber));
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", Group, Element);
        }

        public override bool Equals(object obj)
        {
            DicomTag other = obj as DicomTag;
            return (object)other != null && other.Key == Key;
        }

        public override int GetHashCode()
        {
            return (int)Key;
        }

        public int CompareTo(DicomTag other)
        {
            return Key.CompareTo(other.Key);
        }

        public static bool operator ==(DicomTag a, DicomTag b)
        {
            if ((object)a == null || (object)b == null)
                return (object)a == (object)b;
            return a.Key == b.Key;
        }

        public static bool operator !=(DicomTag a, DicomTag b)
        {
            return !(a == b);
        }
    }

    public sealed class DicomDictionaryEntry
    {
        public string Name { get; private set; }

        public DicomVR ValueRepresentation { get; private set; }

        public DicomDictionaryEntry(string name, DicomVR vr)
        {
            Name = name;
            ValueRepresentation = vr;
        }
    }
}
