/*
 * Exercises three static helpers: the signed test on a report, replacement of macros in a
 * RichTextBox template with StudyClass values, and the DICOM age string.
 */
using System;
using MelbeMex.PatientStudyCentric;
using MelbeMex.PatientStudyCentric.DicomOp;
using SyroTec.Common;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    public class ReadingPanelTests
    {
        [Fact]
        public void SignedNeedsTimeStampAndSigner()
        {
            // A report counts as signed when the time stamp is present and either of the first two
            // values is filled. Without a time stamp, or with both of the others empty, it is
            // unsigned.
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
                // Macros are matched without regard to case, so $mrn$ and $MRN$ both become the
                // MRN, and every occurrence is replaced.
                rtb.Text = "Patient: $PATIENTNAME$ ($mrn$), Acc $ACC$; again $MRN$.";
                ReadingPanelFunctions.ReplaceTextRichTextBox(rtb, study);
                Assert.Equal("Patient: Doe, Jane (M1), Acc A9; again M1.", rtb.Text);
            }
        }

        [Fact]
        public void DicomAgeIsInYearsMonthsOrDays()
        {
            // The age is three digits and a unit. It is given in whole years once a full year has
            // passed and otherwise in months. One day short of a full year gives 011M, and under a
            // month it is given in days.
            Assert.Equal("045Y", StringParser.GetPatientAge(new DateTime(1978, 6, 2), new DateTime(2023, 6, 2)));
            Assert.Equal("011M", StringParser.GetPatientAge(new DateTime(2022, 6, 3), new DateTime(2023, 6, 2)));
            Assert.Equal("012D", StringParser.GetPatientAge(new DateTime(2023, 5, 21), new DateTime(2023, 6, 2)));
        }
    }
}
