using System;
using System.Collections.Generic;
using System.Linq;
using Dicom;

namespace DicomImport
{
    /// <summary>
    /// One row of the header grid: tag, description, VR and value of an element; a sequence row
    /// holds the rows of its items in seq.
    /// </summary>
    public class DcmItem
    {
        public string tag { get; set; }
        public string desc { get; set; }
        public string vr { get; set; }
        public string val { get; set; }

        // The value before the first unsaved edit; null when the row is unchanged.
        public string oldVal { get; set; }

        public List<DcmItem> seq { get; set; }

        public enum DisplayType
        {
            PatientOnly,
            StudyOnly,
            SeriesOnly,
            All
        }

        // Binary values longer than this (pixel data, overlays) are shown without their value.
        private const int MaxBinaryLength = 64;

        private static readonly DicomTag[] studyTags =
        {
            DicomTag.StudyInstanceUID, DicomTag.StudyDate, DicomTag.StudyTime, DicomTag.AccessionNumber,
            DicomTag.ReferringPhysicianName, DicomTag.StudyID, DicomTag.StudyDescription
        };

        private static readonly DicomTag[] seriesTags =
        {
            DicomTag.Modality, DicomTag.SeriesInstanceUID, DicomTag.SeriesNumber, DicomTag.SeriesDate,
            DicomTag.SeriesTime, DicomTag.SeriesDescription, DicomTag.PerformingPhysicianName,
            DicomTag.BodyPartExamined, DicomTag.ProtocolName
        };

        /// <summary>
        /// Rows of one level of the tree: the patient module (group 0010), the study or the series
        /// tags, or every element for an image. Sequence rows get the rows of all their items.
        /// </summary>
        public static IEnumerable<DcmItem> GetDcmItems(DicomDataset ds, DisplayType type)
        {
            foreach (DicomItem item in ds)
            {
                if (type == DisplayType.PatientOnly && item.Tag.Group != 0x0010)
                    continue;
                if (type == DisplayType.StudyOnly && !studyTags.Contains(item.Tag))
                    continue;
                if (type == DisplayType.SeriesOnly && !seriesTags.Contains(item.Tag))
                    continue;

                DcmItem row = new DcmItem();
                row.tag = item.Tag.ToString();
                row.desc = item.Tag.DictionaryEntry.Name;
                row.vr = item.ValueRepresentation.Code;
                row.val = "";
                DicomSequence sq = item as DicomSequence;
                if (sq != null)
                {
                    row.seq = sq.Items.SelectMany(d => GetDcmItems(d, DisplayType.All)).ToList();
                }
                else
                {
                    DicomElement element = (DicomElement)item;
                    if (!(IsBinary(element.ValueRepresentation) && element.Buffer.Length > MaxBinaryLength))
                        row.val = element.Get<string>(-1);
                }
                yield return row;
            }
        }

        /// <summary>
        /// Writes value to tag. sqPath is the chain MainWindow.FindObject builds: for an element
        /// inside a sequence, the sequence row with the next level in seq[0], down to the edited
        /// row; each level goes into the first item of the sequence that holds the next tag.
        /// </summary>
        public static void UpdateDcmItem<T>(DicomDataset ds, DicomTag tag, T value, DicomVR vr, DcmItem sqPath)
        {
            DicomDataset target = ds;
            DcmItem level = sqPath;
            while (level != null && level.vr == "SQ" && level.seq != null && level.seq.Count > 0)
            {
                DicomSequence sq = target.Get<DicomSequence>(DicomTag.Parse(level.tag), 0);
                if (sq == null)
                    return;
                DcmItem next = level.seq[0];
                DicomTag nextTag = DicomTag.Parse(next.tag);
                target = sq.Items.FirstOrDefault(d => d.Contains(nextTag));
                if (target == null)
                    return;
                level = next;
            }
            target.AddOrUpdate<T>(vr, tag, value);
        }

        private static bool IsBinary(DicomVR vr)
        {
            return vr == DicomVR.OB || vr == DicomVR.OW || vr == DicomVR.OF || vr == DicomVR.OD || vr == DicomVR.OL || vr == DicomVR.UN;
        }
    }
}
