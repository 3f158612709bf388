/*
 * Lets the user open three settings dialogs from one window. The window binds a Preference built
 * from the SrExchange as its data context, and each button opens a modal child dialog owned by
 * this window. When a child dialog reports Saved, the dirty flag is set, and callers read it
 * through Dirty to learn whether any settings changed. The OB settings button is shown only when
 * the exchange is in OB fetal mode.
 */
namespace ObleRix {
    using System.IO;
    using System.Windows;
    using SRExchange;
    using IOPath = System.IO.Path;
    
    public partial class SRIpreference2 : Window {
        SrExchange _srExch = null;
        Preference sp;
        Preference spSaved;

        /// <summary>
        /// Starts false and is only ever set to true, once any child dialog reports Saved; nothing
        /// here resets it.
        /// </summary>
        bool dirty = false;


        int savedPlurality; // if SIP was cancelled just for plurality, it has to keep the plurality
        public SRIpreference2() : base() {
            InitializeComponent();
        }
        /// <summary>
        /// Needs a non-null exchange, since it calls IsOBFetalMode and builds the Preference from
        /// it. The parameterless constructor leaves _srExch null for the child dialogs.
        /// </summary>
        public SRIpreference2(SrExchange srExch) : this() {
            _srExch = srExch;
            sp = new Preference(srExch);
            spSaved = (Preference)sp.Clone();
            this.DataContext = sp;
            btnOBSettings.Visibility = srExch.IsOBFetalMode() ? Visibility.Visible : Visibility.Collapsed;
        }




        private void btnclose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void btnSRIsettings_Click(object sender, RoutedEventArgs e) {
            prefsSRI frm = new prefsSRI(this._srExch);
            frm.Owner = GetWindow(this);
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.ShowDialog();
            if(frm.Saved){
                dirty = true;
            }
        }

        public bool Dirty{
            get { 
                return dirty;
            }
        }

        private void btnReportSettings_Click(object sender, RoutedEventArgs e) {
            prefReport frm = new prefReport(this._srExch);
            frm.Owner = GetWindow(this);
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.ShowDialog();
            if(frm.Saved) {
                dirty = true;
            }
        }

        private void btnOBSettings_Click(object sender, RoutedEventArgs e) {
            // The current plurality is passed to the OB dialog and read again afterwards only if
            // the dialog reports PluralityChanged.
            savedPlurality = this._srExch.plurality;
            SRIOBpreference frm = new SRIOBpreference(this._srExch, savedPlurality);
            frm.Owner = GetWindow(this);
            frm.ShowDialog();
            if(frm.Saved) {
                dirty = true;
            }
            if(frm.PluralityChanged) {
                savedPlurality = this._srExch.plurality;
            }
        }




    }
}
