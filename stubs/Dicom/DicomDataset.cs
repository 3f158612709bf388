// Stand-in for the DICOM toolkit's dataset (namespace Dicom), written from the callers in 001 and 012:
// the items of a file or sequence item kept in tag order, read with Get/GetDicomItem/Contains, changed
// with AddOrUpdate, copied with Clone. An absent tag reads as the default value (null), which 001's
// DICOMDIR walk tests for and 012's try/catch blocks accept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dicom
{
    public class DicomDataset : IEnumerable<DicomItem>
    {
        private readonly SortedDictionary<DicomTag, DicomItem> items = new SortedDictionary<DicomTag, DicomItem>();

        /// <summary>Where the item started in the file (sequence items only; DICOMDIR offsets).</summary>
        internal long StreamPosition { get; set; }

        public DicomDataset()
        {
        }

        public DicomDataset(IEnumerable<DicomItem> items)
        {
            foreach (DicomItem item in items)
                AddOrUpdate(item);
        }

        public bool Contains(DicomTag tag)
        {
            return items.ContainsKey(tag);
        }

        /// <summary>
        /// T an item type (DicomElement, DicomCodeString, DicomSequence): the item itself, or null
        /// when absent or of another kind. Otherwise value number n of the element (-1: all).
        /// </summary>
        public T Get<T>(DicomTag tag, int n)
        {
            DicomItem item;
            if (!items.TryGetValue(tag, out item))
                return default(T);
            if (typeof(DicomItem).IsAssignableFrom(typeof(T)))
                return item is T ? (T)(object)item : default(T);
            DicomElement element = item as DicomElement;
            return element == null ? default(T) : element.Get<T>(n);
        }

        /// <summary>The whole value of the element, or defaultValue when the tag is absent.</summary>
        public T Get<T>(DicomTag tag, T defaultValue)
        {
            DicomElement element = GetDicomItem<DicomElement>(tag);
            return element == null ? defaultValue : element.Get<T>(-1);
        }

        public T GetDicomItem<T>(DicomTag tag) where T : DicomItem
        {
            DicomItem item;
            items.TryGetValue(tag, out item);
            return item as T;
        }

        public DicomDataset AddOrUpdate(DicomItem item)
        {
            items[item.Tag] = item;
            return this;
        }

        /// <summary>Sets the element to the given values (given as text or numbers) in that VR.</summary>
        public DicomDataset AddOrUpdate<T>(DicomVR vr, DicomTag tag, params T[] values)
        {
            string[] texts = values.Select(v => v == null ? "" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return AddOrUpdate(DicomElement.Create(tag, vr, DicomElement.Encode(vr, texts)));
        }

        public DicomDataset Clone()
        {
            DicomDataset copy = new DicomDataset(items.Values.Select(i => i.Copy()));
            copy.StreamPosition = StreamPosition;
            return copy;
        }

        public IEnumerator<DicomItem> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
