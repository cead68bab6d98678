// Stand-in for Suprema's SDK wrapper BSSDK: the SDK does not exist here. Each BS_* function acts on the stand-in
// Terminal behind the handle that BS_OpenSocket gave, and returns 0 on success and a negative code on failure.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SupremaServer
{
    public static class BSSDK
    {
        #region structs

        [StructLayout(LayoutKind.Sequential)]
        public struct BSUserHdrEx
        {
            public uint ID;
            public int customID;
            public ushort authLimitCount;
            public ushort timedAntiPassback;
            public byte disabled;
            public ushort numOfFinger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public ushort[] checksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] department;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] password;
            public ushort adminLevel;
            public ushort securityLevel;
            public byte bypassCard;
            public ushort duressMask;
            public ushort authMode;
            public uint cardID;
            public int version;
            public uint accessGroupMask;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEUserHdr
        {
            public uint ID;
            public uint accessGroupMask;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecord
        {
            public uint userID;
            public int eventTime;
            public ushort tnaEvent;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSSysInfoConfig
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] firmwareVersion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeElemEx
        {
            public ushort startTime;
            public ushort endTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeEx
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public BSTimeCodeElemEx[] codeElement;
        }

        /// <summary>
        /// A time schedule: periods in minutes of the day for each day code (0 Sunday to 6 Saturday, 7 and 8 holidays)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeScheduleEx
        {
            public int scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public byte[] name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] holiday;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public BSTimeCodeEx[] timeCode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSAccessGroupEx
        {
            public int groupID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public byte[] name;
            public int numOfReader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public uint[] readerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] scheduleID;
        }

        #endregion

        #region Vars

        private const int NOT_CONNECTED = -1;
        private const int NOT_FOUND = -2;
        private const int WRONG_DEVICE = -3;
        private const int MAX_LOG_READ = 32768;
        private const int FINGER_SIZE = 768;

        private static readonly Dictionary<int, Terminal> _connections = new Dictionary<int, Terminal>();
        private static readonly Dictionary<int, int> _logRead = new Dictionary<int, int>();
        private static int _lastHandle;

        #endregion

        #region connection

        public static int BS_InitSDK()
        {
            return 0;
        }

        public static int BS_OpenSocket(string ip, int port, ref int handle)
        {
            Terminal terminal = Terminal.At(ip, port);
            if (terminal == null) return NOT_CONNECTED;

            lock (_connections)
            {
                handle = ++_lastHandle;
                _connections[handle] = terminal;
            }
            return 0;
        }

        public static int BS_CloseSocket(int handle)
        {
            lock (_connections)
            {
                return _connections.Remove(handle) ? 0 : NOT_CONNECTED;
            }
        }

        public static int BS_SetDeviceID(int handle, uint deviceID, int deviceType)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            return terminal.DeviceId == deviceID ? 0 : WRONG_DEVICE;
        }

        private static Terminal Find(int handle)
        {
            lock (_connections)
            {
                Terminal terminal;
                return _connections.TryGetValue(handle, out terminal) ? terminal : null;
            }
        }

        #endregion

        #region terminal

        public static int BS_SetTime(int handle, int timeVal)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            terminal.Clock = timeVal;
            return 0;
        }

        public static int BS_GetTime(int handle, ref int timeVal)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            timeVal = terminal.Clock;
            return 0;
        }

        public static int BS_ReadSysInfoConfig(int handle, IntPtr sysInfo)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            BSSysInfoConfig config = new BSSysInfoConfig();
            config.firmwareVersion = new byte[32];
            System.Text.Encoding.ASCII.GetBytes(terminal.FirmwareVersion, 0, terminal.FirmwareVersion.Length, config.firmwareVersion, 0);
            Marshal.StructureToPtr(config, sysInfo, false);
            return 0;
        }

        /// <summary>
        /// Sets the door relay: true locks it, false unlocks it
        /// </summary>
        public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool onoff)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            terminal.RelayLocked = onoff;
            return 0;
        }

        public static int BS_ReadCardIDEx(int handle, ref uint cardID, ref int customID)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            return terminal.TakeCard(out cardID, out customID) ? 0 : NOT_FOUND;
        }

        /// <summary>
        /// Scans the finger placed on the sensor into a 384-byte template
        /// </summary>
        public static int BS_ScanTemplate(int handle, byte[] templateData)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            byte[] scan = terminal.TakeFinger();
            if (scan == null) return NOT_FOUND;
            Array.Copy(scan, templateData, Math.Min(scan.Length, templateData.Length));
            return 0;
        }

        #endregion

        #region users

        public static int BS_EnrollUserEx(int handle, IntPtr userHdr, byte[] templateData)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            Terminal.User user = new Terminal.User();
            user.Header = Marshal.PtrToStructure<BSUserHdrEx>(userHdr);
            user.Templates = new byte[user.Header.numOfFinger * FINGER_SIZE];
            Array.Copy(templateData, user.Templates, user.Templates.Length);
            terminal.Users[user.Header.ID] = user;
            return 0;
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            numOfUser = terminal.Users.Count;
            numOfTemplate = 0;
            foreach (Terminal.User user in terminal.Users.Values)
            {
                numOfTemplate += user.Header.numOfFinger;
            }
            return 0;
        }

        /// <summary>
        /// Writes the headers of at most numOfUser users to userHdr
        /// </summary>
        public static int BS_GetAllUserInfoEx(int handle, IntPtr userHdr, ref int numOfUser)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            int written = 0;
            foreach (Terminal.User user in terminal.Users.Values)
            {
                if (written == numOfUser) break;
                Marshal.StructureToPtr(user.Header, userHdr + written * Marshal.SizeOf<BSUserHdrEx>(), false);
                written++;
            }
            numOfUser = written;
            return 0;
        }

        public static int BS_GetUserEx(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            Terminal.User user;
            if (!terminal.Users.TryGetValue(userID, out user)) return NOT_FOUND;
            Marshal.StructureToPtr(user.Header, userHdr, false);
            Array.Copy(user.Templates, templateData, Math.Min(user.Templates.Length, templateData.Length));
            return 0;
        }

        public static int BS_GetUserBEPlus(int handle, uint userID, IntPtr userHdr, byte[] templateData)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            Terminal.User user;
            if (!terminal.Users.TryGetValue(userID, out user)) return NOT_FOUND;
            BEUserHdr header = new BEUserHdr();
            header.ID = user.Header.ID;
            header.accessGroupMask = user.Header.accessGroupMask;
            Marshal.StructureToPtr(header, userHdr, false);
            Array.Copy(user.Templates, templateData, Math.Min(user.Templates.Length, templateData.Length));
            return 0;
        }

        /// <summary>
        /// Writes the access group mask of the user that the header names
        /// </summary>
        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            BEUserHdr header = Marshal.PtrToStructure<BEUserHdr>(userHdr);
            Terminal.User user;
            if (!terminal.Users.TryGetValue(header.ID, out user)) return NOT_FOUND;
            user.Header.accessGroupMask = header.accessGroupMask;
            return 0;
        }

        public static int BS_DeleteAllUser(int handle)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            terminal.Users.Clear();
            return 0;
        }

        #endregion

        #region log

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            numOfLog = terminal.Log.Count;
            return 0;
        }

        /// <summary>
        /// Reads the log from its start, at most 32768 records a call (the connector reads the whole log: times 0)
        /// </summary>
        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            lock (_logRead)
            {
                _logRead[handle] = 0;
            }
            // startTime and endTime are ignored here, and every read simply walks the log by
            // position. The SDK instead reads only the records that fall inside that time range.
            return BS_ReadNextLog(handle, startTime, endTime, ref numOfLog, logRecord);
        }

        /// <summary>
        /// Reads on from where the last read stopped
        /// </summary>
        public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            int read;
            lock (_logRead)
            {
                _logRead.TryGetValue(handle, out read);
                numOfLog = Math.Min(MAX_LOG_READ, terminal.Log.Count - read);
                _logRead[handle] = read + numOfLog;
            }
            for (int i = 0; i < numOfLog; i++)
            {
                Marshal.StructureToPtr(terminal.Log[read + i], logRecord + i * Marshal.SizeOf<BSLogRecord>(), false);
            }
            return 0;
        }

        /// <summary>
        /// Deletes the oldest numOfLog records, all for 0
        /// </summary>
        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            numOfDeletedLog = numOfLog == 0 ? terminal.Log.Count : Math.Min(numOfLog, terminal.Log.Count);
            terminal.Log.RemoveRange(0, numOfDeletedLog);
            return 0;
        }

        #endregion

        #region time schedules and access groups

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            BSTimeScheduleEx added = Marshal.PtrToStructure<BSTimeScheduleEx>(schedule);
            terminal.Schedules[added.scheduleID] = added;
            return 0;
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int ID)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            return terminal.Schedules.Remove(ID) ? 0 : NOT_FOUND;
        }

        public static int BS_DeleteAllTimeScheduleEx(int handle)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            terminal.Schedules.Clear();
            return 0;
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr group)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            BSAccessGroupEx added = Marshal.PtrToStructure<BSAccessGroupEx>(group);
            terminal.AccessGroups[added.groupID] = added;
            return 0;
        }

        public static int BS_DeleteAccessGroupEx(int handle, int ID)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            return terminal.AccessGroups.Remove(ID) ? 0 : NOT_FOUND;
        }

        public static int BS_DeleteAllAccessGroupEx(int handle)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            terminal.AccessGroups.Clear();
            return 0;
        }

        public static int BS_GetAllAccessGroupEx(int handle, ref int numOfGroup, IntPtr group)
        {
            Terminal terminal = Find(handle);
            if (terminal == null) return NOT_CONNECTED;
            numOfGroup = 0;
            foreach (BSAccessGroupEx accessGroup in terminal.AccessGroups.Values)
            {
                Marshal.StructureToPtr(accessGroup, group + numOfGroup * Marshal.SizeOf<BSAccessGroupEx>(), false);
                numOfGroup++;
            }
            return 0;
        }

        #endregion
    }
}
