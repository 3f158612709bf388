namespace SyroTec.Utils
{
    /// <summary>
    /// The remover of the extended RTF provider: OB reports keep the borders of their tables.
    /// </summary>
    public class SRI_ExtendedTableColumnRemover : SRI_TableColumnRemover
    {
        public SRI_ExtendedTableColumnRemover(bool borderless, bool isOB, int fontsize) : base(borderless && !isOB, fontsize)
        {
        }
    }
}
