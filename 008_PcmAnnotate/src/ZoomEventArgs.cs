using System;
using System.Drawing;

namespace PcmAnnotate
{
    /// <summary>
    /// A zoom gesture: PercentChange is the scale factor (1 = no change) around Location.
    /// </summary>
    public class ZoomEventArgs : EventArgs
    {
        public double PercentChange { get; set; }

        public Point Location { get; set; }
    }
}
