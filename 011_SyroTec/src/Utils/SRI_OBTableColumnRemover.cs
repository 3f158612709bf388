namespace SyroTec.Utils
{
    /// <summary>
    /// The remover for OB reports: the biometry and priors tables keep their borders and the
    /// report's font size.
    /// </summary>
    public class SRI_OBTableColumnRemover : SRI_TableColumnRemover
    {
        public SRI_OBTableColumnRemover() : base(false, -1)
        {
        }
    }
}
