/*
 * Holds the one text of a note or alert search panel and raises PropertyChanged on every
 * assignment, even of the same text, so a bound text box and the code reading txtSearchNote_Alert
 * see one value.
 */
using System.ComponentModel;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Texts of the patient note/alert panel (search or new text).
    /// </summary>
    public class FindPatNoteAlertViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as "", so it never reads null before any input.
        /// </summary>
        private string _txtSearchNote_Alert = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public FindPatNoteAlertViewModel(string type)
        {
        }

        public string txtSearchNote_Alert
        {
            get { return _txtSearchNote_Alert; }
            set
            {
                _txtSearchNote_Alert = value;
                OnPropertyChanged("txtSearchNote_Alert");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
