/*
 * Collects batch-processing choices through a BatchProcessModel that is bound as the DataContext,
 * then exposes them through read-only properties. On load the model gets two callbacks:
 * RequestClose closes the window, and RequestProcess runs btnProcess_Click, which validates the
 * choices and copies the model's values into the private fields. bProcess stays false unless that
 * copy happens, so after the window closes it separates a confirmed batch from a cancel. The
 * Closed handler detaches both callbacks.
 */
using MelbeMex.AppClass;
using SyroTec.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmBatchProcess.xaml
    /// </summary>
    public partial class frmBatchProcess : Window
    {
        #region Private Members
        /// <summary>
        /// Set to true only once validation passes; until then the other fields keep their empty or
        /// false defaults.
        /// </summary>
        public bool bProcess;
        private string m_username = "";
        private string m_status = "";
        private bool m_bRemark = false;
        private bool m_bPhysican = false;
        private string m_physician = "";
        private BatchProcessModel batchProcMod;
        #endregion

        #region Public Proerties
        public string username { get { return m_username; } }
        public string status { get { return m_status; } }
        public bool bRemark { get { return m_bRemark; } }
        public bool bPhysican { get { return m_bPhysican; } }
        public string physician { get { return m_physician; } }
        #endregion

        #region Constructor
        public frmBatchProcess()
        {
            InitializeComponent();
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
            this.Loaded += frmBatchProcess_Load;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Any exception from the base handler or DragMove is swallowed, so a failed drag never
        /// reaches the caller.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }
            catch { }
        }
        private void frmBatchProcess_Load(object sender, RoutedEventArgs e)
        {
            batchProcMod = new BatchProcessModel();
            batchProcMod.RequestClose = new Action(this.Close);
            batchProcMod.RequestProcess = new Action(this.btnProcess_Click);
            this.DataContext = batchProcMod;
        }

        private void btnProcess_Click()
        {
            // SelectedIndex is -1 when nothing is chosen. With PlaceUserNameRemark on, that shows
            // message 112 and returns with the window open and bProcess still false.
            if (PCLayoutINI.GeneralSetting.Instance.PlaceUserNameRemark
                    && comboPhysician.SelectedIndex <0)
            {
                lblerror.Visibility = Visibility.Visible;
                lblerror.Content = SyroTec.Common.Functions.GetString(112);
                return;
            }
            bProcess = true;
            m_username = batchProcMod.userText;
            m_status = batchProcMod.Status;
            m_bRemark = batchProcMod.remarkChecked;
            m_bPhysican = batchProcMod.ReadingMDChecked;
            m_physician = batchProcMod.Physician;
            this.Close();
        }

        private void comboPhysician_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lblerror.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clearing the callbacks leaves the model holding no delegates bound to this closed
        /// window.
        /// </summary>
        private void frmBatchProcess_Closed(object sender, EventArgs e)
        {
            this.Loaded -= frmBatchProcess_Load;
            batchProcMod.RequestClose = null;
            batchProcMod.RequestProcess = null;
        }
        #endregion

        private void btnexit_Click(object sender , RoutedEventArgs e) => this.Close();
    }
}
