/*
 * Declares the stress-echo image slot numbers: each value pairs a stage (rest, low, mid, peak,
 * recovery, post or a dose step) with a view, and the class has only an empty constructor.
 */
using System.Data.SqlTypes;
using System.Windows;
using SRExchange;
using System.Windows.Threading;
using System.Windows.Controls;

namespace MelbeMex.PatientStudyCentric.ReadingPanelView.XYTHelpers
{
    class StressEchoHelper
    {
        public StressEchoHelper()
        {

        }

        /// <summary>
        /// Values are fixed integers from 0 to 92 and do not follow stage or view order; later
        /// combinations such as Dose10mcgLAX = 63 come after the SAXA block. A slot number
        /// therefore cannot be computed from its stage and view, and renumbering would change what
        /// an existing integer means.
        /// </summary>
        private enum StressSegments
        {
            RestLAX = 0, RestSAX = 1, RestAP2 = 2, RestAP4 = 3, RestAP3 = 4, RestALAX = 5, LowLAX = 6, PeakLAX = 7, LowSAX = 8,
            PeakSAX = 9, LowAP2 = 10, PeakAP2 = 11, LowAP4 = 12, PeakAP4 = 13, LowAP3 = 14, PeakAP3 = 15, LowALAX = 16, PeakALAX = 17, MidLAX = 18,
            MidSAX = 19, MidAP4 = 20, MidAP2 = 21, MidAP3 = 22, MidALAX = 23, RecovLAX = 24, RecovSAX = 25, RecovAP4 = 26, RecovALAX = 27,
            RecovAP2 = 28, RecovAP3 = 29, RestSAXM = 30, PostSAXM = 31, PeakSAXM = 32, LowSAXM = 33, MidSAXM = 34, Dose5mcgSAXM = 35, Dose10mcgSAXM = 36,
            Dose20mcgSAXM = 37, Dose30mcgSAXM = 38, Dose40mcgSAXM = 39, RecovSAXM = 40, RestSAXB = 41, PostSAXB = 42, PeakSAXB = 43, LowSAXB = 44,
            MidSAXB = 45, Dose5mcgSAXB = 46, Dose10mcgSAXB = 47, Dose20mcgSAXB = 48, Dose30mcgSAXB = 49, Dose40mcgSAXB = 50, RecovSAXB = 51, RestSAXA = 52,
            PostSAXA = 53, PeakSAXA = 54, LowSAXA = 55, MidSAXA = 56, Dose5mcgSAXA = 57, Dose10mcgSAXA = 58, Dose20mcgSAXA = 59, Dose30mcgSAXA = 60,
            Dose40mcgSAXA = 61, RecovSAXA = 62, Dose10mcgLAX = 63, Dose5mcgLAX = 64, Dose5mcgSAX = 65, Dose10mcgSAX = 66, Dose5mcgAP2 = 67,
            Dose10mcgAP2 = 68, Dose5mcgAP4 = 69, Dose10mcgAP4 = 70, Dose5mcgAP3 = 71, Dose10mcgAP3 = 72, Dose20mcgLAX = 73, Dose30mcgLAX = 74, Dose20mcgSAX = 75,
            Dose30mcgSAX = 76, Dose20mcgAP2 = 77, Dose30mcgAP2 = 78, Dose20mcgAP4 = 79, Dose30mcgAP4 = 80, Dose20mcgAP3 = 81, Dose30mcgAP3 = 82,
            Dose40mcgLAX = 83, Dose40mcgSAX = 84, Dose40mcgAP4 = 85, Dose40mcgALAX = 86, Dose40mcgAP2 = 87, Dose40mcgAP3 = 88, Dose10mcgALAX = 89,
            Dose20mcgALAX = 90, Dose30mcgALAX = 91, Dose5mcgALAX = 92
        };
    }
}
