// Stand-in for the product's server-mode service SupremaServer, to which the terminals connect: the service is not here.
// Once started, it reaches the stand-in Terminal at an ip and does on it what the connector's direct mode does through BSSDK.
using System;
using System.Collections;
using System.Data;
using AccessUtils;

namespace SupremaServer
{
    public class SupremaServer
    {
        private const int TEMPLATE_SIZE = 384;
        private const int FINGER_SIZE = 768;

        public bool startServer { get; private set; }

        public void startService()
        {
            startServer = true;
        }

        /// <summary>
        /// The terminal connected at ip, null if none or the service is not started
        /// </summary>
        private Terminal Find(string ip)
        {
            return startServer ? Terminal.At(ip, -1) : null;
        }

        private static byte[] Text(string text, int size)
        {
            byte[] bytes = new byte[size];
            System.Text.Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size), bytes, 0);
            return bytes;
        }

        private static ushort Minutes(DateTime time)
        {
            return (ushort)(time.Hour * 60 + time.Minute);
        }

        public bool checkConnect(string ip)
        {
            return Find(ip) != null;
        }

        public bool Restart(string ip)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            terminal.Restarts++;
            return true;
        }

        public string FirmwareVersion(string ip)
        {
            Terminal terminal = Find(ip);
            return terminal == null ? string.Empty : terminal.FirmwareVersion;
        }

        /// <summary>
        /// Terminal id and firmware version, separated by ';'
        /// </summary>
        public string ReadSystemInfo(string ip)
        {
            Terminal terminal = Find(ip);
            return terminal == null ? string.Empty : terminal.DeviceId + ";" + terminal.FirmwareVersion;
        }

        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            terminal.Config = string.Join(";", dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port);
            return true;
        }

        /// <summary>
        /// The settings that SetConfigurations stored, separated by ';'
        /// </summary>
        public string ReadConfig(string ip)
        {
            Terminal terminal = Find(ip);
            return terminal == null ? string.Empty : terminal.Config;
        }

        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            DateTime deviceTime = DateTime.Now;
            if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
            {
                deviceTime = DateTime.UtcNow.AddHours(timeZoneGMT);
            }
            terminal.Clock = (int)Terminal.Seconds(deviceTime);
            return true;
        }

        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            terminal.RelayLocked = false;
            System.Timers.Timer delayTime = new System.Timers.Timer(delay);
            delayTime.AutoReset = false;
            delayTime.Elapsed += (sender, e) => terminal.RelayLocked = true;
            delayTime.Start();
            return true;
        }

        /// <summary>
        /// The next card presented: card number and data index separated by ';', "-1" if none
        /// </summary>
        public string ReadCard(string ip)
        {
            Terminal terminal = Find(ip);
            uint card;
            int dataIndex;
            if (terminal == null || !terminal.TakeCard(out card, out dataIndex)) return "-1";
            return card + ";" + dataIndex;
        }

        /// <summary>
        /// Two scans of the finger placed, 768 bytes; null if the terminal has not both
        /// </summary>
        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return null;
            byte[] templates = new byte[FINGER_SIZE];
            for (int i = 0; i < 2; i++)
            {
                byte[] scan = terminal.TakeFinger();
                if (scan == null) return null;
                Array.Copy(scan, 0, templates, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
            }
            return templates;
        }

        #region users

        public bool PerformSetUserInfo(string ip, int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup)
        {
            Terminal terminal = Find(ip);
            if (terminal == null || numberOfFingers > 5) return false;

            Terminal.User user = new Terminal.User();
            user.Header.ID = (uint)enrollNumber;
            user.Header.name = Text(name, 33);
            user.Header.department = new byte[33];
            user.Header.password = Text(password == -1 ? string.Empty : password.ToString(), 17);
            user.Header.checksum = new ushort[5];
            user.Header.disabled = (byte)(enabled ? 0 : 1);
            user.Header.adminLevel = (ushort)(privilege == 0 ? 241 : privilege == 1 || privilege == 2 || privilege == 3 || privilege == 14 ? 240 : 0);
            user.Header.numOfFinger = (ushort)numberOfFingers;
            user.Header.cardID = RFIDCardnumber;
            user.Header.customID = rfidCustomID;
            user.Header.accessGroupMask = 4294967040 + (uint)scheduleGroup;
            user.Templates = new byte[numberOfFingers * FINGER_SIZE];
            Array.Copy(templates, user.Templates, user.Templates.Length);
            terminal.Users[user.Header.ID] = user;
            return true;
        }

        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return null;
            DataTable dtUserInfo = AccessUtils.AccessUtils.GenerateUserInformationTable();
            foreach (Terminal.User user in terminal.Users.Values)
            {
                AddUser(dtUserInfo, user, getFingerPrints);
            }
            return dtUserInfo;
        }

        /// <summary>
        /// The user with that id, null if the terminal has none
        /// </summary>
        public DataTable ReadUser(string ip, uint ID)
        {
            Terminal terminal = Find(ip);
            Terminal.User user;
            if (terminal == null || !terminal.Users.TryGetValue(ID, out user)) return null;
            DataTable dtUserInfo = AccessUtils.AccessUtils.GenerateUserInformationTable();
            AddUser(dtUserInfo, user, true);
            return dtUserInfo;
        }

        private static void AddUser(DataTable dtUserInfo, Terminal.User user, bool getFingerPrints)
        {
            DataTable dtFingerTable = AccessUtils.AccessUtils.GenerateFingerTable();
            for (int actualFinger = 0; getFingerPrints && actualFinger < user.Header.numOfFinger; actualFinger++)
            {
                byte[] template = new byte[FINGER_SIZE];
                Array.Copy(user.Templates, actualFinger * FINGER_SIZE, template, 0, FINGER_SIZE);
                dtFingerTable.Rows.Add(new object[] { actualFinger, string.Empty, FINGER_SIZE, template });
            }

            dtUserInfo.Rows.Add(new object[] { user.Header.ID,
                                                System.Text.Encoding.ASCII.GetString(user.Header.name).Trim('\0'),
                                                System.Text.Encoding.ASCII.GetString(user.Header.password).Trim('\0'),
                                                user.Header.adminLevel == 240 ? 1 : 0,
                                                user.Header.disabled == 0,
                                                user.Header.cardID.ToString(),
                                                dtFingerTable,
                                                true,
                                                user.Header.customID,
                                                new DataTable(),
                                                new DataTable()
                                             });
        }

        /// <summary>
        /// Deletes the user
        /// </summary>
        public bool DeleteEnrollData(string ip, int dwEnrollnumber, int dwBackupNumber)
        {
            Terminal terminal = Find(ip);
            return terminal != null && terminal.Users.Remove((uint)dwEnrollnumber);
        }

        /// <summary>
        /// Sets the user's access group mask as the connector's direct mode does
        /// </summary>
        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int userGroup)
        {
            Terminal terminal = Find(ip);
            Terminal.User user;
            if (terminal == null || !terminal.Users.TryGetValue((uint)enrollNumber, out user)) return false;
            user.Header.accessGroupMask = 4294967040 + (uint)userGroup;
            return true;
        }

        #endregion

        #region log

        public DataTable GetGeneralLogData(string ip, int addHoursInDaylightSavings)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return null;
            DataTable dt = AccessUtils.AccessUtils.GenerateGeneralLogTable();
            foreach (BSSDK.BSLogRecord log in terminal.Log)
            {
                if (log.userID > 0 && log.userID < int.MaxValue)
                {
                    DateTime dateTimeMove = new DateTime(1970, 1, 1).AddSeconds(log.eventTime);
                    if (addHoursInDaylightSavings != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(dateTimeMove))
                    {
                        dateTimeMove = dateTimeMove.AddHours(addHoursInDaylightSavings);
                    }

                    dt.Rows.Add(new object[] { log.userID.ToString(), 0, 0, 0, dateTimeMove, "-1", (int)log.tnaEvent });
                }
            }
            return dt;
        }

        public bool ClearLog(string ip)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            terminal.Log.Clear();
            return true;
        }

        /// <summary>
        /// Deletes the log and the users
        /// </summary>
        public bool ClearAllData(string ip)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;
            terminal.Log.Clear();
            terminal.Users.Clear();
            return true;
        }

        #endregion

        #region time schedules and access groups

        /// <summary>
        /// Sets time schedule timeZoneNumber from the weekdays' blocks (5 a day at most) and an access group of that number naming it
        /// </summary>
        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            Terminal terminal = Find(ip);
            if (terminal == null) return false;

            BSSDK.BSTimeScheduleEx tz = new BSSDK.BSTimeScheduleEx();
            tz.scheduleID = timeZoneNumber;
            tz.name = Text("AccessTZ_" + timeZoneNumber, 30);
            tz.holiday = new int[2];
            tz.timeCode = new BSSDK.BSTimeCodeEx[9];
            for (int actualDay = 0; actualDay < 9; actualDay++)
            {
                tz.timeCode[actualDay].codeElement = new BSSDK.BSTimeCodeElemEx[5];
            }

            foreach (DayOfWeek dow in weekTimeZone.Keys)
            {
                DayScheduleBlockCollection dsbcTemp = (DayScheduleBlockCollection)weekTimeZone[dow];
                if (dsbcTemp.Count > 5) return false;

                for (int actualBlock = 0; actualBlock < dsbcTemp.Count; actualBlock++)
                {
                    tz.timeCode[(int)dow].codeElement[actualBlock].startTime = Minutes(dsbcTemp[actualBlock].StartHour);
                    tz.timeCode[(int)dow].codeElement[actualBlock].endTime = Minutes(dsbcTemp[actualBlock].StopHour);
                }
            }
            terminal.Schedules[timeZoneNumber] = tz;

            return SetGroupTZ(ip, timeZoneNumber, new ArrayList { timeZoneNumber }, serialNumber);
        }

        /// <summary>
        /// Sets access group groupId: the terminal as reader, and the time schedules (32 at most)
        /// </summary>
        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {
            Terminal terminal = Find(ip);
            if (terminal == null || timeZoneIds.Count > 32) return false;

            BSSDK.BSAccessGroupEx accessGroup = new BSSDK.BSAccessGroupEx();
            accessGroup.groupID = groupId;
            accessGroup.name = System.Text.Encoding.Unicode.GetBytes("AccessGroup_" + groupId);
            accessGroup.numOfReader = 1;
            accessGroup.readerID = new uint[32];
            accessGroup.scheduleID = new int[32];
            accessGroup.readerID[0] = serialNumber;
            timeZoneIds.CopyTo(accessGroup.scheduleID);
            terminal.AccessGroups[groupId] = accessGroup;
            return true;
        }

        #endregion
    }
}
