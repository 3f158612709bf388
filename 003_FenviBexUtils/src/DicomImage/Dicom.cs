using System;
using System.Collections.Generic;
using Dicom;

namespace DicomImage
{
    // Tells DICOM Part-10 files from other files, and lists a file's header, for 009 and 012.
    public class Dicom
    {
        // Binary values longer than this (pixel data, overlays) are listed without their value.
        private const int MaxBinaryLength = 64;

        public static bool isDicom(string path)
        {
            try
            {
                DicomFile.Open(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Adds one line per top-level element of the dataset, "GGGGEEEE VR//Name: value" (tag in
        // upper-case hex, multiple values joined by '\'). Nothing is added when the file is not DICOM.
        public static bool isDicom(string path, ref List<string> lines)
        {
            DicomFile file;
            try
            {
                file = DicomFile.Open(path);
            }
            catch (Exception)
            {
                return false;
            }
            foreach (DicomItem item in file.Dataset)
            {
                string value = "";
                DicomElement element = item as DicomElement;
                if (element != null && !(IsBinary(element.ValueRepresentation) && element.Buffer.Length > MaxBinaryLength))
                    value = element.Get<string>(-1);
                lines.Add(string.Format("{0:X4}{1:X4} {2}//{3}: {4}", item.Tag.Group, item.Tag.Element, item.ValueRepresentation.Code, item.Tag.DictionaryEntry.Name, value));
            }
            return true;
        }

        private static bool IsBinary(DicomVR vr)
        {
            return vr == DicomVR.OB || vr == DicomVR.OW || vr == DicomVR.OF || vr == DicomVR.OD || vr == DicomVR.OL || vr == DicomVR.UN;
        }
    }
}
