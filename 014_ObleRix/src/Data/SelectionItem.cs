namespace ObleRix.Data
{
    /// <summary>
    /// One item of a macro list; menuString is the text the grid edits.
    /// </summary>
    public class SelectionItem
    {
        public SelectionItem(object item)
        {
            if (item != null)
                menuString = item.ToString();
        }

        public string menuString { get; set; }
    }
}
