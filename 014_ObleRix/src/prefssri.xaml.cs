/*
 * Edits report preferences for an SrExchange in a dialog bound to a Preference object built from
 * it. The constructor that takes the exchange is the one to use, because it creates the bound
 * Preference and a clone taken before any edits. Apply passes that clone to preferencesUndo and
 * then writes the edited object through prefReport.WritePreference. The sectional-view checkbox
 * forces and locks the to-do and grouping options, both on load and on click, and callers read
 * Saved after the dialog closes.
 */
using System;
using SRExchange;
using System.Windows;
using System.Windows.Controls;
using ObleRix;
using SyroTec.User_Control;
using Infragistics.Windows.Editors;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for prefsSRI.xaml
    /// </summary>
    public partial class prefsSRI : Window
    {
        /// <summary>
        /// Source and target of all settings; stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private SrExchange _srExch = null;
        private Preference sp = null;
        /// <summary>
        /// Preferences as they stood when the dialog opened, kept apart from the bound sp.
        /// </summary>
        private Preference spSaved = null;
        public bool Saved = false;

        public prefsSRI()
        {
            this.InitializeComponent();
        }
        public prefsSRI(SrExchange srExch)
            : this()
        {
            _srExch = srExch;
            sp = new Preference(srExch);
            // Cloned before DataContext is set, so the copy holds the values from before any
            // binding writes to sp.
            spSaved = (Preference)sp.Clone();
            this.DataContext = sp;
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Set before writing, so a caller checking after Close sees true; closing through
            // btnclose leaves it false.
            this.Saved = true;
            // -1 as the logo index leaves the logos as they are; they are set in prefReport.
            int? logoIndex = -1;
            // Built from the pre-edit snapshot before WritePreference runs, so it receives the old
            // values rather than the edited ones.
            preferencesUndo pu = new preferencesUndo(_srExch, spSaved);
            prefReport.WritePreference(_srExch, sp, logoIndex);
            this.Close();
        }

        /// <summary>
        /// Builds an integer constraint of at most two characters that allows an empty value;
        /// passing -1 as MaxInclusive leaves no upper bound, and invalid input keeps the last
        /// value.
        /// </summary>
        private void setmaskEditor(maskEditor me, int MinInclusive, int MaxInclusive)

        {
            ValueConstraint vc = new ValueConstraint();
            vc.MinInclusive = MinInclusive;
            vc.Nullable = true;
            if (MaxInclusive != -1) vc.MaxInclusive = MaxInclusive;
            vc.ValidateAsType = Infragistics.Windows.Editors.ValidateAsType.Integer;
            vc.MaxLength = 2;
            me.maskedText.ValueConstraint = vc;
            me.maskedText.InvalidValueBehavior = Infragistics.Windows.Editors.InvalidValueBehavior.RetainValue;
        }

        private void chkSxnView_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and only an explicit true counts as checked.
            if (chkSxnView.IsChecked != null && chkSxnView.IsChecked.Value == true)
            {
                chkExpandToDo.IsChecked = true;
                chkExpandToDo.IsEnabled = false;
                chkGroupMeasurement.IsEnabled = false;
                // Sectional view forces expanded to-do and grouped measurements on and
                // ignore-to-do off, and locks all three.
                chkGroupMeasurement.IsChecked = true;
                chkignoretodo.IsEnabled = false;
                chkignoretodo.IsChecked = false;
            }
            else
            {
                chkExpandToDo.IsEnabled = true;
                chkGroupMeasurement.IsEnabled = true;
                chkGroupMeasurement.IsEnabled = true;
                chkignoretodo.IsEnabled = true;
                // Unchecking unlocks the options but still clears ignore-to-do.
                chkignoretodo.IsChecked = false;
            }
        }

        private void chkRequiredFindings_Loaded(object sender, RoutedEventArgs e)
        {
            // Disabled first; only the non-sectional branch enables it again.
            chkignoretodo.IsEnabled = false;
            // The initial state comes from the stored exchange settings, not from the checkbox.
            if (_srExch.SPSettings.sectionalView == true)
            {
                chkExpandToDo.IsChecked = true;
                chkExpandToDo.IsEnabled = false;
                chkGroupMeasurement.IsEnabled = false;
                chkGroupMeasurement.IsChecked = true;
                chkignoretodo.IsEnabled = false;
                chkignoretodo.IsChecked = true;
            }
            else
            {
                chkGroupMeasurement.IsEnabled = true;
                chkignoretodo.IsEnabled = true;
                chkignoretodo.IsChecked = _srExch.prefIgnoreToDo;
            }
        }

        private void btnCopyPrior_Click(object sender, RoutedEventArgs e)
        {
            frmCopyPriors frm = new frmCopyPriors(_srExch);
            // Shown modally and owned by this dialog, so this window waits until the copy dialog
            // closes.
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.Owner = this;
            frm.ShowDialog();
        }
    }

}
