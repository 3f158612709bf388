namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A row of the procedure table: exam code, description, duration and modality.
    /// </summary>
    public class Procedure
    {
        public string ProcedureCode { get; set; }

        public string ProcedureDesc { get; set; }

        public string DurationMins { get; set; }

        public string Modality { get; set; }
    }
}
