using System.Collections.Generic;
using System.Drawing;

namespace PcmAnnotate
{
    /// <summary>
    /// A free-form pen stroke; freeformPt holds its points in image coordinates.
    /// </summary>
    public class VascAnnotationPen : VascAnnotation
    {
        public Color col;

        public float fThickness;

        public List<PointF> freeformPt;
    }
}
