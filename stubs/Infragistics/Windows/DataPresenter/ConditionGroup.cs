// Stand-in for the control library's group of filter conditions (ConditionGroup): a value passes when it meets every condition.
using System.Collections.ObjectModel;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class ConditionGroup : Collection<ICondition>
    {
        internal bool IsMatch(object value)
        {
            foreach (ICondition condition in this)
            {
                if (!condition.IsMatch(value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
