/*
 * Loads the make-media options from PCLayout.ini into public fields when constructed, lets the
 * dialog change those fields, and writes every one back with Save. Six flags and three folder
 * paths share one section, and each key is read and written under the same name.
 */
using MelbeMex.AppClass;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The make media options of the user, kept in the "Make Media" section of PCLayout.ini: the
    /// export mode, the output folder of each mode, the folder whose files go on every PICOM disc,
    /// and the lossless choices. Read when created; Save writes them all back.
    /// </summary>
    public class CreateCD
    {
        /// <summary>
        /// The constructor and Save use this one section, so a key renamed in only one of them
        /// would stop reading back what was saved.
        /// </summary>
        private const string Section = "Make Media";

        public bool bDicomExport;
        public bool bCTLossLessDICOM;
        public bool bMGLossLessDICOM;
        public bool bMRLossLessDICOM;
        public bool bCRDXRFLossLessDICOM;
        public bool bDicomImageWithPICOMCD;
        public string mediaPicomFolder;
        public string mediaDicomFolder;
        public string mediaPicomCDFolder;

        public CreateCD()
        {
            // The file path is fetched on each call, so the constructor and Save use whichever
            // file PCLayoutINI.INIFile names at that moment.
            string ini = PCLayoutINI.INIFile;
            bDicomExport = PCLayoutINI.ReadBool(Section, "DicomExport", ini, false);
            bCTLossLessDICOM = PCLayoutINI.ReadBool(Section, "CTLossLessDICOM", ini, false);
            bMGLossLessDICOM = PCLayoutINI.ReadBool(Section, "MGLossLessDICOM", ini, false);
            bMRLossLessDICOM = PCLayoutINI.ReadBool(Section, "MRLossLessDICOM", ini, false);
            bCRDXRFLossLessDICOM = PCLayoutINI.ReadBool(Section, "CRDXRFLossLessDICOM", ini, false);
            bDicomImageWithPICOMCD = PCLayoutINI.ReadBool(Section, "DicomImageWithPICOMCD", ini, false);
            // The folder strings take ReadString's result as it is, with no fallback given, unlike
            // the flags.
            mediaPicomFolder = ReadWriteINIfile.ReadString(Section, "PicomFolder", ini);
            mediaDicomFolder = ReadWriteINIfile.ReadString(Section, "DicomFolder", ini);
            mediaPicomCDFolder = ReadWriteINIfile.ReadString(Section, "PicomCDFolder", ini);
        }

        public void Save()
        {
            string ini = PCLayoutINI.INIFile;
            // Flags are stored as "1" or "0", and Save writes every key each time, changed or not.
            ReadWriteINIfile.SaveSectionValue(Section, "DicomExport", bDicomExport ? "1" : "0", ini);
            ReadWriteINIfile.SaveSectionValue(Section, "CTLossLessDICOM", bCTLossLessDICOM ? "1" : "0", ini);
            ReadWriteINIfile.SaveSectionValue(Section, "MGLossLessDICOM", bMGLossLessDICOM ? "1" : "0", ini);
            ReadWriteINIfile.SaveSectionValue(Section, "MRLossLessDICOM", bMRLossLessDICOM ? "1" : "0", ini);
            ReadWriteINIfile.SaveSectionValue(Section, "CRDXRFLossLessDICOM", bCRDXRFLossLessDICOM ? "1" : "0", ini);
            ReadWriteINIfile.SaveSectionValue(Section, "DicomImageWithPICOMCD", bDicomImageWithPICOMCD ? "1" : "0", ini);
            // A null folder is written as an empty string, so the key is always written.
            ReadWriteINIfile.SaveSectionValue(Section, "PicomFolder", mediaPicomFolder ?? string.Empty, ini);
            ReadWriteINIfile.SaveSectionValue(Section, "DicomFolder", mediaDicomFolder ?? string.Empty, ini);
            ReadWriteINIfile.SaveSectionValue(Section, "PicomCDFolder", mediaPicomCDFolder ?? string.Empty, ini);
        }
    }
}
