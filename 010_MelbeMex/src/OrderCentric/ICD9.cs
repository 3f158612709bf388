using System.ComponentModel;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// A diagnosis code of the ICD table; Checked marks the codes picked for the order.
    /// </summary>
    public class ICD9 : INotifyPropertyChanged
    {
        private bool _checked;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICD9(string code, string desc, bool isChecked)
        {
            Code = code;
            Desc = desc;
            _checked = isChecked;
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
            }
        }

        public string Code { get; set; }

        public string Desc { get; set; }

        /// <summary>
        /// "code - description", as the report header lists the codes.
        /// </summary>
        public string FullDescription
        {
            get { return string.IsNullOrEmpty(Desc) ? Code : Code + " - " + Desc; }
        }
    }
}
