/*
 * Shows the rows of a caller-supplied DataView in a grid and hands the selected rows to the
 * RefreshDataInReadingPanel callback. The caller sets dv, and optionally hc, before the window
 * loads, because the Loaded handler binds the grid and builds the title only then. The Show button
 * and a grid double click take the same path, and the window stays open afterwards.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The priors of the patient of the reading panel's study: the chosen rows are shown in the
    /// panel's priors.
    /// </summary>
    public partial class frmShowPriors : Window
    {
        public bool bLaunchReadingPanel = true;

        public DataView dv;

        public StudyClass hc;

        public ulong iModality = 0;

        public Action<object, RoutedEventArgs> logoutBtnClickEvent;
        public Action<object, SelectionChangedEventArgs> ServerSelectedItemChangedEvent;
        public Action<object, RoutedEventArgs> settingsBtnClickEvent;

        /// <summary>
        /// Receives the chosen prior rows.
        /// </summary>
        public Action<DataRow[]> RefreshDataInReadingPanel;

        public frmShowPriors(string mode)
        {
            InitializeComponent();
        }

        private void frmShowPriors_Loaded(object sender, RoutedEventArgs e)
        {
            if (hc != null)
                Title = Functions.GetString("resPriors") + " " + hc.Fullname + " " + hc.MRN;
            // The grid is bound only here, so assigning dv after the window has loaded does not
            // change the grid.
            gridPriors.ItemsSource = dv;
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            // Only selected items that are DataRowView are kept, and each one is unwrapped to its
            // DataRow.
            DataRow[] rows = gridPriors.SelectedItems.OfType<DataRowView>().Select(x => x.Row).ToArray();
            if (rows.Length == 0)
                return;
            RefreshDataInReadingPanel?.Invoke(rows);
        }

        private void gridPriors_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnShow_Click(sender, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
