// Stand-in for the control library's appointment settings (AppointmentSettings): which ways of adding and changing appointments a schedule allows.
namespace Infragistics.Controls.Schedules
{
    public class AppointmentSettings
    {
        public AppointmentSettings()
        {
            AllowEdit = true;
            IsAddViaDoubleClickEnabled = true;
        }

        public bool AllowEdit { get; set; }

        public AllowActivityDragging AllowDragging { get; set; }

        public AllowActivityResizing AllowResizing { get; set; }

        public bool IsAddViaClickToAddEnabled { get; set; }

        public bool IsAddViaDoubleClickEnabled { get; set; }

        public bool IsAddViaTypingEnabled { get; set; }
    }
}
