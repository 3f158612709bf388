using System;
using System.Drawing;

namespace PcmAnnotate
{
    /// <summary>
    /// A pan gesture at a screen location.
    /// </summary>
    public class PanEventArgs : EventArgs
    {
        public Point Location { get; set; }
    }
}
