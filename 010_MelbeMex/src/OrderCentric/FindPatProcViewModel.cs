/*
 * Holds the four texts of a patient or procedure search panel; each setter stores the value and
 * raises PropertyChanged under the property's own name on every assignment, so two-way bound text
 * boxes and the code reading the texts stay in step.
 */
using System.ComponentModel;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Texts of the patient/procedure search panel (last name or code, first name or description, modality, MRN).
    /// </summary>
    public class FindPatProcViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each text starts as "", so reading one before any input gives "" rather than null.
        /// </summary>
        private string _txtLast_Code = string.Empty;
        private string _txtFirst_Desc = string.Empty;
        private string _txtMod = string.Empty;
        private string _txtMRN = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public FindPatProcViewModel(string type)
        {
        }

        public string txtLast_Code
        {
            get { return _txtLast_Code; }
            set
            {
                _txtLast_Code = value;
                OnPropertyChanged("txtLast_Code");
            }
        }

        public string txtFirst_Desc
        {
            get { return _txtFirst_Desc; }
            set
            {
                _txtFirst_Desc = value;
                OnPropertyChanged("txtFirst_Desc");
            }
        }

        public string txtMod
        {
            get { return _txtMod; }
            set
            {
                _txtMod = value;
                OnPropertyChanged("txtMod");
            }
        }

        public string txtMRN
        {
            get { return _txtMRN; }
            set
            {
                _txtMRN = value;
                OnPropertyChanged("txtMRN");
            }
        }

        /// <summary>
        /// The names passed here are literal strings that must match the property names exactly, or
        /// bound controls will not refresh.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
