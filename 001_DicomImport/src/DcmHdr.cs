/*
 * Groups DICOM files into a four-level Patient, Study, Series and Image tree of DcmHdr nodes for
 * display. GetDcmHdrs feeds each file to InsertNode, which walks down the levels, reusing any
 * sibling node whose display text matches and creating the rest, so the text at each level acts as
 * its key. Only image nodes hold the file reference. The two static helpers walk an existing tree,
 * one to clear edited values and one to swap in a new file object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dicom;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DicomImport
{
    public class DcmHdr
    {
        /// <summary>
        /// Display text such as "Patient: " plus the ID; InsertNode matches siblings on this exact
        /// string, so two files share a node only when their text is equal.
        /// </summary>
        public String nodeText { get; set; }
        public DicomFile dcmFile { get; set; }

        /// <summary>
        /// Child nodes of the next level down; image nodes get none.
        /// </summary>
        public List<DcmHdr> nodes { get; set; }

        /// <summary>
        /// Tags shown for this node, limited by level: patient, study and series nodes get only
        /// their own tags, while image nodes get all of them.
        /// </summary>
        public List<DcmItem> dcmItems { get; set; }
        public DcmHdr()
        {
            nodes = new List<DcmHdr>();
        }

        public static List<DcmHdr> GetDcmHdrs(List<Dicom.DicomFile> files)
        {
            List<DcmHdr> hdrs = new List<DcmHdr>();
            foreach (DicomFile file in files)
            {
                InsertNode(file, hdrs);
            }

            return hdrs;
        }
        public static void InsertNode(DicomFile dcmFile, List<DcmHdr> items)
        {
            DicomDataset dcmDataset = dcmFile.Dataset;
            string nodeTextStr = "Patient: " + dcmDataset.Get<string>(DicomTag.PatientID, 0).TrimEnd('\0');
            // A new patient node is added to items only at the end, after its study, series and
            // image children are built.
            DcmHdr aHdr = items.Find(dh => dh.nodeText == nodeTextStr);
            bool newPat = false;
            if (aHdr == null)
            {
                aHdr = new DcmHdr();
                aHdr.nodeText = nodeTextStr;
                aHdr.dcmItems = DcmItem.GetDcmItems(dcmDataset, DcmItem.DisplayType.PatientOnly).ToList<DcmItem>();
                newPat = true;
            }
            // Study text joins the Study Instance UID with the modality, so one study seen with
            // two modalities gives two study nodes.
            nodeTextStr = "Study: " + dcmDataset.Get<string>(DicomTag.StudyInstanceUID, 0).TrimEnd('\0') +" ("+ dcmDataset.Get<string>(DicomTag.Modality, 0).TrimEnd('\0') +")";
            DcmHdr aHdrStudy = aHdr.nodes.Find(dh => dh.nodeText == nodeTextStr);
            if (aHdrStudy == null)
            {
                aHdrStudy = new DcmHdr();
                aHdrStudy.nodeText = nodeTextStr;
                aHdrStudy.dcmItems = DcmItem.GetDcmItems(dcmDataset, DcmItem.DisplayType.StudyOnly).ToList<DcmItem>();
                aHdr.nodes.Add(aHdrStudy);
            }
            nodeTextStr = "Series: " + dcmDataset.Get<string>(DicomTag.SeriesInstanceUID, 0).TrimEnd('\0');
            DcmHdr aHdrSeries = aHdrStudy.nodes.Find(dh => dh.nodeText == nodeTextStr);
            if (aHdrSeries == null)
            {
                aHdrSeries = new DcmHdr();
                aHdrSeries.nodeText = nodeTextStr;
                aHdrSeries.dcmItems = DcmItem.GetDcmItems(dcmDataset, DcmItem.DisplayType.SeriesOnly).ToList<DcmItem>();
                aHdrStudy.nodes.Add(aHdrSeries);
            }
            // A missing InstanceNumber gives null here, and TryParse then leaves instance at 0, as
            // it also does for text that is not a whole number.
            string instanceStr = dcmDataset.GetDicomItem<DicomElement>(DicomTag.InstanceNumber)?.Get<string>(-1);
            int instance = 0;
            Int32.TryParse(instanceStr, out instance);
            // Pads the number to width 4, e.g. 7 becomes "Image:    7"; images with the same
            // number in one series find the same node, and the later file is not added.
            nodeTextStr = string.Format("Image: {0,4}",instance);
            DcmHdr aHdrImage = aHdrSeries.nodes.Find(dh => dh.nodeText == nodeTextStr);
            if (aHdrImage == null)
            {
                aHdrImage = new DcmHdr();
                aHdrImage.nodeText = nodeTextStr;
                aHdrImage.dcmFile = dcmFile;
                aHdrImage.dcmItems = DcmItem.GetDcmItems(dcmDataset, DcmItem.DisplayType.All).ToList<DcmItem>();
                aHdrSeries.nodes.Add(aHdrImage);
            }
            if (newPat == true)
                items.Add(aHdr);
        }

        public static void ResetOldValue(DicomFile sourceFile, List<DcmHdr> hdrs)
        {
            foreach (DcmHdr thdr in hdrs)
            {
                // Items are cleared only on nodes that reference sourceFile, and the search goes
                // below a node only when that node matched.
                if(thdr.dcmFile != null && sourceFile == thdr.dcmFile)
                {
                    foreach(DcmItem dcmItem in thdr.dcmItems)
                    {
                        dcmItem.oldVal = null;
                    }
                    if (thdr.nodes != null)
                        ResetOldValue(sourceFile, thdr.nodes);
                }
            }
            return;
        }

        public static void ReplaceDcmFileRef(DicomFile oldFile, DicomFile newFile, List<DcmHdr> hdrs)
        {
            foreach (DcmHdr thdr in hdrs)
            {
                if (thdr.dcmFile != null && oldFile == thdr.dcmFile)
                {
                    thdr.dcmFile = newFile;
                }
                // Recurses into every node's children, whether or not the node itself matched.
                ReplaceDcmFileRef(oldFile, newFile, thdr.nodes);
            }
            return;
        }
    }
}
