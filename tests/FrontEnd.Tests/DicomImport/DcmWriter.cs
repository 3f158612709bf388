/*
 * Builds DICOM Part-10 files in memory. Write puts out the 128-byte zero preamble and "DICM", then
 * a file meta group that is always explicit VR, then the dataset in the chosen encoding.
 * WriteElements recurses into sequences and records where each top-level item starts, so a caller
 * can write a DICOMDIR whose offsets point at those items. The static helpers build the element
 * lists that Write consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FrontEnd.Tests.DicomImport
{
    /// <summary>
    /// Writes small Part-10 files for the tests, independently of the reader under test: explicit
    /// or implicit VR little endian, sequences of undefined length holding items of defined length.
    /// </summary>
    public class DcmWriter
    {
        /// <summary>
        /// One element: group G, element El and VR as text. A leaf holds its bytes in Value; when
        /// Items is set, each list is one sequence item, Value is not read and the element is
        /// written with undefined length.
        /// </summary>
        public class E
        {
            public ushort G, El;
            public string VR;
            public byte[] Value;
            public List<E>[] Items;
        }

        // Start of each top-level sequence item in the file, in writing order (DICOMDIR offsets).
        public readonly List<long> ItemPositions = new List<long>();

        public static E Str(ushort g, ushort e, string vr, string text)
        {
            List<byte> b = new List<byte>(Encoding.ASCII.GetBytes(text));
            // DICOM values must have even length: UI is padded with a NUL byte and the other VRs
            // with a space, so "1.2.3" (5 bytes) becomes 6 bytes ending in 0.
            if (b.Count % 2 == 1)
                b.Add((byte)(vr == "UI" ? 0 : ' '));
            return new E { G = g, El = e, VR = vr, Value = b.ToArray() };
        }

        public static E UL(ushort g, ushort e, uint v)
        {
            // BitConverter gives host byte order, so this is little endian only on a little-endian
            // machine.
            return new E { G = g, El = e, VR = "UL", Value = BitConverter.GetBytes(v) };
        }

        public static E Seq(ushort g, ushort e, params List<E>[] items)
        {
            return new E { G = g, El = e, VR = "SQ", Items = items };
        }

        public byte[] Write(bool explicitVR, List<E> dataset)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(new byte[128]);
            bw.Write(Encoding.ASCII.GetBytes("DICM"));
            E ts = Str(0x0002, 0x0010, "UI", explicitVR ? "1.2.840.10008.1.2.1" : "1.2.840.10008.1.2");
            // The group length counts the bytes after itself: the transfer syntax element's 8
            // header bytes (tag 4, VR 2, length 2) plus its value. Explicit "1.2.840.10008.1.2.1"
            // pads from 19 to 20 bytes, giving 28; implicit "1.2.840.10008.1.2" pads from 17 to
            // 18, giving 26. top is false, so meta elements add no ItemPositions.
            WriteElements(bw, true, new List<E> { UL(0x0002, 0x0000, (uint)(8 + ts.Value.Length)), ts }, false);
            WriteElements(bw, explicitVR, dataset, true);
            return ms.ToArray();
        }

        private void WriteElements(BinaryWriter bw, bool explicitVR, List<E> elements, bool top)
        {
            foreach (E e in elements)
            {
                bw.Write(e.G);
                bw.Write(e.El);
                // These VRs take 2 reserved zero bytes and a 4-byte length in explicit VR; every
                // other VR takes a 2-byte length.
                bool longLength = e.VR == "SQ" || e.VR == "OB" || e.VR == "OW" || e.VR == "UN";
                uint length = e.Items != null ? 0xFFFFFFFF : (uint)e.Value.Length;
                if (explicitVR)
                {
                    bw.Write(Encoding.ASCII.GetBytes(e.VR));
                    if (longLength) { bw.Write((ushort)0); bw.Write(length); }
                    else bw.Write((ushort)length);
                }
                else
                {
                    // Implicit VR writes no VR, only a 4-byte length.
                    bw.Write(length);
                }
                if (e.Items == null)
                {
                    bw.Write(e.Value);
                    continue;
                }
                foreach (List<E> item in e.Items)
                {
                    // Each item's content is first written to its own stream so that its defined
                    // length can precede it. The nested call passes top false, so items of inner
                    // sequences are not recorded.
                    MemoryStream content = new MemoryStream();
                    WriteElements(new BinaryWriter(content), explicitVR, item, false);
                    if (top)
                        ItemPositions.Add(bw.BaseStream.Position);
                    bw.Write((ushort)0xFFFE); bw.Write((ushort)0xE000); bw.Write((uint)content.Length);
                    bw.Write(content.ToArray());
                }
                // The sequence delimitation item closes the undefined-length sequence.
                bw.Write((ushort)0xFFFE); bw.Write((ushort)0xE0DD); bw.Write(0u);
            }
        }

        /// <summary>One image: patient, study, series and instance, with a one-item sequence.</summary>
        public static List<E> Image(string patientId, string name, string studyUid, string seriesUid, string instance)
        {
            List<E> ds = new List<E>
            {
                Str(0x0008, 0x0016, "UI", "1.2.840.10008.5.1.4.1.1.6.1"),
                Str(0x0008, 0x0020, "DA", "20240102"),
                Str(0x0008, 0x0060, "CS", "US"),
                Str(0x0008, 0x103E, "LO", "CARDIAC"),
                Seq(0x0008, 0x1140, new List<E> { Str(0x0008, 0x1155, "UI", "1.2.3.9") }),
                Str(0x0010, 0x0010, "PN", name),
                Str(0x0010, 0x0020, "LO", patientId),
                Str(0x0020, 0x000D, "UI", studyUid),
                Str(0x0020, 0x000E, "UI", seriesUid),
                Str(0x0020, 0x0013, "IS", instance ?? ""),
                new E { G = 0x0028, El = 0x0010, VR = "US", Value = BitConverter.GetBytes((ushort)64) },
            };
            // Index 9 is the (0020,0013) instance number; inserting or reordering elements above
            // it changes which element this removes.
            if (instance == null)
                ds.RemoveAt(9);
            return ds;
        }
    }
}
