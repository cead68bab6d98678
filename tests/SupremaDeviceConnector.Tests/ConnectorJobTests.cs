/*
 * Runs each shared job test against a freshly created terminal, through a connector that the
 * constructor has already connected. A subclass chooses the mode by passing a server or null, and
 * supplies NoCard. Every test first writes through the connector or drives the terminal directly.
 * It then checks the result either through the connector's reads or through the terminal's own
 * state. Connection errors collect in _errors for subclasses to check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupremaServer;
using Xunit;

namespace SupremaDeviceConnector.Tests
{
    /// <summary>
    /// The jobs that give the same result in both modes, run through a connected connector in each
    /// </summary>
    public abstract class ConnectorJobTests
    {
        /// <summary>
        /// A new terminal at its own loopback address for every test instance, so tests never share
        /// users, logs or schedules.
        /// </summary>
        protected readonly Terminal _terminal = Terminals.New();
        protected readonly SupremaDeviceConnector _connector;
        protected readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Direct mode without a server, server mode with one
        /// </summary>
        protected ConnectorJobTests(SupremaServer.SupremaServer server)
        {
            // A null server gives direct mode and any server gives server mode, because
            // Terminals.Connector passes mode 0 or 1 to match.
            _connector = Terminals.Connector(_terminal.Ip, server);
            _connector.OnErrorConnectingDevice += (sender, e) => _errors.Add(e.ErrorString);
            // Every test starts connected; a failed connect stops the test here.
            Assert.True(_connector.ConnectEthernet());
        }

        /// <summary>
        /// What ReadCardWithReturn gives with no card presented
        /// </summary>
        protected abstract string NoCard { get; }

        [Fact]
        public void UsersWrittenComeBackWithPrivilegeAndFingers()
        {
            // Fingers(2, 10) is 1536 bytes: 768 bytes of 10 followed by 768 bytes of 11, one block
            // per finger.
            Assert.True(_connector.SetCompleteUserInfo(1, "Ana", 1234, true, 1, 1001u, 2, Terminals.Fingers(2, 10), 11, null));
            Assert.True(_connector.SetCompleteUserInfo(2, "Rui", -1, false, 0, 1002u, 2, Terminals.Fingers(2, 20), 12, 3, null));

            // The rows are sorted by EnrollNumber, so users[0] is Ana and users[1] is Rui whatever
            // order the terminal returns them in.
            DataRow[] users = _connector.GetAllUserInfo().Select("", "EnrollNumber");
            // Describe gives EnrollNumber, Name, Password, Privilege, Enabled, CardNumber and
            // CustomID. Rui's password of -1 comes back empty, which leaves two spaces in his
            // line.
            Assert.Equal(new[] { "1 Ana 1234 1 True 1001 11", "2 Rui  0 False 1002 12" }, users.Select(Terminals.Describe));
            Assert.Equal(Terminals.Fingers(2, 10), Terminals.Templates(users[0]));
            Assert.Equal(Terminals.Fingers(2, 20), Terminals.Templates(users[1]));
            // With the three flags false, the user fields still match, but every Fingers table has
            // no template bytes.
            DataRow[] withoutFingers = _connector.GetAllUserInfo(false, false, false).Select("", "EnrollNumber");
            Assert.Equal(users.Select(Terminals.Describe), withoutFingers.Select(Terminals.Describe));
            Assert.Empty(withoutFingers.SelectMany(Terminals.Templates));

            DataRow rui = _connector.GetUserInfo(2).Rows[0];
            Assert.Equal(users.Select(Terminals.Describe), new[] { _connector.GetUserInfo(1).Rows[0], rui }.Select(Terminals.Describe));
            Assert.Equal(Terminals.Fingers(2, 20), Terminals.Templates(rui));
            // An enroll number with no user gives null rather than an empty table.
            Assert.Null(_connector.GetUserInfo(99));
        }

        [Fact]
        public void MovementsComeBackUntilCleared()
        {
            // Fixes the terminal clock at 08:00 on the date used by Terminals.At, so the punch
            // times can be checked.
            _terminal.Clock = (int)Terminal.Seconds(Terminals.At(8, 0));
            _terminal.Punch(1, 1);
            // A punch by enroll number 0 is missing from the result, which leaves two movements
            // out of the three punches.
            _terminal.Punch(0, 2);
            _terminal.Punch(2, 3);

            // Both bounds are DateTime.Now and the flag is false, yet every movement comes back.
            DataTable movements = _connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            Assert.Equal(new[] { "1 1", "2 3" }, Terminals.Movements(movements));
            // Allows up to two seconds for the terminal clock to move on between setting it and
            // the punch.
            Assert.InRange((DateTime)movements.Rows[1]["DateTime"], Terminals.At(8, 0), Terminals.At(8, 0).AddSeconds(2));

            Assert.True(_connector.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(_connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows);

            Assert.True(_connector.SetCompleteUserInfo(1, "Ana", 1234, true, 1, 1001u, 1, Terminals.Fingers(1, 10), 11, null));
            _terminal.Punch(1, 1);
            // Clears users and log together, as the two empty reads that follow show.
            Assert.True(_connector.ClearAllData());
            Assert.Empty(_connector.GetAllUserInfo().Rows);
            Assert.Empty(_connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows);
        }

        [Fact]
        public void TimeFirmwareAndDoorReachTheTerminal()
        {
            Assert.True(_connector.SetDeviceTime(2));
            // SetDeviceTime(2) sets the terminal to GMT+2. The PC runs at GMT+9 under Terminals'
            // module initializer, so this check could not pass if the PC's local time were used.
            Assert.InRange(_terminal.Clock - Terminal.Seconds(DateTime.UtcNow.AddHours(2)), -5, 5);
            // An offset of -99 gives the PC's local time instead, as the next line checks.
            Assert.True(_connector.SetDeviceTime(-99));
            Assert.InRange(_terminal.Clock - Terminal.Seconds(DateTime.Now), -5, 5);
            Assert.Equal(Terminals.Firmware, _connector.FirmwareVersion());

            // The relay is released at once and must lock again within the five seconds that
            // Terminals.Within waits.
            Assert.True(_connector.UnlockDoor(300, 1));
            Assert.False(_terminal.RelayLocked);
            Assert.True(Terminals.Within(() => _terminal.RelayLocked));
        }

        [Fact]
        public void CardPresentedIsReadOnce()
        {
            List<string> read = new List<string>();
            // Records each card read event as "card;index", so the test can check which reads
            // raised it.
            _connector.OnRFIDCardVerify += (sender, e) => read.Add(e.Card + ";" + e.DataIndex);

            _terminal.PresentCard(123456, 4);
            Assert.True(_connector.ReadCard());
            _terminal.PresentCard(654321, 5);
            // ReadCardWithReturn returns the card as a string and raises no event, so read keeps
            // only the first card.
            Assert.Equal("654321;5", _connector.ReadCardWithReturn());

            Assert.Equal(new[] { "123456;4" }, read);
            Assert.False(_connector.ReadCard());
            // No card is waiting, so ReadCard fails and ReadCardWithReturn gives the mode's NoCard
            // value.
            Assert.Equal(NoCard, _connector.ReadCardWithReturn());
        }

        [Fact]
        public void FingerEnrolmentTakesTwoScans()
        {
            _terminal.PlaceFinger(Terminals.Scan(3));
            _terminal.PlaceFinger(Terminals.Scan(4));
            // Two scans of 384 bytes come back joined into one 768-byte template, first scan
            // first.
            Assert.Equal(Terminals.Scan(3).Concat(Terminals.Scan(4)), _connector.StartEnrollWithReturn(1, 0));
            _terminal.PlaceFinger(Terminals.Scan(5));
            // A single waiting scan is not enough, so the result is null.
            Assert.Null(_connector.StartEnrollWithReturn(1, 0));
        }

        [Fact]
        public void SchedulesAndGroupsAreSetOnTheTerminal()
        {
            // Monday has 08:00–12:30 and 13:00–17:30, which is 480–750 and 780–1050 minutes,
            // because Week stops each block at half past.
            Hashtable week = Terminals.Week(DayOfWeek.Monday, 8, 12, 13, 17);
            week.Add(DayOfWeek.Saturday, Terminals.Week(DayOfWeek.Saturday, 9, 11)[DayOfWeek.Saturday]);
            Assert.True(_connector.SetTZInfo(5, week));
            // Monday is day code 1 and Saturday is day code 6, the DayOfWeek values. Sunday, code
            // 0, gets no periods.
            Assert.Equal(new[] { "480-750", "780-1050" }, Terminals.Periods(_terminal.Schedules[5], 1));
            Assert.Equal(new[] { "540-690" }, Terminals.Periods(_terminal.Schedules[5], 6));
            Assert.Empty(Terminals.Periods(_terminal.Schedules[5], 0));
            // Setting schedule 5 also makes access group 5 point at schedule 5.
            Assert.Equal(5, _terminal.AccessGroups[5].scheduleID[0]);
            // A day with six blocks is refused, and no schedule 6 is stored.
            Assert.False(_connector.SetTZInfo(6, Terminals.Week(DayOfWeek.Sunday, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12)));
            Assert.False(_terminal.Schedules.ContainsKey(6));

            Assert.True(_connector.SetGroupTZ(9, new ArrayList { 5, 1 }));
            Assert.Equal(Terminals.DeviceId, _terminal.AccessGroups[9].readerID[0]);
            // The group's schedule list keeps the given order, and the slots after the last
            // schedule stay 0.
            Assert.Equal(new[] { 5, 1, 0 }, _terminal.AccessGroups[9].scheduleID.Take(3));

            Assert.True(_connector.SetCompleteUserInfo(1, "Ana", 1234, true, 1, 1001u, 1, Terminals.Fingers(1, 10), 11, null));
            Assert.True(_connector.SetUserGroup(1, "9", 9));
            // Group 9 in the low byte, with every other byte 0xFF.
            Assert.Equal(0xFFFFFF09u, _terminal.Users[1].Header.accessGroupMask);
        }
    }
}
