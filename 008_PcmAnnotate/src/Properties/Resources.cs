using System.Drawing;

namespace PcmAnnotate.Properties
{
    /// <summary>
    /// The form's bitmaps, drawn as plain placeholders: one filled cell per symbol or tool, in the
    /// layout the form divides. Symbol strips have 48 px rows (a 42 px icon at 3,3) on the
    /// RGB(245,245,245) background the form makes transparent; tool strips are 8 square cells.
    /// </summary>
    internal static class Resources
    {
        private static readonly Color[] symbolColors =
        {
            Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple, Color.Teal,
            Color.Brown, Color.Magenta, Color.Olive, Color.Navy, Color.Maroon, Color.DarkCyan,
        };

        /// <summary>
        /// 10 symbol rows.
        /// </summary>
        internal static Bitmap AnnotationSymbols
        {
            get { return SymbolStrip(48, 10); }
        }

        /// <summary>
        /// 12 legend rows, wide enough for the legend text drawn right of each icon.
        /// </summary>
        internal static Bitmap AnnotationSymbolsCustom
        {
            get { return SymbolStrip(400, 12); }
        }

        /// <summary>
        /// COLPICKER, PEN, DELPEN, TEXT, DELTEXT, SAVE, DELALL, UNDO, top to bottom.
        /// </summary>
        internal static Bitmap Tools
        {
            get { return ToolStrip(Color.SteelBlue); }
        }

        /// <summary>
        /// Tools with DELALL and UNDO shown as trash targets.
        /// </summary>
        internal static Bitmap Tools2
        {
            get { return ToolStrip(Color.Firebrick); }
        }

        private static Bitmap SymbolStrip(int width, int rows)
        {
            Bitmap bmp = new Bitmap(width, rows * 48);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(245, 245, 245));
                for (int i = 0; i < rows; ++i)
                {
                    using (SolidBrush brush = new SolidBrush(symbolColors[i]))
                        g.FillRectangle(brush, 3, 3 + i * 48, 42, 42);
                }
            }
            return bmp;
        }

        private static Bitmap ToolStrip(Color trash)
        {
            Bitmap bmp = new Bitmap(48, 8 * 48);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int i = 0; i < 8; ++i)
                {
                    using (SolidBrush brush = new SolidBrush(i >= 6 ? trash : Color.SteelBlue))
                        g.FillRectangle(brush, 2, 2 + i * 48, 44, 44);
                }
            }
            return bmp;
        }
    }
}
