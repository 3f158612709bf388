namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A row of the predefined lists of the order forms: a predefined patient note.
    /// </summary>
    public class Note
    {
        public string Patient_Note { get; set; }
    }
}
