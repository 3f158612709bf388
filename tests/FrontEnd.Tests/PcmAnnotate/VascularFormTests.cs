/*
 * End-to-end tests of the vascular annotation form. AsCommandLine sets the process arguments to an
 * image file, shows a VascularForm, runs the test body and then restores the arguments. The body
 * calls the form's private mouse, key and message handlers through reflection, as Windows would,
 * and reads private fields the same way. It then checks the saved image, the registry settings or
 * the form's state. Each test makes its own white image in a new temp folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using PcmAnnotate;
using Xunit;

namespace FrontEnd.Tests.PcmAnnotate
{
    /// <summary>
    /// Drives VascularForm as `PcmAnnotate image` does: the process command line is set to the
    /// image (Mono runtime call), the form is shown, and its own handlers get the mouse events.
    /// Client 600 x 400: the tools strip is 8 cells of 48 px at the left, the symbol strip rows
    /// are 42 px at the right, starting at y = -20.
    /// </summary>
    public class VascularFormTests
    {
        /// <summary>
        /// Registry key where the form is expected to write pen thickness and colour on save; the
        /// test reads it back with Registry.GetValue.
        /// </summary>
        const string keyName = @"HKEY_CURRENT_USER\SOFTWARE\NorreDor\PcmAnnotate";

        /// <summary>
        /// Mono embedding call that replaces what Environment.GetCommandLineArgs returns, so the
        /// form sees the image as its argument; it only resolves when running under Mono.
        /// </summary>
        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, string[] argv);

        static T Get<T>(VascularForm f, string field)
        {
            // Reads a private instance field; a misspelt name makes GetField return null, which
            // then throws a NullReferenceException here.
            return (T)typeof(VascularForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }

        static void Call(VascularForm f, string handler, params object[] args)
        {
            // Invokes a private instance method; exceptions thrown by the handler arrive wrapped
            // in TargetInvocationException.
            typeof(VascularForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, args);
        }

        static void Mouse(VascularForm f, string handler, MouseButtons b, int x, int y, int delta = 0)
        {
            // Uses one click and the given wheel delta, and passes the form itself as the sender.
            Call(f, handler, f, new MouseEventArgs(b, 1, x, y, delta));
        }

        /// <summary>
        /// Presses in the symbol strip row and releases at (x, y), as a mouse drag does.
        /// </summary>
        static void DragSymbol(VascularForm f, int row, int x, int y)
        {
            // Press point: x = 579 is 21 px from the right edge, and y is the middle of the row,
            // e.g. row 5 gives -20 + 210 + 21 = 211, row 0 gives 1 and row 3 gives 127.
            Mouse(f, "Form1_MouseMove", MouseButtons.Left, 579, -20 + row * 42 + 21);
            Mouse(f, "Form1_MouseMove", MouseButtons.Left, x, y);
            // Click and button-up at the drop point, then a move with no button so the form leaves
            // its drag state.
            Mouse(f, "Form1_MouseClick", MouseButtons.Left, x, y);
            Mouse(f, "VascularForm_MouseUp", MouseButtons.Left, x, y);
            Mouse(f, "Form1_MouseMove", MouseButtons.None, x, y);
        }

        static void PenStroke(VascularForm f, Point from, Point to)
        {
            // Clicks tool cell 1 (x 24, y 72), the cell this helper picks before drawing.
            Mouse(f, "Form1_MouseClick", MouseButtons.Left, 24, 48 + 24);
            // Eleven moves with the left button held, for i = 0 to 10 along the line. For
            // (100,300) to (250,350), the midpoint at i = 5 is (175,325), the pixel the save test
            // checks.
            for (int i = 0; i <= 10; ++i)
                Mouse(f, "Form1_MouseMove", MouseButtons.Left,
                      from.X + (to.X - from.X) * i / 10, from.Y + (to.Y - from.Y) * i / 10);
            // A move with no button ends the stroke.
            Mouse(f, "Form1_MouseMove", MouseButtons.None, to.X, to.Y);
        }

        static string NewImage(string name, int w, int h, ImageFormat format)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pcmannotate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            // A plain white bitmap, so any drawn pixel differs from the background; it is saved in
            // the requested format.
            using (Bitmap b = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.White);
                b.Save(file, format);
            }
            return file;
        }

        /// <summary>
        /// Runs body with a shown form started as `PcmAnnotate image`.
        /// </summary>
        static void AsCommandLine(string image, Action<VascularForm> body)
        {
            // Kept so the finally block can give the test runner its own arguments back.
            string[] args = Environment.GetCommandLineArgs();
            // Argument 0 is the program name and argument 1 is the image.
            mono_runtime_set_main_args(2, new[] { "PcmAnnotate.exe", image });
            VascularForm form = new VascularForm();
            try
            {
                form.Show();
                // Lets the load and show handlers and the layout run before the body drives the
                // form.
                Application.DoEvents();
                body(form);
            }
            finally
            {
                // SAVE disposes the form itself, so only a form that is still open is disposed
                // here.
                if (!form.IsDisposed)
                    form.Dispose();
                mono_runtime_set_main_args(args.Length, args);
            }
        }

        [Fact]
        public void SymbolAndPenStrokeAreSavedOverTheImageAndSettingsWritten()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            AsCommandLine(png, f =>
            {
                Assert.Equal(new Size(600, 400), f.ClientSize);
                // Thickness 7 must come back from the registry after SAVE.
                Get<TrackBar>(f, "penThicknessSlider").Value = 7;
                DragSymbol(f, 5, 300, 200);
                PenStroke(f, new Point(100, 300), new Point(250, 350));
                // Cell 5 (y 264) is SAVE; it writes over the image and closes the form.
                Mouse(f, "Form1_MouseClick", MouseButtons.Left, 24, 5 * 48 + 24);   // SAVE
                Assert.True(f.IsDisposed);
            });

            Assert.Equal(7, Registry.GetValue(keyName, "PenThickness", null));
            int color = (int)Registry.GetValue(keyName, "Color", null);
            using (Bitmap saved = new Bitmap(png))
            {
                Assert.Equal(new Size(600, 400), saved.Size);
                // The symbol dragged from row 5 was dropped at (300,200) and is expected to paint
                // Teal there.
                Assert.Equal(Color.Teal.ToArgb(), saved.GetPixel(300, 200).ToArgb());
                // Midpoint of the pen stroke, drawn in the colour the form stored under "Color".
                Assert.Equal(color, saved.GetPixel(175, 325).ToArgb());
                // A point far from both marks stays white, so the save kept the background.
                Assert.Equal(Color.White.ToArgb(), saved.GetPixel(450, 100).ToArgb());
            }
        }

        [Fact]
        public void BareFileNameInTheCurrentFolderLoads()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            string cwd = Environment.CurrentDirectory;
            // A bare file name only resolves against the current folder, which the finally block
            // restores.
            Environment.CurrentDirectory = Path.GetDirectoryName(png);
            try
            {
                AsCommandLine("diagram.png", f => Assert.Equal(new Size(600, 400), Get<Bitmap>(f, "imgScreen").Size));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void DraggingOneEdgeKeepsTheAspectRatio()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            AsCommandLine(png, f =>
            {
                // A height of 500 over the 400-px image is a factor of 1.25, so the width follows
                // to 600 × 1.25 = 750 and the 3:2 ratio is kept.
                f.ClientSize = new Size(600, 500);
                Assert.Equal(new Size(750, 500), Get<Bitmap>(f, "imgScreen").Size);
            });
        }

        [Fact]
        public void NewestLegendFileGivesTheStripUpToTheFirstMissingKey()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            string dir = Path.GetDirectoryName(png);
            // The older file lists three legends and is backdated by an hour, so the newer
            // 33300002.ini must be the one that is read.
            File.WriteAllText(Path.Combine(dir, "33300001.ini"), "[DiagramLegends]\r\n001=Old\r\n002=Old2\r\n003=Old3\r\n");
            File.SetLastWriteTime(Path.Combine(dir, "33300001.ini"), DateTime.Now.AddHours(-1));
            // Keys 001 and 002 are read; 003 is missing, so reading stops there and 004 is never
            // reached.
            File.WriteAllText(Path.Combine(dir, "33300002.ini"), "[DiagramLegends]\r\n001=Stenosis\r\n002=Occlusion\r\n004=Skipped\r\n");

            AsCommandLine(png, f =>
            {
                Assert.Equal(new[] { "Stenosis", "Occlusion" }, Get<List<string>>(f, "srLegends"));
                // One strip symbol per legend.
                Assert.Equal(2, Get<IList>(f, "annotateSymbols").Count);
            });
        }

        [Fact]
        public void ZoomedJpegIsOverwrittenAtItsOriginalSize()
        {
            string jpg = NewImage("diagram.jpg", 400, 300, ImageFormat.Jpeg);
            AsCommandLine(jpg, f =>
            {
                // Two wheel steps of 120 zoom in around the centre, making the on-screen bitmap
                // wider than the file.
                Mouse(f, "Form1_MouseWheel", MouseButtons.None, 200, 150, 120);
                Mouse(f, "Form1_MouseWheel", MouseButtons.None, 200, 150, 120);
                Assert.True(Get<Bitmap>(f, "imgScreen").Width > 400);
                // A horizontal stroke through the centre: point i = 5 lands exactly on (200,150).
                PenStroke(f, new Point(150, 150), new Point(250, 150));
                Mouse(f, "Form1_MouseClick", MouseButtons.Left, 24, 5 * 48 + 24);   // SAVE
            });

            byte[] head = new byte[2];
            using (FileStream fs = File.OpenRead(jpg))
                fs.Read(head, 0, 2);
            // The file still starts with the JPEG start-of-image marker, so it was written as JPEG
            // rather than in another format under a .jpg name.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, head);
            using (Bitmap saved = new Bitmap(jpg))
            {
                // The image is saved at the file's own 400 × 300, not at the zoomed size, and the
                // stroke is mapped back so the centre pixel is dark.
                Assert.Equal(new Size(400, 300), saved.Size);
                Color c = saved.GetPixel(200, 150);
                Assert.True(c.R + c.G + c.B < 300);
            }
        }

        [Fact]
        public void SymbolsDroppedOnDeleteTextLeaveTextAndSymbols()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            AsCommandLine(png, f =>
            {
                // Cell 3 (y 168) picks the text tool; the click at (200,100) places the text box
                // there.
                Mouse(f, "Form1_MouseClick", MouseButtons.Left, 24, 3 * 48 + 24);   // TEXT
                Mouse(f, "Form1_MouseClick", MouseButtons.Left, 200, 100);
                Mouse(f, "Form1_MouseMove", MouseButtons.None, 200, 100);
                Get<TextBox>(f, "AnnotationTextBox").Text = "stenosis";
                // Return commits the typed text as an annotation.
                Call(f, "AnnotationTextBox_KeyDown", f, new KeyEventArgs(Keys.Return));

                // Cell 4 (y 216) is DELTEXT; symbol rows 0 and 3 are dropped onto it.
                DragSymbol(f, 0, 24, 4 * 48 + 24);   // onto DELTEXT
                DragSymbol(f, 3, 24, 4 * 48 + 24);
                IList annotates = Get<IList>(f, "annotates");
                // One text and two symbols: dropping onto DELTEXT neither deletes the text nor
                // discards the symbols.
                Assert.Equal(3, annotates.Count);
                Assert.IsType<VascAnnotationText>(annotates[0]);
            });
        }

        [Fact]
        public void SlateModeNoticeSwitchesToTabletMode()
        {
            string png = NewImage("diagram.png", 600, 400, ImageFormat.Png);
            AsCommandLine(png, f =>
            {
                Assert.False(Get<bool>(f, "isTabletMode"));
                IntPtr name = Marshal.StringToHGlobalUni("ConvertibleSlateMode");
                try
                {
                    // 0x001A is the Windows settings-change message; lParam points at the UTF-16
                    // name of the changed setting, here the slate-mode notice.
                    Call(f, "WndProc", Message.Create(f.Handle, 0x001A, IntPtr.Zero, name));
                }
                finally
                {
                    // The name is freed only after the handler has returned, because the handler
                    // reads it through the pointer.
                    Marshal.FreeHGlobal(name);
                }
                Assert.True(Get<bool>(f, "isTabletMode"));
            });
        }
    }
}
