/*
 * Connects the access-control layer to a Suprema device in one of two ways. When _supremaMode is
 * 1, most operations are forwarded to the SupremaServer passed to the constructor, keyed by this
 * device's IP, and that server's service is started on demand. In other modes the class calls
 * BSSDK directly on the socket handle opened by ConnectEthernet, copying device structs through
 * unmanaged buffers that each method allocates and frees around its call. Several write operations
 * pause the real-time timer, do their work and restart it on both success and failure. Most
 * failures become a LastError code, its message and an ErrorConnectingDevice event, with a false,
 * null or empty return.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using AccessUtils;
using SupremaServer;

namespace SupremaDeviceConnector
{
    /// <summary>
    /// Connection state such as _ip, _port, _serialNumber, _supremaMode, _connected, _lastError and
    /// the events comes from DeviceConnection. The fields declared here are the SDK handle and the
    /// real-time timer settings.
    /// </summary>
    public class SupremaDeviceConnector : DeviceConnections.DeviceConnection
    {
        #region Vars

        /// <summary>
        /// Bytes in one scanned fingerprint template. Each stored finger takes twice this, 768
        /// bytes, made of NUMBER_OF_SCANS scans laid end to end. That is why the template loops
        /// step by TEMPLATE_SIZE * 2 and the literal 768 stands for one finger.
        /// </summary>
        private const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Number of BS_ScanTemplate calls per enrolment in StartEnroll and StartEnrollWithReturn.
        /// Two scans of 384 bytes fill one 768-byte finger buffer exactly.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;
        /// <summary>
        /// Name written into the access group by CreateGroup and searched for by GetGroups, encoded
        /// as UTF-16 bytes. SetGroupTZ appends an underscore and the group ID, e.g. AccessGroup_4.
        /// </summary>
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        /// <summary>
        /// Prefix of the schedule name built by SetTZInfo, which appends an underscore and the
        /// schedule number, so schedule 3 is named AccessTZ_3.
        /// </summary>
        private const string ACCESS_TZ_NAME = "AccessTZ";

        /// <summary>
        /// BSSDK connection handle, filled by BS_OpenSocket in ConnectEthernet and passed to every
        /// direct SDK call. It stays 0 until a socket is opened. In mode 1 the socket is never
        /// opened, because ConnectEthernet returns before that call.
        /// </summary>
        private int _handle;
        /// <summary>
        /// Timer created in LoadInitialData and started or stopped by StartRealTimeReads and
        /// StopRealTimeReads. It runs only while RealTimeMovs is set and _supremaMode is 0.
        /// </summary>
        private System.Timers.Timer _realTimeLog;
        /// <summary>
        /// Tick interval in milliseconds for _realTimeLog. The constructor replaces zero or
        /// negative input with 1500.
        /// </summary>
        private int _intervalTimerRealTime;

        #endregion

        #region constructor
        /// <summary>
        /// Hands every setting to the base connection, then prepares the real-time timer, sets the
        /// two device type values and a new Hashtable, and initialises the SDK if the flag is not
        /// yet set. No socket is opened here; ConnectEthernet does that.
        /// </summary>
        public SupremaDeviceConnector(string idDevice, String name, String location, uint serialNumber, String ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
            : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime, supremaMode, supremaServer, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            _handle = 0;
            // System.Timers.Timer rejects an interval of zero or less, so such input falls back to
            // 1500 ms. For example, intervalRealTime = 0 gives a timer that ticks every 1.5
            // seconds.
            if (!(intervalRealTime > 0)) intervalRealTime = 1500;
            _intervalTimerRealTime = intervalRealTime;
            // Must run after _intervalTimerRealTime is assigned, because LoadInitialData reads
            // that field to set the timer interval.
            LoadInitialData();

            _deviceType = DeviceConnections.DeviceConnection.DevicesType.SupremaBioStationL3;
            _timeTrackDeviceType = DeviceConnections.DeviceConnection.TimeTrackDevicesType.Suprema;
            // Inicializa variaveis
            _kspIdDevRelations = new Hashtable();

            // InitSDK checks the same flag itself, so this guard only skips a redundant call. A
            // failed init is not reported here. The flag then stays false, and ConnectEthernet
            // calls InitSDK again.
            if (!_supremaInitSDK)
            {
                InitSDK();
            }
        }

        /// <summary>
        /// Builds the real-time timer and wires its Elapsed handler without starting it. Starting
        /// is left to StartRealTimeReads, so its RealTimeMovs and mode checks always apply.
        /// </summary>
        private void LoadInitialData()
        {
            _realTimeLog = new System.Timers.Timer();
            _realTimeLog.Interval = _intervalTimerRealTime;
            _realTimeLog.Elapsed += new System.Timers.ElapsedEventHandler(_realTimeLog_Elapsed);
        }

        /// <summary>
        /// Makes sure the device holds an access group named AccessGroup. CreateGroup is called
        /// when the device reports no groups at all, or when none of the returned groups has
        /// exactly that name.
        /// </summary>
        private void GetGroups()
        {
            bool groupFound = false;
            // The unmanaged buffer is sized for 128 BSAccessGroupEx records.
            // BS_GetAllAccessGroupEx writes the groups into it and their count into numOfGroups.
            IntPtr groups = Marshal.AllocHGlobal(128 * Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
            int numOfGroups = 0;
            // The SDK result is not examined. Only numOfGroups decides the branch: a count of 0
            // goes straight to CreateGroup.
            BSSDK.BS_GetAllAccessGroupEx(_handle, ref numOfGroups, groups);

            if (numOfGroups != 0)
            {
                for (int index = 0; index < numOfGroups; index++)
                {
                    // Each record is copied out of the unmanaged buffer at offset index * struct
                    // size. For example, the group at index 2 starts two struct sizes past the
                    // buffer start.
                    BSSDK.BSAccessGroupEx group = (BSSDK.BSAccessGroupEx)Marshal.PtrToStructure(new IntPtr(groups.ToInt64() + index * Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx))), typeof(BSSDK.BSAccessGroupEx));
                    // SequenceEqual matches only when both arrays have the same length and
                    // contents. The stored name must therefore equal the 22 UTF-16 bytes of
                    // AccessGroup exactly, with no extra trailing bytes.
                    if (System.Linq.Enumerable.SequenceEqual(group.name, System.Text.Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME)))
                    {
                        groupFound = true;
                        break;
                    }
                }

                if (!groupFound)
                {
                    CreateGroup(-1);
                }
            }
            else
            {
                CreateGroup(-1);
            }

            // The buffer is released after the search and any CreateGroup call. By then every
            // record needed has already been copied into a managed struct.
            Marshal.FreeHGlobal(groups);
        }

        /// <summary>
        /// Adds access group 1 named AccessGroup with one reader. The first two reader slots get
        /// the fixed IDs 10053 and 10054, and their schedule slots both point at schedule 1.
        /// </summary>
        private void CreateGroup(int scheduleID)
        {
            BSSDK.BSAccessGroupEx accessGroup = new BSSDK.BSAccessGroupEx();
            accessGroup.groupID = 1;
            accessGroup.name = System.Text.Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME);
            accessGroup.numOfReader = 1;
            // Both arrays get 32 entries. SetGroupTZ uses the same size and refuses more than 32
            // schedule IDs.
            accessGroup.readerID = new uint[32];
            accessGroup.scheduleID = new int[32];
            accessGroup.readerID[0] = 10053;
            accessGroup.readerID[1] = 10054;
            accessGroup.scheduleID[0] = 1;
            accessGroup.scheduleID[1] = 1;

            // The struct is copied into a freshly allocated unmanaged block for
            // BS_AddAccessGroupEx, and the block is freed immediately after the call returns.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
            Marshal.StructureToPtr(accessGroup, ptr, true);
            BSSDK.BS_AddAccessGroupEx(_handle, ptr);
            Marshal.FreeHGlobal(ptr);
        }

        #endregion

        #region clear moves in real time bd

        /// <summary>
        /// Elapsed handler for _realTimeLog. System.Timers.Timer raises it on a thread-pool thread
        /// at each tick while started, and the body performs no work.
        /// </summary>
        private void _realTimeLog_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        #endregion

        #region connect and disconnect

        /// <summary>
        /// Initialises the BSSDK library. It returns true at once when _supremaInitSDK is already
        /// set. Otherwise it calls BS_InitSDK and sets the flag only when the call returns 0. A
        /// non-zero result returns false without setting _lastError or raising an event.
        /// </summary>
        public override bool InitSDK()
        {
            if (_supremaInitSDK) return true;

            int result = BSSDK.BS_InitSDK();
            if (result != 0)
            {
                return false;
            }

            _supremaInitSDK = true;

            return true;
        }

        /// <summary>
        /// Opens the connection. In mode 1 it only makes sure the server is running, marks the
        /// device connected and raises ConnectedDevice; the real-time timer is not started on that
        /// path. Otherwise it opens a socket to _ip and _port, binds the handle to the device
        /// serial number, raises ConnectedDevice and starts real-time reads. Any failure is logged
        /// and reported as ErrorConnectingEthernet.
        /// </summary>
        public override bool ConnectEthernet()
        {
            try
            {
                // If control not init, connect sdk api
                if (!_supremaInitSDK)
                {
                    LogMessage("ConnectEthernet: InitSDK();  ");
                    InitSDK();
                }

                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    _connected = true;
                    ConnectedDevice(this, _idDevice);
                    return true;
                }

                // Network
                int result = BSSDK.BS_OpenSocket(_ip, _port, ref _handle);
                // Any non-zero SDK result counts as failure. The throw sends control to the single
                // catch below, which logs, sets ErrorConnectingEthernet and raises the error
                // event.
                if (result != 0)
                {
                    throw new Exception();
                }

                // BS_SetDeviceID ties the open handle to this device's serial number, with the
                // fixed third argument 1. If it fails, the socket just opened is closed before
                // throwing, so the handle is not left open.
                result = BSSDK.BS_SetDeviceID(_handle, _serialNumber, 1);
                if (result != 0)
                {
                    BSSDK.BS_CloseSocket(_handle);
                    throw new Exception();
                }

                // _connected is set and ConnectedDevice raised before StartRealTimeReads.
                // Subscribers therefore see the connection even if starting the timer then reports
                // an error.
                _connected = true;

                ConnectedDevice(this, _idDevice);

                StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                // The device name goes into the log text and the exception is passed with it, so
                // the failing device can be identified from the log.
                this.LogMessage("Error connecting device " + _name + " !!", ex);
                _lastError = LastError.ErrorConnectingEthernet;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


                return false;
            }
        }

        /// <summary>
        /// The throw is caught at once, so every call records ErrorConnectingDevice, raises the
        /// error event and returns false. No serial-port work is done.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


                return false;
            }
        }

        /// <summary>
        /// Closes the socket opened by ConnectEthernet. In mode 1 it returns true without touching
        /// the server, _connected or any event. Otherwise _connected is cleared, DisconnectedDevice
        /// is raised and the timer is stopped only when BS_CloseSocket returns 0. Any other result
        /// is reported as ErrorClosingEthernet and returns false.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                if (_supremaMode == 1)
                {
                    return true;
                }

                int success = BSSDK.BS_CloseSocket(_handle);

                if ((success == 0))
                {
                    _connected = false;

                    DisconnectedDevice(this, _idDevice);

                    StopRealTimeReads();
                    return true;
                }
                else
                {
                    throw new System.Exception();
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorClosingEthernet;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


                return false;
            }
        }
        #endregion

        #region Suprema Enable Device

        /// <summary>
        /// Enable / Disable Device
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public override bool EnableDevice(bool enable)
        {
            // Returns true for either value of enable. No device or server call is made.
            try
            {
                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorEnablingDev;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));
                return false;
            }
        }

        #endregion

        #region Clear Log BSSDK

        /// <summary>
        /// Mode 1 returns the server's ClearLog result for this IP. The SDK path calls BS_DeleteLog
        /// on the handle with 0 as its second argument, and numOfDeletedLog receives the SDK's
        /// count by reference. Any non-zero result is reported as ErrorClearingLog and returns
        /// false.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ClearLog(_ip);
                }

                int numOfDeletedLog = 0;
                int result = BSSDK.BS_DeleteLog(_handle, 0, ref numOfDeletedLog);
                if (result != 0)
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorClearingLog;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));
                return false;
            }
        }

        #endregion

        #region Clear All Data BSSDK

        /// <summary>
        /// Clear All Data
        /// </summary>
        /// <returns></returns>
        public override bool ClearAllData()
        {
            // Mode 1 forwards to the server. The SDK path deletes the log first and then all
            // users, in that order. A failed log delete throws before BS_DeleteAllUser runs, so
            // the users stay on the device. Either failure sets FailedClearData and raises the
            // error event.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ClearAllData(_ip);
                }
                else
                {
                    int numOfDeletedLog = 0;
                    int result = BSSDK.BS_DeleteLog(_handle, 0, ref numOfDeletedLog);
                    if (result != 0)
                    {
                        throw new Exception();
                    }

                    result = BSSDK.BS_DeleteAllUser(_handle);
                    if (result != 0)
                    {
                        throw new Exception();
                    }
                    return true;
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.FailedClearData;
                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, System.DateTime.Now, _lastErrorString));

                return false;
            }
        }

        #endregion

        #region Set time BSSDK

        /// <summary>
        /// Set time
        /// </summary>
        /// <param name="timeZoneGMT">The timezone (GMT) of device, ranges from -12 to 12. If -99 will be considered th GMT of the pc</param>
        /// <returns></returns>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            // Mode 1 forwards timeZoneGMT to the server. The SDK path starts from the PC's local
            // time. It switches to UTC plus the offset when timeZoneGMT lies in -12..12, and adds
            // ValueAddInSummerTime hours while the PC is in daylight saving time. It then sends
            // the result to BS_SetTime as whole seconds after the epoch built below.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.SetDeviceTime(_ip, timeZoneGMT);
                }
                else
                {
                    System.DateTime deviceTime = System.DateTime.Now;
                    // Offsets outside -12..12, such as the documented -99, keep DateTime.Now. For
                    // example, timeZoneGMT = 2 at 10:00 UTC gives 12:00, while -99 gives the PC's
                    // local clock.
                    if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
                    {
                        deviceTime = System.DateTime.UtcNow.AddHours(timeZoneGMT);
                    }

                    // The daylight-saving test uses the PC's local time zone at the current
                    // moment, not the device's zone. For example, ValueAddInSummerTime = 1 during
                    // local summer time turns 12:00 into 13:00.
                    if (ValueAddInSummerTime != 0 && System.TimeZoneInfo.Local.IsDaylightSavingTime(System.DateTime.Now))
                    {
                        deviceTime = deviceTime.AddHours(ValueAddInSummerTime);
                    }

                    // The wall-clock value is counted from the epoch with no conversion to UTC.
                    // Integer division drops sub-second ticks, so a moment one day and 30.9
                    // seconds after the epoch gives 86430.
                    int seconds = (int)((deviceTime.Ticks - new System.DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                    int result = BSSDK.BS_SetTime(_handle, seconds);

                    if (result != 0) { throw new System.Exception(); }
                    return true;
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorSettingTime;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));
                return false;
            }
        }

        #endregion

        #region Set user info BSSDK

        /// <summary>
        /// Set Complete User Info to Device
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="enabled"></param>
        /// <param name="privilege"></param>
        /// <param name="numberOfFingers"></param>
        /// <param name="templates">Fingerprint templates, 768 bytes per finger</param>
        /// <returns></returns>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            // Passes 255 as the schedule group, so the stored accessGroupMask becomes 4294967040 +
            // 255 = 4294967295, with all 32 bits set.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, rfidCustomID, 255);
        }

        /// <summary>
        /// Set Complete User Info to Device
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="enabled"></param>
        /// <param name="privilege"></param>
        /// <param name="numberOfFingers"></param>
        /// <param name="templates">Fingerprint templates, 768 bytes per finger</param>
        /// <returns></returns>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Forwards the caller's scheduleGroup unchanged. For example, scheduleGroup 1 gives
            // accessGroupMask 4294967041.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, rfidCustomID, scheduleGroup);
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            // This overload takes the card number as a string and faces as a table. It returns
            // true without contacting the device or the server.
            return true;
        }

        /// <summary>
        /// Writes one user with fingerprints. Mode 1 hands all values to the server. The SDK path
        /// pauses real-time reads, fills a BSUserHdrEx, marshals it, calls BS_EnrollUserEx with the
        /// raw templates and resumes reads. templates must hold numberOfFingers * 768 bytes, and
        /// numberOfFingers may be at most 5 because checksum has five slots. Beyond either limit an
        /// index exception reaches the catch, which resumes reads and returns false.
        /// </summary>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup)
        {
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.PerformSetUserInfo(_ip, enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, rfidCustomID, scheduleGroup);
                }
                else
                {
                    StopRealTimeReads();
                    // StopRealTimeReads is followed by a fixed 200 ms pause before any SDK call.
                    // SetTZInfo, SetUserGroup and SetGroupTZ use the same stop-then-sleep order.
                    System.Threading.Thread.Sleep(200);

                    BSSDK.BSUserHdrEx user = new BSSDK.BSUserHdrEx();
                    // Array fields are sized here before marshalling: five checksums, one per
                    // possible finger, plus 33 name bytes, 33 department bytes and 17 password
                    // bytes. The department is left with all bytes zero.
                    user.checksum = new ushort[5];
                    user.name = new byte[33];
                    user.department = new byte[33];
                    user.password = new byte[17];


                    user.customID = rfidCustomID;
                    user.authLimitCount = 0;
                    user.timedAntiPassback = 0;

                    // disabled is stored as 1 for a disabled user and 0 for an enabled one.
                    // BuildAllUserInfoTable and ReadUser invert it back with !Convert.ToBoolean.
                    if (enabled)
                    {
                        user.disabled = 0;
                    }
                    else
                    {
                        user.disabled = 1;
                    }

                    user.numOfFinger = (ushort)numberOfFingers;

                    // Each finger's checksum is the plain sum of its 768 template bytes, cut to 16
                    // bits by the ushort cast. For example, finger 1 sums bytes 768..1535, and a
                    // sum of 70000 is stored as 70000 - 65536 = 4464.
                    for (int actualFinger = 0; actualFinger < numberOfFingers; actualFinger++)
                    {
                        int checksum = 0;
                        for (int i = actualFinger * TEMPLATE_SIZE * 2; i < (actualFinger + 1) * TEMPLATE_SIZE * 2; i++)
                        {
                            checksum = checksum + templates[i];

                        }

                        user.checksum[actualFinger] = (ushort)checksum;
                    }

                    user.ID = (uint)enrollNumber;


                    // The name is encoded with the system default code page and cut to 33 bytes. A
                    // name of 33 bytes or more fills the field completely, with no zero byte after
                    // it; a shorter name is followed by the zero bytes already in the array.
                    byte[] arrayName = System.Text.Encoding.Default.GetBytes(name);

                    if (arrayName.Length >= user.name.Length)
                    {
                        System.Buffer.BlockCopy(arrayName, 0, user.name, 0, user.name.Length);
                    }
                    else
                    {
                        System.Buffer.BlockCopy(arrayName, 0, user.name, 0, arrayName.Length);
                    }

                    // A password of -1 leaves the password field all zeros. Any other value is
                    // written as its decimal text and cut to 17 bytes. For example, 1234 becomes
                    // the four characters 1234, and a negative value keeps its minus sign.
                    if ((password != -1))
                    {
                        byte[] passwordArray = System.Text.Encoding.Default.GetBytes(password.ToString());
                        if (passwordArray.Length >= user.password.Length)
                        {
                            System.Buffer.BlockCopy(passwordArray, 0, user.password, 0, user.password.Length);
                        }
                        else
                        {
                            System.Buffer.BlockCopy(passwordArray, 0, user.password, 0, passwordArray.Length);
                        }
                    }

                    //0xF1
                    if ((privilege == 0))
                    {
                        // Privilege 0 maps to adminLevel 241, and privileges 1, 2, 3 and 14 map to
                        // 240. Any other privilege leaves adminLevel at the struct default of 0.
                        // On reading back, 240 becomes privilege 1 and every other level becomes
                        // 0.
                        user.adminLevel = 241;
                    }
                    else if ((privilege == 1 | privilege == 2 | privilege == 3 | privilege == 14))
                    {
                        user.adminLevel = 240;
                    }

                    // securityLevel, version and the zeroed bypass, duress and auth fields are the
                    // same fixed values for every user written through this path.
                    user.securityLevel = 260;
                    user.bypassCard = 0;
                    user.duressMask = 0;
                    user.authMode = 0;
                    // cardID takes the numeric card number as given. BuildAllUserInfoTable and
                    // ReadUser return it as decimal text.
                    user.cardID = RFIDCardnumber;
                    user.version = 19;
                    // The mask starts at 4294967040, which is 0xFFFFFF00 with the low byte clear,
                    // and scheduleGroup is added into that low byte. For example, scheduleGroup 2
                    // gives 0xFFFFFF02 = 4294967042. SetUserGroup applies the same formula.
                    user.accessGroupMask = 4294967040;
                    user.accessGroupMask = user.accessGroupMask + (uint)scheduleGroup;

                    // The header is copied to unmanaged memory for BS_EnrollUserEx and freed right
                    // after the call, before the result is checked. The block is therefore
                    // released whether or not enrolment succeeded.
                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
                    Marshal.StructureToPtr(user, ptr, true);
                    int result = BSSDK.BS_EnrollUserEx(_handle, ptr, templates);
                    Marshal.FreeHGlobal(ptr);

                    if ((result != 0)) { throw new Exception(); }

                    // On this path real-time reads resume only after a successful enrolment. The
                    // catch block resumes them on failure.
                    StartRealTimeReads();

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                LogMessage("", ex);
                StartRealTimeReads();
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorSettingUserInfo;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        #endregion

        #region read all user data BSSDK

        /// <summary>
        /// Gets User number, name and password from device
        /// </summary>
        /// <param name="dwEnrollNumber">user id</param>
        /// <returns>datatable</returns>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            // Reads one user through ReadUser and returns a one-row table. Any exception thrown by
            // ReadUser becomes ErrorReadingUserInfo, an error event and a null return.
            try
            {
                return ReadUser((uint)dwEnrollNumber);
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorReadingUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice, _name, _ip, System.DateTime.Now, _lastErrorString));

                return null;
            }
        }

        /// <summary>
        /// Builds the user table for GetAllUserInfo. Mode 1 returns the server's table. The SDK
        /// path gets the user count from BS_GetUserDBInfo, sizes an unmanaged buffer to match and
        /// reads every header with BS_GetAllUserInfoEx. It then adds one row per user, calling
        /// GetUserTemplates for each user only when getFingerPrints is true. Real-time reads are
        /// paused for the whole read and resumed on both success and failure.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.BuildAllUserInfoTable(_ip, getFingerPrints);
            }
            else
            {
                // StopRealTimeReads runs before the try. The catch below, which resumes reads,
                // covers every step after it.
                StopRealTimeReads();
                try
                {
                    DataTable dtUserInfo = AccessUtils.AccessUtils.GenerateUserInformationTable();

                    int numUsers = 0;
                    int numTemplates = 0;
                    int result = BSSDK.BS_GetUserDBInfo(_handle, ref numUsers, ref numTemplates);

                    if (result != 0)
                    {
                        LogMessage("Error BSSDK.BS_GetUserDBInfo, result: " + result);
                        throw new Exception();
                    }

                    // The managed array and the unmanaged buffer are both sized from the count
                    // reported by BS_GetUserDBInfo. If that count is 0 and the read succeeds, the
                    // loop adds no rows and an empty table is returned.
                    BSSDK.BSUserHdrEx[] user = new BSSDK.BSUserHdrEx[numUsers];
                    IntPtr ptr = Marshal.AllocHGlobal(numUsers * Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
                    result = BSSDK.BS_GetAllUserInfoEx(_handle, ptr, ref numUsers);

                    // A result of -306 is accepted as well as 0. numUsers, updated by reference,
                    // then decides how many headers are copied out.
                    if (result != 0 && result != -306)
                    {
                        Marshal.FreeHGlobal(ptr);
                        LogMessage("Error BSSDK.BSSDK.BS_GetAllUserInfoEx, result: " + result);
                        throw new Exception();
                    }

                    for (int index = 0; index < numUsers; index++)
                    {
                        // Headers are copied out at offsets of index * struct size, the same
                        // layout GetGroups uses for access groups.
                        user[index] = (BSSDK.BSUserHdrEx)Marshal.PtrToStructure(new IntPtr(ptr.ToInt64() + (index * Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)))), typeof(BSSDK.BSUserHdrEx));
                        // When fingerprints are not requested, an empty table from
                        // GenerateFingerTable still fills the finger column.
                        DataTable dtFingerTable = getFingerPrints ? GetUserTemplates(user[index].ID, user[index].numOfFinger) : AccessUtils.AccessUtils.GenerateFingerTable();

                        int privilege = 0;

                        // adminLevel 241 reads back as privilege 0 and 240 as privilege 1. Any
                        // other level also gives 0, matching the mapping PerformSetUserInfo
                        // writes.
                        if (user[index].adminLevel == 241)
                        {
                            privilege = 0;
                        }
                        else if (user[index].adminLevel == 240)
                        {
                            privilege = 1;
                        }

                        int customRFIDID = 1;

                        // If converting customID throws, 1 is used instead, so one unusual header
                        // does not stop the whole table.
                        try
                        {
                            customRFIDID = Convert.ToInt32(user[index].customID);
                        }
                        catch
                        {
                            customRFIDID = 1;
                        }

                        // Values in order: ID, name, password, privilege, enabled flag, card
                        // number as text, finger table, a fixed true, custom ID and two empty
                        // tables. Rows.Add with an object array fills columns by position, so
                        // GenerateUserInformationTable must define its columns in this order. Name
                        // and password bytes are decoded as ASCII with NUL characters trimmed from
                        // both ends.
                        dtUserInfo.Rows.Add(new object[] { user[index].ID,
                                                            System.Text.Encoding.ASCII.GetString(user[index].name).Trim('\0'),
                                                            System.Text.Encoding.ASCII.GetString(user[index].password).Trim('\0'),
                                                            privilege,
                                                            !Convert.ToBoolean(user[index].disabled),
                                                            user[index].cardID.ToString(),
                                                            dtFingerTable,
                                                            true,
                                                            customRFIDID,
                                                            new System.Data.DataTable(),
                                                            new System.Data.DataTable()
                                                         });
                    }

                    // The header buffer is freed only after every record has been copied into the
                    // managed array and its row added.
                    Marshal.FreeHGlobal(ptr);
                    StartRealTimeReads();
                    return dtUserInfo;
                }
                catch
                {
                    StartRealTimeReads();
                    _lastError = DeviceConnections.DeviceConnection.LastError.ErrorReadingAllUserInfo;
                    _lastErrorString = GetStringFromLastError();
                    System.DateTime dtAux = System.DateTime.Now;
                    ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                     _name,
                                                                                     _ip,
                                                                                     dtAux,
                                                                                     _lastErrorString));

                    // Failure returns null rather than an empty table, so callers must test for
                    // null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets all Users Info (User number, name and password) from device
        /// </summary>
        /// <returns>datatable</returns>
        public override System.Data.DataTable GetAllUserInfo()
        {
            // Passes true, so every user costs an extra BS_GetUserEx call for fingerprints in the
            // SDK path.
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// Reads one user's stored templates with BS_GetUserEx and splits them into one finger row
        /// per 768-byte slot. A failed read returns an empty finger table instead of throwing, so
        /// BuildAllUserInfoTable still adds that user, without fingerprints.
        /// </summary>
        private System.Data.DataTable GetUserTemplates(uint ID, ushort numberOfFingers)
        {
            DataTable dt = AccessUtils.AccessUtils.GenerateFingerTable();

            // The template buffer is sized from the finger count passed in; for example, 3 fingers
            // give 2304 bytes.
            byte[] templates = new byte[768 * numberOfFingers];
            byte[] template = new byte[768];
            // BS_GetUserEx also writes the user header into this block. Here the header is only
            // freed, never read back.
            IntPtr user = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));
            int result = BSSDK.BS_GetUserEx(_handle, ID, user, templates);

            if ((result != 0))
            {
                Marshal.FreeHGlobal(user);
                return dt;
            }

            // template is one buffer overwritten on every pass, so each row stores
            // template.Clone(). Storing the buffer itself would leave every row holding the last
            // finger's bytes. Each row holds the finger index, an empty string, the length 768 and
            // the bytes.
            for (int actualFinger = 0; actualFinger < numberOfFingers; actualFinger++)
            {
                // Finger n starts at n * 768 bytes; for example, finger 2 is copied from bytes
                // 1536..2303.
                System.Buffer.BlockCopy(templates, (actualFinger * (TEMPLATE_SIZE * 2)), template, 0, 768);
                // Add fingers to data table
                dt.Rows.Add(new object[] { actualFinger, string.Empty, 768, template.Clone() });
            }

            Marshal.FreeHGlobal(user);
            return dt;
        }

        /// <summary>
        /// Reads one user by ID. Mode 1 forwards to the server. The SDK path reads the header and
        /// the templates with one BS_GetUserEx call, copies the header into a managed struct and
        /// builds a one-row user table with a nested finger table. A non-zero SDK result frees the
        /// block and throws, leaving GetUserInfo to report the failure.
        /// </summary>
        private System.Data.DataTable ReadUser(uint ID)
        {
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.ReadUser(_ip, ID);
            }
            else
            {
                System.Data.DataTable dtUserInfo = AccessUtils.AccessUtils.GenerateUserInformationTable();
                System.Data.DataTable dtFingerTable = AccessUtils.AccessUtils.GenerateFingerTable();

                // Room for five fingers, 3840 bytes, the same limit PerformSetUserInfo sets
                // through its five checksum slots. A header reporting more than five fingers makes
                // BlockCopy below throw.
                byte[] templateBuffer = new byte[768 * 5];

                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSUserHdrEx)));


                int result = BSSDK.BS_GetUserEx(_handle, ID, ptr, templateBuffer);

                if (result != 0)
                {
                    Marshal.FreeHGlobal(ptr);
                    throw new Exception();
                }
                BSSDK.BSUserHdrEx user = (BSSDK.BSUserHdrEx)Marshal.PtrToStructure(ptr, typeof(BSSDK.BSUserHdrEx));

                // The block can be freed here because PtrToStructure has already copied the header
                // into the managed struct.
                Marshal.FreeHGlobal(ptr);



                // One buffer is reused for every finger, and each row gets a clone, as in
                // GetUserTemplates.
                byte[] template = new byte[768];

                for (int actualFinger = 0; actualFinger < user.numOfFinger; actualFinger++)
                {
                    System.Buffer.BlockCopy(templateBuffer, (actualFinger * (TEMPLATE_SIZE * 2)), template, 0, 768);
                    // Add fingers to data table
                    dtFingerTable.Rows.Add(new object[] { actualFinger, string.Empty, 768, template.Clone() });
                }

                int customRFIDID = 1;

                try
                {
                    customRFIDID = Convert.ToInt32(user.customID);
                }
                catch
                {
                    customRFIDID = 1;
                }

                // Same row layout as BuildAllUserInfoTable. The privilege test gives 1 for
                // adminLevel 240 and 0 otherwise, so 241 and any other level both read as 0.
                dtUserInfo.Rows.Add(new object[] { user.ID,
                                                    System.Text.Encoding.ASCII.GetString(user.name).Trim('\0'),
                                                    System.Text.Encoding.ASCII.GetString(user.password).Trim('\0'),                                                
                                                    user.adminLevel == 240 ? 1 : 0,
                                                    !Convert.ToBoolean(user.disabled),
                                                    user.cardID.ToString(),
                                                    dtFingerTable,
                                                    true,
                                                    customRFIDID,
                                                    new System.Data.DataTable(),
                                                    new System.Data.DataTable()
                                                    });

                return dtUserInfo;
            }

        }
        /// <summary>
        /// Gets all Users Info (User number, name and password) from device
        /// </summary>
        /// <returns>datatable</returns>
        public override System.Data.DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            // Only getFingerPrint is passed on, deciding whether BuildAllUserInfoTable fetches
            // templates.
            return BuildAllUserInfoTable(getFingerPrint);
        }

        #endregion

        #region FirmwareVersion BSSDK

        /// <summary>
        /// Gets device firmware version
        /// </summary>
        /// <returns></returns>
        public override string FirmwareVersion()
        {
            // Mode 1 asks the server. The SDK path reads the system info config into an unmanaged
            // block and copies it into BSSysInfoConfig. It decodes firmwareVersion as ASCII and
            // trims trailing NUL characters, so text followed by zero bytes yields just the text.
            // Failure returns an empty string.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.FirmwareVersion(_ip);
                }
                else
                {

                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSSysInfoConfig)));

                    if (BSSDK.BS_ReadSysInfoConfig(_handle, ptr) != 0)
                    {
                        Marshal.FreeHGlobal(ptr);
                        throw new Exception();
                    }
                    BSSDK.BSSysInfoConfig sys = (BSSDK.BSSysInfoConfig)Marshal.PtrToStructure(ptr, typeof(BSSDK.BSSysInfoConfig));
                    string firmwareVersion = System.Text.Encoding.ASCII.GetString(sys.firmwareVersion).TrimEnd('\0');
                    Marshal.FreeHGlobal(ptr);

                    return firmwareVersion;
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorGettingFirmwareVersion;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return string.Empty;
            }
        }

        #endregion

        #region get all movements BSSDK
        /// <summary>
        /// Gets movements ocurred in device
        /// </summary>
        /// <param name="byPeriod">True if is to get movements by a period, false never</param>
        /// <param name="startDate">The start date of the period</param>
        /// <param name="endDate">The end date of the period</param>
        /// <returns>A DataTable with the movements read from the device</returns>
        public override System.Data.DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            // Reads the device log into a movement table. Mode 1 returns the server's table,
            // passing AddHoursInDaylightSavings. The SDK path sizes a buffer from BS_GetLogCount
            // and reads records into it in batches. It then turns each record whose user ID is in
            // range into a row.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.GetGeneralLogData(_ip, AddHoursInDaylightSavings);
                }
                else
                {
                    int logCount = 0;
                    int totalRead = 0;
                    int numRead = 0;

                    DataTable dt = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                    int result = BSSDK.BS_GetLogCount(_handle, ref logCount);
                    if (result != 0)
                    {
                        LogMessage("Error Getting BS_GetLogCount: " + result);
                        throw new Exception();
                    }

                    // The buffer is sized for logCount records. Each batch is written directly
                    // after the previous ones, at offset totalRead records.
                    IntPtr logRecords = Marshal.AllocHGlobal(logCount * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));

                    do
                    {
                        IntPtr readPtr = new IntPtr(logRecords.ToInt64() + totalRead * Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));
                        // The first batch comes from BS_ReadLog and later batches from
                        // BS_ReadNextLog, both with 0 for the two middle arguments.
                        if (totalRead == 0)
                        {
                            result = BSSDK.BS_ReadLog(_handle, 0, 0, ref numRead, readPtr);
                        }
                        else
                        {
                            result = BSSDK.BS_ReadNextLog(_handle, 0, 0, ref numRead, readPtr);
                        }

                        if (result != 0)
                        {
                            LogMessage("Error BS_ReadLog or BS_ReadNextLog: " + result);
                            Marshal.FreeHGlobal(logRecords);
                            throw new Exception();
                        }

                        // The loop continues while a batch returns exactly 32768 records. For
                        // example, if the first batch returns 32768 and the second 7232, the loop
                        // ends with totalRead = 40000.
                        totalRead += numRead;
                    } while (numRead == 32768);

                    for (int i = 0; i < totalRead; i++)
                    {
                        BSSDK.BSLogRecord log = (BSSDK.BSLogRecord)Marshal.PtrToStructure(new IntPtr(logRecords.ToInt64() + i * Marshal.SizeOf(typeof(BSSDK.BSLogRecord))), typeof(BSSDK.BSLogRecord));

                        // Only user IDs from 1 up to int.MaxValue - 1 produce rows. Records with
                        // userID 0 are dropped.
                        if (log.userID > 0 && log.userID < int.MaxValue)
                        {
                            // eventTime is a count of seconds after the epoch, taken as device
                            // wall-clock time; 3600 gives 01:00 on the epoch's first day. If
                            // AddHoursInDaylightSavings is non-zero and that moment falls in the
                            // PC's local daylight saving period, those hours are added; for
                            // example, 1 turns 09:00 into 10:00.
                            System.DateTime dateTimeMove = new System.DateTime(1970, 1, 1).AddSeconds(log.eventTime);
                            if (AddHoursInDaylightSavings != 0 && System.TimeZoneInfo.Local.IsDaylightSavingTime(dateTimeMove))
                            {
                                dateTimeMove = dateTimeMove.AddHours(AddHoursInDaylightSavings);
                            }

                            // Values in order: user ID as text, three zeros, the timestamp, the
                            // text -1 and tnaEvent as an int. GenerateGeneralLogTable must keep
                            // its columns in this order.
                            dt.Rows.Add(new object[] { log.userID.ToString(), 0, 0, 0, dateTimeMove, "-1", Convert.ToInt32(log.tnaEvent) });
                        }
                    }

                    // The record buffer is freed after all rows are built. On a batch read error
                    // it is freed before the throw.
                    Marshal.FreeHGlobal(logRecords);
                    return dt;
                }
            }
            catch (System.Exception ex)
            {
                LogMessage("Error Getting all movs from dev : " + _name, ex);
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorGettingAllMoves;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                // Failure returns null, not an empty table, after logging with the device name and
                // raising ErrorGettingAllMoves.
                return null;
            }
        }
        #endregion

        #region suprema usable methods

        #region Real Time

        /// <summary>
        /// Starts real time read
        /// </summary>
        /// <returns></returns>
        public override bool StartRealTimeReads()
        {
            // Starts _realTimeLog only when RealTimeMovs is set and _supremaMode is exactly 0.
            // With RealTimeMovs off, or in any other mode, it returns true without touching the
            // timer. Many SDK operations call it on both their success and failure paths after
            // StopRealTimeReads.
            if (!this.RealTimeMovs) return true;

            try
            {
                if (_supremaMode == 0)
                {
                    _realTimeLog.Start();
                }

                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Stop real time read
        /// </summary>
        /// <returns></returns>
        public override bool StopRealTimeReads()
        {
            // Mirror of StartRealTimeReads, with the same RealTimeMovs and mode 0 conditions.
            // Calls do not nest: when SetTZInfo calls SetGroupTZ, the inner StartRealTimeReads
            // restarts the timer before SetTZInfo itself returns.
            if (!this.RealTimeMovs) return true;

            try
            {
                if (_supremaMode == 0)
                {
                    _realTimeLog.Stop();
                }

                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        #endregion

        #region Unlock door BSSDK
        /// <summary>
        /// Unlock all relay on device
        /// </summary>
        /// <param name="delay"></param>
        /// <returns></returns>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            // Mode 1 forwards delay and doorNumber to the server. The SDK path calls
            // BS_RelayControlEx with 0, 0 and false, then starts a timer of delay milliseconds
            // whose handler repeats the call with true. If the first relay call fails, the timer
            // is never started and the failure is reported as ErrorUnlockingDoor.
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.UnlockDoor(_ip, delay, doorNumber);
            }
            else
            {
                // The timer is built outside the try, so a delay of 0 or less makes the
                // System.Timers.Timer constructor throw ArgumentException straight to the caller.
                System.Timers.Timer delayTime = new System.Timers.Timer(delay);
                delayTime.Elapsed += new System.Timers.ElapsedEventHandler(delayTime_Elapsed);
                try
                {
                    int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, false);
                    if (result != 0) { throw new Exception(); }
                    delayTime.Start();
                    return true;
                }
                catch
                {
                    _lastError = DeviceConnections.DeviceConnection.LastError.ErrorUnlockingDoor;
                    _lastErrorString = GetStringFromLastError();
                    System.DateTime dtAux = System.DateTime.Now;
                    ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                     _name,
                                                                                     _ip,
                                                                                     dtAux,
                                                                                     _lastErrorString));

                    return false;
                }
            }
        }

        /// <summary>
        /// Runs once per unlock. Stopping the sender first matters because System.Timers.Timer
        /// repeats by default; without the stop, the relay call with true would be repeated at
        /// every interval.
        /// </summary>
        private void delayTime_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Lock door
            ((System.Timers.Timer)sender).Stop();
            int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, true);
        }
        #endregion        

        #region SetAccessPeriodOfTime
        /// <summary>
        /// Sets timezone for enroll : time 1 index 0 / time 2 index 1 / time 3 index 2 / holidays index 3 / weekdays index 4
        /// </summary>
        /// <param name="startTime1"> First Time start hour </param>
        /// <param name="stopTime1"> First Time stop hour</param>
        /// <param name="startTime2"> Second Time start hour</param>
        /// <param name="stopTime2"> Second Time stop hour</param>
        /// <param name="startTime3"> Third Time start hour</param>
        /// <param name="stopTime3"> Third Time stop hour</param>
        /// <returns></returns>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {

            // Replaces all schedules on the device with one schedule, ID 1 and named access, in
            // which every day slot gets the same up to three intervals. It then rebuilds access
            // group 1 through CreateGroup. A failed delete or add returns false without setting
            // _lastError or raising the error event; only exceptions reach the catch.
            try
            {
                int result = BSSDK.BS_DeleteAllTimeScheduleEx(_handle);
                if (result != 0)
                {
                    return false;
                }

                // The six times are kept as start/stop pairs at even and odd positions, so the
                // inner loop steps by 2 and reads the stop at actualDate + 1.
                ArrayList startStop = new ArrayList();
                startStop.Add(startTime1);
                startStop.Add(stopTime1);
                startStop.Add(startTime2);
                startStop.Add(stopTime2);
                startStop.Add(startTime3);
                startStop.Add(stopTime3);

                int[] holiday = new int[2];

                BSSDK.BSTimeScheduleEx tz = new BSSDK.BSTimeScheduleEx();
                tz.holiday = holiday;
                tz.name = new byte[30];
                tz.timeCode = new BSSDK.BSTimeCodeEx[9];
                byte[] nameArray = System.Text.Encoding.Default.GetBytes("access");
                System.Buffer.BlockCopy(nameArray, 0, tz.name, 0, nameArray.Length);
                tz.scheduleID = 1;

                int actualTime = 0;

                // Nine day slots, matching the length of timeCode. The pairs do not depend on the
                // day, so every slot receives identical intervals.
                for (int actualDay = 0; actualDay < 9; actualDay++)
                {
                    for (int actualDate = 0; actualDate < startStop.Count; actualDate += 2)
                    {
                        // A pair whose start is DateTime.MinValue is skipped together with its
                        // stop. actualTime counts only kept pairs, so later intervals move down;
                        // with pair 2 unset, pair 3 lands in element 1. If all three starts are
                        // MinValue, codeElement stays null for every day.
                        if ((DateTime)startStop[actualDate] != DateTime.MinValue)
                        {
                            if (tz.timeCode[actualDay].codeElement == null)
                            {
                                tz.timeCode[actualDay].codeElement = new BSSDK.BSTimeCodeElemEx[5];
                            }
                            // Times are stored as minutes after midnight, ignoring the date; for
                            // example, 08:30 to 12:00 becomes 510 to 720.
                            tz.timeCode[actualDay].codeElement[actualTime].startTime = (ushort)(((DateTime)startStop[actualDate]).Hour * 60 + ((DateTime)startStop[actualDate]).Minute);
                            tz.timeCode[actualDay].codeElement[actualTime].endTime = (ushort)(((DateTime)startStop[actualDate + 1]).Hour * 60 + ((DateTime)startStop[actualDate + 1]).Minute);
                            actualTime++;
                        }
                    }
                    // Reset for each day so that day's elements start again at index 0.
                    actualTime = 0;
                }

                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
                Marshal.StructureToPtr(tz, ptr, true);
                result = BSSDK.BS_AddTimeScheduleEx(_handle, ptr);
                Marshal.FreeHGlobal(ptr);

                if (result != 0)
                {
                    return false;
                }

                // Add access group

                result = BSSDK.BS_DeleteAllAccessGroupEx(_handle);
                // CreateGroup adds group 1 pointing at schedule 1, which is the schedule just
                // written.
                CreateGroup(1);

                return true;
            }
            catch (System.Exception ex)
            {
                LogMessage("", ex);
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorSetAccessPeriodOfTime;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        #endregion

        #region readCard

        /// <summary>
        /// Reads RFID wich is put on device
        /// </summary>
        /// <returns>true if card is read</returns>
        public override bool ReadCard()
        {
            // Reads the presented card and raises RFIDCardVerify with the card number and data
            // index. In mode 1 the server's text -1 means no card; otherwise card;index text such
            // as 12345;2 gives card 12345 and index 2. A reply without a semicolon returns false
            // with no event, and unparsable numbers reach the catch as FailedReadCard. The SDK
            // path uses BS_ReadCardIDEx and does not pause real-time reads.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    string strLastRFID = _supremaServer.ReadCard(_ip);
                    if (strLastRFID != "-1")
                    {
                        string[] rfid = strLastRFID.Split(';');

                        if (rfid.Length > 1)
                        {
                            uint card = Convert.ToUInt32(rfid[0]);
                            int dataIndex = Convert.ToInt32(rfid[1]);

                            RFIDCardVerify(this, new DeviceConnections.RFIDCardVerifyEventArgs(_idDevice, _name, _ip, card, Convert.ToUInt32(dataIndex)));

                            return true;
                        }

                    }

                    return false;
                }
                else
                {
                    uint RFID = 0;
                    int dataIndex = 0;
                    // BSSDK read
                    int result = BSSDK.BS_ReadCardIDEx(_handle, ref RFID, ref dataIndex);

                    if (result != 0)
                    {
                        throw new Exception();
                    }

                    RFIDCardVerify(this, new DeviceConnections.RFIDCardVerifyEventArgs(_idDevice, _name, _ip, RFID, Convert.ToUInt32(dataIndex)));

                    return true;
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.FailedReadCard;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Reads RFID wich is put on device
        /// </summary>
        /// <returns>card number and data index separated by ';'</returns>
        public override string ReadCardWithReturn()
        {
            // Returns the card and data index as text joined by a semicolon, the same format
            // ReadCard parses in mode 1; card 12345 with index 0 gives 12345;0. Mode 1 returns the
            // server's reply unchanged, including -1. The SDK path pauses real-time reads around
            // BS_ReadCardIDEx and resumes them on both paths. Failure returns an empty string.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ReadCard(_ip);
                }
                else
                {
                    StopRealTimeReads();
                    uint RFID = 0;
                    int dataIndex = 0;
                    // BSSDK read
                    int result = BSSDK.BS_ReadCardIDEx(_handle, ref RFID, ref dataIndex);

                    if (result != 0)
                    {
                        throw new Exception("Error BSSDK.BS_ReadCardIDEx : " + result);
                    }

                    StartRealTimeReads();

                    return RFID + ";" + dataIndex;
                }
            }
            catch (System.Exception ex)
            {
                StartRealTimeReads();
                LogMessage("Read card error!!", ex);
                _lastError = DeviceConnections.DeviceConnection.LastError.FailedReadCard;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return "";
            }
        }


        #endregion

        #endregion

        #region methods that are not used
        /// <summary>
        /// The throw is caught at once, so each call records ErrorConnectingEthernet, raises the
        /// error event and returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingEthernet;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


                return string.Empty;
            }
        }

        /// <summary>
        /// Reads Finger wich is put on device
        /// </summary>
        /// <returns>Datatable with finger</returns>
        public override System.Data.DataTable ReadFingerPrintZKUSBv10()
        {
            // Each call records ErrorConnectingEthernet, raises the error event and returns a new
            // empty DataTable rather than null.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingEthernet;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Excute command closing the Ethernet door
        /// </summary>
        /// <returns>true, if operation success</returns>
        public override bool SwitchRelay(String idDevice, int doorNumber, bool activate)
        {
            // Returns true for any device, door or activate value without a device call. Relay
            // switching for this device goes through UnlockDoor.
            try
            {
                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Call beep sound
        /// </summary>
        /// <param name="delayMS"></param>
        /// <returns></returns>
        public override bool Beep(int delayMS)
        {
            // Each call records ErrorConnectingDevice, raises the error event and returns false.
            // No sound command is sent.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Plays a sound
        /// </summary>
        /// <param name="index">Index of the sound, goes from 0 to 8. 0 == none</param>
        /// <returns></returns>
        public override bool PlaySound(int index)
        {
            // Returns true for any index without contacting the device.
            try
            {
                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Clear LCD screen
        /// </summary>
        /// <returns></returns>
        public override bool ClearLCD()
        {
            // Returns true without contacting the device.
            try
            {
                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Write to LCD
        /// </summary>
        /// <param name="row">up and down</param>
        /// <param name="col">left and right</param>
        /// <param name="text">text</param>
        /// <returns></returns>
        public override bool WriteToLCD(int row, int col, String text)
        {
            // Returns true for any row, column and text; nothing is sent to the device.
            try
            {
                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Reads the device´s serial number
        /// </summary>
        /// <returns>String with returned parameters</returns>
        public override string ProductCode()
        {
            // Records ErrorConnectingDevice, raises the error event and returns null rather than
            // an empty string.
            try
            {
                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return null;
            }
        }

        /// <summary>
        /// Deletes enroll data
        /// </summary>
        /// <param name="dwEnrollnumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <returns></returns>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            // Only mode 1 deletes anything, by forwarding both numbers to the server. In other
            // modes the throw is caught at once, so the call records ErrorConnectingDevice, raises
            // the error event and returns false.
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.DeleteEnrollData(_ip, dwEnrollnumber, dwBackupNumber);
            }
            else
            {

                try
                {

                    throw new System.Exception();
                }
                catch
                {
                    _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                    _lastErrorString = GetStringFromLastError();
                    System.DateTime dtAux = System.DateTime.Now;
                    ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                     _name,
                                                                                     _ip,
                                                                                     dtAux,
                                                                                     _lastErrorString));

                    return false;
                }
            }

        }

        /// <summary>
        /// No code
        /// </summary>
        /// <param name="dwInfo"></param>
        /// <returns></returns>
        public override int GetDeviceStatus(int dwInfo)
        {
            // Records ErrorConnectingDevice, raises the error event and returns -1 for any dwInfo.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return -1;
            }
        }

        /// <summary>
        /// Stores user in Data Table
        /// </summary>
        /// <param name="dwEnrollNumber">user id</param>
        /// <param name="dwBackupNumber">backup number</param>
        /// <param name="dwEMachineNumber">machine number</param>
        /// <returns>data table</returns>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            // Records ErrorConnectingDevice, raises the error event and returns null. User data is
            // read through GetUserInfo and ReadUser.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return null;
            }

        }

        /// <summary>
        /// Sets user info, not using privilege
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="privilege"></param>
        /// <param name="enabled"></param>
        /// <param name="RFIDCardnumber"></param>
        /// <returns></returns>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            // Returns true without writing anything. Users reach the device through
            // SetCompleteUserInfo and PerformSetUserInfo.
            try
            {

                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            // Behaves like the shorter overload: returns true with no device call.
            try
            {

                return true;
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Starts device on Identify Mode
        /// </summary>
        /// <returns></returns>
        public override bool StartIdentifyMode()
        {
            // Records ErrorConnectingDevice, raises the error event and returns false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Scans a finger NUMBER_OF_SCANS times with BS_ScanTemplate on the handle and packs the
        /// scans into one 768-byte buffer. The buffer is delivered through the EnrollFingerUSB
        /// event. A failed scan logs the SDK result and returns false, with no _lastError, no error
        /// event and no enrol event.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {

                byte[] templates = new byte[768];
                byte[] template = new byte[TEMPLATE_SIZE];

                int result = 0;
                for (int i = 0; i < NUMBER_OF_SCANS; i++)
                {
                    result = BSSDK.BS_ScanTemplate(_handle, template);

                    if (result != 0)
                    {
                        LogMessage("Suprema , read fingerprint error, result: " + result);
                        return false;
                    }

                    // Scan i is copied to offset i * 384, so scan 0 fills bytes 0..383 and scan 1
                    // fills bytes 384..767. The single template buffer can be reused because each
                    // scan is copied out before the next one overwrites it.
                    System.Buffer.BlockCopy(template, 0, templates, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                EnrollFingerUSB(this, new DeviceConnections.EnrollFingerUSBEventArgs(_idDevice, _name, System.DateTime.Now, templates));

                return true;

            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// The same two-scan capture as StartEnroll, but the bytes are returned instead of raised
        /// in an event; mode 1 returns the server's bytes for userId and fingerID. A failed scan
        /// logs and returns null, and exceptions set ErrorStartingIdentify and also return null.
        /// The 768-byte result matches one finger slot in the templates given to
        /// SetCompleteUserInfo.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                byte[] templates = new byte[768];
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.StartEnroll(_ip, userId, fingerID);
                }
                else
                {
                    byte[] template = new byte[TEMPLATE_SIZE];

                    int result = 0;
                    for (int i = 0; i < NUMBER_OF_SCANS; i++)
                    {
                        result = BSSDK.BS_ScanTemplate(_handle, template);
                        if (result != 0)
                        {
                            LogMessage("Suprema BioEntry, read fingerprint error, result: " + result);
                            return null;
                        }

                        System.Buffer.BlockCopy(template, 0, templates, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                    }

                    return templates;
                }
            }
            catch (System.Exception ex)
            {
                LogMessage("Suprema BionEntry:  StartEnroll  ", ex);
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorStartingIdentify;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return null;
            }
        }

        /// <summary>
        /// SetFingerTemplate fingerPrint.
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <param name="dwMachinePrivilege"></param>
        /// <param name="dwEnrollData"></param>
        /// <param name="dwPassword"></param>
        /// <returns></returns>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            // Records ErrorConnectingDevice, raises the error event and returns false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// SetFingerTemplate fingerPrint.
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <param name="dwMachinePrivilege"></param>
        /// <param name="dwEnrollData"></param>
        /// <param name="dwPassword"></param>
        /// <returns></returns>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            // Gives the same result as the five-argument overload: an error event and false.
            try
            {
                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Sets a face template
        /// </summary>
        /// <returns></returns>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            // Records ErrorConnectingDevice, raises the error event and returns false; no face
            // data is stored.
            try
            {
                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Restarts device
        /// </summary>
        /// <returns></returns>
        public override bool Restart()
        {
            // Only mode 1 restarts the device, through the server. Other modes record
            // ErrorConnectingDevice, raise the error event and return false.
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.Restart(_ip);
            }
            else
            {
                try
                {
                    throw new System.Exception();
                }
                catch
                {
                    _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                    _lastErrorString = GetStringFromLastError();
                    System.DateTime dtAux = System.DateTime.Now;
                    ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                     _name,
                                                                                     _ip,
                                                                                     dtAux,
                                                                                     _lastErrorString));

                    return false;
                }
            }
        }


        /// <summary>
        /// Restarts device
        /// </summary>
        /// <returns></returns>
        public override bool Restart(string idDevice)
        {
            // Mode 1 returns the server's result for this connection's IP, whatever idDevice
            // holds, and every other mode falls through to return true. If the server path throws,
            // the error event is raised and the method still returns true.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.Restart(_ip);
                }
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


            }

            return true;
        }

        public override void SetCardNumber(int index, uint cardNumber)
        {
            // Has no return value; each call only records ErrorConnectingDevice and raises the
            // error event.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));


            }
        }

        /// <summary>
        /// Refreshes device´s data
        /// </summary>
        /// <returns></returns>
        public override bool RefreshData()
        {
            // Records ErrorConnectingDevice, raises the error event and returns false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Release moviments on device buffer (return moves on this metho)
        /// </summary>
        /// <returns>true if success</returns>
        public override bool ReleaseMovimentsOnBuffer()
        {
            // Records ErrorConnectingDevice, raises the error event and returns false. Movements
            // are read through GetGeneralLogData.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Remove device id from hash table
        /// </summary>
        /// <param name="key">Id of device</param>
        /// <returns></returns>
        public override bool RemoveIDFromHashTable(string key)
        {
            // Records ErrorConnectingDevice, raises the error event and returns false. The
            // _kspIdDevRelations table created in the constructor is left untouched.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;

            }
        }

        /// <summary>
        /// Cancel current operation on device
        /// </summary>
        /// <returns></returns>
        public override bool CancelOperation()
        {
            // Sets ErrorCancellingOperation, not ErrorConnectingDevice, before raising the error
            // event and returning false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorCancellingOperation;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Clear Administrators
        /// </summary>
        /// <returns></returns>
        public override bool ClearAdministrators()
        {
            // Records ErrorConnectingDevice, raises the error event and returns false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// No code
        /// </summary>
        /// <param name="dwInfo"></param>
        /// <returns></returns>
        public override int GetDeviceInfo(int dwInfo)
        {
            // Records ErrorConnectingDevice, raises the error event and returns -1 for any dwInfo.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return -1;
            }
        }

        /// <summary>
        /// Sets TimeZone Info
        /// </summary>
        /// <param name="timeZoneNumber">Number of Time Zone</param>
        /// <param name="weekTimeZone">Hashtable with key start Dayofweek and 
        /// value DayScheduleBlockCollection, wich indicates new time for device</param>
        /// <returns>true if success</returns>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {            

            // Writes one weekly schedule and links it to an access group with the same number.
            // Mode 1 forwards to the server with the serial number. The SDK path pauses reads,
            // deletes any schedule with this number and builds a BSTimeScheduleEx named AccessTZ_
            // plus the number, with up to five intervals per weekday. After adding it, it calls
            // SetGroupTZ(n, [n]). Any failure resumes reads and reports ErrorSetTimeZoneInfo.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.SetTZInfo(_ip, timeZoneNumber, weekTimeZone, _serialNumber);
                }
                else
                {
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(200);
                    // This result is replaced by the add result below, so only the add decides
                    // success.
                    int result = BSSDK.BS_DeleteTimeScheduleEx(_handle, timeZoneNumber);

                    int[] holiday = new int[2];
                    BSSDK.BSTimeScheduleEx tz = new BSSDK.BSTimeScheduleEx();
                    tz.holiday = holiday;
                    tz.name = new byte[30];
                    tz.timeCode = new BSSDK.BSTimeCodeEx[9];
                    // The name is written in the system default code page into a 30-byte field;
                    // timeZoneNumber 3 gives AccessTZ_3, 10 bytes. A name over 30 bytes would make
                    // BlockCopy throw, but any int gives at most 20.
                    byte[] nameArray = System.Text.Encoding.Default.GetBytes(ACCESS_TZ_NAME + "_" + timeZoneNumber);
                    System.Buffer.BlockCopy(nameArray, 0, tz.name, 0, nameArray.Length);
                    tz.scheduleID = timeZoneNumber;

                    // Keys must be DayOfWeek values and values DayScheduleBlockCollection, or the
                    // casts throw into the catch. Sunday is 0 and Saturday is 6, so only slots
                    // 0..6 of the nine-entry timeCode can be filled. Slots 7 and 8, and days
                    // missing from the table, keep a null codeElement.
                    foreach (DayOfWeek dow in weekTimeZone.Keys)
                    {
                        int actualDay = (int)dow;
                        DayScheduleBlockCollection dsbcTemp = (DayScheduleBlockCollection)weekTimeZone[dow];

                        // A day holds at most five blocks, the size of codeElement. Six blocks on
                        // any day throw and fail the whole call.
                        if (dsbcTemp.Count > 5)
                        {
                            throw new Exception();
                        }

                        tz.timeCode[actualDay].codeElement = new BSSDK.BSTimeCodeElemEx[5];
                        for (int actualDayScheduleBlock = 0; actualDayScheduleBlock < dsbcTemp.Count; actualDayScheduleBlock++)
                        {
                            DayScheduleBlock dsbTemp = dsbcTemp[actualDayScheduleBlock];
                            // Block times become minutes after midnight; 07:45 to 16:15 gives 465
                            // to 975.
                            tz.timeCode[actualDay].codeElement[actualDayScheduleBlock].startTime = (ushort)(dsbTemp.StartHour.Hour * 60 + dsbTemp.StartHour.Minute);
                            tz.timeCode[actualDay].codeElement[actualDayScheduleBlock].endTime = (ushort)(dsbTemp.StopHour.Hour * 60 + dsbTemp.StopHour.Minute);
                        }


                    }

                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
                    Marshal.StructureToPtr(tz, ptr, true);
                    result = BSSDK.BS_AddTimeScheduleEx(_handle, ptr);
                    Marshal.FreeHGlobal(ptr);

                    if (result != 0)
                    {
                        throw new Exception();
                    }

                    // Add group to time zone
                    ArrayList timeZoneIds = new ArrayList();
                    timeZoneIds.Add(timeZoneNumber);
                    // The group gets the same number as the schedule. SetGroupTZ stops and
                    // restarts real-time reads itself and raises its own error event on failure.
                    // The throw here then adds this method's ErrorSetTimeZoneInfo report as well.
                    if (!SetGroupTZ(timeZoneNumber, timeZoneIds))
                    {
                        throw new Exception();
                    }

                    StartRealTimeReads();
                    return true;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorSetTimeZoneInfo;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Sets User tz info
        /// </summary>
        /// <param name="enrollNumber">user id</param>
        /// <param name="timeZoneIds">time zone ids</param>
        /// <returns>true if success</returns>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            // Raises the error event with ErrorConnectingDevice and then returns true. No user
            // schedule is written.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Enables or disables user
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            // Raises the error event and then returns true for either value of enable. A user's
            // disabled state is written through PerformSetUserInfo.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Set user id to group;
        /// </summary>
        /// <param name="enrollNumber">user id</param>
        /// <param name="idGroup">group id</param>
        /// <returns>true if success</returns>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            // Changes only the access group of an existing user. Mode 1 forwards to the server.
            // The SDK path reads the user and templates with BS_GetUserBEPlus into a BEUserHdr and
            // replaces accessGroupMask with 4294967040 + userGroup. It then enrols the same header
            // and templates back with BS_EnrollUserBEPlus. Reads are paused throughout and resumed
            // on both paths.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.SetUserGroup(_ip, enrollNumber, idGroup, userGroup);
                }
                else
                {
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(200);

                    // Room for five 768-byte fingers, 3840 bytes. The same buffer carries the
                    // templates in and back out, so fingerprints are written back as read.
                    byte[] templateBuffer = new byte[768 * 5];

                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));


                    int result = BSSDK.BS_GetUserBEPlus(_handle, (uint)enrollNumber, ptr, templateBuffer);

                    if (result != 0)
                    {
                        Marshal.FreeHGlobal(ptr);
                        throw new Exception();
                    }

                    BSSDK.BEUserHdr user = (BSSDK.BEUserHdr)Marshal.PtrToStructure(ptr, typeof(BSSDK.BEUserHdr));

                    // Same mask formula as PerformSetUserInfo; userGroup 3 gives 0xFFFFFF03 =
                    // 4294967043. Other header fields go back exactly as read.
                    user.accessGroupMask = 4294967040 + (uint)userGroup;
                    Marshal.FreeHGlobal(ptr);

                    IntPtr ptrToSave = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                    Marshal.StructureToPtr(user, ptrToSave, true);


                    result = BSSDK.BS_EnrollUserBEPlus(_handle, ptrToSave, templateBuffer);
                    Marshal.FreeHGlobal(ptrToSave);

                    if (result != 0) { throw new Exception(); }


                    StartRealTimeReads();

                    return true;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Sets group tz info
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="timeZoneIds"></param>
        /// <returns></returns>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            // Replaces access group groupId with one named AccessGroup_ plus the ID in UTF-16. Its
            // single reader is this device's serial number, and its schedule slots hold
            // timeZoneIds in order. Mode 1 forwards to the server. More than 32 IDs throw before
            // the struct is built. Each element must be a boxed int, since the (int) cast throws
            // otherwise. Failure resumes reads and reports ErrorSetTimeZoneInfo.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.SetGroupTZ(_ip, groupId, timeZoneIds, _serialNumber);
                }
                else
                {
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(200);
                    int result;

                    // Delete old access group
                    result = BSSDK.BS_DeleteAccessGroupEx(_handle, groupId);
                    if (timeZoneIds.Count > 32)
                    {
                        throw new Exception();
                    }

                    BSSDK.BSAccessGroupEx accessGroupAdd = new BSSDK.BSAccessGroupEx();
                    accessGroupAdd.groupID = groupId;
                    accessGroupAdd.name = System.Text.Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME + "_" + groupId);
                    accessGroupAdd.numOfReader = 1;
                    accessGroupAdd.readerID = new uint[32];
                    accessGroupAdd.scheduleID = new int[32];
                    accessGroupAdd.readerID[0] = _serialNumber;

                    // Unused slots stay 0; for example, [3, 5] gives schedule slots 3, 5, then
                    // zeros.
                    for (int i = 0; i < timeZoneIds.Count; i++)
                    {
                        accessGroupAdd.scheduleID[i] = (int)timeZoneIds[i];
                    }


                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
                    Marshal.StructureToPtr(accessGroupAdd, ptr, true);
                    result = BSSDK.BS_AddAccessGroupEx(_handle, ptr);
                    Marshal.FreeHGlobal(ptr);

                    if (result != 0)
                    { throw new Exception(); }

                    StartRealTimeReads();
                    return true;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.ErrorSetTimeZoneInfo;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Return records locked.
        /// </summary>
        /// <returns>DataTABLE</returns>
        public override DataTable GetNewRecords()
        {
            // The caught throw first raises an ErrorConnectingDevice event. The method then
            // returns a full log read from GetGeneralLogData, or null if that read fails.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return GetGeneralLogData(false, System.DateTime.Now, System.DateTime.Now);
            }
        }

        /// <summary>
        /// Unlock an door using time predefined or door is unlock until manual release
        /// </summary>
        /// <param name="idDevice"></param>
        /// <param name="delay"></param>
        /// <param name="doorNumber"></param>
        /// <param name="manualClosing"></param>
        /// <returns></returns>
        public override bool UnlockDoor(String idDevice, int delay, int doorNumber, bool manualClosing)
        {
            // Raises the error event and then returns true. Unlocking goes through the
            // two-argument UnlockDoor.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }



        /// <summary>
        /// Creates a timeZone name. Configures 3 time intervals for Sunday to Saturday and for three Holidays
        /// </summary>
        /// <param name="idTimeZone"></param>
        /// <param name="sun1"></param>
        /// <param name="sun2"></param>
        /// ... and so on
        /// <param name="hol3Time2"></param>
        /// <param name="hol3Time3"></param>
        /// <returns></returns>
        public override bool SetTimeZone(String idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2,
                                                int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2,
                                                int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1,
                                                int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            // Raises the error event and returns true for any input. Weekly schedules are written
            // through SetTZInfo.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Set's employee to a certain timezone.
        /// </summary>
        /// <param name="idEmployee">RFID code id</param>
        /// <param name="idTimeZone">Time Zone id</param>
        /// <param name="AuthorizeDoorId">door 1 or 2 from idEmployee</param>
        /// <returns></returns>
        public override bool SetUserAuthorize(String idEmployee, String idTimeZone, int AuthorizeDoorId)
        {
            // Raises the error event with ErrorConnectingDevice and then returns true.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// SetFingerTemplate fingerPrint.
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <param name="dwMachinePrivilege"></param>
        /// <param name="dwEnrollData"></param>
        /// <param name="dwPassword"></param>
        /// <returns></returns>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            // Records ErrorConnectingEthernet, raises the error event and returns false.
            try
            {
                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingEthernet;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Test device connection
        /// </summary>
        /// <returns></returns>
        public override bool CheckConnection()
        {
            // Mode 1 asks the server whether the IP answers. The SDK path treats a successful
            // BS_GetTime on the handle as a live connection and discards the device time. No error
            // event is raised, and with no try block any exception reaches the caller.
            if (_supremaMode == 1)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.checkConnect(_ip);
            }
            else
            {
                int deviceTime = 0;
                int result = BSSDK.BS_GetTime(_handle, ref deviceTime);
                if (result == 0)
                {
                    return true;
                }
                else return false;
            }
        }

        public override string ReadTag()
        {
            // Records ErrorConnectingDevice, raises the error event and returns an empty string.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            // Records ErrorConnectingDevice, raises the error event and returns false.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }

        public override string ReadSystemInfo()
        {
            // Only mode 1 returns information, from the server. Every other mode returns an empty
            // string, as does any exception.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ReadSystemInfo(_ip);
                }
                else
                {
                    return "";
                }

            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return "";
            }
        }

        public override string ReadConfig()
        {
            // Only mode 1 returns a configuration, from the server. Every other mode returns an
            // empty string, as does any exception.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ReadConfig(_ip);
                }
                else
                {
                    return "";
                }


            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return "";
            }
        }

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            // Only mode 1 applies the network settings, through the server for this IP. Other
            // modes return true without changing anything.
            try
            {
                if (_supremaMode == 1)
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.SetConfigurations(_ip, dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port);
                }
                return true;
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }


        /// <summary>
        /// Sets multi card access to certain group of users
        /// </summary>
        /// <param name="index"></param>
        /// <param name="doorId"></param>
        /// <param name="group1"></param>
        /// <param name="group2"></param>
        /// <param name="group3"></param>
        /// <param name="group4"></param>
        /// <param name="group5"></param>
        /// <returns></returns>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            // Raises the error event with ErrorConnectingDevice and then returns true for any
            // groups.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }


        /// <summary>
        /// Deletes mult card access
        /// </summary>
        /// <param name="index"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            // Raises the error event with ErrorConnectingDevice and then returns true.
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return true;
            }
        }



        /// <summary>
        /// Records ErrorConnectingDevice, raises the error event and returns false.
        /// </summary>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));

                return false;
            }
        }



        /// <summary>
        /// Sends or receives data from inbio device
        /// </summary>
        /// <param name="type">0 - GET, 1 - PUT, 2 - POST, 3 - DELETE</param>
        /// <param name="tableName">table from the inbio device</param>
        /// <param name="data">data that wants to be sent</param>
        /// <param name="filter">filter to a GET request</param>
        /// <param name="options"></param>
        /// <param name="strResult">response from inbio device</param>
        /// <returns>true if successfull request</returns>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // An out parameter must be assigned on every path, including the catch that returns
            // false, so strResult is set before the try.
            strResult = "";
            try
            {

                throw new System.Exception();
            }
            catch
            {
                _lastError = DeviceConnections.DeviceConnection.LastError.ErrorConnectingDevice;
                _lastErrorString = GetStringFromLastError();
                System.DateTime dtAux = System.DateTime.Now;
                ErrorConnectingDevice(this, new DeviceConnections.DeviceConnErrorEventArgs(_idDevice,
                                                                                 _name,
                                                                                 _ip,
                                                                                 dtAux,
                                                                                 _lastErrorString));
                return false;
            }

        }

        /// <summary>
        /// Sends Inbio Information to Main API
        /// </summary>
        /// <returns> return true</returns>
        public override bool SendInbioInformation()
        {
            // Returns true without sending anything.
            return true;
        }    
             

        /// <summary>
        /// Returns an empty string for any path.
        /// </summary>
        public override string ScreenShot(string path)
        {
            return "";
        }

        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        /// <summary>
        /// From here on, the door, authentication, system, people-count and RS-485 methods return
        /// true without contacting the device, and SupremaFindSlave returns an empty string.
        /// </summary>
        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType, string supremaSecureIO, bool supremaDoorRelayFromSecureIO, bool supremaExitButtonFromSecureIO, int supremaSensorRelay, int supremaSensorSwitchType, bool supremaSensorFromSecureIO)
        {
            return true;
        }

        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }
        
        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }

        public override bool ClearCountPeople()
        {
            return true;
        }

        public override string SupremaFindSlave()
        {
            return string.Empty;
        }

        public override bool SupremaSetRS485(int mode)
        {
            return true;
        }

        #endregion
    }
}
