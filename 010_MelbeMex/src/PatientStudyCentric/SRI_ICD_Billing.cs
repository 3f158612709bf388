using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelbeMex.OrderCentric;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The billing diagnosis codes of a structured report.
    /// </summary>
    public static class SRI_ICD_Billing
    {
        /// <summary>
        /// Adds one checked code per report ICD item; an item is "code^description" (the
        /// description may be missing).
        /// </summary>
        public static void ParseICDs(List<string> icds, ObservableCollection<ICD9> icdList)
        {
            if (icds == null)
                return;
            foreach (string item in icds)
            {
                string[] parts = item.Split('^');
                icdList.Add(new ICD9(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : string.Empty, true));
            }
        }
    }
}
