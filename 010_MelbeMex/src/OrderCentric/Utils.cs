using System;
using System.Windows;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Message boxes of the order forms and the audit record of an order status change.
    /// </summary>
    public static class Utils
    {
        public static void ShowMessage(string message, MessageBoxImage icon)
        {
            MessageBox.Show(Functions.GetOwnerWindow(), message, "Orders", MessageBoxButton.OK, icon);
        }

        public static MessageBoxResult ShowYesNo(string message, MessageBoxImage icon)
        {
            return MessageBox.Show(Functions.GetOwnerWindow(), message, "Orders", MessageBoxButton.YesNo, icon);
        }

        /// <summary>
        /// Writes an audit trail record for the study of an order whose status changed: the user,
        /// owner, study UID and date, the new order status as operation code.
        /// </summary>
        public static bool UpdateAuditForOrderStatusChange(string statusID, string studyInstanceUID, DateTime schedDate, string owner)
        {
            int opCode;
            int.TryParse(statusID, out opCode);
            JalmetixQRC.Structs.AUDITTRAIL_DATA data = new JalmetixQRC.Structs.AUDITTRAIL_DATA();
            data.szlogin = settings.UserName;
            data.szOwner = owner;
            data.iOpCode = opCode;
            data.szStudyIUID = studyInstanceUID;
            data.szStudyDate = schedDate.ToString("yyyyMMdd");
            data.szRemark = "Order status " + statusID;
            data.szClientIP = string.Empty;
            if (!settings.Hhandle.ValidatePqrHandle(null))
                return false;
            return JalmetixQRC.ExternFunctions.pqr_UpdateAuditTrail(settings.Hhandle.GetHandle, ref data) >= 0;
        }
    }
}
