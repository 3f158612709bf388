/*
 * Checks two structured-report chart builders. The first is the head-circumference reference
 * series from OBXChartFactory, with current and prior readings placed on their weeks. The second
 * is the SRIOBDraw plot, which writes one image per drawn measurement beside the given file name.
 */
using System;
using System.IO;
using System.Linq;
using MelbeMex.PatientStudyCentric;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    public class SrPaneTests
    {
        [Fact]
        public void HCReferenceCurveCarriesTheCurrentAndPriorReadings()
        {
            // Init is called first to set up _Instance.
            OBXChartFactory.Init();
            OBXDataCollection hc = OBXChartFactory._Instance.CreateHCHadlock1984Collection(17.5, 20);
            hc.AddPriorDataPointByWeek(11.2, 16, 1);

            // The series has 29 weekly points starting at week 12, so it runs from week 12 to week
            // 40. Weeks with no reading carry NaN in Current.
            Assert.Equal(29, hc.Current.Count);
            MyDataPoint first = hc.Current[0];
            Assert.Equal(12, first.Week);
            Assert.Equal(4.8, first.Lower, 3);
            Assert.Equal(8.8, first.Upper, 3);
            Assert.True(double.IsNaN(first.Current));
            MyDataPoint week20 = hc.Current.Single(p => p.Week == 20);
            Assert.Equal(17.5, week20.Current);
            Assert.Equal(17.7, week20.Average, 3);
            // The prior reading added for week 16 lands in Prior of that week's point, apart from
            // Current.
            Assert.Equal(11.2, hc.Current.Single(p => p.Week == 16).Prior);
        }

        [Fact]
        public void BiometryChartIsDrawnFromTheExamMeasurements()
        {
            string dir = Path.Combine(Path.GetTempPath(), "srpane_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ob = new ZTable.OB { BPD_A = 4.6f, AssignedGA = 140 };
            string file = Path.Combine(dir, "GA_1_UID.jpg");

            // The image name is the given file name with the measurement's name appended. Asking
            // for HCAC draws nothing and returns an empty list, because the exam holds no HC or AC
            // values.
            var files = SRIOBDraw.PlotValueVsGA(1, ob, null, file, SRIOBDraw.BPD);
            Assert.Equal(new[] { Path.Combine(dir, "GA_1_UID_BPD.jpg") }, files);
            Assert.True(File.Exists(files[0]));
            Assert.Empty(SRIOBDraw.PlotValueVsGA(1, ob, null, file, SRIOBDraw.HCAC));
        }
    }
}
