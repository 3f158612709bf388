namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Bits of the account access mask (settings.Account_Access) that the study screens test.
    /// </summary>
    public static class AllAccessRights
    {
        public enum StudyRecordRights : uint
        {
            listview = 0x00000001,
            manage_studies = 0x00000002,
            reading_list = 0x00000004,
            delete_study = 0x00000008
        }

        public enum AssignRights : uint
        {
            assign_physicians = 0x00000100,
            assign_primary = 0x00000200,
            assign_secondary = 0x00000400
        }
    }
}
