// Stand-in for the DICOM toolkit's items (namespace Dicom): DicomItem, the base of a dataset entry;
// DicomElement, a tag with its value bytes (little endian) read as text; DicomCodeString, the element
// of a CS value; DicomSequence, a tag holding nested datasets. Written from the callers in 001 and 012.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Dicom
{
    public abstract class DicomItem
    {
        public DicomTag Tag { get; private set; }

        public DicomVR ValueRepresentation { get; private set; }

        protected DicomItem(DicomTag tag, DicomVR vr)
        {
            Tag = tag;
            ValueRepresentation = vr;
        }

        internal abstract DicomItem Copy();
    }

    public class DicomElement : DicomItem
    {
        /// <summary>
        /// Text values are always decoded and encoded with this Latin-1 encoding, whatever the
        /// dataset's Specific Character Set says. The toolkit takes that element into account.
        /// </summary>
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>The value as stored in the file, padding included.</summary>
        public byte[] Buffer { get; private set; }

        /// <summary>Encapsulated (undefined length) value: Buffer holds its items as read.</summary>
        internal bool UndefinedLength { get; set; }

        /// <summary>
        /// This class can be built directly here and keeps a plain byte array. In the toolkit,
        /// DicomElement is abstract and its value is held in a byte buffer object.
        /// </summary>
        public DicomElement(DicomTag tag, DicomVR vr, byte[] buffer) : base(tag, vr)
        {
            Buffer = buffer ?? new byte[0];
        }

        internal static DicomElement Create(DicomTag tag, DicomVR vr, byte[] buffer)
        {
            // Only CS gets its own subclass here; every other VR becomes a plain DicomElement. The
            // toolkit has a separate element class for each VR.
            if (vr == DicomVR.CS)
                return new DicomCodeString(tag, buffer);
            return new DicomElement(tag, vr, buffer);
        }

        internal override DicomItem Copy()
        {
            DicomElement copy = Create(Tag, ValueRepresentation, Buffer);
            copy.UndefinedLength = UndefinedLength;
            return copy;
        }

        /// <summary>
        /// Item -1 gives the whole value (multiple values joined by '\'); 0, 1, … one value, or
        /// the default when there is no such value.
        /// </summary>
        public T Get<T>(int item = -1)
        {
            string text;
            if (item < 0)
            {
                text = string.Join("\\", GetValues());
            }
            else
            {
                string[] values = GetValues();
                if (item >= values.Length)
                    return default(T);
                text = values[item];
            }
            if (typeof(T) == typeof(string) || typeof(T) == typeof(object))
                return (T)(object)text;
            return (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
        }

        internal string[] GetValues()
        {
            DicomVR vr = ValueRepresentation;
            if (vr.IsString)
            {
                string text = Latin1.GetString(Buffer).TrimEnd('\0', ' ');
                if (text.Length == 0)
                    return new string[0];
                return vr.IsSingleText ? new[] { text } : text.Split('\\');
            }
            if (UndefinedLength || vr == DicomVR.SQ)
                return new string[0];
            int size = vr.UnitSize;
            string[] result = new string[Buffer.Length / size];
            for (int i = 0; i < result.Length; i++)
            {
                int p = i * size;
                if (vr == DicomVR.AT)
                    result[i] = new DicomTag(BitConverter.ToUInt16(Buffer, p), BitConverter.ToUInt16(Buffer, p + 2)).ToString();
                else if (vr == DicomVR.FD || vr == DicomVR.OD)
                    result[i] = BitConverter.ToDouble(Buffer, p).ToString("R", CultureInfo.InvariantCulture);
                else if (vr == DicomVR.FL || vr == DicomVR.OF)
                    result[i] = BitConverter.ToSingle(Buffer, p).ToString("R", CultureInfo.InvariantCulture);
                else if (vr == DicomVR.SL)
                    result[i] = BitConverter.ToInt32(Buffer, p).ToString(CultureInfo.InvariantCulture);
                else if (vr == DicomVR.SS)
                    result[i] = BitConverter.ToInt16(Buffer, p).ToString(CultureInfo.InvariantCulture);
                else if (size == 4)
                    result[i] = BitConverter.ToUInt32(Buffer, p).ToString(CultureInfo.InvariantCulture);
                else if (size == 2)
                    result[i] = BitConverter.ToUInt16(Buffer, p).ToString(CultureInfo.InvariantCulture);
                else
                    result[i] = Buffer[p].ToString(CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Encodes values given as text in the element's VR: text values padded to an even
        /// length, binary values written little endian.
        /// </summary>
        internal static byte[] Encode(DicomVR vr, string[] values)
        {
            if (vr.IsString)
            {
                List<byte> bytes = new List<byte>(Latin1.GetBytes(string.Join("\\", values)));
                if (bytes.Count % 2 == 1)
                    bytes.Add(vr.PaddingByte);
                return bytes.ToArray();
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            foreach (string s in values.SelectMany(v => (v ?? "").Split('\\')).Where(v => v.Trim().Length > 0))
            {
                string v = s.Trim();
                CultureInfo ci = CultureInfo.InvariantCulture;
                if (vr == DicomVR.AT)
                {
                    DicomTag tag = DicomTag.Parse(v);
                    bw.Write(tag.Group);
                    bw.Write(tag.Element);
                }
                else if (vr == DicomVR.FD || vr == DicomVR.OD)
                    bw.Write(double.Parse(v, ci));
                else if (vr == DicomVR.FL || vr == DicomVR.OF)
                    bw.Write(float.Parse(v, ci));
                else if (vr == DicomVR.SL)
                    bw.Write(int.Parse(v, ci));
                else if (vr == DicomVR.SS)
                    bw.Write(short.Parse(v, ci));
                else if (vr.UnitSize == 4)
                    bw.Write(uint.Parse(v, ci));
                else if (vr.UnitSize == 2)
                    bw.Write(ushort.Parse(v, ci));
                else
                    bw.Write(byte.Parse(v, ci));
            }
            if (ms.Length % 2 == 1)
                bw.Write((byte)0);
            return ms.ToArray();
        }
    }

    public class DicomCodeString : DicomElement
    {
        public DicomCodeString(DicomTag tag, byte[] buffer) : base(tag, DicomVR.CS, buffer)
        {
        }
    }

    public class DicomSequence : DicomItem
    {
        public IList<DicomDataset> Items { get; private set; }

        public DicomSequence(DicomTag tag, params DicomDataset[] items) : base(tag, DicomVR.SQ)
        {
            Items = new List<DicomDataset>(items);
        }

        internal override DicomItem Copy()
        {
            return new DicomSequence(Tag, Items.Select(ds => ds.Clone()).ToArray());
        }
    }
}
