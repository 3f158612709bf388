using System;
using System.IO;
using System.Windows;
using FenviBex.Utils;
using SharedLibraries;
using static FenviBex.Utils.JalmetixQRC;

namespace DalsaTro
{
    /// <summary>
    /// Receives studies from DICOM senders through the native DICOM server (JalmetixDicom.dll,
    /// port 104), lists them, and on Upload hands the received studies
    /// (settings.DICOM_STORAGE_PATH) to the upload panel through PostEvent.
    /// </summary>
    public partial class DicomListener : Window
    {
        private const string ServerAE = "DALSATRO";

        public Action<string> PostEvent;

        // set when the server could not start: the window is then not shown
        public bool bCancel;

        // kept referenced for as long as the native server may call it
        private Structs.PDICOM_SERVERCALLBACK serverCallback;

        public DicomListener()
        {
            InitializeComponent();
            try
            {
                Directory.CreateDirectory(ShareTypes.settings.DICOM_STORAGE_PATH);
                serverCallback = Received;
                bCancel = ExternFunctions.pDicom_StartServer(-1, ServerAE, serverCallback) != 1;
            }
            catch (Exception)
            {
                bCancel = true;
            }
            if (bCancel)
                MessageBox.Show(SyroTec.Common.Functions.GetString("resDicomListenerErr"), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                txtStatus.Text = ServerAE + " : 104";
        }

        private bool Received(Structs.DTXINFO info)
        {
            string line = info.cPatientName + " (" + info.cPid + "), " + info.iNumImages + " image(s) from " + info.cRemoteAE + " " + info.cRemoteIP;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lstReceived.Items.Add(line);
                btnUpload.IsEnabled = true;
            }));
            return true;
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            ShareTypes.settings.isDicomListener = true;
            ShareTypes.settings.DataTempFolder = ShareTypes.settings.DICOM_STORAGE_PATH;
            PostEvent?.Invoke("");
        }

        // The upload panel has taken the received studies over: close (from any thread).
        public void CloseEvent()
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }

        public void CloseListenerForm()
        {
            Dispatcher.Invoke(new Action(Close));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DicomListener_Closed(object sender, EventArgs e)
        {
            if (bCancel)
                return;
            try
            {
                ExternFunctions.pDicom_StopServer();
            }
            catch (Exception)
            {
            }
        }
    }
}
