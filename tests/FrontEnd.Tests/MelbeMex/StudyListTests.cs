/*
 * Checks the SQL WHERE text that StudyPatientFilterUtils.GetSQL builds from a CustomButtonSettings
 * search, and that csMailSlot raises the matching event for each message. GetSQL appends to the
 * given StringBuilder and returns 0. When a field cannot be used, it returns -1 and appends
 * nothing. The mailslot test connects to a uniquely named slot, writes three messages and waits on
 * an event that only the last handler sets.
 */
using System;
using System.Text;
using System.Threading;
using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    [Collection("PCLayout.ini")]
    public class StudyListTests
    {
        [Fact]
        public void SearchFieldsGiveWhereClauseWithQuotedValues()
        {
            // status flags refer to the status list (STAT, Pending, Reading, ...): Pending and Reading
            CustomButtonSettings search = new CustomButtonSettings
            {
                owner = "SITE1|SITE2|",
                MRN = "12'3",
                last = "DOE",
                modality = "CT|MR|",
                status = "011"
            };
            StringBuilder where = new StringBuilder();
            int statusCount = StudyPatientFilterUtils.StatusList.Count;
            // The constructor takes the number of statuses. '|'-terminated lists become IN lists,
            // and text fields become prefix LIKE terms with single quotes doubled. Each '1' in
            // status adds the ID at that position: here the second and third, 32 and 1.
            Assert.Equal(0, new StudyPatientFilterUtils(statusCount).GetSQL(search, where));
            Assert.Equal("study.Owner in ('SITE1', 'SITE2') AND study.MRN LIKE '12''3%' AND patient.LastName LIKE 'DOE%'"
                + " AND study.Modality in ('CT', 'MR') AND study.StatusID in (32, 1)", where.ToString());
        }

        [Fact]
        public void ShortcutFilterOfDatesAndAgesAndBadAge()
        {
            CustomButtonSettings search = new CustomButtonSettings { isfromdatechecked = true, fromdate = "2024-01-02", istodatechecked = false, todate = "2024-02-01", fromAge = "18" };
            StringBuilder where = new StringBuilder();
            // The from-age becomes an upper limit on birth date, counted back from today, and
            // comes first. The checked from-date adds a lower StudyDate limit, and the unchecked
            // to-date adds nothing.
            Assert.Equal(0, new StudyPatientFilterUtils(0).GetSQL(search, where));
            Assert.Equal("patient.Birthdate <= '" + DateTime.Today.AddYears(-18).ToString("yyyy-MM-dd") + " 00:00:00' AND study.StudyDate >= '2024-01-02 00:00:00'", where.ToString());

            // an age that is no number runs no search
            search.fromAge = "x";
            where.Clear();
            Assert.Equal(-1, new StudyPatientFilterUtils(0).GetSQL(search, where));
            Assert.Equal("", where.ToString());
        }

        [Fact]
        public void MailslotCommandLinesReachTheirActions()
        {
            string name = @"\\.\mailslot\StudyListTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The random suffix keeps the slot name from clashing with another run.
            csMailSlot slot = new csMailSlot(name, name, 50);
            string sk = null, owner = null, acc = null, mrn = null;
            ManualResetEvent done = new ManualResetEvent(false);
            slot.GoToReportingMsgSK += s => sk = s;
            slot.GoToReportingMsg += (o, a) => { owner = o; acc = a; };
            // Only this last handler signals, so the wait assumes the messages are handled in the
            // order they were written.
            slot.ListStudiesByMRN += m => { mrn = m; done.Set(); };
            try
            {
                Assert.True(slot.Connect());
                // what App sends for reportandminimize, a three-part report request, then listandminimize
                slot.WriteMailslot("gotoreportingMIN|KEY1");
                slot.WriteMailslot("OWN|ACC1|gotoreporting");
                slot.WriteMailslot("gotoListMRN|M1");
                Assert.True(done.WaitOne(5000));
                // Values reach the handlers lower-cased. The command word may stand first or last
                // in the '|'-separated message.
                Assert.Equal("key1", sk);
                Assert.Equal("own", owner);
                Assert.Equal("acc1", acc);
                Assert.Equal("m1", mrn);
            }
            finally
            {
                slot.Close();
            }
        }
    }
}
