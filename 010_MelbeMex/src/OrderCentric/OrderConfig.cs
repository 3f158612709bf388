using System.Collections.Generic;
using SyroTec.Common;
using SyroTec.Settings;
using MelbeMex.AppClass;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Order settings of the session: the owners (locations) the user may order for, and the
    /// status ("Pending", ...) given to the study created when an order's images are ready (the
    /// settings' default study status of orders; empty gives the study no status).
    /// </summary>
    public class OrderConfig
    {
        public List<string> OwnerList = new List<string>();

        public string DefStudyStatus = string.Empty;

        public OrderConfig()
        {
            OwnerList = (settings.OWNER ?? "").ConvertStringWithPipeToList('|');
            DefStudyStatus = PCLayoutINI.GeneralSetting.Instance.DefaultStatus_Order ?? string.Empty;
        }
    }
}
