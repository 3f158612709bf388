namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A row of the predefined lists of the order forms: a predefined indicating diagnosis.
    /// </summary>
    public class Diagnosis
    {
        public string Indicating_Diagnosis { get; set; }
    }
}
