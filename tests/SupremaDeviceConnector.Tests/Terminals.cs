using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AccessUtils;
using SupremaServer;

namespace SupremaDeviceConnector.Tests
{
    /// <summary>
    /// Each test's own terminal at its own address, the connector the product makes for it, and what tests read back
    /// </summary>
    internal static class Terminals
    {
        public const uint DeviceId = 542100001;
        public const string Firmware = "1.5.2";
        public const int Port = 1471;
        /// <summary>
        /// Incremented with Interlocked so that tests running in parallel get distinct addresses.
        /// </summary>
        private static int _lastAddress;

        /// <summary>
        /// The tests run with the PC at GMT+9, so that its local time and GMT differ
        /// </summary>
        [ModuleInitializer]
        internal static void SetPcTimeZone()
        {
            // Runs before any test; after TZ is changed, ClearCachedData makes TimeZoneInfo.Local
            // read it again.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
        }

        public static Terminal New()
        {
            return new Terminal(NewAddress(), Port, DeviceId, Firmware);
        }

        /// <summary>
        /// A loopback address that no other test uses
        /// </summary>
        public static string NewAddress()
        {
            // The first call gives 127.0.0.1.
            return "127.0.0." + Interlocked.Increment(ref _lastAddress);
        }

        /// <summary>
        /// Direct mode without a server, server mode (1) with one
        /// </summary>
        public static SupremaDeviceConnector Connector(string ip, SupremaServer.SupremaServer server = null, uint serialNumber = DeviceId)
        {
            // supremaMode is 0 without a server and 1 with one; "7" is the id that
            // OnConnectedDevice reports.
            return new SupremaDeviceConnector("7", "Entrance", "Hall", serialNumber, ip, Port, 0, server == null ? 0 : 1, server,
                true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
        }

        /// <summary>
        /// count fingers of 768 bytes, each byte seed plus its finger's index
        /// </summary>
        public static byte[] Fingers(int count, byte seed)
        {
            byte[] templates = new byte[count * 768];
            for (int i = 0; i < templates.Length; i++)
            {
                // Every byte of finger n is seed + n, so finger templates are told apart by value.
                templates[i] = (byte)(seed + i / 768);
            }
            return templates;
        }

        public static byte[] Scan(byte value)
        {
            // Two scans make 768 bytes, the size Fingers gives one finger.
            return Enumerable.Repeat(value, 384).ToArray();
        }

        public static DateTime At(int hour, int minute)
        {
            // A fixed day, so times compare the same whatever day the tests run.
            return new DateTime(2026, 3, 2, hour, minute, 0);
        }

        public static bool Within(Func<bool> condition)
        {
            // False if the condition is not met within 5000 ms.
            return SpinWait.SpinUntil(condition, 5000);
        }

        /// <summary>
        /// A week of one day's blocks
        /// </summary>
        public static Hashtable Week(DayOfWeek day, params int[] hours)
        {
            DayScheduleBlockCollection blocks = new DayScheduleBlockCollection();
            // hours come in start/stop pairs; each block runs from the start hour at :00 to the
            // stop hour at :30, so (8, 12) is 08:00–12:30.
            for (int i = 0; i < hours.Length; i += 2)
            {
                blocks.Add(new DayScheduleBlock { StartHour = At(hours[i], 0), StopHour = At(hours[i + 1], 30) });
            }
            return new Hashtable { { day, blocks } };
        }

        /// <summary>
        /// The periods of a day code, as "start-end" in minutes
        /// </summary>
        public static string[] Periods(BSSDK.BSTimeScheduleEx schedule, int day)
        {
            // Elements with an endTime of 0 are taken as unused and skipped.
            return schedule.timeCode[day].codeElement.Where(e => e.endTime != 0).Select(e => e.startTime + "-" + e.endTime).ToArray();
        }

        public static string Describe(DataRow user)
        {
            // An empty field shows as two adjacent spaces.
            return string.Join(" ", user["EnrollNumber"], user["Name"], user["Password"], user["Privilege"], user["Enabled"], user["CardNumber"], user["CustomID"]);
        }

        public static byte[] Templates(DataRow user)
        {
            return ((DataTable)user["Fingers"]).Rows.Cast<DataRow>().SelectMany(f => (byte[])f["TemplateBytes"]).ToArray();
        }

        public static string[] Movements(DataTable movements)
        {
            return movements.Rows.Cast<DataRow>().Select(m => m["EnrollNumber"] + " " + m["TnAEvent"]).ToArray();
        }
    }
}
