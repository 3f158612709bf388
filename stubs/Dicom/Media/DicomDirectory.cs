// Stand-in for the DICOM toolkit's DICOMDIR reader (namespace Dicom.Media), written from 012's
// ProcessDicomDir: Open reads the DICOMDIR as a Part-10 file and links its directory records by their
// byte offsets (first root record, next record, lower-level entity) into the record collections.
using System.Collections.Generic;

namespace Dicom.Media
{
    public class DicomDirectory : DicomFile
    {
        public List<DicomDirectoryRecord> RootDirectoryRecordCollection { get; private set; }

        public static new DicomDirectory Open(string fileName)
        {
            DicomDirectory dir = new DicomDirectory();
            dir.Read(fileName);
            Dictionary<long, DicomDataset> byOffset = new Dictionary<long, DicomDataset>();
            DicomSequence seq = dir.Dataset.Get<DicomSequence>(DicomTag.DirectoryRecordSequence, 0);
            if (seq != null)
            {
                foreach (DicomDataset item in seq.Items)
                    byOffset[item.StreamPosition] = item;
            }
            dir.RootDirectoryRecordCollection = Chain(byOffset, dir.Dataset.Get<long>(DicomTag.OffsetOfTheFirstDirectoryRecordOfTheRootDirectoryEntity, 0L), new HashSet<long>());
            return dir;
        }

        private static List<DicomDirectoryRecord> Chain(Dictionary<long, DicomDataset> byOffset, long offset, HashSet<long> seen)
        {
            List<DicomDirectoryRecord> records = new List<DicomDirectoryRecord>();
            DicomDataset item;
            while (offset != 0 && seen.Add(offset) && byOffset.TryGetValue(offset, out item))
            {
                DicomDirectoryRecord record = new DicomDirectoryRecord(item);
                records.Add(record);
                record.LowerLevelDirectoryRecordCollection = Chain(byOffset, item.Get<long>(DicomTag.OffsetOfReferencedLowerLevelDirectoryEntity, 0L), seen);
                offset = item.Get<long>(DicomTag.OffsetOfTheNextDirectoryRecord, 0L);
            }
            return records;
        }
    }

    public class DicomDirectoryRecord : DicomDataset
    {
        public List<DicomDirectoryRecord> LowerLevelDirectoryRecordCollection { get; internal set; }

        public DicomDirectoryRecord(DicomDataset item) : base(item)
        {
        }
    }
}
