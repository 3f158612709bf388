/*
 * Writes a single column of one order row in the Orders table of prdatabase. The row is picked by
 * order number, accession and owner together. Both public methods build a one-column update and
 * pass it to UpdateOrder, which runs it and returns whether it succeeded. When a dispatcher is
 * given, a failure is also shown in a dialog on that dispatcher's thread.
 */
using System;
using System.Windows.Threading;
using SyroTec.Common;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Updates of one order (Orders row of that order number, accession and owner) made when a
    /// study is linked to it or deleted; a failed update is shown on the dispatcher's thread.
    /// </summary>
    public static class OrderOp
    {
        public static bool UpdateOrderUID(string orderNumber, string accession, string uid, string owner, Dispatcher dispatcher)
        {
            return UpdateOrder(new string[] { "StudyInstanceUID" }, new string[] { SQL.SqlValue(uid) }, orderNumber, accession, owner, dispatcher);
        }

        public static bool UpdateOrderStatus(string orderNumber, string accession, string status, string owner, Dispatcher dispatcher)
        {
            int statusId;
            // A status that is not an integer returns false before any update is sent, and no
            // dialog is shown; for example "4" is written as 4, while "open" does nothing.
            if (!int.TryParse(status, out statusId))
                return false;
            return UpdateOrder(new string[] { "StatusID" }, new string[] { statusId.ToString() }, orderNumber, accession, owner, dispatcher);
        }

        private static bool UpdateOrder(string[] cols, string[] vals, string orderNumber, string accession, string owner, Dispatcher dispatcher)
        {
            string err;
            bool ok = SQL.Update_Stmt("Orders", "prdatabase", cols, vals, new string[] { "OrderNumber", "AccessionNumber", "Owner" },
                new string[] { SQL.SqlValue(orderNumber), SQL.SqlValue(accession), SQL.SqlValue(owner) }, out err);
            // Dispatcher.Invoke is synchronous, so the caller waits until the error dialog is
            // closed; with a null dispatcher a failure is only reported by the false return.
            if (!ok && dispatcher != null)
            {
                dispatcher.Invoke(new MethodInvoker(() =>
                {
                    frmDialog dialog = new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Orders") + err, "", false, false, false, "OK", "", "");
                    dialog.ShowDialog();
                }), null);
            }
            return ok;
        }
    }
}
