/*
 * Tests of the obstetric date and size helpers and of the BSA and BMI calculations, using fixed
 * dates and measurements whose results can be checked by hand.
 */
using System;
using Xunit;
using ZTable;

namespace FrontEnd.Tests.SRExchange
{
    public class ObTests
    {
        [Fact]
        public void GestationalAgeAndDueDateFromLmp()
        {
            var lmp = new DateTime(2024, 1, 1);
            var study = new DateTime(2024, 5, 22);
            // 2024 is a leap year: January 31 + February 29 + March 31 + April 30 + 21 days of May
            // = 142 days, which is 20 weeks 2 days.
            Assert.Equal("20w2d", OB.CalcLMPCD(study, lmp));
            // The due date is 280 days after the LMP: January 1 plus 274 days is October 1, and 6
            // more days give October 7.
            Assert.Equal(new DateTime(2024, 10, 7), OB.CalEDD(lmp));
            // From a gestational age, the remaining 280 − 142 = 138 days are added to the study
            // date.
            Assert.Equal(study.AddDays(280 - 142), OB.CalcEDDByGA(study, "20w2d"));
        }

        /// <summary>
        /// "33wd" has no day count and reads as 33 × 7 = 231 days; a bare number is taken as days.
        /// </summary>
        [Theory]
        [InlineData("33wd", 231f)]
        [InlineData("145", 145f)]
        public void GaTextReadsAsDays(string text, float days)
        {
            Assert.Equal(days, GA.GetDays(text));
        }

        [Fact]
        public void UnreadableGaHasNoDays()
        {
            Assert.Null(GA.GetDays("soon"));
            // An unreadable age gives DateTime.MinValue rather than an exception.
            Assert.Equal(DateTime.MinValue, OB.CalcEDDByGA(DateTime.Today, "soon"));
        }

        [Fact]
        public void MeasurementGivesGaAndPercentile()
        {
            uint? days;
            Assert.True(GA.CalcGA_days("FL", 3.3, out days));
            // 19 to 21 weeks is 133 to 147 days.
            Assert.InRange(days.Value, 19u * 7, 21u * 7);
            Assert.InRange(Percentile.Get_FL_Percentile(3.3, days.Value / 7.0), 40.0, 60.0);
            Assert.False(GA.CalcGA_days("Nose", 3.3, out days));
            Assert.True(Percentile.Get_EFW_Percentile(4000, 30) > 97);
        }

        [Fact]
        public void BsaAndBmiAgreeInBothUnits()
        {
            double metric = SrCalc.CalcBSAWithUnits(180, 80, false, BSAType.Mosteller);
            // Mosteller: √(180 × 80 / 3600) = √4 = 2.0.
            Assert.Equal(2.0, metric);
            // The same person measured in inches and pounds must give the same value.
            Assert.Equal(metric, SrCalc.CalcBSAWithUnits(180 / 2.54, 80 * SrCalc.KG_TO_LB_FACTOR, true, BSAType.Mosteller));
            Assert.NotEqual(metric, SrCalc.CalcBSAWithUnits(180, 80, false, BSAType.Haycock));
            // 80 / 1.8² = 24.69, rounded to one decimal.
            Assert.Equal(24.7, SrCalc.GetBMI(180, 80, false));
        }
    }
}
