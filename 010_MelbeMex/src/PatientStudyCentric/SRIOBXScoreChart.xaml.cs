/*
 * Shows a data collection as a chart in a WPF window and can save that chart as a JPEG. The
 * constructor binds the collection to the chart and builds the chart title, the Y-axis title and
 * the output file name from its string arguments. Callers then set axis limits, X legends and
 * extra points through the public methods before showing the window. When the window loads in
 * invisible mode, it renders the chart to a file in the temp path and closes itself. Otherwise it
 * sits at the right edge of the work area until Save or Cancel records the outcome in the public
 * flags.
 */
using Infragistics.Controls.Charts;
using SyroTec;
using Settings = SyroTec.Settings;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for SRIOBXScoreChart.xaml
    /// </summary>
    public partial class SRIOBXChart : Window
    {

        /// <summary>
        /// Becomes true only through the Save button, and Cancel resets it to false, so callers
        /// read it after the window closes.
        /// </summary>
        public bool bSaved = false;
        public bool bShowInReport = false;
        public bool existingImage = false;
        public string savedFileName;
        public bool isFetal { get; private set; }
		OBXDataCollection myData;
        private bool invisibleMode;



        public bool bForReport
        {
            get
            {

                return chkForReport.IsChecked.Value;
            }
        }


        public SRIOBXChart()
        {
            myData = new OBXDataCollection();
            InitializeComponent();

        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so OBXChart and its axes exist before
        /// they are configured here.
        /// </summary>
        public SRIOBXChart(string lblstring, string units, OBXDataCollection dataPoints, string measurementNm, string fetus, bool nvisibleMode, bool existgImage):this()
        {

            invisibleMode = nvisibleMode;
            if (invisibleMode)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                // The window is moved off-screen and kept out of the taskbar, so it can still load
                // and render without being seen.
                this.Left = -2000;
                this.Top = -2000;
                this.ShowInTaskbar = false;
            }
            this.OBXChart.DataContext = null;
            myData = dataPoints;

            this.OBXChart.DataContext = dataPoints;

            // The suffix is derived from the lowercased fetus text, e.g. "Fetus B" gives "fetus b"
            // and then "B", and a plain "fetus" gives "A". Text such as "fetus d" matches no
            // branch and stays whole.
            isFetal = fetus.ToLower().Contains("fetus");
            var fetusAux = fetus.ToLower();
            if (isFetal)
            {
                if(fetusAux == "fetus" || fetusAux.Contains("fetus a"))            
                    fetusAux = "A";
                if (fetusAux.Contains("fetus b"))
                    fetusAux = "B";
                if (fetusAux.Contains("fetus c"))
                    fetusAux = "C";
            }

            if (isFetal)
                this.OBXChart.Title = lblstring + " " + fetusAux;
            else
                this.OBXChart.Title = lblstring;
            this.Title = "";



            // First() throws if the chart has no NumericYAxis, so the null check only covers a
            // failed cast.
            var yAxis = this.OBXChart.Axes.Where(ax => ax is NumericYAxis).First() as NumericYAxis;
            if (yAxis != null)
            {
                yAxis.Title = lblstring + (string.IsNullOrEmpty(units) ? "" : " (" + units + ")");
            }

            if (isFetal)
                savedFileName = measurementNm.Replace(" ", "_") + "_" + fetusAux;
            else
                savedFileName = measurementNm.Replace(" ", "_");
            existingImage = existgImage;

        }

        public void SetWeeksAxisStart(int weeksAxisStart)
        {
            var xAxis = this.OBXChart.Axes.Where(ax => ax is NumericXAxis).First() as NumericXAxis;
            if (xAxis != null)
            {
                xAxis.MinimumValue = weeksAxisStart;
            }
        }

        public void SetWeeksAxisMax(int weeksAxisMAX, double step = 1)
        {
            var xAxis = this.OBXChart.Axes.Where(ax => ax is NumericXAxis).First() as NumericXAxis;
            if (xAxis != null)
            {
                xAxis.MaximumValue = weeksAxisMAX;
                // A step of 1 keeps the axis's existing interval. Any other step becomes the major
                // interval, and minor gridlines are hidden.
                if (step != 1)
                {
                    xAxis.Interval = step;
                    xAxis.MinorInterval = 0;
                    xAxis.MinorStrokeThickness = 0;
                }
            }
        }

        public void SetYAxisMax(double maxAxis, double step)
        {
            var xAxis = this.OBXChart.Axes.Where(ax => ax is NumericYAxis).First() as NumericYAxis;
            if (xAxis != null)
            {
                xAxis.MaximumValue = maxAxis;
                // The step sets the minor interval only, while the major interval stays unchanged.
                xAxis.MinorInterval = step;
            }
        }

        public void SetXLegend(string graphDefXMinLegend, string graphDefXMaxLegend)
        {
            xminLegend.Content = graphDefXMinLegend;
            xmaxLegend.Content = graphDefXMaxLegend;
        }

        private void Chart_Loaded(object sender, RoutedEventArgs e)
        {
            if (!invisibleMode) { 
                //Place the window at the right
                var desktopWorkingArea = SystemParameters.WorkArea;
                this.Left = desktopWorkingArea.Right - this.Width;
            }
            // A null collection passed to the constructor is replaced here, so the chart always
            // has a data context.
            if (myData == null)
            {
                myData = new OBXDataCollection(25);
                this.OBXChart.DataContext = myData;
            }


            // Saving happens in Loaded, so the image reflects every axis setting and point applied
            // between construction and Show.
            if (invisibleMode) { 
                SaveToJPG();
                this.Close();
            }

            // The checkbox starts checked when the caller reports an existing image.
            this.chkForReport.IsChecked = existingImage;  

        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            bSaved = true;
            bShowInReport = this.chkForReport.IsChecked.HasValue && this.chkForReport.IsChecked.Value;
            if (bShowInReport == true)
            {
                SaveToJPG();
            }
            Close();
        }

        private void SaveToJPG()
        {
            // The grid is rendered at the border's current pixel size and 96 DPI, so it must
            // already be laid out.
            RenderTargetBitmap renderBitmap1x1 = new RenderTargetBitmap((int)OBXGridBorder.ActualWidth, (int)OBXGridBorder.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            renderBitmap1x1.Render(OBXGrid);

            string SaveFile = Settings.settings.TEMPPATH + savedFileName + ".jpg";
            // If savedFileName already ends in ".jpg", it is used by itself as the full path
            // instead of being appended to TEMPPATH.
            if (SaveFile.EndsWith(".jpg.jpg"))
            {
                SaveFile = savedFileName;
            }
            // The old file is deleted first because OpenOrCreate does not truncate, and a smaller
            // new image would otherwise leave old trailing bytes. A failed delete is retried once
            // after a full garbage collection.
            if (System.IO.File.Exists(SaveFile) == true)
            {
                try
                {
                    System.IO.File.Delete(SaveFile);
                }
                catch
                {
                    GC.Collect(2);
                    try
                    {
                        System.IO.File.Delete(SaveFile);
                    }
                    catch
                    {

                    }
                }

            }
            // Write errors are swallowed, so callers get no sign that the image was not saved.
            try
            {
                using (Stream s = System.IO.File.Open(SaveFile, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite))
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder
                    {
                        QualityLevel = 100,
                        Frames = { BitmapFrame.Create(renderBitmap1x1) }
                    };
                    encoder.Save(s);
                    s.Close();
                    s.Dispose();
                }
            }
            catch (Exception)
            {

            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bSaved = false;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void AddPrior(double actual, double week)
        {
            // The value and week are forwarded to the data collection with a fixed third argument
            // of 1.
            myData.AddPriorDataPointByWeek(actual, week, 1);
        }
    }
}
