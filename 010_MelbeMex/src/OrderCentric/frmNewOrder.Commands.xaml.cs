using System.Windows;
using System.Windows.Input;

namespace MelbeMex.OrderCentric
{
    public partial class frmNewOrder : Window
    {
        /// <summary>
        /// The commands of the form's buttons, bound to their CanExecute/Executed handlers in the
        /// window's command bindings. The find/add/update/delete commands take the list as
        /// parameter (Patient, Procedure, REASON, DIAG, NOTE, ALERT, RefPhy1, RefPhy2); the
        /// weekday commands take the weekday (0 = Sunday).
        /// </summary>
        public static readonly RoutedCommand FindPatProcCmd = new RoutedCommand();
        public static readonly RoutedCommand FindReasonDiagnCmd = new RoutedCommand();
        public static readonly RoutedCommand FindRefPhyCmd = new RoutedCommand();
        public static readonly RoutedCommand FindNoteAlertCmd = new RoutedCommand();
        public static readonly RoutedCommand FindInsuranceCmd = new RoutedCommand();
        public static readonly RoutedCommand AddPatProcCmd = new RoutedCommand();
        public static readonly RoutedCommand UpdatePatProcCmd = new RoutedCommand();
        public static readonly RoutedCommand DeletePatProcCmd = new RoutedCommand();
        public static readonly RoutedCommand AddPreDefsCmd = new RoutedCommand();
        public static readonly RoutedCommand UpdatePreDefsCmd = new RoutedCommand();
        public static readonly RoutedCommand DeletePreDefsCmd = new RoutedCommand();
        public static readonly RoutedCommand ApplyForWeekdayCmd = new RoutedCommand();
        public static readonly RoutedCommand RemoveForWeekdayCmd = new RoutedCommand();
    }
}
