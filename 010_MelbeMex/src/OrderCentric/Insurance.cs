/*
 * Plain record of one insurer: its eight text fields start empty, and Copy overwrites them all
 * from another record.
 */
namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// An insurer of the insurance table. InsuranceKey is empty until the record is stored.
    /// </summary>
    public class Insurance
    {
        public string InsuranceKey { get; set; }

        public string Insurer { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Phone { get; set; }

        public string Authorization { get; set; }

        /// <summary>
        /// Each field starts as "", so a new record has no null field until a caller assigns one.
        /// </summary>
        public Insurance()
        {
            InsuranceKey = string.Empty;
            Insurer = string.Empty;
            Address = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Zip = string.Empty;
            Phone = string.Empty;
            Authorization = string.Empty;
        }

        /// <summary>
        /// Overwrites this object in place rather than making a new one, so every holder of it sees
        /// the copied values; a null source throws NullReferenceException.
        /// </summary>
        public void Copy(Insurance source)
        {
            InsuranceKey = source.InsuranceKey;
            Insurer = source.Insurer;
            Address = source.Address;
            City = source.City;
            State = source.State;
            Zip = source.Zip;
            Phone = source.Phone;
            Authorization = source.Authorization;
        }
    }
}
