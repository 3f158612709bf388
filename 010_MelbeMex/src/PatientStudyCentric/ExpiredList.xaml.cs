/*
 * Shows a draggable window whose grid is filled, on load, from an ExpiredListModel built with the
 * shared Hhandle. When the useHours general setting is off, the closeToDeadline column is
 * relabelled "Minutes Over".
 */
using MelbeMex.AppClass;
using SyroTec;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for ExpiredList.xaml
    /// </summary>
    public partial class ExpiredList : Window
    {
        public ExpiredList()
        {
            InitializeComponent();
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }
        private void ExpiredList_Loaded(object sender, RoutedEventArgs e)
        {
            this.xamDataGrid_Expired.DataSource = new ExpiredListModel(SyroTec.Settings.settings.Hhandle);
            // Only the header text changes here. The first field layout must contain a field keyed
            // closeToDeadline, or this lookup fails whenever useHours is false.
            if (!PCLayoutINI.GeneralSetting.Instance.useHours)
                this.xamDataGrid_Expired.FieldLayouts[0].Fields["closeToDeadline"].Label = "Minutes Over";
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void btnexit_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
