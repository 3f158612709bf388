// Stand-in for the DICOM toolkit's value representation type (namespace Dicom): the two-letter VR
// codes, Parse of a code, and what the reader and writer need to know of each (string or binary,
// 2- or 4-byte length field in explicit VR, padding byte, size of a binary value).
using System;
using System.Collections.Generic;

namespace Dicom
{
    public sealed class DicomVR
    {
        private static readonly Dictionary<string, DicomVR> codes = new Dictionary<string, DicomVR>();

        public static readonly DicomVR AE = Add("AE", true, false, 0);
        public static readonly DicomVR AS = Add("AS", true, false, 0);
        public static readonly DicomVR AT = Add("AT", false, false, 4);
        public static readonly DicomVR CS = Add("CS", true, false, 0);
        public static readonly DicomVR DA = Add("DA", true, false, 0);
        public static readonly DicomVR DS = Add("DS", true, false, 0);
        public static readonly DicomVR DT = Add("DT", true, false, 0);
        public static readonly DicomVR FD = Add("FD", false, false, 8);
        public static readonly DicomVR FL = Add("FL", false, false, 4);
        public static readonly DicomVR IS = Add("IS", true, false, 0);
        public static readonly DicomVR LO = Add("LO", true, false, 0);
        public static readonly DicomVR LT = Add("LT", true, false, 0);
        public static readonly DicomVR OB = Add("OB", false, true, 1);
        public static readonly DicomVR OD = Add("OD", false, true, 8);
        public static readonly DicomVR OF = Add("OF", false, true, 4);
        public static readonly DicomVR OL = Add("OL", false, true, 4);
        public static readonly DicomVR OW = Add("OW", false, true, 2);
        public static readonly DicomVR PN = Add("PN", true, false, 0);
        public static readonly DicomVR SH = Add("SH", true, false, 0);
        public static readonly DicomVR SL = Add("SL", false, false, 4);
        public static readonly DicomVR SQ = Add("SQ", false, true, 0);
        public static readonly DicomVR SS = Add("SS", false, false, 2);
        public static readonly DicomVR ST = Add("ST", true, false, 0);
        public static readonly DicomVR TM = Add("TM", true, false, 0);
        public static readonly DicomVR UC = Add("UC", true, true, 0);
        public static readonly DicomVR UI = Add("UI", true, false, 0);
        public static readonly DicomVR UL = Add("UL", false, false, 4);
        public static readonly DicomVR UN = Add("UN", false, true, 1);
        public static readonly DicomVR UR = Add("UR", true, true, 0);
        public static readonly DicomVR US = Add("US", false, false, 2);
        public static readonly DicomVR UT = Add("UT", true, true, 0);

        public string Code { get; private set; }

        internal bool IsString { get; private set; }

        internal bool Is32BitLength { get; private set; }

        internal int UnitSize { get; private set; }

        /// <summary>Texts that keep a backslash as a character instead of a value separator.</summary>
        internal bool IsSingleText
        {
            get { return this == LT || this == ST || this == UT || this == UR; }
        }

        internal byte PaddingByte
        {
            get { return (byte)(this == UI || !IsString ? 0 : ' '); }
        }

        private DicomVR(string code, bool isString, bool is32BitLength, int unitSize)
        {
            Code = code;
            IsString = isString;
            Is32BitLength = is32BitLength;
            UnitSize = unitSize;
        }

        private static DicomVR Add(string code, bool isString, bool is32BitLength, int unitSize)
        {
            DicomVR vr = new DicomVR(code, isString, is32BitLength, unitSize);
            codes[code] = vr;
            return vr;
        }

        public static DicomVR Parse(string code)
        {
            DicomVR vr;
            if (code == null || !codes.TryGetValue(code.Trim().ToUpperInvariant(), out vr))
                throw new ArgumentException("Unknown VR: " + code);
            return vr;
        }

        internal static bool TryParse(string code, out DicomVR vr)
        {
            return codes.TryGetValue(code, out vr);
        }

        public override string ToString()
        {
            return Code;
        }
    }
}
