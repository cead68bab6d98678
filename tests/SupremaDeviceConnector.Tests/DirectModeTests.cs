/*
 * Runs the shared job tests in direct mode, where NoCard is an empty string. Adds the direct-mode
 * cases: refusing six fingers, connection checks and failures after Disconnect, a very large log,
 * StartEnroll's event, and SetAccessPeriodOfTime's schedule.
 */
using System;
using System.Linq;
using Xunit;

namespace SupremaDeviceConnector.Tests
{
    /// <summary>
    /// supremaMode 0: the connector talks to the terminal through BSSDK
    /// </summary>
    public class DirectModeTests : ConnectorJobTests
    {
        public DirectModeTests() : base(null)
        {
        }

        protected override string NoCard
        {
            get { return ""; }
        }

        [Fact]
        public void UserWithMoreFingersThanTheHeaderHoldsIsRefused()
        {
            // Six fingers fail with a single error, although two fingers succeed in the shared
            // tests.
            Assert.False(_connector.SetCompleteUserInfo(3, "Eva", 1, true, 0, 1003u, 6, Terminals.Fingers(6, 30), 13, null));
            Assert.Equal(new[] { "Error setting user info" }, _errors);
            // The failed write leaves no user at all, not even a partial one.
            Assert.Empty(_terminal.Users);
        }

        [Fact]
        public void CheckConnectionEndsWithDisconnect()
        {
            Assert.True(_connector.CheckConnection());
            Assert.True(_connector.Disconnect());
            // Once disconnected, CheckConnection reports false rather than reconnecting.
            Assert.False(_connector.CheckConnection());
        }

        [Fact]
        public void FirmwareAndDoorFailOnceDisconnected()
        {
            Assert.True(_connector.Disconnect());
            Assert.Equal(string.Empty, _connector.FirmwareVersion());
            Assert.False(_connector.UnlockDoor(300, 1));
            // Each failure adds exactly one error, in call order.
            Assert.Equal(new[] { "Error getting firmware version", "Error unlocking door" }, _errors);
        }

        [Fact]
        public void MovementsAreReadPastOneReadsLimit()
        {
            // Every one of 40000 punches must come back, so no movement may be lost however the
            // reading is split.
            for (int i = 0; i < 40000; i++)
            {
                _terminal.Punch(1, 0);
            }

            Assert.Equal(40000, _connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows.Count);
        }

        [Fact]
        public void StartEnrollRaisesBothScans()
        {
            byte[] enrolled = null;
            // StartEnroll hands its templates to this event rather than returning them.
            _connector.OnEnrollFingerUSB += (sender, e) => enrolled = e.Templates;

            _terminal.PlaceFinger(Terminals.Scan(1));
            _terminal.PlaceFinger(Terminals.Scan(2));
            Assert.True(_connector.StartEnroll(1, 0));
            Assert.Equal(Terminals.Scan(1).Concat(Terminals.Scan(2)), enrolled);
            // No scans remain for a second enrolment, so it fails.
            Assert.False(_connector.StartEnroll(1, 0));
        }

        [Fact]
        public void SetAccessPeriodOfTimeSetsScheduleOneForEveryDayCode()
        {
            // The third period is given as a MinValue pair, and it leaves no period with a nonzero
            // end.
            Assert.True(_connector.SetAccessPeriodOfTime(Terminals.At(8, 0), Terminals.At(12, 0), Terminals.At(14, 0), Terminals.At(18, 30), DateTime.MinValue, DateTime.MinValue));
            // Day codes 0 to 8 all get the same two periods, 480–720 and 840–1110 minutes.
            for (int day = 0; day < 9; day++)
            {
                Assert.Equal(new[] { "480-720", "840-1110" }, Terminals.Periods(_terminal.Schedules[1], day));
            }
            Assert.Equal(1, _terminal.AccessGroups[1].scheduleID[0]);
        }
    }
}
