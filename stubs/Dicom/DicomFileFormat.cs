// Part of the stand-in for the DICOM toolkit: reads and writes the Part-10 file layout for DicomFile
// (preamble, "DICM", meta group in explicit VR little endian, then the dataset in explicit or implicit
// VR little endian; sequences and items of defined or undefined length; encapsulated values kept as
// read). Big endian and deflated transfer syntaxes are not read.
using System.IO;
using System.Text;

namespace Dicom
{
    internal static class DicomFileFormat
    {
        private const uint UndefinedLength = 0xFFFFFFFF;

        private const ushort ItemGroup = 0xFFFE;

        private const ushort Item = 0xE000;

        private const ushort ItemDelimitation = 0xE00D;

        private const ushort SequenceDelimitation = 0xE0DD;

        public static void Read(byte[] bytes, DicomDataset meta, DicomDataset dataset)
        {
            if (bytes.Length < 132 || Encoding.ASCII.GetString(bytes, 128, 4) != "DICM")
                throw new InvalidDataException("not a DICOM Part-10 file (no DICM after the preamble)");
            BinaryReader br = new BinaryReader(new MemoryStream(bytes));
            br.BaseStream.Position = 132;
            while (br.BaseStream.Length - br.BaseStream.Position >= 8 && bytes[br.BaseStream.Position] == 2 && bytes[br.BaseStream.Position + 1] == 0)
            {
                DicomTag tag = new DicomTag(br.ReadUInt16(), br.ReadUInt16());
                ReadElement(br, true, meta, tag);
            }
            string ts = meta.Get<string>(DicomTag.TransferSyntaxUID, DicomTransferSyntax.ImplicitVRLittleEndianUID);
            if (ts == "1.2.840.10008.1.2.2" || ts == "1.2.840.10008.1.2.1.99")
                throw new InvalidDataException("transfer syntax " + ts + " is not read here");
            ReadDataset(br, ts != DicomTransferSyntax.ImplicitVRLittleEndianUID, dataset, br.BaseStream.Length);
        }

        private static void ReadDataset(BinaryReader br, bool explicitVR, DicomDataset ds, long end)
        {
            while (br.BaseStream.Position < end && br.BaseStream.Position < br.BaseStream.Length)
            {
                DicomTag tag = new DicomTag(br.ReadUInt16(), br.ReadUInt16());
                if (tag.Group == ItemGroup)
                {
                    uint length = br.ReadUInt32();
                    if (tag.Element == ItemDelimitation || tag.Element == SequenceDelimitation)
                        return;
                    throw new InvalidDataException("unexpected item " + tag + " in a dataset");
                }
                ReadElement(br, explicitVR, ds, tag);
            }
        }

        private static void ReadElement(BinaryReader br, bool explicitVR, DicomDataset ds, DicomTag tag)
        {
            DicomVR vr;
            uint length;
            bool itemsExplicit = explicitVR;
            if (explicitVR)
            {
                string code = Encoding.ASCII.GetString(br.ReadBytes(2));
                if (!DicomVR.TryParse(code, out vr))
                    throw new InvalidDataException("bad VR '" + code + "' at " + tag);
                if (vr.Is32BitLength)
                {
                    br.ReadUInt16();
                    length = br.ReadUInt32();
                }
                else
                {
                    length = br.ReadUInt16();
                }
                if (vr == DicomVR.UN && length == UndefinedLength)
                {
                    // A sequence of an unknown tag: its items are in implicit VR.
                    vr = DicomVR.SQ;
                    itemsExplicit = false;
                }
            }
            else
            {
                length = br.ReadUInt32();
                vr = tag.DictionaryEntry.ValueRepresentation;
                if (vr == DicomVR.UN && length == UndefinedLength)
                    vr = DicomVR.SQ;
            }

            if (vr == DicomVR.SQ)
            {
                ds.AddOrUpdate(ReadSequence(br, itemsExplicit, tag, length));
            }
            else if (length == UndefinedLength)
            {
                long start = br.BaseStream.Position;
                while (true)
                {
                    ushort group = br.ReadUInt16();
                    ushort element = br.ReadUInt16();
                    uint itemLength = br.ReadUInt32();
                    if (group == ItemGroup && element == SequenceDelimitation)
                        break;
                    ReadBytes(br, itemLength);
                }
                long stop = br.BaseStream.Position - 8;
                br.BaseStream.Position = start;
                // The encapsulated value becomes one element whose bytes are its item headers and
                // fragments exactly as read. The toolkit instead splits them into a fragment
                // sequence of separate fragments.
                DicomElement element2 = DicomElement.Create(tag, vr, br.ReadBytes((int)(stop - start)));
                element2.UndefinedLength = true;
                br.BaseStream.Position = stop + 8;
                ds.AddOrUpdate(element2);
            }
            else
            {
                ds.AddOrUpdate(DicomElement.Create(tag, vr, ReadBytes(br, length)));
            }
        }

        private static DicomSequence ReadSequence(BinaryReader br, bool explicitVR, DicomTag tag, uint length)
        {
            DicomSequence seq = new DicomSequence(tag);
            long end = length == UndefinedLength ? br.BaseStream.Length : br.BaseStream.Position + length;
            while (br.BaseStream.Position < end)
            {
                long itemPosition = br.BaseStream.Position;
                ushort group = br.ReadUInt16();
                ushort element = br.ReadUInt16();
                uint itemLength = br.ReadUInt32();
                if (group == ItemGroup && element == SequenceDelimitation)
                    break;
                if (group != ItemGroup || element != Item)
                    throw new InvalidDataException("expected an item in sequence " + tag);
                DicomDataset item = new DicomDataset();
                item.StreamPosition = itemPosition;
                ReadDataset(br, explicitVR, item, itemLength == UndefinedLength ? br.BaseStream.Length : br.BaseStream.Position + itemLength);
                seq.Items.Add(item);
            }
            return seq;
        }

        private static byte[] ReadBytes(BinaryReader br, uint length)
        {
            if (length > br.BaseStream.Length - br.BaseStream.Position)
                throw new EndOfStreamException("the file ends inside a value");
            return br.ReadBytes((int)length);
        }

        /// <summary>
        /// The whole file: preamble, "DICM", the meta group with a new group length, the dataset in
        /// the meta's transfer syntax. Sequences and items are written with undefined length.
        /// </summary>
        public static byte[] Write(DicomFileMetaInformation meta, DicomDataset dataset)
        {
            MemoryStream metaBody = new MemoryStream();
            BinaryWriter mbw = new BinaryWriter(metaBody);
            foreach (DicomItem item in meta)
            {
                if (item.Tag != DicomTag.FileMetaInformationGroupLength)
                    WriteItem(mbw, item, true);
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(new byte[128]);
            bw.Write(Encoding.ASCII.GetBytes("DICM"));
            WriteItem(bw, new DicomElement(DicomTag.FileMetaInformationGroupLength, DicomVR.UL, System.BitConverter.GetBytes((uint)metaBody.Length)), true);
            bw.Write(metaBody.ToArray());
            // Only the choice of explicit or implicit VR follows the meta's transfer syntax. The
            // dataset is always written little endian and uncompressed, even when the meta names a
            // big endian or deflated syntax, which the toolkit encodes as such.
            bool explicitVR = meta.TransferSyntax.IsExplicitVR;
            foreach (DicomItem item in dataset)
                WriteItem(bw, item, explicitVR);
            return ms.ToArray();
        }

        private static void WriteItem(BinaryWriter bw, DicomItem item, bool explicitVR)
        {
            bw.Write(item.Tag.Group);
            bw.Write(item.Tag.Element);
            DicomSequence seq = item as DicomSequence;
            if (seq != null)
            {
                WriteHeader(bw, DicomVR.SQ, UndefinedLength, explicitVR);
                foreach (DicomDataset ds in seq.Items)
                {
                    WriteDelimiter(bw, Item, UndefinedLength);
                    foreach (DicomItem child in ds)
                        WriteItem(bw, child, explicitVR);
                    WriteDelimiter(bw, ItemDelimitation, 0);
                }
                WriteDelimiter(bw, SequenceDelimitation, 0);
                return;
            }
            DicomElement element = (DicomElement)item;
            WriteHeader(bw, element.ValueRepresentation, element.UndefinedLength ? UndefinedLength : (uint)element.Buffer.Length, explicitVR);
            bw.Write(element.Buffer);
            if (element.UndefinedLength)
                WriteDelimiter(bw, SequenceDelimitation, 0);
        }

        private static void WriteHeader(BinaryWriter bw, DicomVR vr, uint length, bool explicitVR)
        {
            if (!explicitVR)
            {
                bw.Write(length);
                return;
            }
            bw.Write(Encoding.ASCII.GetBytes(vr.Code));
            if (vr.Is32BitLength)
            {
                bw.Write((ushort)0);
                bw.Write(length);
            }
            else
            {
                bw.Write((ushort)length);
            }
        }

        private static void WriteDelimiter(BinaryWriter bw, ushort element, uint length)
        {
            bw.Write(ItemGroup);
            bw.Write(element);
            bw.Write(length);
        }
    }
}
