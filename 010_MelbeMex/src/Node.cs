using System.ComponentModel;

namespace MelbeMex
{
    /// <summary>
    /// One item of a multi-select list (ICD codes of an order, modalities of the scheduler): an
    /// ID, the text shown and whether it is checked.
    /// </summary>
    public class Node : INotifyPropertyChanged
    {
        private string _id;
        private string _title;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public Node(string id, string title)
        {
            _id = id;
            _title = title;
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; NotifyPropertyChanged("ID"); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; NotifyPropertyChanged("Title"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
