using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelbeMex.PatientStudyCentric;
using MelbeMex.PatientStudyCentric.DicomOp;
using SyroTec.Common;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    public class ReadingPanelTests
    {
        // Values in PatientStudyModel.StudyColumns order, as the server returns them.
        private static List<string> Row(string key, string date, string status)
        {
            return new List<string> { key, "OWN", "M1", "ACC" + key, "Doe", "Jane", "Q", "Doe, Jane", "F", "1970-02-03", date, "US",
                "Echo", "HEART", "EX1", "Dr Read", "Dr Ref", status, status, "", "n1", "n2", "pain", "dx", "ER", "STAT", "1.2." + key, "ORD", "SRC", date };
        }

        [Fact]
        public void EachStudyWaitsWithAnEmptyReportEntryUntilFetched()
        {
            DataTable dt = PatientStudyModel.ToDataTable(new List<List<string>> { Row("CUR", "2023-06-01 08:00:00", "2"), Row("OLD", "2022-01-01 10:00:00", "8") });
            StudyClass current = DataAdapter.ConvertAsStudyClass(dt.Rows[0]);

            // The current study among the priors is kept once.
            ReadingPanelPriors priors = new ReadingPanelPriors(current, new[] { dt.Rows[1], dt.Rows[0] }, "");

            Assert.Equal(new[] { "CUR", "OLD" }, priors.ReportStudyResults.Keys.ToArray());
            Assert.True(priors.ReportStudyResults["CUR"].bCurrentStudy);
            Assert.False(priors.ReportStudyResults["OLD"].bCurrentStudy);
            Assert.Equal("Rpt Signed", priors.ReportStudyResults["OLD"].status);
            Assert.Equal("2022-01-01 10:00:00", priors.ReportStudyResults["OLD"].StudyDateTime);
            ReportClass[] waiting = priors.ReportResults["OLD|0"];
            Assert.Single(waiting);
            Assert.Equal("", waiting[0].FileName);
            Assert.Equal(0, priors.getDataFromPQR("NONE", new List<ReportClass>(), null));
        }

        [Fact]
        public void SignedNeedsTimeStampAndSigner()
        {
            Assert.True(ReadingPanelFunctions.isReportSigned("Dr A", "", "[2023-01-01 10:00]"));
            Assert.True(ReadingPanelFunctions.isReportSigned("", "dra", "[2023-01-01 10:00]"));
            Assert.False(ReadingPanelFunctions.isReportSigned("Dr A", "dra", ""));
            Assert.False(ReadingPanelFunctions.isReportSigned("", "", "[2023-01-01 10:00]"));
        }

        [Fact]
        public void TemplateMacrosTakeTheStudyValues()
        {
            StudyClass study = new StudyClass() { Fullname = "Doe, Jane", MRN = "M1", Accession = "A9" };
            using (System.Windows.Forms.RichTextBox rtb = new System.Windows.Forms.RichTextBox())
            {
                rtb.Text = "Patient: $PATIENTNAME$ ($mrn$), Acc $ACC$; again $MRN$.";
                ReadingPanelFunctions.ReplaceTextRichTextBox(rtb, study);
                Assert.Equal("Patient: Doe, Jane (M1), Acc A9; again M1.", rtb.Text);
            }
        }

        [Fact]
        public void DicomAgeIsInYearsMonthsOrDays()
        {
            Assert.Equal("045Y", StringParser.GetPatientAge(new DateTime(1978, 6, 2), new DateTime(2023, 6, 2)));
            Assert.Equal("011M", StringParser.GetPatientAge(new DateTime(2022, 6, 3), new DateTime(2023, 6, 2)));
            Assert.Equal("012D", StringParser.GetPatientAge(new DateTime(2023, 5, 21), new DateTime(2023, 6, 2)));
        }
    }
}
