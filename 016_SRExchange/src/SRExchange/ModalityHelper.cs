/*
 * Maps modality strings to single-bit ulong codes and back, through one static, case-insensitive
 * dictionary shared by every caller. Both lookups call Load first, which fills the dictionary on
 * first use and refills it only when called with forceReload. Each code is a distinct power of
 * two, so several can be ORed together and still be told apart. The dictionary itself maps one
 * name to one code only.
 */
using System.Collections.Generic;
using System.Linq;

namespace SRExchange {
    /// <summary>
    /// Helper for Modality related actions
    /// </summary>
    public class ModalityHelper {
        /// <summary>
        /// Keyed with InvariantCultureIgnoreCase, so lookups such as "ct" or "Ct" find the "CT"
        /// entry. It stays empty until Load runs.
        /// </summary>
        private static Dictionary<string, ulong> modality = new Dictionary<string, ulong>(System.StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// No bit set. GetiModality returns this for null, empty or unknown input, so the result
        /// alone cannot tell those cases apart.
        /// </summary>
        public const ulong MODALITY_DUMMY = (ulong)0x00000000;
        /// <summary>
        /// Each constant below sets one bit, starting at bit 0 and doubling each time. Any OR of
        /// them keeps every member testable with a bitwise AND.
        /// </summary>
        public const ulong MODALITY_XA = (ulong)0x00000001;
        public const ulong MODALITY_CT = (ulong)0x00000002;
        public const ulong MODALITY_MR =(ulong)0x00000004;
        public const ulong MODALITY_SC =(ulong)0x00000008;
        public const ulong MODALITY_CR = (ulong)0x00000010;
        public const ulong MODALITY_US = (ulong)0x00000020;
        public const ulong MODALITY_NM = (ulong)0x00000040;
        public const ulong MODALITY_MFUS = (ulong)0x00000080;
        public const ulong MODALITY_IVUS = (ulong)0x00000100;
        public const ulong MODALITY_EKG = (ulong)0x00000200;
        public const ulong MODALITY_PT = (ulong)0x00000400;
        public const ulong MODALITY_BI = (ulong)0x00000800;
        public const ulong MODALITY_CD = (ulong)0x00001000;
        public const ulong MODALITY_DD = (ulong)0x00002000;
        public const ulong MODALITY_DG = (ulong)0x00004000;
        public const ulong MODALITY_ES = (ulong)0x00008000;
        public const ulong MODALITY_LS = (ulong)0x00010000;
        public const ulong MODALITY_MA = (ulong)0x00020000;
        public const ulong MODALITY_MS = (ulong)0x00040000;
        public const ulong MODALITY_RG = (ulong)0x00080000;
        public const ulong MODALITY_ST = (ulong)0x00100000;
        public const ulong MODALITY_OT = (ulong)0x00200000;
        public const ulong MODALITY_RF = (ulong)0x00400000;
        public const ulong MODALITY_RTI = (ulong)0x00800000;
        public const ulong MODALITY_RTD = (ulong)0x01000000;
        public const ulong MODALITY_RTS = (ulong)0x02000000;
        public const ulong MODALITY_RTP = (ulong)0x04000000;
        public const ulong MODALITY_RTR = (ulong)0x08000000;
        public const ulong MODALITY_HC = (ulong)0x10000000;
        public const ulong MODALITY_DX = (ulong)0x20000000;
        public const ulong MODALITY_MG = (ulong)0x40000000;
        /// <summary>
        /// Bit 31 is the last that fits in 32 bits. The values from here on need the 64-bit ulong,
        /// up to bit 48 for MODALITY_FS.
        /// </summary>
        public const ulong MODALITY_IO = (ulong)0x80000000;
        public const ulong MODALITY_PX = (ulong)0x100000000;
        public const ulong MODALITY_GM = (ulong)0x200000000;
        public const ulong MODALITY_SM = (ulong)0x400000000;
        public const ulong MODALITY_XC = (ulong)0x800000000;
        public const ulong MODALITY_PR = (ulong)0x1000000000;
        public const ulong MODALITY_AU = (ulong)0x2000000000;
        public const ulong MODALITY_EPS = (ulong)0x4000000000;
        public const ulong MODALITY_HD = (ulong)0x8000000000;
        public const ulong MODALITY_SR = (ulong)0x10000000000;
        public const ulong MODALITY_AS = (ulong)0x20000000000;
        public const ulong MODALITY_CS = (ulong)0x40000000000;
        public const ulong MODALITY_EC = (ulong)0x80000000000;
        public const ulong MODALITY_LP = (ulong)0x100000000000;
        public const ulong MODALITY_FA = (ulong)0x200000000000;
        public const ulong MODALITY_CP = (ulong)0x400000000000;
        public const ulong MODALITY_DM = (ulong)0x800000000000;
        public const ulong MODALITY_FS = (ulong)0x1000000000000;

        /// <summary>
        /// Fills the dictionary lazily. The early return makes repeat calls cheap, and forceReload
        /// true rebuilds it from scratch.
        /// </summary>
        internal static void Load(bool forceReload = false) {
            if((!forceReload) && (modality.Count() > 0)) return;
            // Clearing is needed before refilling because Dictionary.Add throws on a key that
            // already exists.
            modality.Clear();

            modality.Add("XA", MODALITY_XA);
            modality.Add("CT", MODALITY_CT);
            modality.Add("MR", MODALITY_MR);
            modality.Add("SC", MODALITY_SC);
            modality.Add("CR", MODALITY_CR);
            modality.Add("US", MODALITY_US);
            modality.Add("NM", MODALITY_NM);
            modality.Add("MFUS", MODALITY_MFUS);
            modality.Add("IVUS", MODALITY_IVUS);
            modality.Add("EKG", MODALITY_EKG);
            modality.Add("PT", MODALITY_PT);
            modality.Add("BI", MODALITY_BI);
            modality.Add("CD", MODALITY_CD);
            modality.Add("DD", MODALITY_DD);
            modality.Add("DG", MODALITY_DG);
            modality.Add("ES", MODALITY_ES);
            modality.Add("LS", MODALITY_LS);
            modality.Add("MA", MODALITY_MA);
            modality.Add("MS", MODALITY_MS);
            modality.Add("RG", MODALITY_RG);
            modality.Add("ST", MODALITY_ST);
            modality.Add("OT", MODALITY_OT);
            modality.Add("RF", MODALITY_RF);
            modality.Add("RTI", MODALITY_RTI);
            modality.Add("RTD", MODALITY_RTD);
            modality.Add("RTS", MODALITY_RTS);
            modality.Add("RTP", MODALITY_RTP);
            modality.Add("RTR", MODALITY_RTR);
            modality.Add("HC", MODALITY_HC);
            modality.Add("DX", MODALITY_DX);
            modality.Add("MG", MODALITY_MG);
            modality.Add("IO", MODALITY_IO);
            modality.Add("PX", MODALITY_PX);
            modality.Add("GM", MODALITY_GM);
            modality.Add("SM", MODALITY_SM);
            modality.Add("XC", MODALITY_XC);
            modality.Add("PR", MODALITY_PR);
            modality.Add("AU", MODALITY_AU);
            modality.Add("EPS", MODALITY_EPS);
            modality.Add("HD", MODALITY_HD);
            modality.Add("SR", MODALITY_SR);
            modality.Add("AS", MODALITY_AS);
            modality.Add("CS", MODALITY_CS);
            modality.Add("EC", MODALITY_EC);
            modality.Add("LP", MODALITY_LP);
            modality.Add("FA", MODALITY_FA);
            modality.Add("CP", MODALITY_CP);
            modality.Add("DM", MODALITY_DM);
            modality.Add("FS", MODALITY_FS);
            modality.Add("", MODALITY_DUMMY);
        }
        /// <summary>
        /// Converts a name to its code, so "mr" gives 0x4 through the case-insensitive key.
        /// Unlisted names give MODALITY_DUMMY instead of throwing.
        /// </summary>
        public static ulong GetiModality(string modality_in) {
            Load();
            // The null check must come first, since ContainsKey throws ArgumentNullException on a
            // null key.
            if (( ! string.IsNullOrEmpty(modality_in) ) && modality.ContainsKey(modality_in)) {
                return modality[modality_in];
            }
            return MODALITY_DUMMY;
        }

        /// <summary>
        /// Reverse lookup by value. It scans the entries because the dictionary is keyed by name,
        /// and it returns the key in the uppercase form it was stored with.
        /// </summary>
        public static string GetModality(ulong iModality_in) {
            Load();
            // Only a single listed code matches. A combined mask such as 0x3 (XA|CT), or a bit
            // above 48, finds no entry and returns null.
            if (modality.ContainsValue(iModality_in)) {
                return modality.First(i => i.Value == iModality_in).Key;
            }
            return null;
        }

    }
}
