using System.Drawing;

namespace PcmAnnotate
{
    /// <summary>
    /// A strip symbol, a tool cell or a placed symbol. Placed symbols carry a copy of the strip
    /// icon in image.
    /// </summary>
    public class VascAnnotation
    {
        public int idx;

        public bool tool;

        public PointF location;

        public Bitmap image;
    }
}
