/*
 * A dialog for the report preferences held on a shared SrExchange object. Window_Loaded copies the
 * exchange's flags into the check boxes and the three conclusion-style radio buttons, and the save
 * button writes them back and closes. Closing by any other route leaves the exchange as it was.
 * The two to-do check boxes are kept mutually exclusive by their Checked handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using ZTable;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for SRIpreference.xaml
    /// </summary>
    public partial class SRIpreference : Window
    {
        private SRExchange.SrExchange _srExch;

        /// <summary>
        /// Only builds the controls and leaves _srExch null. Window_Loaded and btnsave_Click both
        /// dereference it, so they need the overload below.
        /// </summary>
        public SRIpreference()
        {
            InitializeComponent();
        }

        public SRIpreference(SRExchange.SrExchange srExch)
            : this()
        {
            _srExch = srExch;
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            _srExch.prefIgnoreToDo = chkignoretodo.IsChecked.GetValueOrDefault();
            _srExch.prefExpandToDo = chkexpandtodo.IsChecked.GetValueOrDefault();
            _srExch.prefRecurseNormals = chkRecursNorms.IsChecked.GetValueOrDefault();
            _srExch.prefUncheckNormals = chkUnchkNorms.IsChecked.GetValueOrDefault();
            _srExch.prefCalculateBSA = chkcalbsa.IsChecked.GetValueOrDefault();
            if (_srExch.prefCalculateBSA)
            {
                // BSA is recomputed only when the preference is on; when it is off, the stored BSA
                // value is left untouched.
                _srExch.BSA = SrCalc.CalcBSA(_srExch);
            }
            _srExch.prefShowBMI = chkBMI.IsChecked.GetValueOrDefault();
            _srExch.prefSyncPreview = chkSyncPreview.IsChecked.GetValueOrDefault();
            _srExch.hideMeasurementTable = chkHideMeasurements.IsChecked.GetValueOrDefault();
            // These use .Value rather than GetValueOrDefault, so each radio button's IsChecked
            // must be non-null here; Window_Loaded always sets all three to true or false.
            _srExch.PPSettings.ParagraphConclusions = rbPara.IsChecked.Value;
            _srExch.PPSettings.NumberedConclusions = rbNumb.IsChecked.Value;
            _srExch.PPSettings.SimpleConclusions = rbSimp.IsChecked.Value;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            chkignoretodo.IsChecked = _srExch.prefIgnoreToDo;
            chkexpandtodo.IsChecked = _srExch.prefExpandToDo;
            chkUnchkNorms.IsChecked = _srExch.prefUncheckNormals;
            chkRecursNorms.IsChecked = _srExch.prefRecurseNormals;
            chkcalbsa.IsChecked = _srExch.prefCalculateBSA;
            chkBMI.IsChecked = _srExch.prefShowBMI;
            chkSyncPreview.IsChecked = _srExch.prefSyncPreview;
            chkHideMeasurements.IsChecked = _srExch.hideMeasurementTable;
            // Paragraph outranks Numbered, and Numbered outranks Simple. Simple is chosen when
            // neither flag is set: Paragraph=false and Numbered=false gives Simple checked and the
            // other two unchecked, even if the stored Simple flag is false.
            rbPara.IsChecked = _srExch.PPSettings.ParagraphConclusions;
            if (rbPara.IsChecked.GetValueOrDefault())
            {
                rbSimp.IsChecked = false;
                rbNumb.IsChecked = false;
            }
            else
            {
                rbNumb.IsChecked = _srExch.PPSettings.NumberedConclusions;
                if (rbNumb.IsChecked.GetValueOrDefault())
                {
                    rbSimp.IsChecked = false;
                    rbPara.IsChecked = false;
                }
                else
                {
                    rbSimp.IsChecked = true;
                    rbPara.IsChecked = false;
                    rbNumb.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Checking "ignore" clears "expand", so the two preferences are never both on. The last
        /// line re-asserts this box as checked.
        /// </summary>
        private void chkignoretodo_Checked(object sender, RoutedEventArgs e)
        {
            if (chkexpandtodo.IsChecked.GetValueOrDefault())
            {
                chkexpandtodo.IsChecked = false;
            }
            chkignoretodo.IsChecked = true;
        }

        /// <summary>
        /// Mirror of chkignoretodo_Checked: checking "expand" clears "ignore" and keeps this box
        /// checked.
        /// </summary>
        private void chkexpandtodo_Checked(object sender, RoutedEventArgs e)
        {
            if (chkignoretodo.IsChecked.GetValueOrDefault())
            {
                chkignoretodo.IsChecked = false;
            }
            chkexpandtodo.IsChecked = true;
        }

    }
}
