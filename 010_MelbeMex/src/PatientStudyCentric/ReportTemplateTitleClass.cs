using System;
using System.ComponentModel;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// A row of the template editor's grids: the name of a report type or of a template. Rows are
    /// told apart by reference, so a renamed row keeps its place in the maps.
    /// </summary>
    public class ReportTemplateTitleClass : INotifyPropertyChanged
    {
        String m_title = String.Empty;

        public String title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("title"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
