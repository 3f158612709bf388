/*
 * Dialog that shows and edits the XYT player settings: duplicate views, stress enable, automatic
 * stress start and stress speed. On load, the controls take the shared settings' values. OK writes
 * them back, saves, uploads PCLayout.ini and closes; Cancel closes without writing.
 */
using System.Windows;
using System.Windows.Controls;

using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    public partial class xytPlayerOptions : Window
    {
        /// <summary>
        /// Lets the caller tell, after the dialog closes, whether OK was pressed.
        /// </summary>
        public bool isChanged = false;
        public xytPlayerOptions()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.isChanged = true;
            string tag = "PCLayout.ini";
            PCLayoutINI.XYTSettings.Instance.bAllowDupViews = chkAllowDupViews.IsChecked.Value;
            PCLayoutINI.XYTSettings.Instance.bAutoStress = chkAutoStartStress.IsChecked.Value;
            PCLayoutINI.XYTSettings.Instance.bEnableStress = chkEnableStress.IsChecked.Value;
            // The slider value is truncated to an int, so 2.7 becomes 2.
            PCLayoutINI.XYTSettings.Instance.iStressSpeed = (int)stressSlider.Value;
            // Saved before the upload of PCLayout.ini starts.
            PCLayoutINI.XYTSettings.Instance.SaveSettings();
            GetSetSettingfile.UploadLayoutFile(tag);

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.isChanged = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            chkAllowDupViews.IsChecked = PCLayoutINI.XYTSettings.Instance.bAllowDupViews;
            chkAutoStartStress.IsChecked = PCLayoutINI.XYTSettings.Instance.bAutoStress;
            chkEnableStress.IsChecked = PCLayoutINI.XYTSettings.Instance.bEnableStress;
            stressSlider.Value = PCLayoutINI.XYTSettings.Instance.iStressSpeed;

        }
    }
}
