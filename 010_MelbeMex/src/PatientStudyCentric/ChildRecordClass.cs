namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The study row last expanded in the study list and the number of object rows listed for it.
    /// </summary>
    internal class ChildRecordClass
    {
        public string StudyKey;

        public int ChildRows;

        public ChildRecordClass(string studyKey, int childRows)
        {
            StudyKey = studyKey;
            ChildRows = childRows;
        }
    }
}
