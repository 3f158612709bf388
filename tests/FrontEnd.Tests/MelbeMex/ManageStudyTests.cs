using System;
using System.Collections.Generic;
using System.Data;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    // frmViewUpdate.VerifyRefer and the CSV writer sit in the WPF window, which Mono can't load;
    // these tests go through the non-WPF classes the window uses.
    public class ManageStudyTests
    {
        [Fact]
        public void AuditRowsGiveTheExportedColumnsInOrder()
        {
            List<List<string>> rows = new List<List<string>>
            {
                new List<string> { "2024-03-05 14:05:09", "Info Changed", "tech1", "10.0.0.7", "MRN=12" },
                new List<string> { "not a date", "Study Delete", "admin", "10.0.0.8", "" }
            };
            DataTable dt = AuditTrailModel.CreateTable(rows);

            // The export writes the first five columns under Date Time, Operation, Account ID, Client IP, Remarks.
            Assert.Equal(new[] { "AccessDate", "Operation", "AccountID", "ClientIP", "Remarks" },
                new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName, dt.Columns[3].ColumnName, dt.Columns[4].ColumnName });
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 5, 9), dt.Rows[0][0]);
            Assert.Equal("10.0.0.7", dt.Rows[0][3]);
            // A text that is no date leaves the cell empty (the export writes an empty field).
            Assert.True(Convert.IsDBNull(dt.Rows[1][0]));
            Assert.Equal(0, AuditTrailModel.CreateTable(null).Rows.Count);
        }

        [Fact]
        public void SaveWritesOnlyTheTablesWhoseFieldsChanged()
        {
            StudyRecord loaded = new StudyRecord { MRN = "12", Lastname = "LEE", Owner = "A", UID = "1.2.3", Remarks = "r", Refer1Email = "a@b.c" };
            loaded.SetStudyDateTime(new DateTime(2024, 3, 5, 14, 5, 9));

            StudyRecord edited = Functions.DeepClone(loaded);
            Assert.False(edited.PatientChanged(loaded) || edited.StudyChanged(loaded) || edited.ReferrerContactChanged(loaded));

            edited.Lastname = "LEA";
            Assert.True(edited.PatientChanged(loaded));
            Assert.False(edited.StudyChanged(loaded));

            edited = Functions.DeepClone(loaded);
            edited.Remarks = "r2";
            edited.Refer1Email = "x@b.c";
            Assert.False(edited.PatientChanged(loaded));
            Assert.True(edited.StudyChanged(loaded));
            Assert.True(edited.ReferrerContactChanged(loaded));
        }
    }
}
