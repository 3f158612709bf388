using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SRExchange
{
    /// <summary>
    ///     This stores association between a Parent and its children
    /// </summary>
    public class RptBaseCollection : INotifyPropertyChanged
    {
        public Dictionary<RptBase, List<RptBase>> collection;
        public event PropertyChangedEventHandler PropertyChanged = (c, d) => { };

        public RptBaseCollection()
        {
            collection = new Dictionary<RptBase, List<RptBase>>();
        }

        public void Add(RptBase source, RptBase item)
        {
            // neither parent nor item can be null
            if (source == null || item == null)
                return;

            // If doesn't contain the source;
            List<RptBase> connected = null;
            if (collection.ContainsKey(source))
                connected = collection[source];

            // Reached only for a parent with no key yet.
            if (connected == null)
            {
                connected = new List<RptBase>();
                collection.Add(source, connected);
            }

            // Duplicate links are ignored, so a child appears at most once under a parent and one
            // Remove fully unlinks it.
            if (!connected.Contains(item))
                connected.Add(item);
        }

        /// <summary>
        /// Dropping a parent once its last child is gone means a parent is kept as a key only while
        /// it has at least one child.
        /// </summary>
        public void Remove(RptBase source, RptBase item)
        {
            // If doesn't contain the source
            if (!collection.ContainsKey(source))
                return;

            var connected = collection[source];

            // If the item is present in the collection
            if (connected.Contains(item))
                connected.Remove(item);

            // If the collection has not items, remove it from the collection
            if (connected.Count == 0)
                collection.Remove(source);
        }

        public bool Contains(RptBase source, RptBase item)
            => collection.ContainsKey(source) ? collection[source].Contains(item) : false;

        /// <summary>
        ///     returns a list of parents of item where item is either entry or group
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public List<RptBase> GetSources(RptBase item)
        {
            var result = new List<RptBase>();

            // if the item is null, return empty list
            if (item == null)
                return result;

            // Each parent is added at most once, because the direct and group checks are
            // exclusive. Only groups listed directly under a parent are searched, one level deep.
            foreach (var source in collection)
            {
               var  _items = source.Value;

                // if the item is present in the collection;
                if (_items.Contains(item))
                    result.Add(source.Key);

                // if the item is an entry, then check if it is contained in one of the groups
                else if (item is RptEntry
                    && _items.Any(e => e is RptGroup && (e as RptGroup).rptEntries.Contains(item)))
                    result.Add(source.Key);
            }

            return result;
        }
    }
}
