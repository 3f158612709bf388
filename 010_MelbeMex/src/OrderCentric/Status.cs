namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// An order status: the ID stored in the order and the text shown for it.
    /// </summary>
    public class Status
    {
        public string ID { get; set; }

        public string Desc { get; set; }

        public Status(string id, string desc)
        {
            ID = id;
            Desc = desc;
        }
    }
}
