namespace SyroTec.Utils
{
    /// <summary>
    /// The remover for mixed OB reports, whose biometry and measurement tables the RTF providers
    /// leave as the remover returns them.
    /// </summary>
    public class SRI_MixedOBTableColumnRemover : SRI_TableColumnRemover
    {
        public SRI_MixedOBTableColumnRemover() : base(false, -1)
        {
        }
    }
}
