using System;
using System.Collections.Generic;
using System.Windows.Input;

using SyroTec.Common;
using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The choices of the batch process dialog: the status to set, optionally a reading
    /// physician, and a remark with the user's name.
    /// </summary>
    public class BatchProcessModel
    {
        public Action RequestClose;

        public Action RequestProcess;

        public string userText { get; set; }

        public string Status { get; set; }

        public bool remarkChecked { get; set; }

        public bool ReadingMDChecked { get; set; }

        public string Physician { get; set; }

        /// <summary>
        /// The study statuses offered.
        /// </summary>
        public List<string> StatusList { get; private set; }

        /// <summary>
        /// The reading physicians of the user's owner.
        /// </summary>
        public List<string> PhysicianList { get; private set; }

        public ICommand ProcessCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public BatchProcessModel()
        {
            userText = SyroTec.Settings.settings.UserName;
            StatusList = new List<string>(StatusDescription.Instance.statusText_Study.Keys);
            PhysicianList = AcctMgrView.GetReadingMD(SyroTec.Settings.settings.OWNER.Split('|')[0]);
            ProcessCommand = new RelayCommand(o => RequestProcess?.Invoke());
            CancelCommand = new RelayCommand(o => RequestClose?.Invoke());
        }
    }
}
