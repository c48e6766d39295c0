/*
 * Defines the contract for the device drivers of the host program: one abstract class that holds
 * the identity and settings the drivers share, three notification delegates and an abstract method
 * for each device operation. A driver passes its settings through the protected constructor. The
 * host calls ConnectEthernet before any other operation and Disconnect at the end, as Program
 * does, and gets results back as bool, string or a DataTable shaped by the Generate table methods
 * here. A driver can record a failure in _lastError, which GetStringFromLastError turns into text,
 * and can write log lines through LogMessage, which prefixes each line with the device name.
 */
using System;
using System.Data;
using System.Collections;

namespace DeviceConnections
{
    // Kinds of device that a connection drives.
    public enum DevicesType
    {
        ZKInBio,
        ZKInBioC3
    }

    // Base of every device driver that the time-attendance and access-control program loads: the state that the
    // drivers share, their notifications to the host and the calls that the host makes on any device.
    public abstract class DeviceConnection
    {
        // Kinds of time-tracking device.
        public enum TimeTrackDevicesType
        {
            /// <summary>
            /// Mirrors DevicesType member by member and in the same order, so both enums give
            /// ZKInBio the value 0 and ZKInBioC3 the value 1.
            /// </summary>
            ZKInBio,
            ZKInBioC3
        }

        /// <summary>
        /// _name prefixes every line that LogMessage writes.
        /// </summary>
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        /// <summary>
        /// This class never assigns these fields, so each starts at its type's default (false, 0,
        /// null or the enum member numbered 0) until a derived driver writes it.
        /// </summary>
        protected bool _connected;
        protected bool _isC3;
        /// <summary>
        /// The trigger number from the host; Program passes -1 unless --trigger is given.
        /// </summary>
        protected int _inbioEventTrigger;
        protected LastError _lastError;
        protected string _lastErrorString;
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;

        /// <summary>
        /// Private, so derived drivers read these through the read-only properties below.
        /// </summary>
        private string communicationPassword;
        private bool needSentTwoCards;
        private int numberToAddTwoCards;

        // Notifications to the host: a failed call, a user's punch and the trigger event of an InBio.
        // Each starts with an empty handler, so that raising one that nobody subscribed to does nothing.
        public EventHandler<DeviceConnErrorEventArgs> ErrorConnectingDevice = delegate { };
        /// <summary>
        /// These are public delegate fields rather than events, so handlers are combined with +=,
        /// as Program does; assigning with = replaces every earlier handler, the empty one
        /// included.
        /// </summary>
        public EventHandler<DeviceConnVerifyEventArgs> UserVerify = delegate { };
        public EventHandler<InbioEventTriggerEventArgs> InbioEventTriggerReceived = delegate { };

        /// <summary>
        /// The base stores only the identity, the address, the trigger, the communication password
        /// and the two-card settings from these arguments.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, int password, string ip, int port, bool enable, int machineNumber, string communicationPassword,
                                   bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, int inbioEventTrigger, bool isIntegrated, bool needCardConversion,
                                   bool needSentTwoCards, int numberToAddTwoCards)
        {
            this._idDevice = idDevice;
            this._name = name;
            this._ip = ip;
            this._inbioEventTrigger = inbioEventTrigger;
            this.communicationPassword = communicationPassword;
            this.needSentTwoCards = needSentTwoCards;
            this.numberToAddTwoCards = numberToAddTwoCards;
        }

        /// <summary>
        /// Read-only views; nothing in this class changes the stored values after construction.
        /// </summary>
        public string Ip
        {
            get { return this._ip; }
        }

        public string CommunicationPassword
        {
            get { return this.communicationPassword; }
        }

        // The host creates two users for an employee with two cards: the second one's PIN is the first one's plus NumberToAddTwoCards.
        public bool NeedSentTwoCards
        {
            get { return this.needSentTwoCards; }
        }

        /// <summary>
        /// e.g. with 50000 here, the second card of the user with PIN 120 belongs to the user with
        /// PIN 50120.
        /// </summary>
        public int NumberToAddTwoCards
        {
            get { return this.numberToAddTwoCards; }
        }

        // Gets the text of the last error.
        public string GetStringFromLastError()
        {
            // Each listed code maps to a fixed English sentence; any value without a case gives
            // string.Empty, so an empty result means there is no text for the current code.
            switch (this._lastError)
            {
                case LastError.eAlreadyExist: return "The data already exists in the device.";
                case LastError.eCanNotBeepDevice: return "Can not beep the device.";
                case LastError.eCanNotCancelOperation: return "Can not cancel the operation.";
                case LastError.eCanNotClearAdministrators: return "Can not clear the administrators.";
                case LastError.eCanNotClearData: return "Can not clear the data of the device.";
                case LastError.eCanNotClearGLog: return "Can not clear the punch log.";
                case LastError.eCanNotClearLCD: return "Can not clear the LCD.";
                case LastError.eCanNotConnectDevice: return "Can not connect to the device.";
                case LastError.eCanNotDeleteOrClearUserData: return "Can not delete or clear the user's data.";
                case LastError.eCanNotDisconnectDevice: return "Can not disconnect from the device.";
                case LastError.eCanNotEnableDevice: return "Can not enable the device.";
                case LastError.eCanNotGetAllUserInfoStr: return "Can not get the information of all users.";
                case LastError.eCanNotGetDeviceInfo: return "Can not get the device's information.";
                case LastError.eCanNotGetDeviceStatus: return "Can not get the device's status.";
                case LastError.eCanNotGetEnrollDataStr: return "Can not get the enroll data.";
                case LastError.eCanNotGetFirmwareVersion: return "Can not get the firmware version.";
                case LastError.eCanNotGetGLogData: return "Can not get the punch log.";
                case LastError.eCanNotGetProductCode: return "Can not get the product code.";
                case LastError.eCanNotGetUserInfoStr: return "Can not get the user's information.";
                case LastError.eCanNotPlaySound: return "Can not play the sound.";
                case LastError.eCanNotPutDeviceInIdentifyMode: return "Can not put the device in identify mode.";
                case LastError.eCanNotRead: return "Can not read from the device.";
                case LastError.eCanNotRestartDevice: return "Can not restart the device.";
                case LastError.eCanNotSearchBitRateSerie: return "The device does not support this operation.";
                case LastError.eCanNotSetAccessPeriodOfTime: return "Can not set the access period of time.";
                case LastError.eCanNotSetDeviceTime: return "Can not set the device's configuration.";
                case LastError.eCanNotSetEnrollData: return "Can not set the enroll data.";
                case LastError.eCanNotSetUserInfoStr: return "Can not set the user's information.";
                case LastError.eCanNotSetUserTZ: return "Can not set the time zone.";
                case LastError.eCanNotStartEnrollMode: return "Can not start the enroll mode.";
                case LastError.eCanNotUnlockDoor: return "Can not unlock the door.";
                case LastError.eCanNotWriteToLCD: return "Can not write to the LCD.";
                default: return string.Empty;
            }
        }

        // Writes a line to the log.
        protected void LogMessage(string message)
        {
            // Local time to the second, then the device name in brackets, then the message, all
            // written to the console.
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + this._name + "] " + message);
        }

        // Writes a line to the log, with the message of the exception.
        protected void LogMessage(string message, Exception exception)
        {
            // The message is followed by one space and the exception's Message; exception must not
            // be null, since its Message is read.
            LogMessage(message + " " + exception.Message);
        }

        #region Tables returned to the host
        // Users: a row a user.
        protected DataTable GenerateUserInformationTable()
        {
            // FingerPrints, Faces and Palms each hold a nested DataTable per user; Program's Print
            // lists such tables indented under the user's row.
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("CardNumber", typeof(string));
            table.Columns.Add("FingerPrints", typeof(DataTable));
            table.Columns.Add("HasAccess", typeof(bool));
            table.Columns.Add("ScheduleGroup", typeof(int));
            table.Columns.Add("Faces", typeof(DataTable));
            table.Columns.Add("Palms", typeof(DataTable));
            return table;
        }

        // Fingerprints of a user: a row a finger.
        protected DataTable GenerateFingerTable()
        {
            // TemplateBytes holds raw bytes beside the text Template, and Size is kept as text;
            // Program's Print skips the byte[] column.
            DataTable table = new DataTable("Finger");
            table.Columns.Add("FingerIndex", typeof(int));
            table.Columns.Add("Template", typeof(string));
            table.Columns.Add("Size", typeof(string));
            table.Columns.Add("TemplateBytes", typeof(byte[]));
            return table;
        }

        // Punches: a row a punch.
        protected DataTable GenerateGeneralLogTable()
        {
            // DateTime is typed as DateTime, which Program's Print formats to the second; the
            // other columns print as stored.
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("VerifyMode", typeof(int));
            table.Columns.Add("InOutMode", typeof(int));
            table.Columns.Add("WorkCode", typeof(int));
            table.Columns.Add("DateTime", typeof(DateTime));
            table.Columns.Add("DoorName", typeof(string));
            table.Columns.Add("Code", typeof(int));
            table.Columns.Add("ReaderNumber", typeof(int));
            return table;
        }

        // Enroll data as text: a row a template.
        protected DataTable GenerateFingerStrTable()
        {
            // Keyed by card number and badge number rather than by finger index, unlike the Finger
            // table.
            DataTable table = new DataTable("FingerStr");
            table.Columns.Add("CardNumber", typeof(string));
            table.Columns.Add("Template", typeof(string));
            table.Columns.Add("BadgeNumber", typeof(string));
            return table;
        }
        #endregion Tables returned to the host

        #region Device calls
        /// <summary>
        /// Program calls this first and gives up when it returns false; after a successful connect
        /// it calls Disconnect exactly once.
        /// </summary>
        public abstract bool ConnectEthernet();
        public abstract string getDoorName();
        public abstract bool CheckConnection();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool Restart();
        public abstract bool ClearAdministrators();
        /// <summary>
        /// The delay comes before the door; the other overload adds the device id and a
        /// manual-closing flag.
        /// </summary>
        public abstract bool UnlockDoor(int delay, int doorNumber);
        /// <summary>
        /// Takes the same three arguments as GetGeneralLogData; Program passes false and the
        /// current time for both dates.
        /// </summary>
        public abstract bool ClearLog(bool byPeriod, System.DateTime startDate, System.DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract bool SetDeviceTime(int timeZoneGMT);
        public abstract bool CancelOperation();
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        /// <summary>
        /// Of the three overloads, the later two add raw template bytes and then a fingerprint
        /// version; Program's setfinger uses this text-only form, with the finger index as the
        /// backup number and privilege and password set to 0.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        /// <summary>
        /// This overload adds hasAccess and a group name; the start and end times are strings in
        /// both forms.
        /// </summary>
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        /// <summary>
        /// Program passes true, false, false, which asks for fingerprints without faces or palms.
        /// </summary>
        public abstract DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm);
        public abstract DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio);
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract string FirmwareVersion();
        public abstract string ProductCode();
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetGeneralLogData(bool byPeriod, System.DateTime startDate, System.DateTime endDate);
        /// <summary>
        /// Program passes machine number 1 and the finger index as the backup number.
        /// </summary>
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        /// <summary>
        /// weekTimeZone maps DayOfWeek keys to ArrayLists of DayScheduleBlock, as Program's Week
        /// builds it and DayScheduleBlock.GetTZStringZKInBio reads it, with three slots a day
        /// starting from Sunday.
        /// </summary>
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        /// <summary>
        /// Four values per setting, one for each door from 1 to 4, grouped by setting rather than
        /// by door: names, lock durations, punch times, sensors, status delays and lock flags.
        /// </summary>
        public abstract bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock);
        /// <summary>
        /// After the id come thirty slot values: three a day from Sunday to Saturday, in the order
        /// in which GetTZStringZKInBio writes its fields, then three for each of three holiday
        /// sets.
        /// </summary>
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        /// <summary>
        /// The employee and the time zone are passed as text and the door as a number; Program's
        /// authorize command gives them in that order.
        /// </summary>
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SwitchRelay(string idDevices, int doorNumber, bool activate);
        public abstract bool InitSDK();
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract DataTable GetNewRecords();
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool ReadCard();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        /// <summary>
        /// Each of these takes a single text value that Program passes straight from the command
        /// line, e.g. a NAME=VALUE[,NAME=VALUE...] list for the parameters.
        /// </summary>
        public abstract bool setInbioParameters(string value);
        public abstract bool setInbioEvents(string value);
        public abstract bool deleteInbioEvents(string value);
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract string ReadCardWithReturn();
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        /// <summary>
        /// Five group slots; Program fills the unused ones with empty strings, and passes an empty
        /// group to deleteInbioMultiCard when none is given.
        /// </summary>
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// type selects the operation, and Program uses 0 to read, 1 to write and 2 to delete rows
        /// of tableName; strResult carries the text that was read, and the returned bool reports
        /// success.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        #endregion Device calls
    }
}
