/*
 * Shows a loaded image scaled to the window and lets the user place palette symbols, freehand pen
 * strokes and text over it, then flattens everything into a saved image file. Image paths come
 * from the command line, an open dialog or a file drop; LoadImage resets state, and ResizeImage
 * rescales the screen bitmap, rebuilds the symbol palette at the bottom-right and rescales
 * existing annotations. Mouse input flows through Dragging, GetTool and Form1_MouseClick, which
 * share selSymbol (the chosen palette entry or tool) and selMoved (the annotation being dragged or
 * drawn). Annotation positions are stored relative to the image's top-left corner, so screen
 * points have imgOffset subtracted on the way in and added back in Draw. Color and pen thickness
 * persist in the current-user registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PcmAnnotate
{
    public partial class VascularForm : Form
    {
        /// <summary>
        /// Path of the current image; SaveButton_Click compares it with the first command-line
        /// argument and with the chosen save path to decide whether to overwrite and exit.
        /// </summary>
        private string imgFilename;
        /// <summary>
        /// img is the full-size source and imgScreen is img scaled for display; imgScreen stays
        /// null until an image is loaded, and most handlers treat null as "nothing loaded yet".
        /// </summary>
        private Bitmap img;
        private Bitmap imgScreen;
        /// <summary>
        /// symbols is the palette strip at source resolution and symbolsScreen the same strip
        /// scaled for the screen; each source row is an iSymbolHeight square plus iSymbolBorder
        /// pixels of spacing.
        /// </summary>
        private Bitmap symbols, symbolsScreen;
        /// <summary>
        /// Vertical strip of square tool icons whose width equals each icon's height, one icon per
        /// TOOLS value from the top down; MouseMove swaps it for a second resource while a dragged
        /// annotation hovers over the trash icons.
        /// </summary>
        private Bitmap tools;
        /// <summary>
        /// Hit-test entries for the palette, rebuilt by ResizeImage with screen positions and a
        /// scaled icon each; annotateTools holds the tool-strip entries and annotates the placed
        /// annotations in drawing order, which Undo trims from the end.
        /// </summary>
        private List<VascAnnotation> annotateSymbols;
        private List<VascAnnotation> annotateTools;
        private List<VascAnnotation> annotates;
        /// <summary>
        /// selSymbol is the palette entry or tool the user picked; selMoved is the placed
        /// annotation being dragged or the pen stroke being extended by the current drag.
        /// </summary>
        private VascAnnotation selSymbol, selMoved;
        /// <summary>
        /// Point list of the pen stroke DrawPen is appending to; dropped when the drag ends, a pan
        /// happens or text is committed.
        /// </summary>
        private List<PointF> selfreeformPt;
        /// <summary>
        /// Top-left of imgScreen in client coordinates; AdjustOffset keeps it at zero or negative
        /// whenever the image is larger than the window, so panning reveals no gap.
        /// </summary>
        private Point imgOffset;
        /// <summary>
        /// Previous drag position for computing pan deltas; Point.Empty means the drag has not
        /// moved yet, so the first move only records a position.
        /// </summary>
        private Point mouseLastDragPos;
        /// <summary>
        /// True from the first left-button move of a drag until release or click; hit-testing of
        /// palette and annotations runs only while it is false.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// When set, VascularForm_Resize scales the image to cover the whole client area keeping
        /// aspect ratio; it follows the convertible-slate system metric and WM_SETTINGCHANGE
        /// notifications.
        /// </summary>
        private bool isTabletMode;
        /// <summary>
        /// Hover state from the previous mouse move, so the tool-strip bitmap is swapped only when
        /// the state changes, not on every move.
        /// </summary>
        private bool isHoverOnTrashPrev;
        /// <summary>
        /// Client size recorded at the end of the previous resize, used to tell whether the user
        /// dragged the width or the height.
        /// </summary>
        private Size prevSize;
        /// <summary>
        /// Pixel height of one source palette icon, spacing between icons, and number of palette
        /// entries (strip height divided by their sum).
        /// </summary>
        private int iSymbolHeight, iSymbolBorder, iSymbols;
        /// <summary>
        /// Distance from the right edge of the client area to the palette's left edge; drawing and
        /// hit tests both place the palette at ClientSize.Width minus this value.
        /// </summary>
        private int symbolsOffset;
        /// <summary>
        /// Side length of one scaled palette icon, the same value ResizeImage uses for each entry's
        /// image.
        /// </summary>
        private int symbolsIconWidth;
        /// <summary>
        /// Each value is both the index of an icon in the tools strip, counted from the top, and
        /// the idx stored on tool entries and pen or text annotations, so the order must match the
        /// bitmap.
        /// </summary>
        private enum TOOLS
        {
            COLPICKER = 0,
            PEN = 1,
            DELPEN = 2,
            TEXT = 3,
            DELTEXT = 4,
            SAVE = 5,
            DELALL = 6,
            UNDO = 7,
        }
        /// <summary>
        /// Color given to new pen strokes and text annotations; saved to the registry whenever the
        /// color picker returns OK and when the form closes.
        /// </summary>
        private Color colSelected;
        /// <summary>
        /// Fallback pen thickness when the registry has no key; it lies inside the slider's 1 to 20
        /// range.
        /// </summary>
        private const int nPenThickness = 5;
        /// <summary>
        /// Legend strings read from an ini file next to the image; LoadCustomSymbols draws them
        /// into a custom palette.
        /// </summary>
        private List<string> srLegends;
        /// <summary>
        /// One dialog reused for every color pick, so it starts each time from the last chosen
        /// color.
        /// </summary>
        private ColorDialog colPicker;
        /// <summary>
        /// Registry path for both persisted settings, in the form Registry.GetValue and SetValue
        /// accept with the hive name as a prefix.
        /// </summary>
        private const string keyName = @"HKEY_CURRENT_USER\SOFTWARE\NorreDor\PcmAnnotate";

        /// <summary>
        /// Builds the designer controls, creates the annotation lists, reads persisted settings,
        /// then slices the palette and tool bitmaps into hit-test entries. ReadSetting must run
        /// after InitializeComponent because it writes penThicknessSlider.Value.
        /// </summary>
        public VascularForm()
        {
            InitializeComponent();

            // The thickness slider stays hidden until the Pen tool is clicked.
            penThicknessSlider.Hide();
            // Every full Invalidate repaints image, annotations and menus, so double buffering
            // avoids flicker while dragging.
            DoubleBuffered = true;
            annotates = new List<VascAnnotation>();
            annotateSymbols = new List<VascAnnotation>();
            annotateTools = new List<VascAnnotation>();
            srLegends = new List<string>();
            // Initialize clears the lists, so they must exist first.
            Initialize();

            ReadSetting();

            symbols = new Bitmap(Properties.Resources.AnnotationSymbols);
            iSymbolHeight = 42;
            iSymbolBorder = 6;
            // Number of palette rows: for example a 480-pixel strip divided by 42 + 6 gives 10
            // entries.
            iSymbols = symbols.Height / (iSymbolHeight+iSymbolBorder);

            tools = new Bitmap(Properties.Resources.Tools);
            // Icons are square, so height divided by width counts them; a 32-wide, 256-high strip
            // gives 8 entries, matching the eight TOOLS values.
            int nStep = tools.Height / tools.Width;
            for (int i = 0; i < nStep; ++i)
            {
                VascAnnotation va = new VascAnnotation();
                va.idx = i;
                va.tool = true;
                va.location.X = 0;
                // Entry i covers rows i*W up to (i+1)*W of the strip, which GetTool relies on when
                // hit-testing.
                va.location.Y = i * tools.Width;
                annotateTools.Add(va);
            }

            // AllowFullOpen lets the user define custom colors beyond the basic palette.
            colPicker = new ColorDialog();
            colPicker.AllowFullOpen = true;

            // WindowState, MAXIMIZED is not used for tablet mode.
            isTabletMode = NativeMethods.GetSystemMetrics(
                    NativeMethods.SM_CONVERTIBLESLATEMODE) == 0;
        }

        /// <summary>
        /// Persists color and pen thickness when the window closes.
        /// </summary>
        private void VascularForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            SaveSetting();
        }

        /// <summary>
        /// Watches system setting changes to follow tablet mode; handled stays false on every path,
        /// so every message still reaches the base WndProc.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            Boolean handled = false;
            switch (m.Msg)
            {
                case NativeMethods.WM_SETTINGCHANGE:
                    // For WM_SETTINGCHANGE the lParam points to a Unicode string naming the
                    // changed setting area.
                    string changed = Marshal.PtrToStringUni(m.LParam);
                    // Only an exact match on the area name switches the mode; other settings
                    // changes leave isTabletMode as it is.
                    if (string.Compare(changed, "ConvertibleSlateMode") == 0)
                    {
                        isTabletMode = true; // iView mode
                    }
                    else if (string.Compare(changed, "SystemDockMode") == 0)
                    {
                        isTabletMode = false; // full screen monitor mode
                    }
                    break;

                case NativeMethods.WM_GESTURE:
                    GestureInfo gestureInfo;
                    // The gesture is decoded but nothing sets handled, so the handle is not closed
                    // here and the message goes on to the default processing.
                    if (NativeMethods.GetGestureInfo(m.LParam, out gestureInfo))
                    {
                        GestureId gid = (GestureId)gestureInfo.id;

                        if (handled)
                        {
                            // Close the gesture information handle.
                            NativeMethods.CloseGestureInfoHandle(m.LParam);
                        }
                    }
                    break;
                case NativeMethods.WM_GESTURENOTIFY:
                    break;

                default:
                    break;
            }

            // Anything not marked handled keeps standard Form behavior.
            if (!handled)
                base.WndProc(ref m);
        }

        /// <summary>
        /// Converts a pan location by subtracting the form's location and feeds it to Dragging as a
        /// left-button move, so panning reuses the mouse drag logic.
        /// </summary>
        private void _gesture_Pan(object sender, PanEventArgs e)
        {
            Point location = Point.Empty;
            location.X = e.Location.X - this.Location.X;
            location.Y = e.Location.Y - this.Location.Y;
            Dragging(MouseButtons.Left, location);
        }

        /// <summary>
        /// A change of exactly 1 would not resize, so it is skipped; any other percent change is
        /// used directly as the zoom factor around the gesture location.
        /// </summary>
        private void _gesture_Zoom(object sender, ZoomEventArgs e)
        {
            if (imgScreen != null && e.PercentChange != 1)
            {
                float zoom = (float)e.PercentChange;
                ResizeImageEx(zoom, e.Location);
            }
        }
        /// <summary>
        /// Resets per-image state: drops the loaded bitmaps, all placed annotations, selection,
        /// offset and drag state. The palette bitmap and persisted settings survive, which is why
        /// LoadImage can call this before loading a new file.
        /// </summary>
        public void Initialize()
        {
            img = null;
            imgScreen = null;

            SaveButton.Hide();

            annotates.Clear();
            annotateSymbols.Clear();
            selSymbol = null;
            selMoved = null;
            mouseLastDragPos = Point.Empty;
            imgOffset = Point.Empty;
            dragging = false;

            AnnotationTextBox.Hide();
            LoadButton.Hide();
            toolTip.ToolTipTitle = "";
            toolTip.SetToolTip(this, "");
            // Short delays make the tool-strip and palette tips appear almost as soon as the
            // pointer stops.
            toolTip.InitialDelay = toolTip.ReshowDelay = 50;
            toolTip.AutoPopDelay = 8000;
        }

        /// <summary>
        /// Uses the WPF open dialog, whose ShowDialog returns a nullable bool; only an explicit
        /// false (cancel) aborts.
        /// </summary>
        private void LoadButton_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.OpenFileDialog od = new Microsoft.Win32.OpenFileDialog();
            od.Multiselect = false;
            od.Filter = "Image Files|*.png;*.bmp;*.jpg|All Files|*.*";
            bool? bResult = od.ShowDialog();
            if (bResult == false)
                return;
            // Stored so the save logic can later compare paths with it.
            imgFilename = od.FileName;

            LoadImage(imgFilename);
        }
        /// <summary>
        /// Clears the previous image's annotations, loads the file and sizes the window to the
        /// image's native size; in maximized or tablet mode the resize handler then refits it to
        /// the screen.
        /// </summary>
        private void LoadImage(string fileName)
        {
            Initialize();

            img = new Bitmap(fileName);
            ResizeImage(img.Size);

            if (WindowState == FormWindowState.Maximized  || isTabletMode)
                VascularForm_Resize(null, null);
        }
        /// <summary>
        /// Rescales the display bitmap to size and rebuilds everything that depends on it. Callers
        /// from zoom and window-resize pass bypassClientResize so the window keeps its size and the
        /// chosen palette entry or tool stays selected; other callers resize the window to the
        /// image and clear the selection.
        /// </summary>
        private void ResizeImage(Size size, bool bypassClientResize = false)
        {
            // A pending text entry is committed first so its position is converted using the
            // offset it was typed under.
            SaveAnnotationBox();

            // Nothing to rescale before an image is loaded or with an empty size.
            if (img == null || string.IsNullOrEmpty(imgFilename) || size.IsEmpty)
                return;

            if (!bypassClientResize)
                selSymbol = null;
            selMoved = null;

            // Ratio of new to old screen width, applied to stored annotation coordinates: going
            // from 800 to 1000 pixels gives 1.25, so a symbol at (40, 80) moves to (50, 100). On
            // the first call, with no old bitmap, it stays 1.
            float factor = 1;
            if (imgScreen == null || 
                ((size != Size.Empty) && imgScreen.Size != size))
            {
                if (imgScreen != null)
                    factor = (float)size.Width / imgScreen.Width;

                // Always scaled from the full-size source img, not from the previous screen
                // bitmap.
                imgScreen = new Bitmap(img, size);
            }

            // Outside maximized mode the window snaps to the image size.
            if (!bypassClientResize && WindowState != FormWindowState.Maximized)
                ClientSize = imgScreen.Size;

            // Icon side follows the window's share of the source width, capped at 50: a 600-wide
            // window over a 1200-wide image gives 42 * 0.5 = 21, while a 2400-wide window would
            // give 84 and is capped to 50.
            int height = (int)Math.Min(iSymbolHeight * (float)ClientSize.Width / img.Width, 50);
            // Whole palette height is one icon per entry, e.g. 21 * 10 = 210, and the width keeps
            // the source strip's aspect ratio.
            float zoomedHeight = height * iSymbols;
            float zoomedWidth = symbols.Width * zoomedHeight / symbols.Height;
            annotateSymbols.Clear();

            /*
             * iSymbolHeight+iSymbolBorder (half border on top, other half on the bottom.  
             * there is empty space on both of the ends)
             */
            Rectangle rect = new Rectangle(iSymbolBorder / 2, iSymbolBorder / 2, 
                                         iSymbolHeight, iSymbolHeight);
          
            // Each entry is cut from the source strip at rect (which skips the half border above
            // it) and scaled to the computed square size.
            for (int i = 0; i < iSymbols; ++i)
            {
                VascAnnotation va = new VascAnnotation();
                va.idx = i;
                va.image = new Bitmap(symbols.Clone(rect, symbols.PixelFormat),
                            new Size(height, height));
                // The icons' shared background color is made transparent so placed symbols do not
                // cover the image with a box.
                va.image.MakeTransparent(Color.FromArgb(245, 245, 245));  // used by all icons.
                // All entries share the palette's left edge at the right of the window.
                va.location.X = ClientSize.Width - (int)zoomedWidth;
                // Entries stack downward from the palette's top: with a 500-high window and a
                // 210-high palette, entry 2 sits at 290 + 2 * 21 = 332.
                va.location.Y = (ClientSize.Height - (int)zoomedHeight) + i * (zoomedHeight / iSymbols);
                annotateSymbols.Add(va);

                rect.Y += iSymbolHeight + iSymbolBorder;
            }
            // The whole strip at screen size, drawn as one image by Draw and clipped row by row
            // for saved legends.
            symbolsScreen = new Bitmap(symbols, (int)zoomedWidth, (int)zoomedHeight);
            symbolsIconWidth = height;
            // Resets the palette position to its full width, matching what MouseMove expects.
            symbolsOffset = symbolsScreen.Width;

            // Existing annotations follow the zoom: every location is multiplied by factor, pen
            // strokes also scale each point, and symbol annotations take a fresh copy of the newly
            // scaled palette icon so their size tracks the zoom.
            foreach (VascAnnotation a in annotates)
            {
                a.location.X *= factor;
                a.location.Y *= factor;

                if (a.tool)
                {
                    if (a.GetType() == typeof(VascAnnotationPen))
                    {
                        VascAnnotationPen vp = a as VascAnnotationPen;
                        for (int i = 0; i < vp.freeformPt.Count(); ++i)
                        {
                            PointF pt = vp.freeformPt[i];
                            pt.X *= factor;
                            pt.Y *= factor;
                            vp.freeformPt[i] = pt;
                        }                        
                    }
                }
                else
                {
                    // The annotation's idx selects the palette entry, so it must be below the
                    // current palette count.
                    a.image = (Bitmap)annotateSymbols[a.idx].image.Clone();
                }
            }
 
            // A zero delta simply re-clamps the existing offset against the new image size.
            AdjustOffset(0, 0);
            Invalidate();
        }
        /// <summary>
        /// Draws the legend for a saved image: only the palette rows whose symbol was actually
        /// placed, stacked flush against the bottom-right corner.
        /// </summary>
        private void DrawSelectiveToolBmp(Graphics g)
        {
            // Collects each placed symbol index once; text and pen annotations are not palette
            // symbols and are left out.
            List<int> symIndices = new List<int>();
            foreach (var annotate in annotates)
            {
                if ((annotate.GetType() != typeof(VascAnnotationText)) && 
                    (annotate.GetType() != typeof(VascAnnotationPen)) &&
                    (!symIndices.Exists(s=>s == annotate.idx)))
                {
                    symIndices.Add(annotate.idx);
                }
            }

            // Source border scaled to the screen strip's height, so row height in screen pixels
            // stays consistent with the scaled bitmap.
            float iconBorder = (iSymbolBorder * ((float)symbolsScreen.Height / symbols.Height));
            // Height of one row in the scaled strip, used both to cut rows out and to stack them.
            float height = (symbolsScreen.Height - (iconBorder / 2)) / iSymbols;
            RectangleF rect = new RectangleF(0, 0, symbolsScreen.Width, height);
            float x = (ClientSize.Width - symbolsScreen.Width);
            // Legend starts high enough for its rows to end at the bottom edge: three used rows of
            // 21 in a 500-high image start at 437.
            float y = ClientSize.Height - symIndices.Count * height;

            // Walks every palette row so rect.Y advances through the source rows, while y advances
            // only for drawn rows; the legend therefore follows palette order, not placement
            // order.
            for (int idx = 0; idx < iSymbols; ++idx)
            {
                if (symIndices.Exists(s => s == idx))
                {
                    Bitmap symbol = symbolsScreen.Clone(rect, symbolsScreen.PixelFormat);
                    RectangleF dest = new RectangleF(x, y, symbolsScreen.Width, height);
                    g.DrawImage(symbol, dest);
                    y += height;
                    symbol.Dispose();
                }
                rect.Y += height;
            }
        }
        /// <summary>
        /// Paints image, annotations and, on screen, the menus; with bPrint it instead adds the
        /// used-symbol legend and a caption for export. Annotations are drawn in list order, so
        /// later ones appear on top.
        /// </summary>
        private void Draw(Graphics g, bool bPrint = false)
        {
            if (imgScreen == null)
                return;

            g.DrawImage(imgScreen, imgOffset.X, imgOffset.Y);

            RectangleF rect = RectangleF.Empty;
            // Screen-to-source scale used for text size and pen width: a 1200-wide image shown at
            // 600 draws text at 12 * 0.5 = 6 points.
            float factor = (float)imgScreen.Width / img.Width;
            Font fontSz = new System.Drawing.Font(FontFamily.GenericSansSerif, 12 * factor,
                                                FontStyle.Bold);
            foreach (VascAnnotation a in annotates)
            {
                if (a.GetType() == typeof(VascAnnotationText))
                {
                    VascAnnotationText vt = a as VascAnnotationText;
                    Brush brush = new SolidBrush(vt.col);
                    // Layout rectangle as large as the window lets long text wrap rather than run
                    // off in one line.
                    rect = new RectangleF(vt.location.X + imgOffset.X, vt.location.Y + imgOffset.Y,
                                        ClientSize.Width, ClientSize.Height);
                    g.DrawString(vt.text, fontSz, brush, rect);
                }
                else if (a.GetType() == typeof(VascAnnotationPen))
                {
                    VascAnnotationPen vp = a as VascAnnotationPen;
                    // DrawCurve needs at least two points, so a stroke with one point is not drawn
                    // yet.
                    if (vp.freeformPt.Count > 1)
                    {
                        PointF[] points = vp.freeformPt.ToArray();
                        // Stored points are image-relative; the array copy is shifted by the
                        // offset so the stored list stays unchanged.
                        if (imgOffset.X != 0 || imgOffset.Y != 0)
                        {
                            for (int i = 0; i < points.Length; ++i)
                            {
                                points[i].X += imgOffset.X;
                                points[i].Y += imgOffset.Y;
                            }
                        }
                        // Stroke width follows the zoom like text does; round caps and joins keep
                        // freehand strokes smooth.
                        Pen pen = new Pen(vp.col, vp.fThickness * factor);
                        pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                        pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;

                        g.DrawCurve(pen, points);
                    }
                }
                else
                {
                    // Symbol bitmaps are already scaled by ResizeImage, so they are drawn at their
                    // own size.
                    rect = new RectangleF(a.location.X + imgOffset.X, a.location.Y + imgOffset.Y,
                                        a.image.Width, a.image.Height);
                    g.DrawImage(a.image, rect);
                }
            }

            // Menus and selection highlights appear only on screen, never in an exported image.
            if (!bPrint)
            { 
                // The tool strip sits at the top-left corner at its native size.
                RectangleF rectTools = new RectangleF(0, 0, tools.Width, tools.Height);
                g.DrawImage(tools, rectTools);
                if (selSymbol != null)
                {
                    Rectangle selRect = Rectangle.Empty;

                    bool bBackMenu = false;
                    // The highlight box is one palette row tall for palette entries, or one
                    // tool-icon tall for tools, whose highlight is also drawn more opaque.
                    if (annotateSymbols.Contains(selSymbol))
                    {
                        // Bitmap height, selSymbol != null 
                        // annotateSymbols.Count is always the same as iSymbols
                        selRect = new Rectangle((int)selSymbol.location.X,
                                                (int)selSymbol.location.Y,
                                                symbolsScreen.Width,
                                                symbolsScreen.Height / annotateSymbols.Count);
                    }
                    else if (rectTools.Contains(selSymbol.location))
                    {
                        selRect = new Rectangle((int)selSymbol.location.X,
                                                (int)selSymbol.location.Y,
                                                tools.Width - 1,
                                                tools.Height/annotateTools.Count);
                        bBackMenu = true;
                    }
                    // Marks the selection with a 2-pixel red bar on its left edge and a
                    // translucent gray fill, trimmed by 2 pixels at the top.
                    if (!selRect.IsEmpty)
                    {
                        Pen penEdge = new Pen(Color.Red, 2);
                        selRect.Y += 2;
                        selRect.Height -= 2;
                        g.DrawRectangle(penEdge, selRect.X, selRect.Y, 2, selRect.Height);

                        SolidBrush fillBrush = null;
                        if (bBackMenu)
                            fillBrush = new SolidBrush(Color.FromArgb(80, 160, 160, 160));
                        else
                            fillBrush = new SolidBrush(Color.FromArgb(50, 160, 160, 160));
                        g.FillRectangle(fillBrush, selRect);
                    }
                }

                // draw bottom right annotation botton
                rect = new RectangleF(ClientSize.Width - symbolsOffset, 
                                ClientSize.Height - symbolsScreen.Height, 
                                symbolsScreen.Width, symbolsScreen.Height);
                // Palette drawn last so it stays above annotations placed near the corner.
                g.DrawImage(symbolsScreen, rect);
            }
            else
            {
                // Export replaces the menus with the legend plus a fixed caption in dark red near
                // the bottom-left.
                DrawSelectiveToolBmp(g);
                Brush br = new SolidBrush(Color.DarkRed);
                g.DrawString("©NorreDor", Font, br, 5, imgScreen.Height - 20);
            }
        }
        /// <summary>
        /// Every repaint, full or partial, goes through Draw with the screen layout.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            Draw(e.Graphics);
        }
        /// <summary>
        /// Handles drags first, then updates the hover tooltip and the trash-icon feedback for
        /// whatever is under the pointer.
        /// </summary>
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (imgScreen == null)
                return;

            Dragging(e.Button, e.Location);

            /*
             * Display tool tip for the annotation image.
             * Hovering the mouse over the point cause tool tip display.
             */
            bool isHoverOnTrash = false;
            string annoTitle = string.Empty;
            string annoText = string.Empty;
            // GetTool also invalidates both menus on a hit, so hover highlights are redrawn.
            VascAnnotation annotated = GetTool(e.Location);
            if (annotated == null)
            {
                annoTitle = "";
                annoText = "";
            }
            else if (!annotated.tool)
            {
                annoTitle = "Select Notation";
                annoText = "Drag one of the symbol to the image to place the notation.";
                // Repaints the palette area when its recorded position differs from its full
                // width.
                if (symbolsOffset != symbolsScreen.Width)
                {
                    symbolsOffset = symbolsScreen.Width;

                    Rectangle invalidateRect = new Rectangle(ClientSize.Width - symbolsScreen.Width,
                                                        ClientSize.Height - symbolsScreen.Height, 
                                                        symbolsScreen.Width,
                                                        symbolsScreen.Height);
                    Invalidate(invalidateRect);
                }
            }
            else
            {
                // A tool entry's idx is its TOOLS value, which picks the tooltip text.
                switch ((TOOLS)annotated.idx)
                {
                    case TOOLS.COLPICKER:
                        annoTitle = "Color Picker";
                        annoText = "Select color for texts and lines.";
                        break;
                    case TOOLS.PEN:
                        annoTitle = "Pen";
                        annoText = "Draw free-form lines.";
                        break;
                    case TOOLS.TEXT:
                        annoTitle = "Text";
                        annoText = "Place text to the image.";
                        break;
                    case TOOLS.DELPEN:
                        annoTitle = "Delete Pen";
                        annoText = "Delete all pen drawing.";
                        break;
                    case TOOLS.DELTEXT:
                        annoTitle = "Delete Text";
                        annoText = "Delete all text.";
                        break;
                    case TOOLS.SAVE:
                        annoTitle = "Save Image";
                        annoText = "Save current image with the notations to a file.";
                        break;
                    case TOOLS.DELALL:
                        annoTitle = "Delete All";
                        annoText = "Delete all notations, pen drawings, and texts.\n" +
                                   "Drag notation to this icon to delete it.";
                        // During a drag, hovering over Delete All or Undo counts as over the
                        // trash, which swaps in the highlighted tool bitmap.
                        if (selMoved != null)
                            isHoverOnTrash = true;
                        break;
                    case TOOLS.UNDO:
                        annoTitle = "Undo";
                        annoText = "Undo/delete last notations, pen drawings, and texts.";
                        if (selMoved != null)
                            isHoverOnTrash = true;
                        break;
                }
            }

            // Re-setting the tooltip only when the title changes avoids restarting the tip on
            // every mouse move.
            if (toolTip.ToolTipTitle != annoTitle)
            {
                toolTip.ToolTipTitle = annoTitle;
                toolTip.SetToolTip(this, annoText);
            }

            // The old tool bitmap is disposed before the replacement is loaded, and only the strip
            // area is repainted.
            if (isHoverOnTrashPrev != isHoverOnTrash)
            {
                tools.Dispose();
                if (isHoverOnTrash)
                    tools = new Bitmap(Properties.Resources.Tools2);
                else
                    tools = new Bitmap(Properties.Resources.Tools);

                // clear old image
                // re-drawing
                Rectangle invalidateRect = new Rectangle(0, 0, tools.Width, tools.Height);
                Invalidate(invalidateRect);
            }
            isHoverOnTrashPrev = isHoverOnTrash;
        }
        /// <summary>
        /// Core drag logic shared by mouse moves and pan gestures. On the first left-button move it
        /// hit-tests the palette and then placed annotations; every move then either creates a
        /// symbol from the palette, moves selMoved, extends a pen stroke or pans the image. Any
        /// other button ends the drag and clears its state.
        /// </summary>
        private void Dragging(MouseButtons mousebutton, Point location)
        {
            if (imgScreen == null)
                return;

            if (mousebutton == MouseButtons.Left)
            {
                // slector rect,
                // selector is placed on the bottom right.                
                Rectangle rect = new Rectangle(ClientSize.Width - symbolsOffset,
                                         ClientSize.Height - symbolsScreen.Height,
                                         symbolsScreen.Width,
                                         symbolsScreen.Height);

                // Hit-testing happens once per drag, so a fast pointer cannot switch targets
                // mid-drag.
                if (!dragging)
                {
                    float factor = (float)imgScreen.Width / img.Width;
                    // Text hit boxes scale with zoom: factor 0.5 gives size (26 * 0.5 + 0.5) = 13,
                    // so a text annotation is grabbable in a 52 by 13 area at its top-left.
                    Int32 size = (int)(26 * factor+0.5);

                    // A press inside the palette selects the entry under it and hides the
                    // thickness slider.
                    if (rect.Contains(location))
                    {
                        selSymbol = null;
                        selMoved = null;

                        foreach (VascAnnotation annotation in annotateSymbols)
                        {
                            RectangleF annotateRect = new RectangleF(annotation.location.X,
                                                        annotation.location.Y,
                                                        symbolsScreen.Width,                // width
                                                        symbolsScreen.Height/annotateSymbols.Count); // height;
                            if (annotateRect.Contains(location))
                            {
                                penThicknessSlider.Hide();

                                selSymbol = annotation;
                                selMoved = null;

                                Invalidate(rect);
                                break;
                            }
                        }
                    }
                    // Otherwise the first placed annotation in list order under the pointer is
                    // grabbed; pen strokes are skipped so they cannot be dragged.
                    if (selSymbol == null && selMoved == null)
                    {
                        Rectangle selectRect = Rectangle.Empty;
                        foreach (VascAnnotation annotation in annotates)
                        {
                            if (annotation.GetType() == typeof(VascAnnotationPen))
                            {
                                continue;
                            }
                            else if (annotation.image != null)
                            {
                                selectRect = new Rectangle(
                                    (int)annotation.location.X + imgOffset.X, 
                                    (int)annotation.location.Y + imgOffset.Y,
                                    annotation.image.Width, annotation.image.Height);
                            }
                            else
                            {
                                // it is text
                                selectRect = new Rectangle(
                                    (int)annotation.location.X + imgOffset.X, 
                                    (int)annotation.location.Y + imgOffset.Y,
                                    size*4, size);
                            }

                            if (selectRect.Contains(location))
                            {
                                penThicknessSlider.Hide();

                                selMoved = annotation;
                                break;
                            }
                        }
                        // Repaints the last rectangle examined, whether or not it was hit.
                        if (!selectRect.IsEmpty)
                            Invalidate(selectRect);
                    }

                    // Marks the drag as started so later moves skip the hit tests above.
                    dragging = true;
                }

                // Once a palette symbol is dragged out of the palette, a new annotation is created
                // centered on the pointer and becomes selMoved: at (300, 200) with a 21-pixel icon
                // it lands at (290, 190) minus the offset.
                if (selMoved == null && selSymbol != null &&
                    !selSymbol.tool && !rect.Contains(location))
                {
                    VascAnnotation annotated = new VascAnnotation();
                    annotated.idx = selSymbol.idx;
                    annotated.tool = selSymbol.tool;
                    if (selSymbol.image != null)
                    {
                        annotated.image = (Bitmap)selSymbol.image.Clone();
                    }
                    annotated.location.X = location.X - selSymbol.image.Width / 2;
                    annotated.location.Y = location.Y - selSymbol.image.Height / 2;
                    annotated.location.X -= imgOffset.X;
                    annotated.location.Y -= imgOffset.Y;
                    annotates.Add(annotated);
                    selMoved = annotated;

                    Rectangle invalidateRect = Rectangle.Empty;
                    invalidateRect.X = (int)annotated.location.X + imgOffset.X;
                    invalidateRect.Y = (int)annotated.location.Y + imgOffset.Y;
                    invalidateRect.Width = selSymbol.image.Width;
                    invalidateRect.Height = selSymbol.image.Height;

                    Invalidate(invalidateRect);
                }

                // move the selected annotation
                if (selMoved != null && selMoved.GetType() != typeof(VascAnnotationPen))
                {
                    MoveAnnotation(ref selMoved, location);
                }
                // pen tool
                else if (selSymbol != null && annotateTools.Contains(selSymbol))
                {
                    if (selSymbol.idx == (int)TOOLS.PEN)
                    {
                        penThicknessSlider.Hide();
                        // if location is inside tools menu, draw is cancelled.
                        Rectangle toolrect = new Rectangle(0, 0, tools.Width, tools.Height);
                        // A stroke cannot start over the tool strip, but one already under way
                        // continues across it.
                        if (!toolrect.Contains(location) || selMoved != null)
                        {
                            VascAnnotationPen pen = selMoved as VascAnnotationPen;
                            DrawPen(ref pen, location);
                            selMoved = pen;
                        }
                    }
                }
                // pan the image
                else if(imgScreen.Width > ClientSize.Width || 
                        imgScreen.Height > ClientSize.Height)
                {
                    // The first move of a drag only records its position, so the image does not
                    // jump.
                    if(!mouseLastDragPos.IsEmpty)
                    {
                        int deltaX = location.X - mouseLastDragPos.X;
                        int deltaY = location.Y - mouseLastDragPos.Y;

                        AdjustOffset(deltaX, deltaY);
                        
                        // Panning drops any grabbed annotation and active stroke.
                        selMoved = null;
                        selfreeformPt = null;
                    }
                }

                mouseLastDragPos = location;
            }
            else
            {
                // Without the left button the drag is over: a full repaint if something was being
                // moved, then all drag state is cleared so the next press hit-tests again.
                if (selMoved != null)
                    Invalidate();
                selMoved = null;
                selfreeformPt = null;
                mouseLastDragPos = Point.Empty;
                dragging = false;
            }
        }
        /// <summary>
        /// Moves an annotation to the pointer, invalidating its old and new rectangles so only
        /// those areas repaint. Symbols are centered on the pointer and text is anchored at its
        /// top-left; pen strokes are refused.
        /// </summary>
        private bool MoveAnnotation(ref VascAnnotation vaMoved, Point location)
        {
            if (vaMoved == null || vaMoved.GetType() == typeof(VascAnnotationPen))
                return false;

            int width = 0;
            int height = 0;
            Rectangle invalidateRect = Rectangle.Empty;

            float factor = (float)imgScreen.Width / img.Width;
            // Text has no bitmap, so a generous area of 30 * size by size is repainted: at factor
            // 0.5, size is 12 and the area is 360 by 12.
            Int32 size = (int)(25 * factor);

            // remove previous 
            if (vaMoved.image != null)
            {
                width = vaMoved.image.Width;
                height = vaMoved.image.Height;
            }
            else
            {
                width = size * 30;
                height = size;
            }

            // use this.Invalidate to remove old image which is not clipped
            invalidateRect = new Rectangle((int)vaMoved.location.X + imgOffset.X,
                                            (int)vaMoved.location.Y + imgOffset.Y,
                                            width, height);
            Invalidate(invalidateRect);

            if (vaMoved.image != null)
            {
                vaMoved.location.X = location.X - vaMoved.image.Width / 2;
                vaMoved.location.Y = location.Y - vaMoved.image.Height / 2;
            }
            else
            {
                // Text keeps the pointer as its top-left corner.
                vaMoved.location = location;
            }
            // Store image-relative so the position survives panning.
            vaMoved.location.X -= imgOffset.X;
            vaMoved.location.Y -= imgOffset.Y;

            // draw new image
            // draw for new position
            invalidateRect = new Rectangle((int)vaMoved.location.X + imgOffset.X,
                                            (int)vaMoved.location.Y + imgOffset.Y,
                                            width, height);
            Invalidate(invalidateRect);
            return true;
        }
        /// <summary>
        /// Appends the pointer position to a pen stroke, creating the stroke on the first call, and
        /// repaints just the segment between the previous and new point. Returns false when vaPen
        /// is not a usable pen stroke.
        /// </summary>
        private bool DrawPen(ref VascAnnotationPen vaPen, Point location)
        {
            // freeformPt.Count() is 0 initially, every pen tool use new annote.cs.
            // However, point location is inside freeformPt.Count()>0
            // selfreeformPt is for only one pen to draw.
            PointF ptBegin, ptEnd;
            // A new stroke takes the current color and slider thickness and is added to annotates
            // at once, so it is drawn and undoable like any annotation.
            if (vaPen == null)
            {
                VascAnnotationPen annote = new VascAnnotationPen();
                annote.idx = (int)TOOLS.PEN;
                annote.tool = true;
                annote.col = colSelected;
                annote.fThickness = penThicknessSlider.Value;
                annote.location = location; // starting point
                annote.location.X -= imgOffset.X;
                annote.location.Y -= imgOffset.Y;
                annote.freeformPt = new List<PointF>(); // newly added
                selfreeformPt = annote.freeformPt;

                annotates.Add(annote);
                vaPen = annote;
            }
            else if (vaPen.idx == (int)TOOLS.PEN && vaPen.freeformPt != null)
            {
                selfreeformPt = vaPen.freeformPt;
            }
            else
            {
                return false;
            }

            if (selfreeformPt == null)
                return false;

            // The last stored point converted back to client coordinates; stays empty when the
            // stroke has no points yet.
            ptBegin = PointF.Empty;
            if (selfreeformPt.Count > 0)
            {
                ptBegin = selfreeformPt.Last();
                ptBegin.X += imgOffset.X;
                ptBegin.Y += imgOffset.Y;

            }
            // Stored image-relative, like every other annotation coordinate.
            ptEnd = new PointF(location.X - imgOffset.X,
                                location.Y - imgOffset.Y);

            selfreeformPt.Add(ptEnd);

            // Only a segment with a start point needs repainting; the first point alone draws
            // nothing.
            if (!ptBegin.IsEmpty)
            {
                // invalidate rectange area
                // divided by 2, radius
                Rectangle rect = new Rectangle(
                    (int)(Math.Min(ptBegin.X, location.X)),
                    (int)(Math.Min(ptBegin.Y, location.Y)),
                    (int)Math.Abs(location.X - ptBegin.X),
                    (int)Math.Abs(location.Y - ptBegin.Y));

                // The bounding box is grown by half the scaled pen width so round caps are
                // included: thickness 5 at factor 0.5 inflates by 1 pixel on each side.
                float factor = (float)imgScreen.Width / img.Width;
                int size = (int)(vaPen.fThickness * factor / 2);
                rect.Inflate(size, size);

                Invalidate(rect);
            }

            return true;
        }
        /// <summary>
        /// Applies a pan delta while keeping the image edges from moving inside the window: x stays
        /// between ClientSize.Width minus imgScreen.Width and 0. With a 600-wide window, a 900-wide
        /// image, x = -250 and delta -100, the right-edge test gives -200 &gt; -250, so x clamps to
        /// -300. If the image is narrower than the window, the second test places it flush with the
        /// right edge.
        /// </summary>
        private void AdjustOffset(int deltaX, int deltaY)
        {
            int x = imgOffset.X;
            int y = imgOffset.Y;

            if (x + deltaX > 0)             // left (higher value white band)
                x = 0;
            else if(ClientSize.Width - imgScreen.Width - deltaX > x) // right
                x = ClientSize.Width - imgScreen.Width;
            else
                x += deltaX;

            if (y + deltaY > 0)             // top (higher value white band)
                y = 0;
            else if (ClientSize.Height - imgScreen.Height - deltaY > y) // bottom
                y = ClientSize.Height - imgScreen.Height;
            else
                y += deltaY;

            // Repaints only when the clamped offset actually changed.
            if (imgOffset.X != x || imgOffset.Y != y)
            {
                imgOffset.X = x;
                imgOffset.Y = y;
                Invalidate();
            }
        }
       
        /// <summary>
        /// Each wheel notch zooms by 5 percent around the pointer, in or out by the sign of Delta.
        /// </summary>
        private void Form1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (imgScreen == null)
                return;

            float factor = 1;
            if (e.Delta > 0)
                factor = 1.05f;
            else
                factor = .95f;

            ResizeImageEx(factor, e.Location);
        }
        /// <summary>
        /// Zooms imgScreen by factor while keeping the image point under location fixed on screen.
        /// Zooming out stops once the image no longer exceeds the window, and the new size is kept
        /// between the window size and three times the source size.
        /// </summary>
        private void ResizeImageEx(float factor, Point location)
        {
            // At or below window size, further zoom-out just resets the offset instead of
            // shrinking.
            if (factor < 1)     // make it smaller
            {
                if (imgScreen.Width <= ClientSize.Width ||
                    imgScreen.Height <= ClientSize.Height)
                {
                    imgOffset.X = imgOffset.Y = 0;
                    return;
                }
            }

            // New size rounded to nearest pixel and raised to at least the window size in each
            // dimension.
            Size size = new Size((int)(imgScreen.Width * factor + 0.5),
                                    (int)(imgScreen.Height * factor + 0.5));
            if (size.Width < ClientSize.Width)
                size.Width = ClientSize.Width;
            if (size.Height < ClientSize.Height)
                size.Height = ClientSize.Height;
            // Zoom-in beyond three times the source size is ignored entirely.
            if (size.Width > img.Width * 3 || size.Height > img.Height * 3)
                return;

            // The pointer's distance into the image grows by factor, so the offset shifts by the
            // difference: pointer at 200 with offset -100 is 300 in; at 1.05 it becomes 315, the
            // offset becomes -115, and -115 + 315 puts the same pixel back at 200.
            int deltaX = location.X - imgOffset.X;
            int deltaY = location.Y - imgOffset.Y;
            int deltaXFactor = (int)((location.X - imgOffset.X) * factor + 0.5);
            int deltaYFactor = (int)((location.Y - imgOffset.Y) * factor + 0.5);

            // bypassClientResize keeps window size and selection during zoom.
            ResizeImage(size, true);

            AdjustOffset(deltaX - deltaXFactor, deltaY - deltaYFactor);
        }

        /// <summary>
        /// Returns the palette or tool entry under location, or null; on a hit both menu areas are
        /// invalidated so highlights refresh.
        /// </summary>
        private VascAnnotation GetTool(Point location)
        {
            VascAnnotation annotated = null;
            // Before the first ResizeImage no palette exists to hit.
            if (symbolsScreen == null)
                return annotated;
            
            Rectangle symbolRect = new Rectangle(ClientSize.Width - symbolsOffset,
                                 ClientSize.Height - symbolsScreen.Height, 
                                 symbolsScreen.Width,
                                 symbolsScreen.Height);
            Rectangle toolsRect = new Rectangle(0, 0, tools.Width, tools.Height);
            if (symbolRect.Contains(location))
            {
                annotated = null;
                foreach (VascAnnotation a in annotateSymbols)
                {
                    RectangleF rect = new RectangleF(a.location.X,
                                                a.location.Y,
                                                symbolsScreen.Width,
                                                symbolsScreen.Height / annotateSymbols.Count);
                    if (rect.Contains(location))
                    {
                        annotated = a;

                        Invalidate(symbolRect);
                        Invalidate(toolsRect);
                        break; // explict break
                    }
                }
            }
            else if (toolsRect.Contains(location))
            {
                foreach (VascAnnotation a in annotateTools)
                {
                    RectangleF rect = new RectangleF(a.location.X,
                                                a.location.Y,
                                                tools.Width,                // width
                                                tools.Height/ annotateTools.Count); // height;
                    if (rect.Contains(location))
                    {
                        annotated = a;

                        Invalidate(symbolRect);
                        Invalidate(toolsRect);
                        break;
                    }
                }
            }

            return annotated;
        }

        /// <summary>
        /// Left click toggles tools, runs one-shot tool actions and places symbols or text; right
        /// click cancels the current selection. Without an image any click opens the load dialog.
        /// </summary>
        private void Form1_MouseClick(object sender, MouseEventArgs e)
        {
            // The next move after a click starts a fresh drag with new hit tests.
            dragging = false;
            if (imgScreen == null)
            {
                LoadButton_Click(null, null);
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Commits any open text entry before the click is interpreted.
                SaveAnnotationBox();

                Rectangle toolsRect = new Rectangle(0, 0, tools.Width, tools.Height);
                VascAnnotation annotated = GetTool(e.Location);
                if (annotated != null)
                {
                    // Clicking a tool selects it, clicking the selected tool again deselects it,
                    // and clicking a palette entry clears selSymbol, since palette selection
                    // happens on press in Dragging.
                    if (annotated.tool && (annotated != selSymbol))
                        selSymbol = annotated;
                    else
                        selSymbol = null;
                }
                else if (selSymbol != null && !selSymbol.tool)
                    selSymbol = null;

                // Only entries located inside the tool strip run the tool actions below.
                if(selSymbol != null && 
                    toolsRect.Contains((int)selSymbol.location.X, (int)selSymbol.location.Y))
                {
                    // The picked color is saved immediately, not only on close.
                    if (selSymbol.idx == (int)TOOLS.COLPICKER)
                    {
                        colPicker.Color = colSelected;
                        if (colPicker.ShowDialog() == DialogResult.OK)
                        {
                            colSelected = colPicker.Color;
                            SaveSetting();
                        }

                        Invalidate();
                        selSymbol = null;
                    }
                    else if (selSymbol.idx == (int)TOOLS.DELPEN)
                    {
                        // Removes every pen stroke at once.
                        annotates.RemoveAll(a => a.GetType() == typeof(VascAnnotationPen));

                        Invalidate();
                        selSymbol = null;
                    }
                    else if (selSymbol.idx == (int)TOOLS.DELTEXT)   // Texts
                    {
                        // A dragged text item is deleted only if the click lands on this tool's
                        // square cell, and other dragged items are left alone. Without a dragged
                        // item, every text annotation is removed.
                        if (selMoved != null)
                        {
                            Rectangle trashRect = Rectangle.Empty;
                            trashRect.X = (int)selSymbol.location.X;
                            trashRect.Y = (int)selSymbol.location.Y;
                            trashRect.Width = trashRect.Height = tools.Width;
                            if (selMoved.GetType() == typeof(VascAnnotationText) &&
                                trashRect.Contains(e.Location))
                            {
                                annotates.Remove(selMoved);
                                Invalidate();
                            }

                            selMoved = null;
                        }
                        else
                        {
                            annotates.RemoveAll(a => a.GetType() == typeof(VascAnnotationText));
                            Invalidate();
                        }

                        selSymbol = null;
                    }
                    else if (selSymbol.idx == (int)TOOLS.DELALL)
                    {
                        // With an annotation being dragged, only that one is removed, and only if
                        // the click lands on this icon's square cell; otherwise every annotation
                        // of all kinds is cleared.
                        if (selMoved != null)
                        {
                            Rectangle trashRect = Rectangle.Empty;
                            trashRect.X = (int)selSymbol.location.X;
                            trashRect.Y = (int)selSymbol.location.Y;
                            // The tool's cell is a square with the strip's width as its side.
                            trashRect.Width = trashRect.Height = tools.Width;
                            if (trashRect.Contains(e.Location))
                            {
                                annotates.Remove(selMoved);
                                Invalidate();
                            }
                        }
                        else
                        {
                            annotates.Clear();
                            Invalidate();
                        }

                        selMoved = null;
                        selSymbol = null;
                    }
                    else if (selSymbol.idx == (int)TOOLS.SAVE)
                    {
                        // Same save path as the save button, so overwrite-and-exit behavior
                        // applies here too.
                        SaveButton_Click(null, null);

                        Invalidate();
                        selSymbol = null;
                    }
                    else if (selSymbol.idx == (int)TOOLS.UNDO)
                    {
                        selMoved = null;
                        selSymbol = null;
                        // Removes only the most recently added annotation; an empty list leaves
                        // nothing to undo.
                        int count = annotates.Count();
                        if (count > 0)
                        {
                            annotates.RemoveAt(count - 1);
                            Invalidate();
                        }
                    }
                    else if (selSymbol.idx == (int)TOOLS.PEN)
                    {
                        // The Pen tool stays selected and shows the thickness slider to the right
                        // of the strip, one icon down.
                        penThicknessSlider.Show();
                        penThicknessSlider.Location = new Point(tools.Width, tools.Width);
                    }
                }

                // annotation (symbols, legends etc)
                if (selSymbol != null && selMoved == null && annotated == null)
                {
                    // A click with a palette entry selected places that symbol centered on the
                    // click, stored image-relative.
                    if (annotateSymbols.Contains(selSymbol)) // symbol tools
                    {
                        VascAnnotation va = new VascAnnotation();
                        va.idx = selSymbol.idx;
                        va.image = (Bitmap)selSymbol.image.Clone();
                        va.location.X = e.Location.X - (selSymbol.image.Width / 2);
                        va.location.Y = e.Location.Y - (selSymbol.image.Height / 2);
                        va.location.X -= imgOffset.X;
                        va.location.Y -= imgOffset.Y;
                        annotates.Add(va);

                        Rectangle invalidateRect = new Rectangle((int)va.location.X + imgOffset.X,
                                                (int)va.location.Y + imgOffset.Y,
                                                selSymbol.image.Width,
                                                selSymbol.image.Height);
                        Invalidate(invalidateRect);
                    }
                    else if (annotateTools.Contains(selSymbol)) // tools
                    {
                        // The Text tool opens the entry box at the click; Enter or the next click
                        // commits it.
                        if (selSymbol.idx == (int)TOOLS.TEXT)
                        {
                            AnnotationTextBox.Location = e.Location;
                            AnnotationTextBox.Show();
                            toolTip.SetToolTip(AnnotationTextBox, "Enter text");
                            AnnotationTextBox.Focus();
                        }
                    }
                }

                // Repaints the palette so a cleared selection loses its highlight.
                if (selSymbol == null)  // Symbol tools is not selected yet
                {
                    Rectangle rect = new Rectangle(ClientSize.Width - symbolsScreen.Width - 1,
                                    ClientSize.Height - symbolsScreen.Height,
                                    symbolsScreen.Width,
                                    symbolsScreen.Height);
                    Invalidate(rect);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Right click commits pending text, then cancels every selection and hides the
                // slider.
                SaveAnnotationBox();

                selSymbol = null;
                selMoved = null;
                selfreeformPt = null;

                penThicknessSlider.Hide();
                Invalidate();
            }
        }
        /// <summary>
        /// Turns the visible text box into a text annotation at the box's image-relative position
        /// in the current color; blank or whitespace-only text is discarded. Safe to call at any
        /// time, since it returns at once when the box is hidden.
        /// </summary>
        private void SaveAnnotationBox()
        {
            if (!AnnotationTextBox.Visible)
                return;
            AnnotationTextBox.Hide();
            toolTip.ToolTipTitle = "";
            toolTip.SetToolTip(this, "");

            // Trimmed text is what gets stored and drawn.
            AnnotationTextBox.Text = AnnotationTextBox.Text.Trim();
            if (string.IsNullOrEmpty(AnnotationTextBox.Text))
                return;

            VascAnnotationText vt = new VascAnnotationText();
            vt.idx = (int)TOOLS.TEXT;
            // Always true here, marking text as a tool annotation so ResizeImage keeps it out of
            // the palette icon refresh.
            vt.tool = (vt.idx == (int)TOOLS.TEXT) ? true : false;
            vt.col = colSelected;
            vt.text = AnnotationTextBox.Text;
            vt.location = AnnotationTextBox.Location;
            vt.location.X -= imgOffset.X;
            vt.location.Y -= imgOffset.Y;
            annotates.Add(vt);

            // Clears the box and selection so the next Text click starts fresh.
            AnnotationTextBox.Text = string.Empty;
            selSymbol = null;
            selMoved = null;
            selfreeformPt = null;

            Invalidate();
        }
        // The WPF save dialog sits in its own method so that the command-line save, which
        // needs no dialog, runs without WPF.
        private string AskSaveFilename()
        {
            Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.AddExtension = true;
            saveDlg.OverwritePrompt = true;
            saveDlg.FileName = "VascularDiagramNotation";
            saveDlg.Filter = "Image Files|*.png;*.bmp;*.jpg|All Files|*.*";

            bool? bReturn = saveDlg.ShowDialog();
            // Only an explicit cancel returns null, which the caller treats as abort.
            if (bReturn == false)
                return null;
            return saveDlg.FileName;
        }
        /// <summary>
        /// Renders the image and annotations at full source resolution into a new bitmap and writes
        /// it. View state is set to source size with zero offset, drawn with the export layout,
        /// saved, and then either the program exits after overwriting the opened file, or the saved
        /// file is opened and the previous view restored.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (imgScreen == null)
                return;

            string saveFilename = string.Empty;
            string[] arguments = Environment.GetCommandLineArgs();
            // Launched with the current image as its argument, the save goes straight back to that
            // file with no dialog.
            if (arguments.Count() > 1 && arguments[1] == imgFilename)
            {
                saveFilename = arguments[1];
            }
            else
            {
                saveFilename = AskSaveFilename();
                if (saveFilename == null)
                    return;
            }

            // Copy of the screen bitmap kept for its size when restoring the view afterwards.
            Bitmap prev = new Bitmap(imgScreen);
            Point prevOffset = imgOffset;
            imgOffset = Point.Empty;
            // The window is set to source size first so ResizeImage and Draw lay out the palette
            // legend relative to the full image.
            ClientSize = img.Size;
            ResizeImage(img.Size);

            Bitmap printImg = new Bitmap(imgScreen.Width, imgScreen.Height);
            Graphics g = Graphics.FromImage(printImg);
            // bPrint draws the legend and caption instead of menus.
            Draw(g, true);
            // The source bitmap is released before writing and reloaded from disk afterwards, so
            // the file can be replaced when saving over it.
            img.Dispose();

            string extension = Path.GetExtension(saveFilename);
            extension = extension.ToLower();

            // JPEG output uses an explicit quality of 92; any other extension goes through
            // Bitmap.Save, which picks the format itself.
            if (extension.Contains("jpg") || extension.Contains("jpeg")) // jpg
            {
                // Create an Encoder object based on the GUID
                // for the Quality parameter category. 
                System.Drawing.Imaging.Encoder myEncoder =
                    System.Drawing.Imaging.Encoder.Quality;

                // Get an ImageCodecInfo object that represents the JPEG codec.
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");

                // Create an EncoderParameter object. 
                // An EncoderParameter object has two parameters, a Type enumerator and
                // a Value enumerator.
                EncoderParameter myEncoderParameter = new EncoderParameter(
                    myEncoder,      // Encoder object ref
                    92L);           // Parameter reference

                // Create an EncoderParameters object. 
                // An EncoderParameters object has an array of EncoderParameter 
                // objects. In this case, there is only one 
                // EncoderParameter object in the array.
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                printImg.Save(saveFilename, myImageCodecInfo, myEncoderParameters);
            }
            else
                printImg.Save(saveFilename);

            // Reload the source so further editing and zooming still have it.
            img = new Bitmap(imgFilename); // reset for the next usage

            // Overwriting the opened file ends the session.
            if (imgFilename.Equals(saveFilename, StringComparison.CurrentCultureIgnoreCase))
            {
                // existing file has been overwritten
                Close();
                Application.Exit(); // stop form main loop

            }
            else
            {
                // Opens the saved file with its associated application, then restores the earlier
                // offset and size with a normal resize, which also re-clamps the offset.
                System.Diagnostics.Process.Start(saveFilename);
                imgOffset = prevOffset;
                ResizeImage(prev.Size);
            }
        }
        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Only file drops are accepted, shown with the copy cursor.
        /// </summary>
        private void VascularForm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Loads only the first dropped file, and only with a png, bmp or jpg extension in any
        /// letter case; anything else is ignored silently.
        /// </summary>
        private void VascularForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] s = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (s == null || s.Count() == 0)
                return;
            string sFile = s.First();
            if (string.IsNullOrEmpty(sFile))
                return;

            // A dot at position 0 or no dot at all means no usable extension.
            int idx = sFile.LastIndexOf('.');
            if (idx > 0)
            {
                string ext = sFile.Substring(idx);
                if (ext.Equals(".png", StringComparison.CurrentCultureIgnoreCase) ||
                    ext.Equals(".bmp", StringComparison.CurrentCultureIgnoreCase) ||
                    ext.Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
                {
                    imgFilename = sFile;
                    LoadImage(imgFilename);
                }
            }
        }

        /// <summary>
        /// Refits the image after a window size change. Maximized or tablet mode scales the image
        /// to cover the window with its aspect ratio kept; a normal window scales it along
        /// whichever dimension the user dragged. Without an image the offset is reset.
        /// </summary>
        private void VascularForm_Resize(object sender, EventArgs e)
        {
            // prevSize holds the client size from the previous call and is updated on exit.

            if (imgScreen != null && (imgScreen.Size != ClientSize || isTabletMode))
            {
                Size newSize = ClientSize;
                if (isTabletMode || 
                    WindowState == System.Windows.Forms.FormWindowState.Maximized)
                {
                    // Cover fit: a 1200 by 800 image (ratio 1.5) in a 1000 by 900 window (1.11)
                    // gets 900 * 1.5 = 1350 by 900, filling the height and overflowing the width
                    // for panning.
                    if ((float)img.Width / img.Height >
                        (float)ClientSize.Width / ClientSize.Height)
                    {
                        newSize.Width = (int)(newSize.Height * ((float)img.Width / img.Height));
                    }
                    else
                    {
                        newSize.Height = (int)(newSize.Width * ((float)img.Height / img.Width));
                    }
                }
                else
                {
                    // If the height matched the image before and changed now, the width follows
                    // the aspect ratio; otherwise a changed width drives the height.
                    if (prevSize.Height == imgScreen.Height &&
                        prevSize.Height != ClientSize.Height)
                    {
                        newSize.Width = (int)(newSize.Height * ((float)img.Width / img.Height));
                    }
                    else if (prevSize.Width == imgScreen.Width &&
                        prevSize.Width != ClientSize.Width)
                    {
                        newSize.Height = (int)(newSize.Width * ((float)img.Height / img.Width));
                    }
                }
                // Shrinks the window to the image in a dimension where the computed size came out
                // smaller, so no band remains.
                if (newSize.Width < ClientSize.Width ||
                    newSize.Height < ClientSize.Height)
                {
                    ClientSize = newSize;
                }

                // bypassClientResize keeps the window size just chosen.
                ResizeImage(newSize, true);
            }
            else
                imgOffset = Point.Empty;

            // Remembered for the next call's dimension test.
            prevSize = ClientSize;
        }

        /// <summary>
        /// Releasing a dragged annotation outside the client area deletes it.
        /// </summary>
        private void VascularForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && selMoved != null)
            {
                if (!this.ClientRectangle.Contains(e.Location))
                {
                    // dropped outside the form, remove it
                    annotates.Remove(selMoved);

                    Rectangle rect = Rectangle.Empty;
                    if (selMoved.image == null)
                    {
                        // Text has no bitmap to size a rectangle from, so the whole form is
                        // repainted.
                        Invalidate();
                    }
                    else
                    {
                        rect.X = (int)selMoved.location.X + imgOffset.X;
                        rect.Y = (int)selMoved.location.Y + imgOffset.Y;
                        rect.Width = selMoved.image.Width;
                        rect.Height = selMoved.image.Height;
                        Invalidate(rect);
                    }
                }
                selMoved = null;
            }
        }

        /// <summary>
        /// Enter commits the text; SuppressKeyPress stops the key from reaching the single-line
        /// box, which would otherwise beep.
        /// </summary>
        private void AnnotationTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SaveAnnotationBox();
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Builds a custom palette from legend strings found beside the image. Picks the most
        /// recently written ini file matching a fixed name pattern in the image's folder, reads up
        /// to 12 legends, crops the custom symbol resource to that many rows and draws each legend
        /// to the right of its icon. With no file or no legends the default palette stays.
        /// </summary>
        private void LoadCustomSymbols(string imgFile)
        {
            string symbolFile = string.Empty;
            DateTime dtMax = DateTime.MinValue;
            foreach (string iniFile in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(imgFile)),
                                     "3330000?.ini", SearchOption.TopDirectoryOnly))
            {
                DateTime dt = File.GetLastWriteTime(iniFile);

                // A strictly newer write time replaces the candidate, so ties keep the first file
                // found.
                if (string.IsNullOrEmpty(symbolFile) || dtMax.CompareTo(dt) < 0)
                {
                    symbolFile = iniFile;
                    dtMax = dt;
                }
            }

            if (string.IsNullOrEmpty(symbolFile))
                return;

            Ini ini = new Ini(symbolFile);

            srLegends.Clear();
            int i = 1;
            do
            {
                // Keys are zero-padded to three digits, so 1 becomes 001; reading stops at the
                // first missing or empty legend.
                string keyStr = string.Format("{0:D3}", i++);
                string legend = ini.GetValue(keyStr, "DiagramLegends");

                if (string.IsNullOrEmpty(legend))
                    break;

                srLegends.Add(legend);
            } while (i <= 12);

            if (srLegends.Count == 0)
                return;

            // The palette has exactly as many rows as legends.
            iSymbols = srLegends.Count;

            iSymbolHeight = 42;
            iSymbolBorder = 6;
            using (Bitmap bmp = new Bitmap(
                                    Properties.Resources.AnnotationSymbolsCustom))
            {
                // Keeps the top rows of the custom resource: four legends give 4 * 48 = 192
                // pixels.
                RectangleF rect = new RectangleF(0, 0, bmp.Width,
                            (iSymbolHeight + iSymbolBorder) * iSymbols);
                symbols = bmp.Clone(rect, bmp.PixelFormat);

                Graphics graf = Graphics.FromImage(symbols);
                Font drawFont = new System.Drawing.Font("Segoe UI", 20);
                SolidBrush drawBrush = new SolidBrush(Color.Black);

                // Text starts 1.2 row-heights from the left (57.6 pixels) and half a border down,
                // then moves 48 pixels per row to line up with each icon.
                PointF pt = new PointF((iSymbolHeight + iSymbolBorder) * 1.2f,
                                        iSymbolBorder / 2f);

                foreach (string legend in srLegends)
                {
                    // Draw string to screen.
                    graf.DrawString(legend, drawFont, drawBrush, pt);
                    pt.Y += iSymbolHeight + iSymbolBorder;
                }
            }
        }
        /// <summary>
        /// With a path on the command line, custom symbols load before the image so ResizeImage
        /// builds the palette from them; otherwise the tooltip prompts for a click.
        /// </summary>
        private void VascularForm_Load(object sender, EventArgs e)
        {
            string[] arguments = Environment.GetCommandLineArgs();
            if (arguments.Count() > 1)
            {
                imgFilename = arguments[1];
                if (!File.Exists(imgFilename))
                {
                    // A missing file leaves the form empty, so a click still opens the load
                    // dialog.
                    MessageBox.Show("Unable to open " + imgFilename);
                    return;
                }

                LoadCustomSymbols(imgFilename);

                LoadImage(imgFilename);
            }
            else
            {
                toolTip.SetToolTip(this, "Click to load image");
            }
        }

        /// <summary>
        /// Shows the current value immediately while the slider moves, rather than waiting for
        /// hover.
        /// </summary>
        private void PenThicknessSlider_ValueChanged(object sender, EventArgs e)
        {
            string info = string.Format("Adjust pen thickness {0}",
                                                        penThicknessSlider.Value);
            toolTip.SetToolTip(penThicknessSlider, info);
            toolTip.Show(info, penThicknessSlider);
        }

        /// <summary>
        /// Color is stored as its ARGB integer and thickness as the slider value.
        /// </summary>
        private void SaveSetting()
        {
            Registry.SetValue(keyName, "Color", colSelected.ToArgb());
            Registry.SetValue(keyName, "PenThickness", penThicknessSlider.Value);
        }
        /// <summary>
        /// Registry.GetValue returns null when the key does not exist and the given default when
        /// only the value is missing; either way a usable color and thickness result. Stored
        /// thickness is clamped into the slider range, so 30 becomes 20.
        /// </summary>
        private void ReadSetting()
        {
            object color = Registry.GetValue(keyName, "Color",
                                             Color.DarkBlue.ToArgb());
            if (color == null)
            {
                colSelected = Color.DarkBlue;
            }
            else
            {
                colSelected = Color.FromArgb((int)color);
            }

            object thickness = Registry.GetValue(keyName, "PenThickness",
                                                nPenThickness);
            if (thickness == null)
            {
                penThicknessSlider.Value = nPenThickness;
            }
            else
            {
                penThicknessSlider.Value = Math.Max(penThicknessSlider.Minimum,
                        Math.Min((int)thickness, penThicknessSlider.Maximum));
            }
        }
    }
}
