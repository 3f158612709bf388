/*
 * Sets IsExpanded on each record in a data presenter collection, recursing into children while the
 * level is at most 2, so the depth reached depends on the starting level.
 */
using Infragistics.Windows.DataPresenter;

namespace ObleRix
{
    public class SRIfuncs
    {
        public static void AutoExpandAllChildRows(ViewableRecordCollection vc, bool expand, int ilevel)
        {
            foreach (Record rec in vc)
            {
                rec.IsExpanded = expand;
                if (rec.HasChildren && ilevel <= 2)
                {
                    AutoExpandAllChildRows(rec.ViewableChildRecords, expand, ilevel + 1);
                }
            }
        }
    }
}
