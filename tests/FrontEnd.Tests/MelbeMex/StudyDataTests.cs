/*
 * Builds study rows in the server's column order, turns them into a DataTable with
 * PatientStudyModel.ToDataTable, and checks the conversion to StudyClass and the choice of prior
 * studies. The priors test writes PCLayout.ini settings to a temporary folder. It builds a
 * DataTable filter expression with GetPriorsWhereClause, and PriorsData.SetSelectedData then marks
 * the chosen rows in a Selected column. The finally block resets settings.Priors, the INI cache
 * and the PriorsSetting singleton, so later tests in the same collection do not see these values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    [Collection("PCLayout.ini")]
    public class StudyDataTests
    {
        // Values in PatientStudyModel.StudyColumns order, as the server returns them.
        private static List<string> Row(string key, string date, string modality, string bodyPart, string desc, string status)
        {
            // The key feeds both the accession ('ACC' plus key) and the UID ('1.2.' plus key),
            // which lets the first test tell those columns apart.
            return new List<string> { key, "OWN", "M1", "ACC" + key, "Doe", "Jane", "Q", "Doe, Jane", "F", "1970-02-03", date, modality,
                desc, bodyPart, "EX1", "Dr Read", "Dr Ref", status, status, "rem", "n1", "n2", "pain", "dx", "ER", "STAT", "1.2." + key, "ORD", "SRC", date };
        }

        [Fact]
        public void StudyRowConvertsToStudyClass()
        {
            // Status code 8 maps to the text Rpt Signed. The study date string gives both a
            // DateTime and a yyyyMMdd integer.
            DataTable dt = PatientStudyModel.ToDataTable(new List<List<string>> { Row("K1", "2023-01-05 09:30:15", "CT", "CHEST", "CT Chest", "8") });
            StudyClass study = DataAdapter.ConvertAsStudyClass(dt.Rows[0]);
            Assert.Equal("K1", study.StudyKey);
            Assert.Equal("1.2.K1", study.UID);
            Assert.Equal("ACCK1", study.Accession);
            Assert.Equal(new DateTime(2023, 1, 5, 9, 30, 15), study.StudyDateTime);
            Assert.Equal(20230105, study.iStudyDate);
            Assert.Equal(new DateTime(1970, 2, 3), study.BirthDate);
            Assert.Equal(8u, study.StatusID);
            Assert.Equal("Rpt Signed", study.Status);
            Assert.Equal("CHEST", study.Bodypart);
            Assert.Equal("ORD", study.order);
        }

        [Fact]
        public void PriorsWhereClauseSelectsMatchingOlderStudies()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pclayout" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            settings.INIPath = dir;
            string ini = dir + "PCLayout.ini";
            try
            {
                // Excluding newer studies becomes StudyDate <= current. MatchStudyChar 3 limits
                // the body-part match to its first three characters with a LIKE wildcard, so CHEST
                // becomes 'CHE*'.
                ReadWriteINIfile.SaveSectionValue("Power List", "Do not include newer studies", "1", ini, false);
                ReadWriteINIfile.SaveSectionValue("Power List", "MatchStudyChar", "3", ini, false);
                ReadWriteINIfile.Save(ini);
                ReadWriteINIfile.Clear();
                PCLayoutINI.PriorsSetting.Instance = null;

                DateTime current = new DateTime(2023, 6, 1, 8, 0, 0);
                string where = StudyCentricEvents.GetPriorsWhereClause(current, "CHEST", "EX1", "CT Chest", "CT", true, false, true, "");
                // The date is written in the #MM/dd/yyyy HH:mm:ss# form that DataTable filter
                // expressions take.
                Assert.Equal("StudyDate <= #06/01/2023 08:00:00# AND BodyPart LIKE 'CHE*' AND Modality = 'CT'", where);
                // A quote in a value stays inside its literal.
                Assert.Equal("StudyDate <= #06/01/2023 08:00:00# AND ExamCode = 'O''B'", StudyCentricEvents.GetPriorsWhereClause(current, "", "O'B", "", "", true, true, false, ""));

                // OLD1's body part is CHEST WALL, yet it still matches, because only the first
                // three characters are compared.
                DataTable dt = PatientStudyModel.ToDataTable(new List<List<string>>
                {
                    Row("OLD1", "2022-01-01 10:00:00", "CT", "CHEST WALL", "CT Chest", "8"),
                    Row("OLD2", "2023-02-01 10:00:00", "CT", "CHEST", "CT Chest", "8"),
                    Row("NEWER", "2023-07-01 10:00:00", "CT", "CHEST", "CT Chest", "8"),
                    Row("MR", "2023-03-01 10:00:00", "MR", "CHEST", "MR Chest", "8"),
                    Row("OLD3", "2021-01-01 10:00:00", "CT", "CHEST", "CT Chest", "8")
                });
                // The Selected column is where SetSelectedData marks the chosen priors.
                dt.Columns.Add("Selected", typeof(bool));
                // settings.Priors limits how many rows are marked. With three matches, OLD3, the
                // oldest, is the one dropped.
                settings.Priors = 2;
                DataRow[] drs = PriorsData.SetSelectedData(new DataView(dt), where, "CUR", current, false, "").Table.Select("Selected=true", "StudyDate ASC");
                // The two newest matching studies, oldest first; newer and other modalities are left out.
                Assert.Equal(new[] { "OLD1", "OLD2" }, Array.ConvertAll(drs, r => (string)r["StudyKey"]));
            }
            finally
            {
                settings.Priors = 0;
                ReadWriteINIfile.Clear();
                PCLayoutINI.PriorsSetting.Instance = null;
                Directory.Delete(dir, true);
            }
        }
    }
}
