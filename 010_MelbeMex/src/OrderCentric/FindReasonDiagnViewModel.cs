/*
 * Holds the one text of a reason or diagnosis panel and raises PropertyChanged on every
 * assignment, so a bound text box and the code reading txtReason_Diagn share one value.
 */
using System.ComponentModel;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Texts of the reason/diagnosis panel (search or new text).
    /// </summary>
    public class FindReasonDiagnViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as "", so it never reads null before any input.
        /// </summary>
        private string _txtReason_Diagn = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public FindReasonDiagnViewModel(string type)
        {
        }

        public string txtReason_Diagn
        {
            get { return _txtReason_Diagn; }
            set
            {
                _txtReason_Diagn = value;
                OnPropertyChanged("txtReason_Diagn");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
