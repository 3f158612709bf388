/*
 * Renders OB growth charts as 480 by 360 JPG images. Each public entry point checks its exam,
 * initialises the chart factory and picks the Hadlock reference collection for its measurement. It
 * then hands that collection to Draw, together with the OB field prefix to read. Draw keeps the
 * band points that have an average and adds one mark for each fetus of each exam that has both a
 * gestational age and a value. It widens the axis range to fit every mark, then draws the axes,
 * the three band curves and the marks, with the current exam's marks drawn larger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using SRExchange;
using ZTable;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Draws the OB growth charts of the report as JPG files: a measurement (or the HC/AC ratio,
    /// or the fetal weight) against gestational age in weeks, over its reference band (lower,
    /// average and upper curve), with this exam's value of each fetus and the values of the prior
    /// exams of the pregnancy.
    /// </summary>
    public static class SRIOBDraw
    {
        /// <summary>
        /// These are the plot names PlotValueVsGA accepts. BPD, HC, AC, FL and EFW are also the OB
        /// field prefixes that FetusValue reads; for example, BPD for fetus 0 reads the field
        /// BPD_A.
        /// </summary>
        public const string BPD = "BPD";
        public const string HC = "HC";
        public const string AC = "AC";
        public const string FL = "FL";
        public const string HCAC = "HCAC";
        public const string EFW = "EFW";

        /// <summary>
        /// A fetus index picks both its field suffix and its mark colour. Each array holds three
        /// entries, which is why Draw caps the fetus count at 3.
        /// </summary>
        private static readonly string[] fetusSuffix = new string[] { "A", "B", "C" };
        private static readonly Color[] fetusColor = new Color[] { Color.Red, Color.Blue, Color.Green };

        /// <summary>
        /// Draws the BPD, HC, AC or FL chart into "&lt;file without .jpg&gt;_&lt;plot&gt;.jpg" and returns the
        /// files written. HCAC and EFW have charts of their own (PlotHCACRatio, PlotEFW), so they
        /// give an empty list here.
        /// </summary>
        public static List<string> PlotValueVsGA(int plurality, OB ob, List<OB> priors, string file, string plot)
        {
            List<string> files = new List<string>();
            // A null exam, or a plot name other than the four listed, writes nothing and returns
            // an empty list.
            if (ob == null || !(plot == BPD || plot == HC || plot == AC || plot == FL))
            {
                return files;
            }
            OBXChartFactory.Init();
            OBXDataCollection band;
            switch (plot)
            {
                case BPD: band = OBXChartFactory._Instance.CreateBPDHadlock1984Collection(double.NaN, 0); break;
                case HC: band = OBXChartFactory._Instance.CreateHCHadlock1984Collection(double.NaN, 0); break;
                case AC: band = OBXChartFactory._Instance.CreateACHadlock1984Collection(double.NaN, 0); break;
                default: band = OBXChartFactory._Instance.CreateFLHadlock1984Collection(double.NaN, 0); break;
            }
            // The chart is written next to the given file under a plot suffix. For example, the
            // file ob.jpg with plot HC gives ob_HC.jpg in the same folder.
            string target = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_" + plot + ".jpg");
            Draw(target, plot + " vs GA (cm)", band, plurality, ob, priors, plot);
            files.Add(target);
            return files;
        }

        public static void PlotHCACRatio(int plurality, OB ob, List<OB> priors, string file)
        {
            if (ob == null)
            {
                return;
            }
            OBXChartFactory.Init();
            // This writes to the given file unchanged and reads the fields HC_AC_Ratio_A,
            // HC_AC_Ratio_B and HC_AC_Ratio_C.
            Draw(file, "HC/AC vs GA", OBXChartFactory._Instance.CreateHC_ACHadlock1984Collection(double.NaN, 0), plurality, ob, priors, "HC_AC_Ratio");
        }

        public static void PlotEFW(SrExchange srExch, OB ob, List<OB> priors, string file)
        {
            if (ob == null)
            {
                return;
            }
            OBXChartFactory.Init();
            // The fetus count comes from srExch.plurality, so srExch is dereferenced here.
            Draw(file, "EFW vs GA (g)", OBXChartFactory._Instance.CreateEFWHadlock1991Collection(double.NaN, 0), srExch.plurality, ob, priors, EFW);
        }

        /// <summary>
        /// Gestational age of an exam in weeks: the assigned GA, else the GA by LMP (both kept in
        /// days); null when neither is known.
        /// </summary>
        private static double? GAWeeks(OB ob)
        {
            // The assigned GA wins over the GA by LMP. For example, 196 days gives 28.0 weeks.
            float? days = ob.AssignedGA.HasValue ? ob.AssignedGA : ob.GAbyLMP;
            return days.HasValue ? days.Value / 7.0 : (double?)null;
        }

        private static double? FetusValue(OB ob, string column, int fetus)
        {
            // A field name that OB does not have yields null, and that fetus is then skipped.
            FieldInfo fi = typeof(OB).GetField(column + "_" + fetusSuffix[fetus]);
            float? v = fi != null ? (float?)fi.GetValue(ob) : null;
            return v.HasValue ? v.Value : (double?)null;
        }

        private static void Draw(string file, string title, OBXDataCollection band, int plurality, OB ob, List<OB> priors, string column)
        {
            List<MyDataPoint> pts = band.Current.Where(p => !double.IsNaN(p.Average)).ToList();
            // The plurality is clamped to the range 1 to 3. For example, 0 gives 1 and 5 gives 3.
            int fetuses = Math.Max(1, Math.Min(plurality, 3));

            double xMin = pts.Min(p => p.Week), xMax = pts.Max(p => p.Week);
            // The minimum and maximum are taken over both the lower and upper curves, so the range
            // holds either way round.
            double yMin = pts.Min(p => Math.Min(p.Lower, p.Upper)), yMax = pts.Max(p => Math.Max(p.Lower, p.Upper));
            List<Tuple<double, double, int, bool>> marks = new List<Tuple<double, double, int, bool>>();
            List<OB> exams = new List<OB> { ob };
            if (priors != null)
            {
                exams.AddRange(priors);
            }
            foreach (OB exam in exams)
            {
                double? ga = GAWeeks(exam);
                if (!ga.HasValue)
                {
                    continue;
                }
                for (int f = 0; f < fetuses; f++)
                {
                    double? v = FetusValue(exam, column, f);
                    if (v.HasValue)
                    {
                        // Each mark records its week, its value, its fetus index and whether it
                        // belongs to this exam. That last flag is a reference comparison with ob.
                        marks.Add(new Tuple<double, double, int, bool>(ga.Value, v.Value, f, exam == ob));
                        // Widening the range keeps marks that fall outside the reference band on
                        // the chart.
                        xMin = Math.Min(xMin, ga.Value); xMax = Math.Max(xMax, ga.Value);
                        yMin = Math.Min(yMin, v.Value); yMax = Math.Max(yMax, v.Value);
                    }
                }
            }

            const int width = 480, height = 360, left = 50, right = 15, top = 30, bottom = 35;
            // X maps xMin to pixel 50 and xMax to pixel 465. For example, with a range of 14 to 40
            // weeks, 27 weeks maps to 50 + 13/26 × 415 = 257.5.
            Func<double, float> X = x => (float)(left + (x - xMin) / (xMax - xMin) * (width - left - right));
            // Y is inverted so that yMin sits at the bottom edge, pixel 325, and yMax at the top
            // edge, pixel 30.
            Func<double, float> Y = y => (float)(height - bottom - (y - yMin) / (yMax - yMin) * (height - top - bottom));

            using (Bitmap bmp = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
            {
                g.Clear(Color.White);
                g.DrawString(title, font, Brushes.Black, left, 8);
                g.DrawLine(Pens.Black, left, height - bottom, width - right, height - bottom);
                g.DrawLine(Pens.Black, left, top, left, height - bottom);
                g.DrawString(xMin.ToString("0"), font, Brushes.Black, left - 5, height - bottom + 4);
                g.DrawString(xMax.ToString("0") + " wks", font, Brushes.Black, width - right - 40, height - bottom + 4);
                g.DrawString(yMax.ToString("0.##"), font, Brushes.Black, 2, top - 6);
                g.DrawString(yMin.ToString("0.##"), font, Brushes.Black, 2, height - bottom - 12);

                g.DrawLines(Pens.Gray, pts.Select(p => new PointF(X(p.Week), Y(p.Lower))).ToArray());
                g.DrawLines(Pens.Black, pts.Select(p => new PointF(X(p.Week), Y(p.Average))).ToArray());
                g.DrawLines(Pens.Gray, pts.Select(p => new PointF(X(p.Week), Y(p.Upper))).ToArray());

                foreach (var m in marks)
                {
                    using (Brush b = new SolidBrush(fetusColor[m.Item3]))
                    {
                        // Marks from this exam get radius 5 and marks from prior exams get radius
                        // 3, while the colour tells the fetuses apart.
                        float r = m.Item4 ? 5f : 3f;
                        g.FillEllipse(b, X(m.Item1) - r, Y(m.Item2) - r, 2 * r, 2 * r);
                    }
                }
                bmp.Save(file, ImageFormat.Jpeg);
            }
        }
    }
}
