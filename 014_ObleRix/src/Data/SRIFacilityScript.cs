using System.Collections.ObjectModel;

namespace ObleRix.Data
{
    /// <summary>
    /// One facility ("General" for the owner's own templates) with its report types in list order.
    /// </summary>
    public class SRIFacilityScript
    {
        public SRIFacilityScript()
        {
            srTypes = new ObservableCollection<SRIScript>();
        }

        public string facility { get; set; }

        public ObservableCollection<SRIScript> srTypes { get; set; }

        public SRIFacilityScript SaveCopy()
        {
            SRIFacilityScript copy = new SRIFacilityScript { facility = facility };
            foreach (SRIScript t in srTypes)
            {
                copy.srTypes.Add(t.SaveCopy());
            }
            return copy;
        }
    }
}
