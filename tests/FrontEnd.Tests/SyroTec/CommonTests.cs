/*
 * Tests of the shared lookup and helper code. They cover the status and modality code tables in
 * both directions, the SQL where-clause builders, the injection guard, the help key encryption and
 * the throttle on the offline error message.
 */
using System.Collections.Generic;
using SyroTec.Common;
using SyroTec.HelpViewer;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.SyroTec
{
    public class CommonTests
    {
        [Fact]
        public void StatusCodesMapBothWays()
        {
            Assert.Equal("Rpt Signed", JalmetixDataTrans.GetStatusFromID("8"));
            // The signed text of the top bit is Cleared, as the server sends it.
            Assert.Equal("Cleared", JalmetixDataTrans.GetStatusFromID("-2147483648"));
            // A code with no name gives an empty string.
            Assert.Equal("", JalmetixDataTrans.GetStatusFromID("3"));
            // Names are matched after trimming and ignoring case; 0x80000000 is the unsigned form
            // of the -2147483648 read above.
            Assert.Equal(0x80000000u, JalmetixDataTrans.GetStatusIDAsInt(" clear status "));
            Assert.Equal(0x20000000u, JalmetixDataTrans.GetStatusIDAsInt("STAT"));
            Assert.True(JalmetixDataTrans.UnReadStatus(1));
            // Status 1 counts as unread unless the reading state is excluded.
            Assert.False(JalmetixDataTrans.UnReadStatus(1, excludeReading: true));
            Assert.False(JalmetixDataTrans.UnReadStatus(2));
        }

        [Fact]
        public void ModalityMaskMapsBothWays()
        {
            ulong mask = JalmetixQRC_Patients.SetModality(new List<string> { "MG", "US", "EKG" });
            // Three names give three set bits, and "EKG" is accepted as an input name.
            Assert.Equal(0x40000220UL, mask);
            // Decoding lists names in table order rather than input order, and gives ECG for the
            // bit that EKG set.
            Assert.Equal(new[] { "US", "ECG", "MG" }, JalmetixQRC_Patients.GetModalityListFromValue(mask));
            Assert.Equal(0x20000000UL, JalmetixQRC_Patients.GetModalityValueFromString("DX"));
            // An unknown modality gives 0.
            Assert.Equal(0UL, JalmetixQRC_Patients.GetModalityValueFromString("XX"));
        }

        [Fact]
        public void WhereClauseBuilders()
        {
            Assert.Equal("MRN = '12'", SQL.EqualLikeFormat("MRN", "'12'"));
            // A '%' in the value turns "=" into LIKE.
            Assert.Equal("Name LIKE 'Do%'", SQL.EqualLikeFormat("Name", "'Do%'"));
            // Owners are split on '|' with empty parts dropped, and the table name is put before
            // the column with a dot.
            Assert.Equal("Study.Owner in ('a','b')", SQL.OwnerString("Study", "a|b|", "Owner"));
            // The allowed list is compared ignoring case, so "B" keeps only b; an empty table name
            // gives the bare column.
            Assert.Equal("Owner in ('b')", SQL.OwnerString("", "a|b", "Owner", new List<string> { "B" }));
            // A blank owner list gives no clause at all.
            Assert.Equal("", SQL.OwnerString("", " ", "Owner"));
            // No listed owner allowed: a list that matches nothing.
            Assert.Equal("Owner in ('')", SQL.OwnerString("", "a|b", "Owner", new List<string> { "C" }));
        }

        [Fact]
        public void InjectionGuard()
        {
            Assert.True(SQL.AttemptSafeGuardSQLInjection("DROP TABLE Study"));
            Assert.True(SQL.AttemptSafeGuardSQLInjection("select 1 from x; delete from Study"));
            Assert.True(SQL.AttemptSafeGuardSQLInjection("UPDATE Study SET a = 1"));
            // With isUpdate set, a single UPDATE passes; without it, any UPDATE is refused.
            Assert.False(SQL.AttemptSafeGuardSQLInjection("UPDATE Study SET a = 1", isUpdate: true));
            // A second statement after ';' is still refused.
            Assert.True(SQL.AttemptSafeGuardSQLInjection("UPDATE Study SET a = 1 WHERE b = 'x'; update orders set c = 2", isUpdate: true));
            // A ';' inside a quoted literal is not taken as a statement break.
            Assert.False(SQL.AttemptSafeGuardSQLInjection("UPDATE Study SET Notes1 = 'x; y' WHERE b = 1", isUpdate: true));
            // The guard turns the statement away before the server is asked.
            string error;
            Assert.False(SQL.Update_Stmt("Study", "PrDatabase", "a = 1; drop table Study", "b = 1", out error));
            // error carries the text for the caller to show.
            Assert.Equal("Invalid Update SQL", error);
        }

        [Fact]
        public void HelpKeyEncryptionRoundTrip()
        {
            SimpleAES aes = new SimpleAES();
            string first = aes.EncryptToString("frmMakeMedia|12/13/2026 13:00:00");
            // DecryptString reverses EncryptToString.
            Assert.Equal("frmMakeMedia|12/13/2026 13:00:00", aes.DecryptString(first));
            // The transforms are reused for every help key.
            Assert.Equal("x", aes.DecryptString(aes.EncryptToString("x")));
            // The same text gives the same output on a reused instance, so the result does not
            // depend on earlier calls.
            Assert.Equal(first, aes.EncryptToString("frmMakeMedia|12/13/2026 13:00:00"));
        }

        [Fact]
        public void OfflineErrorShownAtMostEveryTenSeconds()
        {
            // reset clears the shared time of the last shown error, so the first check starts
            // fresh.
            OfflineDataException.reset();
            Assert.True(new OfflineDataException().shouldShowError());
            // A second error right after the first is not shown.
            Assert.False(new OfflineDataException().shouldShowError());
            OfflineDataException.reset();
            Assert.True(new OfflineDataException().shouldShowError());
        }
    }
}
