/*
 * Declares the settings window's tab identifiers and a field holding the chosen tab. The values
 * run from Default at 0 through DICOMRetrieve at 8.
 */
using System.Windows;
using System.Windows.Controls;
using MelbeMex.User_Control;
using MelbeMex.AppClass;
using SyroTec.Common;
using System.Resources;
using SyroTec;
using Infragistics.Windows.DataPresenter;
using MelbeMex.PatientStudyCentric;


namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>
    public partial class frmSettings : Window
    {
        private pressTab _pressTab;
        public enum pressTab
        {
            Default = 0,
            General = 1,
            Appearance = 2,
            StudyWorklist = 3,
            RelevantStudies = 4,
            Reporting = 5,
            FollowUp = 6,
            Export = 7,
            DICOMRetrieve = 8
        }
    }
}
