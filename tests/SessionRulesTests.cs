/*
 * Tests three rules of the static SessionManager: how a transfer note is built from a template and
 * a key, how a timestamp string is read as UTC, and that every feature gate is closed without a
 * session. The gate test needs the shared program state started before the session is cleared.
 */
using System;
using App;
using Xunit;

namespace SydeDex.Tests
{
    public class SessionRulesTests
    {
        [Fact]
        public void TransferNoteFillsTheAmountMacrosAndTheKey()
        {
            // With 50000, {k} becomes the amount in thousands (50) and {vnd} the full amount, so
            // each macro scales differently.
            Assert.Equal("NAP 50 50000 user1", SessionManager.BuildTransferNote("NAP {k} {vnd} {key}", "user1", 50000));
            // {K} matches like {k}, 12500 becomes 12.5 rather than a rounded 12, and the spaces
            // around the key are trimmed.
            Assert.Equal("NAP 12.5 user1", SessionManager.BuildTransferNote("NAP {K}", " user1 ", 12500));
        }

        [Fact]
        public void TransferNoteWithoutAnAmountDropsTheMacrosAndReplacesTheStandaloneWords()
        {
            // {k} and {vnd} vanish; a standalone VND becomes "_" and a standalone K "-", but the K
            // of 50K stays; the key is then joined without a space after "-".
            Assert.Equal("NAP _ 50K - user1", SessionManager.BuildTransferNote("NAP {k}VND 50K K {vnd}", "user1"));
            Assert.Equal("NAP-user1", SessionManager.BuildTransferNote("NAP-", "user1"));
            Assert.Equal("NAP user1", SessionManager.BuildTransferNote("NAP", "user1"));
            // An empty key adds nothing, not even a separating space.
            Assert.Equal("NAP", SessionManager.BuildTransferNote("NAP", ""));
        }

        [Fact]
        public void ParseUtcTakesBlankAsExpiredNoZoneAsUtcAndShiftsAnOffset()
        {
            Assert.Equal(DateTime.MinValue, SessionManager.ParseUtc(" "));
            Assert.Equal(DateTime.MinValue, SessionManager.ParseUtc("not a date"));
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), SessionManager.ParseUtc("2026-12-01T10:00:00"));
            // The +07:00 offset is subtracted, so 10:00 local becomes 03:00 UTC.
            Assert.Equal(new DateTime(2026, 12, 1, 3, 0, 0, DateTimeKind.Utc), SessionManager.ParseUtc("2026-12-01T10:00:00+07:00"));
        }

        [Fact]
        public void WithNoSessionEveryGateIsClosed()
        {
            // Test parallelization is disabled, so clearing here removes any session an earlier
            // test left in the shared statics.
            TestSetup.StartProgramState();
            SessionManager.ClearSession();
            Assert.False(SessionManager.CanUseNgaMiBuff());
            Assert.False(SessionManager.CanUseKyNangTab());
            Assert.False(SessionManager.CanUseVatPhamTab());
            Assert.False(SessionManager.CanUseThuongNhanTab());
            Assert.False(SessionManager.CanUseNhiemVuTab());
            Assert.False(SessionManager.CanUseTienIchTab());
            Assert.False(SessionManager.CanUseCoBanExt());
            Assert.False(SessionManager.CanUseAnyFeature());
            // With no session, zero accounts are allowed.
            Assert.Equal(0, SessionManager.GetMaxAccountsAllowed());
        }
    }
}
