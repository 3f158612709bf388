// Stand-in for the control library's group of filter conditions (ConditionGroup): the conditions of one record filter.
using System.Collections.ObjectModel;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class ConditionGroup : Collection<ICondition>
    {
    }
}
