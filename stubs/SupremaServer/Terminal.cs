// Stand-in for a Suprema BioStation L3 terminal: no terminal exists here. It holds in memory what the terminal holds
// (users, log, time schedules, access groups, clock, door relay, network settings) at its address, and is reached
// through the stand-ins BSSDK (direct mode) and SupremaServer (server mode). PresentCard, PlaceFinger and Punch are
// what the person standing at the terminal does.
using System;
using System.Collections.Generic;

namespace SupremaServer
{
    public class Terminal
    {
        #region Vars

        private static readonly List<Terminal> _terminals = new List<Terminal>();

        private readonly Queue<KeyValuePair<uint, int>> _cards = new Queue<KeyValuePair<uint, int>>();
        private readonly Queue<byte[]> _fingers = new Queue<byte[]>();
        private long _clockOffset;

        /// <summary>
        /// A user: header and finger templates, 768 bytes a finger
        /// </summary>
        public class User
        {
            public BSSDK.BSUserHdrEx Header;
            public byte[] Templates;
        }

        public string Ip { get; }
        public int Port { get; }
        public uint DeviceId { get; }
        public string FirmwareVersion { get; }
        public Dictionary<uint, User> Users { get; } = new Dictionary<uint, User>();
        public List<BSSDK.BSLogRecord> Log { get; } = new List<BSSDK.BSLogRecord>();
        public Dictionary<int, BSSDK.BSTimeScheduleEx> Schedules { get; } = new Dictionary<int, BSSDK.BSTimeScheduleEx>();
        public Dictionary<int, BSSDK.BSAccessGroupEx> AccessGroups { get; } = new Dictionary<int, BSSDK.BSAccessGroupEx>();
        public bool RelayLocked { get; set; } = true;
        public string Config { get; set; } = string.Empty;
        public int Restarts { get; set; }

        #endregion

        /// <summary>
        /// Sets up a terminal at ip and port; it replaces one already there
        /// </summary>
        public Terminal(string ip, int port, uint deviceId, string firmwareVersion)
        {
            Ip = ip;
            Port = port;
            DeviceId = deviceId;
            FirmwareVersion = firmwareVersion;
            lock (_terminals)
            {
                _terminals.RemoveAll(t => t.Ip == ip && t.Port == port);
                _terminals.Add(this);
            }
        }

        /// <summary>
        /// The terminal at ip and port (any port for -1), null if none
        /// </summary>
        public static Terminal At(string ip, int port)
        {
            lock (_terminals)
            {
                return _terminals.Find(t => t.Ip == ip && (port < 0 || t.Port == port));
            }
        }

        /// <summary>
        /// The terminal clock: seconds since 1970 of the terminal's local time
        /// </summary>
        public int Clock
        {
            get { return (int)(Seconds(DateTime.Now) + _clockOffset); }
            set { _clockOffset = value - Seconds(DateTime.Now); }
        }

        /// <summary>
        /// Seconds since 1970 of a local time, as the terminal counts them
        /// </summary>
        public static long Seconds(DateTime time)
        {
            return (time.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
        }

        #region person at the terminal

        public void PresentCard(uint card, int dataIndex)
        {
            lock (_cards)
            {
                _cards.Enqueue(new KeyValuePair<uint, int>(card, dataIndex));
            }
        }

        /// <summary>
        /// Places a finger on the sensor: one scan, a 384-byte template
        /// </summary>
        public void PlaceFinger(byte[] template)
        {
            lock (_fingers)
            {
                _fingers.Enqueue(template);
            }
        }

        /// <summary>
        /// The user punches: a log record stamped with the terminal clock
        /// </summary>
        public void Punch(uint userId, int tnaEvent)
        {
            BSSDK.BSLogRecord record = new BSSDK.BSLogRecord();
            record.userID = userId;
            record.eventTime = Clock;
            record.tnaEvent = (ushort)tnaEvent;
            Log.Add(record);
        }

        #endregion

        #region read by the terminal

        /// <summary>
        /// Takes the next presented card; false if none
        /// </summary>
        public bool TakeCard(out uint card, out int dataIndex)
        {
            lock (_cards)
            {
                KeyValuePair<uint, int> presented;
                bool found = _cards.TryDequeue(out presented);
                card = presented.Key;
                dataIndex = presented.Value;
                return found;
            }
        }

        /// <summary>
        /// Takes the next placed finger; null if none
        /// </summary>
        public byte[] TakeFinger()
        {
            lock (_fingers)
            {
                byte[] template;
                return _fingers.TryDequeue(out template) ? template : null;
            }
        }

        #endregion
    }
}
