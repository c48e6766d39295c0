/*
 * Drives a door access controller through the native plcommpro.dll library. ConnectEthernet opens
 * a TCP session, and every later native call reuses its handle h to read and write the device's
 * user, fingerprint template, door authorization, time zone, transaction, multi-card and inoutfun
 * tables, to send parameters and to issue door and restart commands. A System.Timers.Timer drains
 * the real-time event log every 10 seconds and raises UserVerify and InbioEventTriggerReceived for
 * usable rows. Most device operations call StopRealTimeReads first and StartRealTimeReads
 * afterwards, so polling never overlaps them. Failures go into the base class's _lastError fields
 * and are reported through ErrorConnectingDevice. Records sent are tab-separated Field=value text,
 * and results come back as comma-separated rows, split on '\r', after a header row the parsers
 * skip.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;

using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Configuration;
using System.Runtime.InteropServices;
using DeviceConnections;

namespace ZKInBioConnector
{
	/// <summary>
	/// DeviceConnection subclass for two device variants, chosen by the _isC3 flag set in the
	/// constructor. When _isC3 is true, the steps that touch the templatev10 fingerprint table are
	/// skipped or answered without a device call.
	/// </summary>
	public class ZKInBioConnector : DeviceConnections.DeviceConnection
	{
        /// <summary>
        /// Opens a session from a comma-separated key=value parameter string and returns an opaque
        /// handle. ConnectEthernet treats IntPtr.Zero as a failed connection. This import names the
        /// library by its full system32 path.
        /// </summary>
        [DllImport("C:\\WINDOWS\\system32\\plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
       
        public static extern IntPtr Connect(string Parameters);
        
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int PullLastError();

        /// <summary>
        /// Copies pending real-time log text into the array. Passing ref buffer[0] hands the native
        /// side the address of the array's first element, so buffersize must not be larger than the
        /// array. Callers treat a return of 0 or more as success.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetRTLog(IntPtr h, ref byte buffer, int buffersize);

        /// <summary>
        /// Closes the session behind a handle. It is called only from the parameterless Disconnect
        /// override, which reaches this overload because it passes an IntPtr.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern void Disconnect(IntPtr h);

        /// <summary>
        /// Sends a command selected by operationid, with up to four integer parameters and an
        /// options string. This class uses operation 1 in the UnlockDoor methods and operation 3 in
        /// Restart.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int ControlDevice(IntPtr h, int operationid, int param1, int param2, 
                                                         int param3, int param4, string options);

        /// <summary>
        /// Deletes rows of the named table that match the text in data. Like every other import
        /// here, a negative return is treated as failure.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int DeleteDeviceData(IntPtr h, string tablename, string data, string options);

        /// <summary>
        /// Writes device parameters given as comma-separated Name=value pairs. It is reached only
        /// through setInbioParameters.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetDeviceParam(IntPtr h, string itemvalues);

        /// <summary>
        /// Reads rows of tablename into the buffer. This class passes its tab-separated field list
        /// in the filename argument and its tab-separated Field=value conditions in filter, then
        /// decodes the buffer with Encoding.Default.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetDeviceData(IntPtr h, ref byte buffer, int buffersize, string tablename, string filename, string filter, string options);

        /// <summary>
        /// Inserts or updates rows of tablename from tab-separated Field=value text. Every table
        /// write in this class goes through this call; parameter writes use SetDeviceParam.
        /// </summary>
        [DllImport("plcommpro.dll", CharSet = CharSet.Ansi, SetLastError = false, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetDeviceData(IntPtr h, string tablename, string data, string options);

        /// <summary>
        /// Native session handle shared by every device call. IntPtr.Zero means there is no
        /// session. ConnectEthernet assigns it only while it is zero, and the Disconnect override
        /// closes it and resets it to zero.
        /// </summary>
        private IntPtr h = IntPtr.Zero;
        /// <summary>
        /// Polling timer that drains the real-time log. It is private and is enabled only by
        /// StartRealTimeReads, which checks the InbioTimer app setting, or by its own Elapsed
        /// handler re-arming itself.
        /// </summary>
        private System.Timers.Timer realTime = new System.Timers.Timer();

        public ZKInBioConnector(string idDevice, string name, string location, int password, string ip, int port, bool enable, int machineNumber, string communicationPassword, bool isC3, bool timeDevice, bool accessDevice,
                                bool deleteMovimentsAfterImport, int inbioEventTrigger, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, password, ip, port, enable, machineNumber, communicationPassword, timeDevice, accessDevice, deleteMovimentsAfterImport,
                   inbioEventTrigger, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            // The timer fires every 10,000 ms, that is every 10 seconds.
            this.realTime.Interval = 10000;
            this.realTime.Elapsed += this.RealTime_Elapsed;

            // The timer starts off. Polling begins only after ConnectEthernet obtains a handle and
            // calls StartRealTimeReads.
            this.realTime.Enabled = false;
            // isC3 is kept in this class instead of going to the base constructor. The two device
            // type fields set below record the variant in the base class.
            this._isC3 = isC3;

            if (isC3)
            {
                this._deviceType = DevicesType.ZKInBioC3;
                this._timeTrackDeviceType = DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKInBioC3;
            }
            else
            {
                this._deviceType = DevicesType.ZKInBio;
                this._timeTrackDeviceType = DeviceConnections.DeviceConnection.TimeTrackDevicesType.ZKInBio;
            }
        }

        private void RealTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Turns the timer off while the log is processed, so the next 10-second tick cannot
            // start a second pass over the same session.
            this.realTime.Enabled = false;

            //Empurra todos os registros em modo de descarregamento de batida de relógio pendentes.
            proccessRtLog();

            // Re-arms the timer once the pass has finished, whatever the pass found.
            this.realTime.Enabled = true;
        }

        /// <summary>
        /// Handler with an empty body. Each CtrlBioComm handler that follows has the same empty
        /// body, so raising any of them has no effect in this class.
        /// </summary>
        public void CtrlBioComm_OnAlarm(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnAttTransaction(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnConnected(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnDeleteTemplate(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnDisConnected(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnDoor(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnEMData(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnEmptyCard(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnEnrollFinger(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnFinger(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnFingerFeature(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnHIDNum(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnKeyPress(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnNewUser(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnVerify(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnWriteCard(object sender, EventArgs e)
        {
        }    

        #region Communication routines
        // Connect Via Ethernet
        public override bool ConnectEthernet()
        {
            // Opens the TCP session and starts polling on success. A zero handle returns false
            // without raising ErrorConnectingDevice; only an exception reaches the error event.
            bool result = false;

            try
            {
                // The connection string fixes the protocol to TCP, the port to 4370 and the
                // timeout to 5000. Only the IP and CommunicationPassword come from this object;
                // the Port value given to the constructor does not enter the string.
                string parameters = "protocol=TCP,ipaddress=" + this.Ip + ",port=4370,timeout=5000,passwd=" + this.CommunicationPassword;

                // An existing handle is reused. Calling this while already connected therefore
                // opens no second session and still reports success and restarts polling.
                if (IntPtr.Zero == h)
                {
                    h = Connect(parameters);
                }

                // A 100 ms pause follows the connect attempt before the handle is tested and the
                // timer touched.
                System.Threading.Thread.Sleep(100);
                // On failure the timer is stopped, so no poll is scheduled without a session, and
                // _connected records the failure for callers such as PerformSetUserInfo.
                if (h == IntPtr.Zero)
                {
                    this._connected = false;
                    result = false;

                    // Para a leitura de batidas de relógio.
                    StopRealTimeReads();
                }
                else
                {
                    // Inicia a leitura de batidas de relógio.
                    StartRealTimeReads();
                    this._connected = true;
                    result = true;
                }

                return result;
            }
            catch (Exception)
            {
                // An exception from Connect, for example the native library failing to load, ends
                // here. Start and StopRealTimeReads catch their own exceptions, so they do not
                // reach this block.
                _lastError = LastError.eCanNotConnectDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));

                return false;
            }
        }

        // Get the door name.
        public override string getDoorName()
        {
            // Always returns an empty string. Door names reach callers as the doorName values in
            // verify events and log records.
            return "";
        }

        // Read the RT log.
        private void realTime_Tick(object sender, EventArgs e)
        {
            // Runs the same log pass as RealTime_Elapsed but leaves the timer state untouched.
            proccessRtLog();
        }

        #region Secondary functions.
        /// <summary>
        /// Reads one batch of real-time events and raises events for its rows. The columns used are
        /// 0 time, 1 pin, 3 door name, 4 reader number, 5 event type and 6 verification mode.
        /// Column 2 is not read.
        /// </summary>
        private void proccessRtLog()
        {
            int ret = 0;
            // Each pass reads at most 256 bytes of log text into a fresh array.
            int buffersize = 256;
            int pin = 0;
            int verified = 0;
            string log;
            string[] rowLogs;
            string[] cols;
            byte[] buffer = new byte[buffersize];

            try
            {
                string doorName;

                DateTime time = new DateTime();

                // Without a session nothing is read and no event is raised.
                if (IntPtr.Zero != h)
                {
                    try
                    {
                        try
                        {
                            ret = GetRTLog(h, ref buffer[0], buffersize);
                        }
                        catch (Exception error1)
                        {
                            // A native exception is logged in four lines and turned into ret -1,
                            // so the parsing block below is skipped for this pass.
                            ret = -1;
                            LogMessage("GetRTLog - exception  " ,error1);
                            LogMessage("GetRTLog - message  " + error1.Message);
                            LogMessage("GetRTLog - source  " + error1.Source);
                            LogMessage("GetRTLog - StackTrace  " + error1.StackTrace);
                        }

                        if (ret >= 0)
                        {
                            // The whole array is decoded, including the leftover zero bytes after
                            // the text. A piece made only of them has no commas, fails the
                            // column-count test and is skipped.
                            log = Encoding.Default.GetString(buffer);
                            rowLogs = log.Split('\r');

                            foreach (string rowLog in rowLogs)
                            {
                                cols = rowLog.Split(',');

                                if (cols.Length > 2)
                                {
                                    // Rows whose pin column is exactly "0" are skipped before any
                                    // conversion, so neither event fires for them.
                                    if (cols[1] != "0")
                                    {
                                        // Convert.ToDateTime parses with the current culture. If a
                                        // row fails to convert, or has fewer than seven columns,
                                        // the exception is caught by the empty catch below, which
                                        // ends processing of the rest of this batch without
                                        // logging.
                                        time = Convert.ToDateTime(cols[0]);
                                        pin = Convert.ToInt32(cols[1]);
                                        doorName = cols[3];
                                        int readerNumber = Convert.ToInt32(cols[4]);
                                        int EventType = Convert.ToInt32(cols[5]);
                                        verified = Convert.ToInt32(cols[6]);

                                        // A negative _inbioEventTrigger turns this event off.
                                        // Otherwise, a row whose column 4 equals the trigger value
                                        // raises InbioEventTriggerReceived. Example: with a
                                        // trigger of 2, any row past the pin check that has 2 in
                                        // column 4 raises it.
                                        if (_inbioEventTrigger >= 0 && readerNumber == _inbioEventTrigger)
                                        {
                                            LogMessage("Trigger event in all inbios in zone");
                                            this.InbioEventTriggerReceived(this, new InbioEventTriggerEventArgs(_idDevice, this._name));
                                        }

                                        // UserVerify fires for rows with a non-zero pin and a
                                        // reader number other than 255. A single row can raise
                                        // both the trigger event and UserVerify. The card number
                                        // argument is passed as the string "-1".
                                        if (pin != 0 && readerNumber != 255)
                                        {
                                            this.UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, this._name, this._ip, pin, verified, time,
                                                                                               EventType, "-1", doorName, -1, readerNumber));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception error)
            {
                // The outer catch logs anything thrown outside the inner blocks, such as from the
                // handle test.
                LogMessage("", error);
            }
        }
        #endregion Secondary functions.

        // Check if connection is ok
        public override bool CheckConnection()
        {
            // Probes the session by reading the real-time log. Any return of 0 or more counts as
            // connected. The bytes read are not parsed here, so no event is raised for them.
            bool result = false;
            int ret = 0;
            int buffersize = 256;
            byte[] buffer = new byte[buffersize];

            try
            {
                // An exception from the native call is swallowed and leaves the result false.
                ret = GetRTLog(this.h, ref buffer[0], buffersize);

                if (ret >= 0)
                {
                    result = true;
                }

                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
            }

            return result;
        }

        // Check if connection is ok
        public bool CheckConnect()
        {
            // Same probe as CheckConnection but without a try/catch, so an exception from GetRTLog
            // reaches the caller instead of producing false.
            bool result = false;
            int ret = 0;
            int buffersize = 256;
            byte[] buffer = new byte[buffersize];

            ret = GetRTLog(this.h, ref buffer[0], buffersize);

            if (ret >= 0)
            {
                result = true;
            }

            System.Threading.Thread.Sleep(100);
            return result;
        }

        public override bool ConnectCOM()
        {
            try
            {
                // The thrown exception sends every call straight to the catch. The catch records
                // eCanNotSearchBitRateSerie, raises ErrorConnectingDevice and returns false, so no
                // serial connection is ever attempted.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Disconnect...
        public override bool Disconnect()
        {
            // Stops polling, then closes the native session and clears h, with 100 ms pauses
            // around the close. Returns false when there was no session, so a second call in a row
            // returns false.
            try
            {
                if (IntPtr.Zero != h)
                {
                    // Para a leitura de batidas de relógio.
                    StopRealTimeReads();

                    System.Threading.Thread.Sleep(100);
                    // This call binds to the native import rather than to this override, because
                    // its argument is an IntPtr.
                    Disconnect(h);
                    // Clearing h makes the next ConnectEthernet call open a fresh session instead
                    // of reusing the closed handle.
                    h = System.IntPtr.Zero;
                    System.Threading.Thread.Sleep(100);
                    _connected = false;

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                _lastError = LastError.eCanNotDisconnectDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));
                return false;
            }
        }
        #endregion Communication routines

        #region Device routines
        // Enable or disable device
        public override bool EnableDevice(bool enable)
        {
            try
            {
                // Returns false without calling the device; the enable flag is not sent anywhere.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotEnableDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Restart device
        public override bool Restart()
        {
            try
            {
                // Operation 3 with zero parameters; a return of 0 or more counts as success.
                // Unlike the table operations, this leaves the polling timer running and makes no
                // reconnect attempt.
                if (ControlDevice(h, 3, 0, 0, 0, 0, "") >= 0)
                {
                    System.Threading.Thread.Sleep(100);
                    return true;
                }

                System.Threading.Thread.Sleep(100);
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotRestartDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Clears administrators list
        public override bool ClearAdministrators()
        {
            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotClearAdministrators;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Unlocks a door.
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                // Polling stops before the door command. Every exit path below restarts it,
                // including the catch.
                StopRealTimeReads();

                // A delay above 254 is capped at 254, except 255, which is passed unchanged.
                // Examples: 300 becomes 254, 255 stays 255 and 5 stays 5. Negative values are not
                // changed.
                if (delay > 254)
                {
                    if (delay != 255)
                    {
                        delay = 254;
                    }
                }

                LogMessage(string.Format("Will try to open door {0}, delay {1}, device {2}", doorNumber, delay, this._name));
                // Operation 1 receives doorNumber, 1 and delay as its first three parameters. On
                // success, polling restarts before the method returns true.
                if (ControlDevice(h, 1, doorNumber, 1, delay, 0, "") >= 0)
                {
                    System.Threading.Thread.Sleep(100);

                    StartRealTimeReads();
                    this.LogMessage(string.Format("Door {0} open with success", doorNumber));
                    return true;
                }
                else
                {
                    // After a first failure, the session is closed and reopened with 2-second
                    // waits and the command is sent once more. ConnectEthernet restarts the timer
                    // when it succeeds, so StopRealTimeReads follows it to keep polling off for
                    // the second attempt.
                    LogMessage("Door open failed first time, try again, " + this._name);
                    System.Threading.Thread.Sleep(100);
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);


                    // Second and last attempt. Polling is restarted whichever way it ends.
                    if (ControlDevice(h, 1, doorNumber, 1, delay, 0, "") >= 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        this.LogMessage("Door open with success second try");
                        StartRealTimeReads();
                        return true;
                    }
                    else
                    {
                        this.LogMessage("Door open failed second time");
                        StartRealTimeReads();
                        return false;
                    }
                }
            }
            catch
            {
                // Polling is restarted before the error is reported, so an exception does not
                // leave the timer off.
                StartRealTimeReads();
                _lastError = LastError.eCanNotUnlockDoor;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Clears the punchs log
        public override bool ClearLog(bool byPeriod, System.DateTime startDate, System.DateTime endDate)
        {
            // Deletes every transaction row. byPeriod, startDate and endDate do not enter the
            // call, so the whole punch log is cleared whatever period is given.
            bool result = true;
            // The timer is stopped before the try, so both the catch and the normal exit restart
            // it.
            StopRealTimeReads();

            try
            {
                // "*" is the data string passed as the filter for the transaction table; a
                // negative return makes the result false.
                if (DeleteDeviceData(h, "transaction", "*", "") >= 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

                System.Threading.Thread.Sleep(100);
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotClearGLog;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
            StartRealTimeReads();
            return result;
        }

        // Clears all data from device (users, punchs, etc)
        public override bool ClearAllData()
        {
            try
            {
                StopRealTimeReads();

                // The return codes of the deletes are summed, and the operation counts as success
                // when the sum is 0 or more. Example: all calls returning 0 give 0 and true; one
                // returning -1 with the rest at 0 gives -1 and false.
                int result = 0;
                // Order of deletes: users, door authorizations, holidays, transactions and then,
                // only when _isC3 is false, fingerprint templates, with 100 ms between calls.
                result += DeleteDeviceData(h, "user", "", "");
                System.Threading.Thread.Sleep(100);
                result += DeleteDeviceData(h, "userauthorize", "", "");
                System.Threading.Thread.Sleep(100);
                result += DeleteDeviceData(h, "holiday", "", "");
                System.Threading.Thread.Sleep(100);
                result += DeleteDeviceData(h, "transaction", "", "");
                System.Threading.Thread.Sleep(100);

                // When _isC3 is true, the template delete is skipped, as in the other templatev10
                // steps in this class.
                if (!_isC3)
                {
                    result += DeleteDeviceData(h, "templatev10", "", "");
                    System.Threading.Thread.Sleep(100);
                }

                StartRealTimeReads();

                // The timer has already been restarted, so the return just maps the summed code to
                // a boolean.
                if (result >= 0)
                    return true;
                else
                    return false;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotClearData;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Deletes enroll data of a user from a given type of data (finger, RFID, palm) or for all types defined with dwBacupNumber value.
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            try
            {
                StopRealTimeReads();

                // Removes one user table by table, each delete filtered by Pin: templates (only
                // when _isC3 is false), then door authorizations, then the user row. Each delete
                // gets up to two reconnect-and-retry rounds, three attempts in all, and only the
                // last delete run decides the return value.
                string tabela = "templatev10";
                // Filter text is Pin=<number>; for example, 123 gives Pin=123. dwBackupNumber does
                // not enter the filter, so the template delete targets every template of that pin.
                string dataWhere = "Pin=" + dwEnrollnumber;
                string opts = "";
                int count;
                int result;

                LogMessage("delete from device " + this._name +  " dwEnrollnumber: " + dwEnrollnumber);

                count = 0;
                result = 0;

                if (!_isC3)
                {
                    LogMessage("delete from " + tabela + " devdatfilter " + dataWhere);
                    result = DeleteDeviceData(h, tabela, dataWhere, opts);
                    LogMessage("result: " + result);
                    
                    // Retry loop: while the delete fails and fewer than two rounds have run, close
                    // and reopen the session, stop the timer that ConnectEthernet restarted, wait,
                    // and delete again.
                    while (result < 0 && count < 2)
                    {
                        count++;
                        System.Threading.Thread.Sleep(100);
                        this.Disconnect();
                        System.Threading.Thread.Sleep(2000);
                        this.ConnectEthernet();
                        StopRealTimeReads();
                        System.Threading.Thread.Sleep(2000);
                        result = DeleteDeviceData(h, tabela, dataWhere, opts);
                    }

                    System.Threading.Thread.Sleep(100);
                }

                count = 0;
                // Authorization rows for the pin are removed before the user row itself.
                tabela = "userauthorize";

                LogMessage("delete from " + tabela + " devdatfilter " + dataWhere);
                result = DeleteDeviceData(h, tabela, dataWhere, opts);
                LogMessage("result: " + result);

                while (result < 0 && count < 2)
                {
                    count++;
                    System.Threading.Thread.Sleep(100);
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();

                    System.Threading.Thread.Sleep(2000);
                    result = DeleteDeviceData(h, tabela, dataWhere, opts);
                }

                System.Threading.Thread.Sleep(100);


                count = 0;
                // The user row is deleted last among the first user's tables; its result is the
                // return value unless two-card mode adds more deletes.
                tabela = "user";

                LogMessage("delete from " + tabela + " devdatfilter " + dataWhere);
                result = DeleteDeviceData(h, tabela, dataWhere, opts);
                LogMessage("result: " + result);

                while (result < 0 && count < 2)
                {
                    count++;
                    System.Threading.Thread.Sleep(100);
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();

                    System.Threading.Thread.Sleep(2000);
                    result = DeleteDeviceData(h, tabela, dataWhere, opts);
                }
                System.Threading.Thread.Sleep(100);

                count = 0;

                // Exceptions in the two-card block are swallowed, so the first user's deletes
                // still count and polling is still restarted below.
                try
                {
                    // In two-card mode, each person also has a second user whose pin is the first
                    // pin plus NumberToAddTwoCards, so that user's authorization and user rows are
                    // deleted too. Example: an offset of 100000 and pin 123 also delete pin
                    // 100123. A pin at or above the offset adds no second round.
                    if (this.NeedSentTwoCards && this.NumberToAddTwoCards > 0)
                    {
                        if (dwEnrollnumber < this.NumberToAddTwoCards)
                        {
                            dwEnrollnumber = dwEnrollnumber + this.NumberToAddTwoCards;
                            dataWhere = "Pin=" + dwEnrollnumber;
                            count = 0;

                            tabela = "userauthorize";

                            LogMessage("delete from " + tabela + " devdatfilter " + dataWhere);
                            result = DeleteDeviceData(h, tabela, dataWhere, opts);
                            LogMessage("result: " + result);

                            while (result < 0 && count < 2)
                            {
                                count++;
                                System.Threading.Thread.Sleep(100);
                                this.Disconnect();
                                System.Threading.Thread.Sleep(2000);
                                this.ConnectEthernet();
                                StopRealTimeReads();

                                System.Threading.Thread.Sleep(2000);
                                result = DeleteDeviceData(h, tabela, dataWhere, opts);
                            }

                            System.Threading.Thread.Sleep(100);


                            count = 0;
                            tabela = "user";

                            LogMessage("delete from " + tabela + " devdatfilter " + dataWhere);
                            result = DeleteDeviceData(h, tabela, dataWhere, opts);
                            LogMessage("result: " + result);

                            while (result < 0 && count < 2)
                            {
                                count++;
                                System.Threading.Thread.Sleep(100);
                                this.Disconnect();
                                System.Threading.Thread.Sleep(2000);
                                this.ConnectEthernet();
                                StopRealTimeReads();

                                System.Threading.Thread.Sleep(2000);
                                result = DeleteDeviceData(h, tabela, dataWhere, opts);
                            }
                            System.Threading.Thread.Sleep(100);

                            count = 0;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Polling resumes. result comes from the last delete that ran: the second user's
                // row in two-card mode, otherwise the first user's row.
                StartRealTimeReads();

                if (result >= 0)
                    return true;
                else
                    return false;
            }
            catch
            {
                // On an exception, polling is restarted, eCanNotDeleteOrClearUserData is reported,
                // and false is returned.
                StartRealTimeReads();
                _lastError = LastError.eCanNotDeleteOrClearUserData;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the date and hour of the device.
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                DateTime dateValue = DateTime.Now;
                DateTime today = DateTime.Now;

                // Only offsets from -12 to 12 hours are applied; any other value sends the local
                // clock unchanged.
                if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
                {
                    //Determine o deslocamento em relação ao fuso horário local
                    TimeZoneInfo tzInfo = TimeZoneInfo.Local;
                    // BaseUtcOffset is the zone's standard offset without daylight saving, and
                    // offset.Hours drops any minutes part, so a +5:30 zone counts as 5.
                    TimeSpan offset = tzInfo.BaseUtcOffset;

                    //Cálculo do deslocamento + compensação da localidade
                    DateTime currDateTimeWithOffset = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // Rebuilding the DateTime from its parts drops milliseconds. The shift is
                    // timeZoneGMT minus the local standard hours: a host at UTC-3 sending for
                    // GMT-2 adds 1 hour, and one at UTC+1 sending for GMT+1 adds nothing.
                    currDateTimeWithOffset = currDateTimeWithOffset.AddHours(timeZoneGMT - offset.Hours);

                    dateValue = currDateTimeWithOffset;
                }
                else
                {
                    dateValue = DateTime.Now;
                }

                // Packs the time as seconds in a calendar of 31-day months and 12-month years
                // counted from 2000, the layout GetGeneralLogData unpacks. Example: year offset
                // 20, month 3, day 15, 10:30:45 gives (20*372 + 2*31 + 14)*86400 + 36000 + 1800 +
                // 45 = 649,420,245. Each year adds 32,140,800, so the int overflows partway
                // through year offset 66.
                int dwDate = (((dateValue.Year - 2000) * 12 * 31
                    + (dateValue.Month - 1) * 31
                    + (dateValue.Day - 1)) * (24 * 60 * 60)
                    + dateValue.Hour * (60 * 60)
                    + dateValue.Minute * (60)
                    + dateValue.Second);

                // Sent as a single DateTime=<value> parameter through setInbioParameters, which
                // handles the timer and the error reporting.
                string val = "DateTime=" + dwDate;

                return this.setInbioParameters(val);
            }
            catch
            {
                // Only a failure before setInbioParameters, such as in the arithmetic, lands here;
                // that method reports its own errors.
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Cancel the last operation.
        public override bool CancelOperation()
        {

            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotCancelOperation;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Try to put device in identify mode.
        public override bool StartIdentifyMode()
        {
            try
            {
                // Returns false without calling the device; the device is never put into identify
                // mode by this class.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotPutDeviceInIdentifyMode;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Puts the device in enroll mode.
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                // Returns false without calling the device for any userId or fingerID.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotStartEnrollMode;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Save the enroll data in the device.
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            // Delegates to PerformSetEnrollData with an empty template byte array.
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, new byte[0]);
        }

        // Save the enroll data in the device.
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            // Delegates all arguments unchanged to PerformSetEnrollData.
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, templateBytes);
        }

        //Add Face
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                // Returns false without calling the device; no face data is sent.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Save the user informations in the device.
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            // Delegates with hasAccess true and an empty group, so the Group field is sent empty.
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, true, "", startTime, endTime);
        }

        // Save the user informations in the device.
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            // Delegates all arguments unchanged to PerformSetUserInfo.
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, hasAccess, group, startTime, endTime);
        }

        // Get data of a user
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            // Reads one user row by pin and, when _isC3 is false, that pin's templates, then
            // returns a one-row user table. The timer is off for the whole read. An exception
            // restarts the timer, reports eCanNotGetUserInfoStr and returns null.
            try
            {
                StopRealTimeReads();

                DataTable userInfoTable = GenerateUserInformationTable();

                string Name;
                string Passw;
                int privilege;
                bool enabled;
                string cardNumber;

                Name = string.Empty;
                Passw = string.Empty;
                privilege = -1;
                enabled = false;
                cardNumber = string.Empty;

                // The read buffer size in megabytes comes from the GetDeviceDataBufferInbio app
                // setting. A missing setting converts to 0 and a non-number throws; both, like any
                // value below 1, fall back to 8. Example: 16 gives 16 * 1024 * 1024 = 16,777,216
                // bytes.
                int buffersizeMem = 8;
                try
                {
                    buffersizeMem = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                }
                catch
                {
                    buffersizeMem = 8;
                }
                if (buffersizeMem < 1)
                {
                    buffersizeMem = 8;
                }

                // Preenche os cabeçalhos com dados do usuario
                int buffersize = buffersizeMem * 1024 * 1024;
                byte[] buffer = new byte[buffersize];

                string tabela = "user";
                // The field list goes in GetDeviceData's filename argument, and the row comes back
                // in this order: index 0 CardNo, 1 Pin, 2 Password and 6 SuperAuthorize.
                string campos = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                string filtro = "Pin=" + dwEnrollNumber;
                string opcoes = "";

                // The template lookup and the result row are built only when the user read
                // succeeds; a failed read returns the empty table.
                if (GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                {
                    System.Threading.Thread.Sleep(100);

                    //  -- inicio Busca dados da digital
                    DataTable fingerPrints = GenerateFingerTable();

                    // The decoded text keeps the buffer's leftover zero bytes. The filter below
                    // drops any piece containing '\0', along with the header row containing
                    // CardNo.
                    string dados = Encoding.Default.GetString(buffer);
                    string[] rowsData = dados.Split('\r');

                    foreach (string row in rowsData)
                    {
                        if (!row.Contains("CardNo") && !row.Contains("\0"))
                        {
                            string[] dadosQuebrados = row.Split(',');

                            // Rows need at least seven columns. If several rows match, later ones
                            // overwrite the values, and each match appends its templates to the
                            // same fingerPrints table.
                            if (dadosQuebrados.Length >= 7)
                            {
                                // Convert.ToInt32 accepts surrounding white space, such as a
                                // newline left by the '\r' split, and Trim strips it from the card
                                // number.
                                dwEnrollNumber = Convert.ToInt32(dadosQuebrados[1]);
                                // The SuperAuthorize column becomes the privilege value; Name is
                                // never filled by this read.
                                privilege = Convert.ToInt32(dadosQuebrados[6]);
                                Passw = dadosQuebrados[2];
                                enabled = true;
                                cardNumber = dadosQuebrados[0].Trim();
                                //UID	CardNo	Pin	FingerID	Valid	Template
                                if (!_isC3)
                                {
                                    //  TRECHO QUE BUSCA AS DIGITAIS -- INICIO
                                    buffer = new byte[buffersize];

                                    tabela = "templatev10";
                                    // Template rows have at least eight columns: index 0 is Size,
                                    // 3 is FingerID and 5 is the template text.
                                    campos = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                                    filtro = "Pin=" + dwEnrollNumber;
                                    opcoes = "";

                                    if (GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        string dados2 = Encoding.Default.GetString(buffer);
                                        string[] rowsDadosFingers = dados2.Split('\r');

                                        foreach (string rowFinger in rowsDadosFingers)
                                        {
                                            string[] dadosQuebradosFingers = rowFinger.Split(',');

                                            // The header row, whose first column contains Size,
                                            // and short pieces such as the zero-filled tail are
                                            // skipped.
                                            if (dadosQuebradosFingers.Length > 7 && !dadosQuebradosFingers[0].Contains("Size"))
                                            {
                                                // Each finger row stores FingerID, template text,
                                                // trimmed Size and an empty byte array.
                                                fingerPrints.Rows.Add(new object[] { Convert.ToInt32(dadosQuebradosFingers[3]), dadosQuebradosFingers[5], dadosQuebradosFingers[0].Trim(), new byte[] { } });
                                            }
                                        }
                                    }
                                    //  TRECHO QUE BUSCA AS DIGITAIS -- FINAL
                                }

                                //  -- fim Busca dados da digital
                            }
                        }
                    }

                    // A row is added whenever the user read succeeded, even with no matching user.
                    // In that case it carries the requested number, privilege -1 and enabled
                    // false.
                    userInfoTable.Rows.Add(new object[] { dwEnrollNumber.ToString(), Name, Passw, privilege, enabled, cardNumber, fingerPrints, true, 0, new DataTable(), new DataTable()});
                }

                StartRealTimeReads();

                return userInfoTable;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotGetUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        // Get data of all users
        public override DataTable GetAllUserInfo()
        {
            // Get data from all fingerprints
            return BuildAllUserInfoTable(true);
        }

        // Get data of all users
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            // Get data from all fingerprints
            return BuildAllUserInfoTable(getFingerPrints);
        }

        // Get data of all users filtering by authorize door
        public override DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            // Lists the users authorized for one door. Door 0 takes the path of the full user
            // list.
            try
            {
                // Caso o parâmetro seja não pesquisar pelas portas utiliza método anterior
                if (doorsInBio == 0)
                {
                    return this.BuildAllUserInfoTable(getFingerPrints);
                }

                // Two-stage read: the userauthorize rows for the door give pins, and each pin is
                // then looked up in the user table and, when requested and _isC3 is false, in the
                // template table.
                StopRealTimeReads();

                DataTable userInfoTable = GenerateUserInformationTable();

                int dwEnrollNumberRet;
                string Name;
                string Passw;
                int privilege;
                bool enabled;
                string cardNumber;

                // Same buffer setting and fallback as GetUserInfo: missing, non-numeric or below 1
                // means 8 MB.
                int buffersizeMem = 8;
                try
                {
                    buffersizeMem = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                }
                catch
                {
                    buffersizeMem = 8;
                }
                if (buffersizeMem < 1)
                {
                    buffersizeMem = 8;
                }

                // Preenche os cabeçalhos com dados do usuario
                int buffersize = buffersizeMem * 1024 * 1024;
                byte[] buffer = new byte[buffersize];
                // buffer2 receives each user lookup. buffer is reused for templates only after the
                // authorization text has been decoded into rowsDataUA.
                byte[] buffer2 = new byte[buffersize];

                string tabela = "userauthorize";
                string campos = "Pin\tAuthorizeTimezoneId\tAuthorizeDoorId";
                // Filter example: door 2 gives AuthorizeDoorId=2.
                string filtro = "AuthorizeDoorId=" + doorsInBio;
                string opcoes = "";

                this.LogMessage("devdatfilter: " + filtro);

                if (GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                {
                    System.Threading.Thread.Sleep(100);

                    dwEnrollNumberRet = -1;
                    Name = string.Empty;
                    Passw = string.Empty;
                    privilege = -1;
                    enabled = false;
                    cardNumber = string.Empty;

                    string dadosUA = Encoding.Default.GetString(buffer);
                    string[] rowsDataUA = dadosUA.Split('\r');

                    foreach (string rowUA in rowsDataUA)
                    {
                        string[] dadosQuebradosUA = rowUA.Split(',');

                        // Rows need three columns; the header row, whose first column contains
                        // Pin, is skipped.
                        if (dadosQuebradosUA.Length >= 3 && !dadosQuebradosUA[0].Contains("Pin"))
                        {
                            //CardNo	Pin	Password	Group	StartTime	EndTime	Save2AccessMenu	SuperAuthorize	Room	CreateUser

                            tabela = "user";
                            campos = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                            // The first column of a data row is expected to start with the newline
                            // left by the '\r' split, so Split('\n')[1] takes the pin after it. A
                            // piece without a newline throws, and the outer catch returns null.
                            filtro = "Pin=" + dadosQuebradosUA[0].Split('\n')[1];
                            opcoes = "";
                            // Segundo parametro e espaço destinado ao retorno dos dados procurados na primeira tabela.
                            if (GetDeviceData(h, ref buffer2[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                            {
                                System.Threading.Thread.Sleep(100);
                                string dados = Encoding.Default.GetString(buffer2);
                                string[] rowsData = dados.Split('\r');

                                foreach (string row in rowsData)
                                {
                                    if (!row.Contains("CardNo") && !row.Contains("\0"))
                                    {
                                        string[] dadosQuebrados = row.Split(',');

                                        if (dadosQuebrados.Length >= 7)
                                        {
                                            // The pin from the user table, not from the
                                            // authorization row, becomes the key of the result
                                            // row.
                                            dwEnrollNumberRet = Convert.ToInt32(dadosQuebrados[1]);
                                            privilege = Convert.ToInt32(dadosQuebrados[6]);
                                            Passw = dadosQuebrados[2];
                                            enabled = true;
                                            cardNumber = dadosQuebrados[0].Trim();

                                            // Verifica se o usuário utiliza duplicidade de cartões caso utilize e o pin atual seja maior que o número de duplicidade não entra no
                                            // fluxo
                                            if (this.NeedSentTwoCards && this.NumberToAddTwoCards > 0)
                                            {
                                                // In two-card mode, pins above NumberToAddTwoCards
                                                // are the second users and are skipped. Example: an
                                                // offset of 100000 skips 100123 but keeps 123 and
                                                // 100000 itself.
                                                if (dwEnrollNumberRet > this.NumberToAddTwoCards)
                                                {
                                                    continue;
                                                }
                                            }

                                            DataTable fingerPrints = GenerateFingerTable();

                                            if (!_isC3)
                                            {
                                                //  TRECHO QUE BUSCA A DIGITAL DO USUARIO - INICIO

                                                buffer = new byte[buffersize];

                                                tabela = "templatev10";
                                                campos = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                                                filtro = "Pin=" + dwEnrollNumberRet;
                                                opcoes = "";

                                                // The template read runs only when getFingerPrints
                                                // is true; otherwise the finger table stays empty.
                                                if (getFingerPrints)
                                                {
                                                    if (GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                                                    {
                                                        System.Threading.Thread.Sleep(100);
                                                        string dados2 = Encoding.Default.GetString(buffer);
                                                        string[] rowsDadosFingers = dados2.Split('\r');

                                                        foreach (string rowFinger in rowsDadosFingers)
                                                        {
                                                            string[] dadosQuebradosFingers = rowFinger.Split(',');

                                                            if (dadosQuebradosFingers.Length > 7 && !dadosQuebradosFingers[0].Contains("Size"))
                                                            {
                                                                fingerPrints.Rows.Add(new object[] { Convert.ToInt32(dadosQuebradosFingers[3]), dadosQuebradosFingers[5], dadosQuebradosFingers[0].Trim(), new byte[] { } });
                                                            }
                                                        }
                                                    }
                                                }
                                                //  TRECHO QUE BUSCA A DIGITAL DO USUARIO - FIM

                                            }

                                            // The duplicate check compares column 0 text with the
                                            // pin. A user reached through several authorization
                                            // rows for the door, such as one per time zone, is
                                            // therefore added once.
                                            bool addRegister = true;

                                            // Trecho verifica se encontrou mais de uma linha na tabela userauthorize e se essa é diferente da que esta sendo tratada proximo passo 
                                            // no fluxo
                                            for (int i = 0; i < userInfoTable.Rows.Count; i++)
                                            {
                                                if (userInfoTable.Rows[i][0].Equals(dwEnrollNumberRet.ToString()))
                                                {
                                                    addRegister = false;
                                                    break;
                                                }
                                            }

                                            if (addRegister)
                                            {
                                                userInfoTable.Rows.Add(new object[] { dwEnrollNumberRet.ToString(), Name, Passw, privilege, enabled, cardNumber, fingerPrints, true, 0, new DataTable(), new DataTable()});
                                            }
                                        }
                                        //  -- fim Busca dados da digital
                                    }
                                }
                            }
                        }
                    }
                }

                // The timer restarts only after every lookup has finished, so polling stays off
                // during the whole multi-read.
                StartRealTimeReads();
                return userInfoTable;
            }
            catch
            {
                // On an exception, polling restarts, eCanNotGetAllUserInfoStr is reported and null
                // is returned.
                StartRealTimeReads();
                _lastError = LastError.eCanNotGetAllUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reads every user row and, unless _isC3 is true or getFingerPrints is false, each user's
        /// templates, returning one table row per user. Both GetAllUserInfo overloads and the
        /// door-0 case of GetAllUserInfoInbioDoors use it. The user read gets one
        /// reconnect-and-retry; template reads get none. An exception restarts the timer, reports
        /// the error and returns null.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                StopRealTimeReads();

                DataTable userInfoTable = GenerateUserInformationTable();

                int dwEnrollNumberRet;
                string Name;
                string Passw;
                int privilege;
                bool enabled;
                string cardNumber;

                // Same buffer setting and fallback as GetUserInfo: missing, non-numeric or below 1
                // means 8 MB.
                int buffersizeMem = 8;
                try
                {
                    buffersizeMem = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                }
                catch
                {
                    buffersizeMem = 8;
                }
                if (buffersizeMem < 1)
                {
                    buffersizeMem = 8;
                }

                // Preenche os cabeçalhos com dados do usuario
                int buffersize = buffersizeMem * 1024 * 1024;
                byte[] buffer = new byte[buffersize];

                string tabela = "user";
                string campos = "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize";
                string filtro = "";
                string opcoes = "";

                int result = GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes);
                System.Threading.Thread.Sleep(100);

                // After a failed read, the session is closed and reopened once, with 2-second
                // waits, and the read is repeated into the same buffer.
                if (result < 0)
                {
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    // ConnectEthernet restarts the timer when it succeeds; stopping it again keeps
                    // polling off during the retry and the template reads.
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);

                    result = GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes);
                    System.Threading.Thread.Sleep(100);
                }

                // If the retry also fails, the empty table is returned after polling restarts.
                if (result >= 0)
                {
                    dwEnrollNumberRet = -1;
                    Name = string.Empty;
                    Passw = string.Empty;
                    privilege = -1;
                    enabled = false;
                    cardNumber = string.Empty;

                    string dados = Encoding.Default.GetString(buffer);
                    string[] rowsData = dados.Split('\r');

                    foreach (string row in rowsData)
                    {
                        // The header row containing CardNo and any piece holding leftover zero
                        // bytes are skipped.
                        if (!row.Contains("CardNo") && !row.Contains("\0"))
                        {
                            string[] dadosQuebrados = row.Split(',');

                            if (dadosQuebrados.Length >= 7)
                            {
                                // Values from each row replace the previous ones; Convert.ToInt32
                                // accepts the newline left before the pin.
                                dwEnrollNumberRet = Convert.ToInt32(dadosQuebrados[1]);
                                privilege = Convert.ToInt32(dadosQuebrados[6]);
                                Passw = dadosQuebrados[2];
                                enabled = true;
                                cardNumber = dadosQuebrados[0].Trim();

                                // Usuários que possuem dois cartões devem estarem na mesma zona, pois, o sistema cria dois usuários para cada funcionário dentro do dispositivo
                                // com o objetivo de caso o funcionário bata o cartão de RFID na primeira mudança de dpto esta pessoa não tenha o cartão sobrescrito. Para 
                                // funcionar corretamente nos relógios zk, caso parametrizado para tal, o segundo usuário deve possuir o mesmo número do primeiro + valor 
                                // parametrizado no Diário
                                if (this.NeedSentTwoCards && this.NumberToAddTwoCards > 0)
                                {
                                    // Second users in two-card mode, with pins above
                                    // NumberToAddTwoCards, are left out so each person appears
                                    // once.
                                    if (dwEnrollNumberRet > this.NumberToAddTwoCards)
                                    {
                                        continue;
                                    }
                                }

                                DataTable fingerPrints = GenerateFingerTable();

                                if (!_isC3)
                                {
                                    //  TRECHO QUE BUSCA A DIGITAL DO USUARIO - INICIO
                                    buffer = new byte[buffersize];

                                    tabela = "templatev10";
                                    campos = "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag";
                                    filtro = "Pin=" + dwEnrollNumberRet;
                                    opcoes = "";

                                    if (getFingerPrints)
                                    {
                                        if (GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes) >= 0)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            string dados2 = Encoding.Default.GetString(buffer);
                                            string[] rowsDadosFingers = dados2.Split('\r');

                                            foreach (string rowFinger in rowsDadosFingers)
                                            {
                                                string[] dadosQuebradosFingers = rowFinger.Split(',');

                                                if (dadosQuebradosFingers.Length > 7 && !dadosQuebradosFingers[0].Contains("Size"))
                                                {
                                                    fingerPrints.Rows.Add(new object[] { Convert.ToInt32(dadosQuebradosFingers[3]), dadosQuebradosFingers[5], dadosQuebradosFingers[0].Trim(), new byte[] { } });
                                                }
                                            }
                                        }
                                    }
                                    //  TRECHO QUE BUSCA A DIGITAL DO USUARIO - FIM
                                }

                                // Name is always empty and enabled always true. The trailing true,
                                // 0 and two empty DataTables fill the remaining columns of the
                                // GenerateUserInformationTable layout.
                                userInfoTable.Rows.Add(new object[] { dwEnrollNumberRet.ToString(), Name, Passw, privilege, enabled, cardNumber, fingerPrints, true, 0, new DataTable(), new DataTable()});
                            }
                        }
                    }
                }

                StartRealTimeReads();
                return userInfoTable;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotGetAllUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }


        // Gets certain device information.
        public override int GetDeviceInfo(int dwInfo)
        {
            ////-1|Indica falha genérica
            ////1|Quantidade de Digitais
            ////2|Quantidade de usuários

            try
            {
                // Returns -1 for every dwInfo without calling the device.
                int result = -1;
                return result;
            }
            catch
            {
                _lastError = LastError.eCanNotGetDeviceInfo;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        // Gets the firmware version of the device
        public override string FirmwareVersion()
        {
            try
            {
                // Returns an empty string without calling the device.
                string result = string.Empty;
                return result;
            }
            catch
            {
                _lastError = LastError.eCanNotGetFirmwareVersion;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        // Gets the product code
        public override string ProductCode()
        {
            try
            {
                // Returns an empty string without calling the device.
                string result = string.Empty;
                return result;
            }
            catch
            {
                _lastError = LastError.eCanNotGetProductCode;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        // Beep the device
        public override bool Beep(int delayMS)
        {
            try
            {
                // Returns false without calling the device; delayMS is not sent.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotBeepDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Plays the sound index
        public override bool PlaySound(int index)
        {
            try
            {
                // Returns false without calling the device for any index.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotPlaySound;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Clears the lcd
        public override bool ClearLCD()
        {
            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotClearLCD;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Write text to the LCD
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                // Returns false without calling the device; row, col and text are not sent.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotWriteToLCD;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Gets the times of use from device.
        public override int GetDeviceStatus(int dwInfo)
        {
            // Returns -1 for every dwInfo without calling the device.
            int result = -1;

            try
            {
                return result;
            }
            catch
            {
                _lastError = LastError.eCanNotGetDeviceStatus;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return result;
            }
        }

        // Gets the general log (punchs) data stored from the device.
        public override DataTable GetGeneralLogData(bool byPeriod, System.DateTime startDate, System.DateTime endDate)
        {
            // Reads the whole transaction table and turns each usable row into a log record.
            // byPeriod and the dates do not filter anything. One reconnect-and-retry follows a
            // failed read. An exception restarts polling, reports eCanNotGetGLogData and returns
            // null.
            try
            {
                StopRealTimeReads();

                DataTable logDataTable = GenerateGeneralLogTable();

                // Same buffer setting and fallback as GetUserInfo: missing, non-numeric or below 1
                // means 8 MB.
                int buffersize = 8;
                try
                {
                    buffersize = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                }
                catch
                {
                    buffersize = 8;
                }
                if (buffersize < 1)
                {
                    buffersize = 8;
                }
                buffersize = buffersize * 1024 * 1024;
                byte[] buffer = new byte[buffersize];

                string tabela = "transaction";
                // Column order of each returned row: 0 Cardno, 1 Pin, 2 Verified, 3 DoorID, 4
                // EventType, 5 InOutState, 6 Time_second.
                string campos = "Cardno\tPin\tVerified\tDoorID\tEventType\tInOutState\tTime_second";
                string filtro = "";
                string opcoes = "";

                int result = GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes);
                System.Threading.Thread.Sleep(100);

                // After a failed read, the session is reopened once, the timer is stopped again
                // after ConnectEthernet, and the read is repeated.
                if (result < 0)
                {
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);

                    result = GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes);
                    System.Threading.Thread.Sleep(100);
                }

                if (result >= 0)
                {
                    string dados = Encoding.Default.GetString(buffer);
                    string[] rowsData = dados.Split('\r');
                    foreach (string row in rowsData)
                    {
                        string[] dadosQuebrados = row.Split(',');
                        // Cardno	Pin	Verified	DoorID	EventType	InOutState	Time_second

                        if (dadosQuebrados.Length > 6 && !dadosQuebrados[0].Contains("Cardno"))
                        {
                            // Rows whose pin column does not parse as an int, and rows with pin 0,
                            // are skipped before any other conversion.
                            int val = 0;

                            if (!int.TryParse(dadosQuebrados[1], out val))
                                continue;

                            if (Convert.ToInt32(dadosQuebrados[1]) == 0)
                                continue;

                            // Column 2 is stored as the verify method, 3 as the door name, 4 as
                            // readerNumber and 5 as the event type.
                            int dwEnrollNumber = Convert.ToInt32(dadosQuebrados[1]);
                            int metodo = Convert.ToInt32(dadosQuebrados[2]);
                            string doorName = dadosQuebrados[3];
                            int readerNumber = Convert.ToInt32(dadosQuebrados[4]);
                            int inbioEventType = Convert.ToInt32(dadosQuebrados[5]);

                            int anoRedefinido = -1;
                            int mesRedefinido = -1;
                            int diaRedefinido = -1;
                            int horaRedefinida = -1;
                            int minutosRedefinida = -1;
                            int segundosRedefinida = -1;
                            
                            // Time_second uses the packing SetDeviceTime writes. Example:
                            // 649,420,245 gives second 45, minute 30, hour 10 and 7516 days. That
                            // is day 7516 % 31 + 1 = 15, then 242 months, giving month 242 % 12 +
                            // 1 = 3 and year 20 + 2000.
                            int timeSecond = Convert.ToInt32(dadosQuebrados[6]);
                            
                            // TRECHO QUE MONTA A DATA - INICIO
                            segundosRedefinida = timeSecond % 60;
                            timeSecond = timeSecond / 60;

                            minutosRedefinida = timeSecond % 60;
                            timeSecond = timeSecond / 60;

                            horaRedefinida = timeSecond % 24;
                            timeSecond = timeSecond / 24;

                            diaRedefinido = (timeSecond % 31) + 1;
                            timeSecond = timeSecond / 31;

                            mesRedefinido = (timeSecond % 12) + 1;
                            timeSecond = timeSecond / 12;

                            anoRedefinido = timeSecond + 2000;

                            int workcode = -1;

                            // A day the real calendar lacks, such as the 31st of a 30-day month,
                            // makes the constructor throw; the record then keeps DateTime.MinValue
                            // instead of being dropped.
                            DateTime dataUltimaBatidaBiometrico = DateTime.MinValue;

                            try
                            {
                                dataUltimaBatidaBiometrico = new DateTime(anoRedefinido, mesRedefinido, diaRedefinido, horaRedefinida, minutosRedefinida, segundosRedefinida);
                            }
                            catch (Exception)
                            {

                            }
                            // TRECHO QUE MONTA A DATA - FIM

                            if (dwEnrollNumber != 0)
                            {
                                // Caso o dispositivo utilize duplicidade de cartões o sistema mantem na base do Diário o valor do funcionário maior que o parametrizado 
                                // no sistema
                                if (this.NeedSentTwoCards && this.NumberToAddTwoCards > 0)
                                {
                                    // In two-card mode, a pin above the offset belongs to a second
                                    // user and is reported as the first user's pin. Example: an
                                    // offset of 100000 turns 100123 into 123; 100000 itself is
                                    // unchanged.
                                    if (dwEnrollNumber > this.NumberToAddTwoCards)
                                    {
                                        dwEnrollNumber = dwEnrollNumber - this.NumberToAddTwoCards;
                                    }
                                }

                                // workcode is always -1, and the column after the door name is
                                // always -1.
                                logDataTable.Rows.Add(new object[] { dwEnrollNumber.ToString(), metodo, inbioEventType, workcode, dataUltimaBatidaBiometrico, doorName, -1, readerNumber});
                            }
                        }
                    }
                }
                // Polling restarts after the whole table has been parsed.
                StartRealTimeReads();
                return logDataTable;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotGetGLogData;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }


        // Gets the enroll data string stored in the device.
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            // Returns one row per template matching the pin and finger. Only the template text is
            // filled in.
            DataTable enrollDataTable = GenerateFingerStrTable();

            // When _isC3 is true, the empty table is returned without touching the device or the
            // timer.
            if (_isC3)
            {
                return enrollDataTable;
            }

            try
            {
                StopRealTimeReads();

                int buffersizeMem = 8;
                try
                {
                    buffersizeMem = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                }
                catch
                {
                    buffersizeMem = 8;
                }
                if (buffersizeMem < 1)
                {
                    buffersizeMem = 8;
                }

                // Preenche os cabeçalhos com dados do usuario
                int buffersize = buffersizeMem * 1024 * 1024;
                byte[] buffer = new byte[buffersize];

                string tabela = "templatev10";
                string campos = "";
                // Filter example: pin 123 and backup number 2 give Pin=123\tFingerID=2.
                string filtro = "Pin=" + dwEnrollNumber + "\tFingerID=" + dwBackupNumber;
                string opcoes = "";

                // The return code is not checked; the buffer is parsed whatever the call reported.
                GetDeviceData(h, ref buffer[0], buffersize, tabela, campos, filtro, opcoes);
                System.Threading.Thread.Sleep(100);

                string dados = Encoding.Default.GetString(buffer);
                string[] rowsData = dados.Split('\r');
                foreach (string row in rowsData)
                {
                    string[] dadosQuebrados = row.Split(',');

                    // Pieces with fewer than eight columns, and the header row starting with Size,
                    // are skipped.
                    if (dadosQuebrados.Length <= 7 || dadosQuebrados[0].Contains("Size"))
                    {
                        continue;
                    }

                    // Card and badge columns are empty strings; column 5 supplies the template.
                    string cardNumber = "";
                    string template = dadosQuebrados[5];
                    string badgeNumber = "";

                    enrollDataTable.Rows.Add(new object[] { cardNumber, template, badgeNumber });
                }

                StartRealTimeReads();
                return enrollDataTable;
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotGetEnrollDataStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        // Saves the enroll data in the device using the ExtendedSDK.
        public override void SetCardNumber(int index, uint cardNumber)
        {
            // The try is empty, so the call does nothing with the device and raises no error.
            try
            {

            }
            catch
            {
                _lastError = LastError.eAlreadyExist;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
            }
        }

        // Refresh data of device saving changes in device.
        public override bool RefreshData()
        {
            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                return false;
            }
        }

        // Release the movements buffered by device.
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                // Returns false without calling the device; no buffered movements are read here.
                return false;
            }
            catch (Exception)
            {
                _lastError = LastError.eCanNotRead;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Starts real time reads of punchs and events of device.
        public override bool StartRealTimeReads()
        {
            // Enables the timer only when the InbioTimer app setting reads true. A missing setting
            // converts to false and leaves the timer as it is. A value that is not a boolean
            // throws and is logged. Always returns true.
            try
            {
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["InbioTimer"]) == true)
                {
                    this.realTime.Enabled = true;
                }
            }
            catch (Exception e)
            {
                LogMessage("", e);
            }
            return true;
        }

        // Stops real time reads of punchs and events of device.
        public override bool StopRealTimeReads()
        {
            // Mirror of StartRealTimeReads. With InbioTimer false or missing, the timer never
            // starts, so leaving it alone here stops nothing that is running.
            try
            {
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["InbioTimer"]) == true)
                {
                    this.realTime.Enabled = false;
                }
            }
            catch (Exception e)
            {
                LogMessage("", e);
            }
            return true;
        }

        // Removes door name from hash table.
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the time zones of an user.
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            // Returns true without calling the device; timeZoneIds is not sent.
            return true;
        }

        // Enables or disables an user from device.
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                // Returns false without calling the device; the user's state is not changed.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotSetUserTZ;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the group of an user.
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                StopRealTimeReads();

                // Writes Pin and Group into the user table; for example, enrollNumber 123 and
                // idGroup "4" give Pin=123\tGroup=4. userGroup does not enter the record, and a
                // failed write gets no reconnect.
                string campos = "Pin=" + enrollNumber + "\tGroup=" + idGroup;

                if (SetDeviceData(h, "user", campos, "") >= 0)
                {
                    System.Threading.Thread.Sleep(100);
                    StartRealTimeReads();
                    return true;
                }

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();
                return false;
            }
            catch
            {
                // On an exception, eCanNotSetUserTZ is reported and polling restarts before false
                // is returned.
                _lastError = LastError.eCanNotSetUserTZ;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                StartRealTimeReads();
                return false;
            }
        }

        // Sets the time zones of an user.
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                // Returns false without calling the device.
                return false;
            }
            catch
            {
                _lastError = LastError.eCanNotSetUserTZ;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets a specif time zone.
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {

            // The timer is stopped before the try, so both exits below restart it.
            StopRealTimeReads();

            string args = "";
            DayScheduleBlock converter = new DayScheduleBlock();
            // DayScheduleBlock builds the schedule part of the record from weekTimeZone; it
            // follows the TimezoneId field and its tab.
            args = converter.GetTZStringZKInBio(weekTimeZone);

            StringBuilder sb = new StringBuilder();
            sb.Append("TimezoneId=" + timeZoneNumber + "\t");
            sb.Append(args);

            try
            {
                int count = 0;

                // Retry loop: a failed write closes and reopens the session, stops the timer
                // ConnectEthernet restarted, waits, and writes again, for at most two rounds.
                while (SetDeviceData(h, "timezone", sb.ToString(), "") < 0 && count < 2)
                {
                    System.Threading.Thread.Sleep(100);
                    count++;
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);
                }

                StartRealTimeReads();

                // count is the number of reconnect rounds: 0 or 1 returns true and 2 returns
                // false.
                if (count == 0 || count == 1)
                    return true;
                else
                    return false;    
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotSetUserTZ;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the InBio configurations zone.
        public override bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime,
                                                   int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock,
                                                   bool door2Lock, bool door3Lock, bool door4Lock)
        {
            try
            {
                // Each door's sensor text is mapped to a code 0, 1 or 2 before the parameter
                // string is built.
                int door1NoOrNOrNCSwitch;
                int door2NoOrNOrNCSwitch;
                int door3NoOrNOrNCSwitch;
                int door4NoOrNOrNCSwitch;
                string strInbioParams;

                // Valores 0-Nenhum, 1-Abertura normal, 2-Fecho normal
                if (door1Sensor.Equals("Nenhum")) door1NoOrNOrNCSwitch = 0;
                else if (door1Sensor.Equals("Abertura normal")) door1NoOrNOrNCSwitch = 1;
                else if (door1Sensor.Equals("Fecho normal")) door1NoOrNOrNCSwitch = 2;
                else door1NoOrNOrNCSwitch = 0;

                // Equals is exact and case-sensitive, so any other spelling maps to 0. A null
                // sensor string throws, and the catch reports eCanNotSetDeviceTime and returns
                // false.
                if (door2Sensor.Equals("Nenhum")) door2NoOrNOrNCSwitch = 0;
                else if (door2Sensor.Equals("Abertura normal")) door2NoOrNOrNCSwitch = 1;
                else if (door2Sensor.Equals("Fecho normal")) door2NoOrNOrNCSwitch = 2;
                else door2NoOrNOrNCSwitch = 0;

                if (door3Sensor.Equals("Nenhum")) door3NoOrNOrNCSwitch = 0;
                else if (door3Sensor.Equals("Abertura normal")) door3NoOrNOrNCSwitch = 1;
                else if (door3Sensor.Equals("Fecho normal")) door3NoOrNOrNCSwitch = 2;
                else door3NoOrNOrNCSwitch = 0;

                if (door4Sensor.Equals("Nenhum")) door4NoOrNOrNCSwitch = 0;
                else if (door4Sensor.Equals("Abertura normal")) door4NoOrNOrNCSwitch = 1;
                else if (door4Sensor.Equals("Fecho normal")) door4NoOrNOrNCSwitch = 2;
                else door4NoOrNOrNCSwitch = 0;


                // Builds one comma-separated string of twelve Name=value pairs: four Drivertime
                // values from the lock durations, four Intertime values from the punch times and
                // four SensorType codes. Example start: a door1LockDuration of 5 gives
                // Door1Drivertime=5,Door2Drivertime=... Only these twelve values are sent.
                strInbioParams = "Door1Drivertime=" + door1LockDuration + ",Door2Drivertime=" + door2LockDuration + ",Door3Drivertime=" + door3LockDuration + ",Door4Drivertime=" + door4LockDuration;
                strInbioParams = strInbioParams + ",Door1Intertime=" + door1PunchTime + ",Door2Intertime=" + door2PunchTime + ",Door3Intertime=" + door3PunchTime + ",Door4Intertime=" + door4PunchTime;
                strInbioParams = strInbioParams + ",Door1SensorType=" + door1NoOrNOrNCSwitch + ",Door2SensorType=" + door2NoOrNOrNCSwitch + ",Door3SensorType=" + door3NoOrNOrNCSwitch + ",Door4SensorType=" + door4NoOrNOrNCSwitch;

                // setInbioParameters stops and restarts the timer itself and returns whether the
                // device accepted the parameters.
                return this.setInbioParameters(strInbioParams);
            }
            catch
            {
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the timezones configuration.
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3,
                                         int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            // The timer is stopped before the record is built, so both exits of the try below
            // restart it.
            StopRealTimeReads();

            // The record is TimezoneId followed by 30 tab-terminated fields: three values for each
            // weekday from Sunday to Saturday and three for each of Hol1 to Hol3.
            StringBuilder sb = new StringBuilder();
            sb.Append("TimezoneId=" + idTimeZone + "\t");
            sb.Append("SunTime1=" + Sun1 + "\t");
            sb.Append("SunTime2=" + Sun2 + "\t");
            sb.Append("SunTime3=" + Sun3 + "\t");
            sb.Append("MonTime1=" + Mon1 + "\t");
            sb.Append("MonTime2=" + Mon2 + "\t");
            sb.Append("MonTime3=" + Mon3 + "\t");
            sb.Append("TueTime1=" + Tue1 + "\t");
            sb.Append("TueTime2=" + Tue2 + "\t");
            sb.Append("TueTime3=" + Tue3 + "\t");
            sb.Append("WedTime1=" + Wed1 + "\t");
            sb.Append("WedTime2=" + Wed2 + "\t");
            sb.Append("WedTime3=" + Wed3 + "\t");
            sb.Append("ThuTime1=" + Thu1 + "\t");
            sb.Append("ThuTime2=" + Thu2 + "\t");
            sb.Append("ThuTime3=" + Thu3 + "\t");
            sb.Append("FriTime1=" + Fri1 + "\t");
            sb.Append("FriTime2=" + Fri2 + "\t");
            sb.Append("FriTime3=" + Fri3 + "\t");
            sb.Append("SatTime1=" + Sat1 + "\t");
            sb.Append("SatTime2=" + Sat2 + "\t");
            sb.Append("SatTime3=" + Sat3 + "\t");
            sb.Append("Hol1Time1=" + Hol1Time1 + "\t");
            sb.Append("Hol1Time2=" + Hol1Time2 + "\t");
            sb.Append("Hol1Time3=" + Hol1Time3 + "\t");
            sb.Append("Hol2Time1=" + Hol2Time1 + "\t");
            sb.Append("Hol2Time2=" + Hol2Time2 + "\t");
            sb.Append("Hol2Time3=" + Hol2Time3 + "\t");
            sb.Append("Hol3Time1=" + Hol3Time1 + "\t");
            sb.Append("Hol3Time2=" + Hol3Time2 + "\t");
            sb.Append("Hol3Time3=" + Hol3Time3 + "\t");

            try
            {
                int count = 0;

                // Same retry loop as SetTZInfo: at most two reconnect rounds, each ending with the
                // timer stopped again.
                while (SetDeviceData(h, "timezone", sb.ToString(), "") < 0 && count < 2)
                {
                    System.Threading.Thread.Sleep(100);
                    count++;
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);
                }

                System.Threading.Thread.Sleep(100);

                StartRealTimeReads();

                // count is the number of reconnect rounds: 0 or 1 returns true and 2 returns
                // false.
                if (count == 0 || count == 1)
                    return true;
                else
                    return false;    
            }
            catch
            {
                // An exception reports eCanNotSetUserInfoStr and restarts polling before false is
                // returned.
                _lastError = LastError.eCanNotSetUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                StartRealTimeReads();
                return false;
            }
        }

        // Sets the user authorization.
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            StopRealTimeReads();

            // Record example: employee "123", time zone "1" and door 2 give
            // Pin=123\tAuthorizeTimezoneId=1\tAuthorizeDoorId=2, followed by \r\n.
            StringBuilder sb = new StringBuilder();
            sb.Append("Pin=");
            sb.Append(idEmployee);

            sb.Append("\tAuthorizeTimezoneId=");
            sb.Append(idTimeZone);

            sb.Append("\tAuthorizeDoorId=");
            sb.Append(AuthorizeDoorId);
            sb.Append("\r\n");

            try
            {
                int count = 0;

                // Same retry loop as SetTZInfo: at most two reconnect rounds, each ending with the
                // timer stopped again.
                while (SetDeviceData(h, "userauthorize", sb.ToString(), "") < 0 && count < 2)
                {
                    System.Threading.Thread.Sleep(100);
                    count++;
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);
                }

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();

                // Returns true when at most one reconnect round was needed.
                if (count == 0 || count == 1)
                    return true;
                else
                    return false;    
            }
            catch
            {
                _lastError = LastError.eCanNotSetUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                StartRealTimeReads();
                return false;
            }
        }
        #endregion Device routines

        #region Secondary methods
        /// <summary>
        /// Writes one fingerprint template row when _isC3 is false; when it is true, true is
        /// returned at once with no device call. Only Pin, FingerID taken from dwBackupNumber,
        /// Valid=1 and the template text from dwEnrollData enter the row. A failed write gets up to
        /// two reconnect rounds, and the result is true when at most one was needed.
        /// </summary>
        private bool PerformSetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            if (_isC3)
            {
                return true;
            }

            string campos = "";
            int count;

            try
            {
                StopRealTimeReads();

                // Example: pin 123, backup number 6 and template text T give
                // Pin=123\tFingerID=6\tValid=1\tTemplate=T.
                campos = "Pin=" + dwEnrollNumber + "\t" +
                             "FingerID=" + dwBackupNumber + "\t" +
                             "Valid=1\t" +
                             "Template=" + dwEnrollData;

                count = 0;

                // Each failed write closes and reopens the session, then stops the timer
                // ConnectEthernet restarted before the next attempt.
                while (SetDeviceData(h, "templatev10", campos, "") < 0 && count < 2)
                {
                    System.Threading.Thread.Sleep(100);
                    count++;
                    this.Disconnect();
                    System.Threading.Thread.Sleep(2000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(2000);
                }

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();

                if (count == 0 || count == 1)
                    return true;
                else
                    return false;    
            }
            catch
            {
                _lastError = LastError.eCanNotSetEnrollData;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                StartRealTimeReads();
                return false;
            }
        }

        /// <summary>
        /// Writes the user row: card number, pin, password, group and validity window as
        /// tab-separated fields. name, privilege, enabled and hasAccess do not enter the record. A
        /// failed write gets up to two reconnect rounds with 1-second waits, and returns false at
        /// once when a reconnect leaves the object disconnected.
        /// </summary>
        private bool PerformSetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                StopRealTimeReads();

                // Example: card "555", pin 123, password "9", group "1" and empty times give
                // CardNo=555\tPin=123\tPassword=9\tGroup=1\tStartTime=\tEndTime=.
                string campos = "CardNo=" + RFIDCardnumber + "\tPin=" + dwEnrollNumber + "\tPassword=" + password + "\tGroup=" + group + "\tStartTime=" + startTime + "\tEndTime=" + endTime;
                // Copy of the record with the password replaced by ***, so the log lines below do
                // not contain it.
                string camposLog = "CardNo=" + RFIDCardnumber + "\tPin=" + dwEnrollNumber + "\tPassword=***" + "\tGroup=" + group + "\tStartTime=" + startTime + "\tEndTime=" + endTime;

                LogMessage("data to send: " + camposLog);

                int count = 0;
                int result = SetDeviceData(h, "user", campos, "");
                System.Threading.Thread.Sleep(100);
                
                LogMessage("result: " + result);
                
                while (result < 0 && count < 2)
                {
                    LogMessage("ERROR SEND USER, try: " + count + ", data: " + camposLog);
                    count++;

                    System.Threading.Thread.Sleep(1000);
                    this.Disconnect();
                    System.Threading.Thread.Sleep(1000);
                    this.ConnectEthernet();
                    StopRealTimeReads();
                    System.Threading.Thread.Sleep(1000);

                    // ConnectEthernet sets _connected, so this tells whether the reconnect just
                    // made produced a session.
                    if (this._connected)
                    {
                        LogMessage("RESEND");
                        result = SetDeviceData(h, "user", campos, "");
                        System.Threading.Thread.Sleep(100);

                        LogMessage("result: " + result);
                    }
                    else
                    {
                        LogMessage("NOT CONNECTED");
                        return false;
                    }
                }

                StartRealTimeReads();

                // count is the number of reconnect rounds: 0 or 1 returns true and 2 returns
                // false.
                if (count == 0 || count == 1)
                    return true;
                else
                    return false;    
            }
            catch
            {
                // On an exception, eCanNotSetUserInfoStr is reported and false is returned.
                _lastError = LastError.eCanNotSetUserInfoStr;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        #endregion Secondary methods

        // For ZK READER

        // Connect Via Ethernet
        private bool ConnectEthernetWithoutRelease()
        {
            // Returns false without opening a session.
            bool result = false;

            try
            {
                return result;
            }
            catch (Exception)
            {
                _lastError = LastError.eCanNotConnectDevice;
                _lastErrorString = GetStringFromLastError();
                return false;
            }
        }

        // Switches the relay from device.
        public override bool SwitchRelay(string idDevices, int doorNumber, bool activate)
        {
            try
            {
                // Returns true without calling the device; no relay is switched.
                return true;
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Inits the SDK of the device.
        public override bool InitSDK()
        {
            try
            {
                // The thrown exception routes every call to the catch, which reports
                // eCanNotSearchBitRateSerie and returns false.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Sets the access period of time.
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                // Every call goes through the catch, which raises ErrorConnectingDevice and then
                // returns true.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSetAccessPeriodOfTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        // Sets an complete user with fingerprints/palm or RFID data in the device. 
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                // Returns true without calling the device; none of the user data is sent.
                return true;
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        // Sets an complete user with fingerprints/palm or RFID data in the device. 
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                // Returns true without calling the device; none of the user data or the schedule
                // group is sent.
                return true;
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        // Gets new movements from device.
        public override DataTable GetNewRecords()
        {
            try
            {
                // Every call first raises an error event through the catch and then returns the
                // complete transaction table from GetGeneralLogData, which ignores the dates
                // passed.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));

                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Raises ErrorConnectingDevice with eCanNotSearchBitRateSerie and returns true without
        /// sending a restart.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Single door command with operation 1 on the current handle. Unlike UnlockDoor(int, int),
        /// it has no timer toggling, no delay cap and no reconnect. idDevice and manualClosing do
        /// not enter the call.
        /// </summary>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                if (ControlDevice(h, 1, doorNumber, 1, delay, 0, "") >= 0)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, System.DateTime.Now, _lastErrorString));
                return true;
            }
        }

        // Read card of the device.
        public override bool ReadCard()
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotSearchBitRateSerie and
                // returning false.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                
                return false;
            }
        }

        // Read fingerprint of device.
        public override string ReadFingerPrint()
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotConnectDevice and returning
                // an empty string.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotConnectDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        // Read enroll data using ZK READER device.
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotConnectDevice and returning
                // a new empty DataTable.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotConnectDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        // Sets fingerprint and other enroll data using version 10 of the fingerprints.
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotConnectDevice and returning
                // false; nothing is written to the device.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotConnectDevice;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sends device parameters through SetDeviceParam with the timer stopped; SetDeviceTime and
        /// SetInBioConfigurations both use it. A single attempt is made, and a return of 0 or more
        /// is success.
        /// </summary>
        public override bool setInbioParameters(string value)
        {
            try
            {
                StopRealTimeReads();

                // NUL characters are removed from the text before it is logged and sent.
                value = value.Replace("\0", "");
                LogMessage("value:" + value);

                int result = SetDeviceParam(h, value);

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();
                // Any caller's failure is reported as eCanNotSetDeviceTime, after polling
                // restarts.
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Writes the caller's record text into the inoutfun table, with NUL characters removed
        /// first. A single attempt is made with the timer stopped.
        /// </summary>
        public override bool setInbioEvents(string value)
        {
            try
            {
                StopRealTimeReads();

                value = value.Replace("\0", "");

                int result = SetDeviceData(h, "inoutfun", value, "");

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }


        /// <summary>
        /// Deletes rows of the inoutfun table matching the caller's text, with NUL characters
        /// removed first. A single attempt is made with the timer stopped.
        /// </summary>
        public override bool deleteInbioEvents(string value)
        {
            try
            {
                StopRealTimeReads();

                value = value.Replace("\0", "");

                int result = DeleteDeviceData(h, "inoutfun", value, "");

                System.Threading.Thread.Sleep(100);
                StartRealTimeReads();

                if (result >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        // Read the tag.
        public override string ReadTag()
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotSearchBitRateSerie and
                // returning an empty string.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));

                return "";
            }
        }

        // Write the tag.
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotSearchBitRateSerie and
                // returning false.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            // Every call goes through the catch, reporting eCanNotSearchBitRateSerie and returning
            // null.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override string ReadCardWithReturn()
        {
            // Every call goes through the catch and returns an empty string.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadSystemInfo()
        {
            // Every call goes through the catch and returns an empty string.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            // Every call goes through the catch and returns an empty string.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            // Every call goes through the catch, raising ErrorConnectingDevice and then returning
            // true; no settings are sent.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Writes one rule into the multimcard table with the timer stopped, in a single attempt.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            string campos;
            int ret;

            try
            {
                StopRealTimeReads();

                // Empty group arguments become "0", so every GroupN field carries a value.
                // Example: index "1", door "2", group1 "5" and four empty groups give
                // Index=1\tDoorId=2\tGroup1=5\tGroup2=0\tGroup3=0\tGroup4=0\tGroup5=0\t.
                if (group1 == "")
                {
                    group1 = "0";
                }

                if (group2 == "")
                {
                    group2 = "0";
                }

                if (group3 == "")
                {
                    group3 = "0";
                }

                if (group4 == "")
                {
                    group4 = "0";
                }

                if (group5 == "")
                {
                    group5 = "0";
                }

                campos = string.Format("Index={0}\tDoorId={1}\tGroup1={2}\tGroup2={3}\tGroup3={4}\tGroup4={5}\tGroup5={6}\t", index, doorId, group1, group2, group3, group4, group5);

                // Without a session, false is returned before any native call.
                if (h == IntPtr.Zero)
                {
                    return false;
                }

                ret = SetDeviceData(h, "multimcard", campos, "");

                System.Threading.Thread.Sleep(100);

                StartRealTimeReads();

                if (ret >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                
                return false;
            }
        }

        /// <summary>
        /// Deletes multimcard rows by index, or by first group when a group is given, in a single
        /// attempt with the timer stopped.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            string filtro;
            int ret;
            try
            {
                StopRealTimeReads();

                filtro = string.Format("Index={0}", index);

                // A non-empty group replaces the index filter instead of adding to it. Example:
                // index "3" with group "" deletes by Index=3; with group "7", it deletes by
                // Group1=7.
                if (group != "")
                {
                    filtro = string.Format("Group1={0}", group);
                }

                // Without a session, false is returned before any native call.
                if (h == IntPtr.Zero)
                {
                    return false;
                }

                ret = DeleteDeviceData(h, "multimcard", filtro, "");
                System.Threading.Thread.Sleep(100);

                StartRealTimeReads();

                if (ret >= 0)
                {
                    return true;
                }
            }
            catch
            {
                StartRealTimeReads();
                _lastError = LastError.eCanNotSetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
            }

            // Reached after a negative return or an exception; both give false.
            return false;
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                // Every call goes through the catch, reporting eCanNotSearchBitRateSerie and
                // returning false; no palm data is sent.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Generic table access: type 0 reads into strResult, type 1 writes, and type 2 deletes;
        /// any other type returns false. For reads, data is the field list; for writes and deletes,
        /// it is the record or filter text.
        /// </summary>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            bool result = false;

            // The timer is stopped before the try, and the single StartRealTimeReads after the
            // catch restarts it on every path.
            StopRealTimeReads();

            // The out parameter is assigned before the try so it holds a value even when an
            // exception is caught.
            strResult = "";
            try
            {
                if (type == 0)
                {
                    // Same buffer setting and fallback as GetUserInfo: missing, non-numeric or
                    // below 1 means 8 MB.
                    int buffersizeMem = 8;
                    try
                    {
                        buffersizeMem = System.Convert.ToInt32(ConfigurationManager.AppSettings["GetDeviceDataBufferInbio"]);
                    }
                    catch
                    {
                        buffersizeMem = 8;
                    }
                    if (buffersizeMem < 1)
                    {
                        buffersizeMem = 8;
                    }

                    // Preenche os cabeçalhos com dados do usuario
                    int buffersize = buffersizeMem * 1024 * 1024;
                    byte[] buffer = new byte[buffersize];

                    result = GetDeviceData(h, ref buffer[0], buffersize, tableName, data, filter, options) >= 0;
                    // strResult gets the whole decoded buffer, trailing zero bytes included,
                    // whether or not the read succeeded. Callers split and filter it as the
                    // methods above do.
                    strResult = Encoding.Default.GetString(buffer);
                }
                else if (type == 1)
                {
                    int count = 0;

                    // Writes get at most two reconnect rounds, each ending with the timer stopped
                    // again after ConnectEthernet.
                    while (SetDeviceData(h, tableName, data, options) < 0 && count < 2)
                    {
                        System.Threading.Thread.Sleep(100);
                        count++;
                        this.Disconnect();
                        System.Threading.Thread.Sleep(2000);
                        this.ConnectEthernet();
                        StopRealTimeReads();
                        System.Threading.Thread.Sleep(2000);
                    }

                    // Success when fewer than two reconnect rounds were needed.
                    if (count < 2)
                    {
                        result = true;
                    }
                }
                else if (type == 2)
                {
                    int count = 0;

                    // Deletes get at most one reconnect round; result is true only when the first
                    // delete succeeded.
                    while (DeleteDeviceData(h, tableName, data, options) < 0 && count < 1)
                    {
                        count++;
                        System.Threading.Thread.Sleep(100);
                        this.Disconnect();
                        System.Threading.Thread.Sleep(2000);
                        this.ConnectEthernet();
                        StopRealTimeReads();
                        System.Threading.Thread.Sleep(2000);
                    }

                    if (count < 1)
                    {
                        result = true;
                    }
                }
            }
            catch
            {
                // On an exception, eCanNotSearchBitRateSerie is reported and result stays false.
                _lastError = LastError.eCanNotSearchBitRateSerie;
                _lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, this._name, this._ip, DateTime.Now, _lastErrorString));
            }

            // Polling restarts on every path, including after an exception, before the result is
            // returned.
            StartRealTimeReads();

            return result;
        }
    }
}
