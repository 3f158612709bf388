/*
 * Three bindable row types, all derived from BaseViewModel, hold the patient, its studies and each
 * study's series as filled by GetData and shown in the main window's grids; dates arrive already
 * formatted as strings.
 */
using ZaldeVel.Utils;
// Clinical data for JALMETIX CD Explorer .

namespace ZaldeVel
{
    public class PatientData :  BaseViewModel
    { 
        public string MRN{get;set;}
        public string Name{get;set;}
        public string Gender{get;set;}
        public string DOB{get;set;} 
        public int NumberOfStudies { get; set; }
    }

    public class StudyData : BaseViewModel
    {
        public string Accession { get; set; }
        public string Modality { get; set; }
        public string StudyDate { get; set; }
        public string  Description { get; set; }
        public string ReferringPhysician { get; set; }
        /// <summary>
        /// Zero-based study index (section number 1 gives 0); MainWindow matches it against
        /// numerically named subfolders.
        /// </summary>
        public int Number { get; set; }
    }

    public class SeriesData : BaseViewModel
    {
        public string ImgType { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string ImgNumber { get; set; }
        public string FilePath { get; set; } 
    }
}
