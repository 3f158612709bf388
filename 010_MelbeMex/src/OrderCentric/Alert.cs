namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A row of the predefined lists of the order forms: a predefined patient alert.
    /// </summary>
    public class Alert
    {
        public string Patient_Alert { get; set; }
    }
}
