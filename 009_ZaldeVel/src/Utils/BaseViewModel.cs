namespace ZaldeVel.Utils
{
    /// <summary>
    /// Base of the grid row classes (PatientData, StudyData, SeriesData).
    /// </summary>
    public class BaseViewModel
    {
    }
}
