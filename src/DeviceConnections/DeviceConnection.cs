/*
 * Base class for terminal drivers. A subclass is built through the protected constructor, which
 * stores the terminal's identity and address, the server-mode pair and three public settings. The
 * subclass then implements the long list of abstract operations below. Changes of state reach the
 * host only through the protected raiser methods, which forward to the public events. _lastError
 * and _lastErrorString are left for subclasses to set, and GetStringFromLastError renders the
 * former as readable text. Log lines go through Trace with the driver's name in front, so they
 * appear only where trace listeners are configured.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace DeviceConnections
{
    /// <summary>
    /// Base of every terminal driver of the product: the settings a driver is created with,
    /// its connection state, its last error and the notifications it raises.
    /// </summary>
    public abstract class DeviceConnection
    {
        #region Types

        /// <summary>
        /// Each of the two type enums holds a single member, so a switch on either has only one
        /// case to handle.
        /// </summary>
        public enum DevicesType
        {
            SupremaBioStationL3
        }

        public enum TimeTrackDevicesType
        {
            Suprema
        }

        /// <summary>
        /// Member names double as error text, because GetStringFromLastError splits each name at
        /// its lower-to-upper case boundaries, so renaming a member changes the message users see.
        /// ErrorConnectingDevice is member 0, so it is also the value _lastError holds before
        /// anything assigns it.
        /// </summary>
        public enum LastError
        {
            ErrorConnectingDevice,
            ErrorConnectingEthernet,
            ErrorClosingEthernet,
            ErrorEnablingDev,
            ErrorClearingLog,
            FailedClearData,
            ErrorSettingTime,
            ErrorSettingUserInfo,
            ErrorReadingUserInfo,
            ErrorReadingAllUserInfo,
            ErrorGettingFirmwareVersion,
            ErrorGettingAllMoves,
            ErrorUnlockingDoor,
            ErrorSetAccessPeriodOfTime,
            FailedReadCard,
            ErrorStartingIdentify,
            ErrorCancellingOperation,
            ErrorSetTimeZoneInfo
        }

        #endregion

        #region Vars

        /// <summary>
        /// Static, so one flag is shared by every driver instance of every subclass in the process,
        /// not kept per terminal.
        /// </summary>
        protected static bool _supremaInitSDK;

        /// <summary>
        /// Identity and address of the terminal, set once by the constructor; _name also prefixes
        /// every LogMessage line.
        /// </summary>
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        protected uint _serialNumber;
        /// <summary>
        /// Stored exactly as given with no check, so a null server object or any mode number is
        /// kept as is.
        /// </summary>
        protected int _supremaMode;
        protected SupremaServer.SupremaServer _supremaServer;

        /// <summary>
        /// The base class never updates these itself: _connected stays false and _lastError stays
        /// at its member 0 until a subclass assigns them.
        /// </summary>
        protected bool _connected;
        protected LastError _lastError;
        protected string _lastErrorString;
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected Hashtable _kspIdDevRelations;

        /// <summary>
        /// Public to read but private to write, so these three are fixed by the constructor and not
        /// even a subclass can change them afterwards.
        /// </summary>
        public int AddHoursInDaylightSavings { get; private set; }
        public int ValueAddInSummerTime { get; private set; }
        public bool RealTimeMovs { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Field-like events can only be invoked inside the declaring class, so subclasses cannot
        /// raise these directly; the protected raisers below exist for that.
        /// </summary>
        public event EventHandler<string> OnConnectedDevice;
        public event EventHandler<string> OnDisconnectedDevice;
        public event EventHandler<DeviceConnErrorEventArgs> OnErrorConnectingDevice;
        public event EventHandler<RFIDCardVerifyEventArgs> OnRFIDCardVerify;
        public event EventHandler<EnrollFingerUSBEventArgs> OnEnrollFingerUSB;

        protected void ConnectedDevice(object sender, string idDevice)
        {
            // The null-conditional reads the delegate once, so with no subscriber nothing happens.
            // A handler removed on another thread between the check and the call cannot cause a
            // NullReferenceException. The sender is whatever the caller passes, not necessarily
            // this object.
            OnConnectedDevice?.Invoke(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            OnDisconnectedDevice?.Invoke(sender, idDevice);
        }

        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            OnErrorConnectingDevice?.Invoke(sender, e);
        }

        protected void RFIDCardVerify(object sender, RFIDCardVerifyEventArgs e)
        {
            OnRFIDCardVerify?.Invoke(sender, e);
        }

        protected void EnrollFingerUSB(object sender, EnrollFingerUSBEventArgs e)
        {
            OnEnrollFingerUSB?.Invoke(sender, e);
        }

        #endregion

        #region constructor

        /// <summary>
        /// Protected, so only subclasses construct drivers. None of the stored values is validated,
        /// so an empty ip, a zero port or a zero serial number is kept as given.
        /// </summary>
        protected DeviceConnection(string idDevice, String name, String location, uint serialNumber, String ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
        {
            _idDevice = idDevice;
            _name = name;
            _serialNumber = serialNumber;
            _ip = ip;
            _port = port;
            _supremaMode = supremaMode;
            _supremaServer = supremaServer;
            AddHoursInDaylightSavings = addHoursInDaylightSavings;
            ValueAddInSummerTime = valueAddInSummerTime;
            RealTimeMovs = realTimeMovs;
        }

        #endregion

        #region errors and log

        /// <summary>
        /// Readable text of the last error, e.g. "Error connecting ethernet"
        /// </summary>
        protected string GetStringFromLastError()
        {
            // The lookbehind matches each capital letter that directly follows a lowercase one,
            // and the lambda replaces it with a space plus its lowercase form. The first letter
            // has nothing before it and stays capital. Example: ErrorSetTimeZoneInfo gives "Error
            // set time zone info", and FailedClearData gives "Failed clear data".
            return Regex.Replace(_lastError.ToString(), "(?<=[a-z])[A-Z]", m => " " + m.Value.ToLower());
        }

        protected void LogMessage(string message)
        {
            // Trace.WriteLine sends the line to every configured trace listener; with only the
            // default listener it goes to debug output. The name prefix tells terminals apart when
            // several drivers log to the same place.
            Trace.WriteLine(_name + ": " + message);
        }

        protected void LogMessage(string message, Exception ex)
        {
            // Concatenation calls the exception's ToString, so its type, message and stack trace
            // all land in one entry; a null ex adds only a trailing space.
            Trace.WriteLine(_name + ": " + message + " " + ex);
        }

        #endregion

        #region device methods

        /// <summary>
        /// There are no default bodies, so every concrete driver must implement each member below.
        /// Adding an abstract member here breaks every subclass until each one implements it.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// Three overloads share this name. The second adds scheduleGroup before the face bytes.
        /// The third takes the card number as a string and the faces as a DataTable, so the
        /// overload chosen depends on the argument types at the call site.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        /// <summary>
        /// The parameterless overload and the one with three flags are separate abstract members;
        /// nothing here makes one call the other, so each subclass decides how they relate.
        /// </summary>
        public abstract System.Data.DataTable GetAllUserInfo();
        public abstract System.Data.DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        /// <summary>
        /// The two dates are passed even when byPeriod is false; whether they are read is left to
        /// the subclass.
        /// </summary>
        public abstract System.Data.DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract System.Data.DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(String idDevice, int doorNumber, bool activate);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, String text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        /// <summary>
        /// A third SetEnrollData overload, adding versionFingerPrint after templateBytes, is
        /// declared further down among the door members, and all three must be implemented.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        /// <summary>
        /// Overloads that differ only by a leading idDevice, as here and with UnlockDoor further
        /// down, are separate members that every subclass must implement.
        /// </summary>
        public abstract bool Restart();
        public abstract bool Restart(string idDevice);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract DataTable GetNewRecords();
        public abstract bool UnlockDoor(String idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool SetTimeZone(String idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(String idEmployee, String idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// Gives its result through strResult as well as the bool. As an out parameter, it must be
        /// assigned on every path of an implementation, failure included.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        public abstract bool SendInbioInformation();
        public abstract string ScreenShot(string path);
        public abstract bool SendTextLedPanel(int window, string text, string color, int font);
        public abstract bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height);
        public abstract bool SendPictureLedPanel(int window, int width, int height, string picture);
        public abstract bool SupremaRemoveDoor();
        public abstract bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType, string supremaSecureIO, bool supremaDoorRelayFromSecureIO, bool supremaExitButtonFromSecureIO, int supremaSensorRelay, int supremaSensorSwitchType, bool supremaSensorFromSecureIO);
        public abstract bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout);
        public abstract bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper);
        public abstract bool ClearCountPeople();
        public abstract string SupremaFindSlave();
        public abstract bool SupremaSetRS485(int mode);

        #endregion
    }
}
