using System.Drawing;

namespace PcmAnnotate
{
    /// <summary>
    /// A text annotation; location is its top-left corner.
    /// </summary>
    public class VascAnnotationText : VascAnnotation
    {
        public Color col;

        public string text;
    }
}
