/*
 * Edits a Preference object's report styling: study header exclusions, patient header style,
 * footer style, stylesheet and borderless tables. Window_Loaded sets the DataContext to the
 * preferences and fills the controls from them and from srx.styleSheet. The Checked handlers then
 * enable, disable or hide controls as radio buttons change. btnSave_Click writes the choices back
 * to the same Preference instance, and isSaved records whether Save or Close ended the dialog. The
 * two-argument constructor is needed, since Window_Loaded and the handlers dereference srx and
 * myPrefs.
 */
using SyroTec.User_Control;
using SRExchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmVariousStyling.xaml
    /// </summary>
    public partial class frmVariousStyling : Window
    {
        private SrExchange srx;
        private Preference myPrefs;
        public Boolean isSaved;
        public int FontSize { get; set; }

        public frmVariousStyling()
        {
            InitializeComponent();
        }

        public frmVariousStyling(SrExchange _srx, Preference sp ) : this()
        {
            this.srx = _srx;
            this.myPrefs = sp;

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Empty text or 10 stores -1 in FontSize; any other text leaves myPrefs.FontSize
            // unchanged by this method.
            if (string.IsNullOrEmpty(xFontSize.Text) || xFontSize.Text.Trim() == "10")
            {
                myPrefs.FontSize = -1;
            }

            // get study header control data...
            StringBuilder sb = new StringBuilder();
            // Exclusion codes are joined with no separator, and a box counts only if it is both
            // enabled and checked. E.g. GEN and LMP checked and enabled give GENLMP, while a
            // checked but disabled LMP box is dropped. Window_Loaded reads the string back with
            // Contains, so order does not matter.
            if (this.chkGEN.IsEnabled)
            {
                if (this.chkGEN.IsChecked.Value)
                {
                    sb.Append("GEN");
                }
            }
            if (this.chkTech.IsEnabled)
            {
                if (this.chkTech.IsChecked.Value)
                {
                    sb.Append("TEC");
                }
            }
            if (this.chkQUAL.IsEnabled)
            {
                if (this.chkQUAL.IsChecked.Value)
                {
                    sb.Append("QUAL");
                }
            }
            if (this.chkLMP.IsEnabled)
            {
                if (this.chkLMP.IsChecked.Value)
                {
                    sb.Append("LMP");
                }
            }
            if (this.chkPLU.IsEnabled)
            {
                if (this.chkPLU.IsChecked.Value)
                {
                    sb.Append("PLU");
                }
            }
            if (this.chkEDC.IsEnabled)
            {
                if (this.chkEDC.IsChecked.Value)
                {
                    sb.Append("EDC");
                }
            }
            if (this.chkCD.IsEnabled)
            {
                if (this.chkCD.IsChecked.Value)
                {
                    sb.Append("CD");
                }
            }
            myPrefs.StudyHeaderExclude = sb.ToString();

            // Footer radio buttons are tested from style 3 down, and when neither 3 nor 2 is
            // checked FOOTER_001 is stored.
            if (rbFStyle3.IsChecked.Value)
            {
                myPrefs.FooterStyle = "FOOTER_003";
            }
            else if (rbFStyle2.IsChecked.Value)
            {
                myPrefs.FooterStyle = "FOOTER_002";
            }
            else
            {
                myPrefs.FooterStyle = "FOOTER_001";
            }


            // The default button stores v3, style 2 stores leftflat and any other state stores
            // osis.
            if (this.rbStyleDefault.IsChecked.Value)
            {
                this.myPrefs.StyleSheet = "v3";
            }
            else if (rbStyle2.IsChecked.GetValueOrDefault())
            {
                this.myPrefs.StyleSheet = "leftflat";
            }
            else
            {
                this.myPrefs.StyleSheet = "osis";
            }

            // Header style is 3 only when that radio button is checked; every other state saves 2.
            if (rbPStyle3.IsChecked.Value)
            {
                this.myPrefs.HeaderStyle = "3";
            }
            else
            {
                this.myPrefs.HeaderStyle = "2";
            }

            // isSaved is set before Close, so it already holds true once ShowDialog returns.
            isSaved = true;
            this.Close();

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isSaved = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this.myPrefs;

            //Check For OB Fetal Mode
            if (!srx.IsOBFetalMode())
            {
                // Outside OB fetal mode the five OB study header boxes are disabled and the GA
                // controls hidden before any other control is set.
                DisableOBChecks();
            }

            //Set StudyHeader Exclusions
            if (myPrefs.StudyHeaderExclude != null)
            {
                // The checkboxes are set from Contains whether or not they are enabled, so a
                // disabled box can show as checked yet its code is not written back on save.
                chkGEN.IsChecked = myPrefs.StudyHeaderExclude.Contains("GEN");
                chkLMP.IsChecked = myPrefs.StudyHeaderExclude.Contains("LMP");
                chkCD.IsChecked = myPrefs.StudyHeaderExclude.Contains("CD");
                chkEDC.IsChecked = myPrefs.StudyHeaderExclude.Contains("EDC");
                chkTech.IsChecked = myPrefs.StudyHeaderExclude.Contains("TEC");
                chkPLU.IsChecked = myPrefs.StudyHeaderExclude.Contains("PLU");
                chkQUAL.IsChecked = myPrefs.StudyHeaderExclude.Contains("QUAL");
            }

            // PatientHeader
            if (myPrefs.HeaderStyle == "3")
            {
                // Setting IsChecked to true raises the radio button's Checked event, so any
                // handler attached to it runs here and may change which study header boxes are
                // enabled.
                rbPStyle3.IsChecked = true;
            }
            else
            {
                rbPStyle2.IsChecked = true;
            }

            // table Styling option
            this.chkBorderless.IsChecked = this.myPrefs.BorderlessTable;

            // stylesheet

            if (String.IsNullOrEmpty(this.srx.styleSheet) || this.srx.styleSheet.ToLower() == "osis")
            {
                // The stylesheet choice comes from srx.styleSheet, not from myPrefs.StyleSheet,
                // compared case-insensitively. Null, empty or osis select style 3, v3 selects the
                // default, and any other value such as leftflat selects style 2.
                this.rbStyle3.IsChecked = true;
            }
            else if (!string.IsNullOrEmpty(this.srx.styleSheet) && this.srx.styleSheet.ToLower() == "v3")
            {
                this.rbStyleDefault.IsChecked = true;
            }
            else
            {
                rbStyle2.IsChecked = true;
            }

            // footer
            if (myPrefs.FooterStyle == "FOOTER_003")
            {
                rbFStyle3.IsChecked = true;
            }
            else if (myPrefs.FooterStyle == "FOOTER_002")
            {
                this.rbFStyle2.IsChecked = true;
            }
            else
            {
                this.rbFStyle1.IsChecked = true;
            }

        }

        /// <summary>
        /// Enables the OB study header boxes and GA controls only when header style 3 is checked
        /// and the exchange is in OB fetal mode; an unchecked or null state disables them.
        /// </summary>
        private void rbPStyle3_Checked(object sender, RoutedEventArgs e)
        {
            if (rbPStyle3.IsChecked.HasValue)
            {
                if (rbPStyle3.IsChecked.Value)
                {
                    if (srx.IsOBFetalMode())
                    {
                        //Enable OB Checks
                        EnableOBChecks();
                    }
                    else
                    {
                        //Disable OB Checks
                        DisableOBChecks();
                    }
                }
                else
                {
                    // Disable OB Checks
                    DisableOBChecks();
                }
            }
            else
            {
                // Disable OB Checks
                DisableOBChecks();
            }
        }

        /// <summary>
        /// chkTecs covers Tech, LMP, CD, PLU and EDC only; chkGEN and chkQUAL are left as they are.
        /// </summary>
        private void DisableOBChecks()
        {
            chkTecs(false);
            lblGA.Visibility = Visibility.Collapsed;
            chkGAV2.Visibility = Visibility.Collapsed;

        }

        private void EnableOBChecks()
        {
            chkTecs(true);
            chkGAV2.Visibility = Visibility.Visible;
            lblGA.Visibility = Visibility.Visible;
        }

        private void chkTecs(bool val)
        {
            chkTech.IsEnabled = val;
            chkLMP.IsEnabled = val;
            chkCD.IsEnabled = val;
            chkPLU.IsEnabled = val;
            chkEDC.IsEnabled = val;

        }

        /// <summary>
        /// Besides disabling the OB boxes, style 2 also disables chkGEN, which rbPStyle3_Checked
        /// never re-enables.
        /// </summary>
        private void rbPStyle2_Checked(object sender, RoutedEventArgs e)
        {
            if (rbPStyle2.IsChecked.HasValue)
            {
                if (rbPStyle2.IsChecked.Value)
                {
                    DisableOBChecks();
                    chkGEN.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// The default stylesheet allows the borderless option and disables chkGEN.
        /// </summary>
        private void rbStyleDefault_Checked(object sender, RoutedEventArgs e)
        {
            if (this.rbStyleDefault.IsChecked.Value)
            {
                this.chkBorderless.IsEnabled = true;
                this.chkGEN.IsEnabled = false;
            }
        }

        private void rbStyle3_Checked(object sender, RoutedEventArgs e)
        {
            // Style 3 forces borderless tables on and locks the checkbox while enabling chkGEN. If
            // called while unchecked, the checkbox is cleared and unlocked.
            if (rbStyle3.IsChecked.GetValueOrDefault())
            {
                this.chkBorderless.IsChecked = true;
                this.chkBorderless.IsEnabled = false;
                this.chkGEN.IsEnabled = true;

            }
            else
            {
                this.chkBorderless.IsChecked = false;
                this.chkBorderless.IsEnabled = true;
            }
        }

        private void rbStyle2_Checked(object sender, RoutedEventArgs e)
        {
            // Applies its changes without testing IsChecked, so they take effect whenever the
            // handler is raised.
            chkBorderless.IsEnabled = true;
            chkGEN.IsEnabled = false;
        }
    }
}
