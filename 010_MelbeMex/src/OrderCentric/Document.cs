namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A document attached to a new order's patient or study: the file and the text shown.
    /// </summary>
    public class Document
    {
        public string Description { get; set; }

        public string FilePath { get; set; }
    }
}
