/*
 * Runs each job through the DeviceConnection interface of a driver connected by DriverTest, then
 * checks the controller's table files. Write seeds a table before Connect, the job runs, and Read
 * shows what the driver wrote, updated or deleted. Table lines are records of tab-separated
 * Name=Value pairs, except rtlog and control, whose fields are comma-separated. Users come back as
 * DataTables keyed by the EnrollNumber column, and each user's fingerprints sit in a nested
 * DataTable under FingerPrints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceConnections;
using Xunit;

namespace ZKInBioConnector.Tests
{
    // One test a job of shared/JOBS.md, through the driver on the stand-in controller.
    public class JobTests : DriverTest
    {
        /// <summary>
        /// Flattens a result table to its EnrollNumber strings in row order, so the assertions pin
        /// down both which users came back and their order.
        /// </summary>
        private static string[] Pins(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => (string)row["EnrollNumber"]).ToArray();
        }

        /// <summary>
        /// Gets the nested fingerprint table of one user row; the cast throws if that column holds
        /// anything other than a DataTable.
        /// </summary>
        private static DataTable Fingers(DataTable users, int row)
        {
            return (DataTable)users.Rows[row]["FingerPrints"];
        }

        [Fact]
        public void Job01_ConnectCheckAndDisconnect()
        {
            DeviceConnection device = Connect();

            Assert.True(device.CheckConnection());
            Assert.True(device.Disconnect());
            // A second Disconnect returns false, so Disconnect reports whether there was a
            // connection to close. After it, both the interface's CheckConnection and the driver's
            // own CheckConnect answer false.
            Assert.False(device.Disconnect());
            Assert.False(device.CheckConnection());
            Assert.False(Driver.CheckConnect());
        }

        // The only test that waits: for the driver's own 10-second timer. A punch with PIN 0 raises nothing.
        [Fact]
        public void Job02_RealTimePunchesRaiseUserVerifyAndTheTriggerReader()
        {
            // Each rtlog line has the time first and the PIN second. On the second line the fields
            // after the card are read back below as door 2, reader 3, event type 1 and verify mode
            // 4. The last line has PIN 0, so four lines are expected to give three UserVerify
            // events.
            Write("rtlog", "2026-12-11 08:00:05,5,5001,1,0,0,1", "2026-12-11 08:01:10,7,7001,2,3,1,4", "2026-12-11 08:01:30,8,8001,1,1,0,1",
                  "2026-12-11 08:02:00,0,0,1,3,0,200");
            List<DeviceConnVerifyEventArgs> punches = new List<DeviceConnVerifyEventArgs>();
            int triggers = 0;
            // With the trigger set to 3, these four lines are expected to raise
            // InbioEventTriggerReceived exactly once.
            DeviceConnection device = Connect(trigger: 3);
            // The handlers are called by the driver's timer, not by the test thread, so the list
            // is locked and the counter is raised with Interlocked.
            device.UserVerify += (sender, e) => { lock (punches) punches.Add(e); };
            device.InbioEventTriggerReceived += (sender, e) => Interlocked.Increment(ref triggers);

            // Polls at most 100 times at 250 ms, about 25 seconds. It stops once three punches
            // have arrived and the driver has emptied rtlog. The half-second sleep after the loop
            // lets any extra event land before the counts are checked.
            for (int i = 0; i < 100 && (punches.Count < 3 || Read("rtlog").Length > 0); i++)
            {
                Thread.Sleep(250);
            }
            Thread.Sleep(500);

            Assert.Equal(new[] { 5, 7, 8 }, punches.Select(p => p.EnrollNumber));
            Assert.Equal(new DateTime(2026, 12, 11, 8, 1, 10), punches[1].DateTime);
            Assert.Equal("2", punches[1].DoorName);
            Assert.Equal(3, punches[1].ReaderNumber);
            Assert.Equal(1, punches[1].EventType);
            Assert.Equal(4, punches[1].VerifyMode);
            Assert.Equal(1, triggers);
            Assert.Empty(Read("rtlog"));
        }

        // Delays above 254 seconds are cut to 254.
        [Fact]
        public void Job03_UnlockDoorOpensTheDoorForTheDelay()
        {
            DeviceConnection device = Connect();

            // Each control line reads 1, door, 1, delay, 0. UnlockDoor(5, 2) opens door 2 for 5
            // seconds, the string overload opens door 1 for 3 seconds, and 300 seconds on door 4
            // is written as 254.
            Assert.True(device.UnlockDoor(5, 2));
            Assert.True(device.UnlockDoor("1", 3, 1, false));
            Assert.True(device.UnlockDoor(300, 4));

            Assert.Equal(new[] { "1,2,1,5,0", "1,1,1,3,0", "1,4,1,254,0" }, Read("control"));
        }

        [Fact]
        public void Job04_RestartSendsTheRestartOperation()
        {
            // Restart writes a single control line whose first field is 3 and whose other four
            // fields are zero.
            Assert.True(Connect().Restart());

            Assert.Equal(new[] { "3,0,0,0,0" }, Read("control"));
        }

        [Fact]
        public void Job05_WriteUsersAndChangeAGroup()
        {
            DeviceConnection device = Connect();

            // The first overload writes the dates as given in yyyyMMdd form and leaves Group
            // empty. The second overload writes StartTime and EndTime as 0.
            Assert.True(device.SetUserInfo(5, "Ana", "1234", 0, true, "5001", "20260101", "20271231"));
            Assert.True(device.SetUserInfo(7, "Rui", "", 0, true, "7001", true, "2", "0", "0"));
            // SetUserGroup rewrites PIN 7's record in place rather than adding a line. The file
            // keeps two lines, and Group becomes 3 instead of the 2 given above.
            Assert.True(device.SetUserGroup(7, "3", 3));

            Assert.Equal(new[] { "CardNo=5001\tPin=5\tPassword=1234\tGroup=\tStartTime=20260101\tEndTime=20271231",
                                 "CardNo=7001\tPin=7\tPassword=\tGroup=3\tStartTime=0\tEndTime=0" }, Read("user"));
        }

        [Fact]
        public void Job06_ReadUsersWithTheirFingerprints()
        {
            // SuperAuthorize=1 comes back as Privilege 1. PIN 7 has no templates and is authorized
            // only on door 2.
            Write("user", "CardNo=5001\tPin=5\tPassword=1234\tGroup=1\tSuperAuthorize=1", "CardNo=7001\tPin=7\tPassword=77");
            Write("templatev10", "Size=4\tUID=1\tPin=5\tFingerID=0\tValid=1\tTemplate=QUJD", "Size=8\tUID=2\tPin=5\tFingerID=6\tValid=1\tTemplate=R0hJSktM");
            Write("userauthorize", "Pin=5\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1", "Pin=7\tAuthorizeTimezoneId=1\tAuthorizeDoorId=2");
            DeviceConnection device = Connect();

            DataTable all = device.GetAllUserInfo();
            // With all three flags false, the user rows still come back, but each fingerprint
            // table is empty.
            DataTable withoutFingers = device.GetAllUserInfo(false, false, false);
            DataTable onDoor2 = device.GetAllUserInfoInbioDoors(true, 2);
            DataTable one = device.GetUserInfo(5);

            Assert.Equal(new[] { "5", "7" }, Pins(all));
            Assert.Equal("5001", all.Rows[0]["CardNumber"]);
            Assert.Equal("1234", all.Rows[0]["Password"]);
            Assert.Equal(1, all.Rows[0]["Privilege"]);
            // FingerIndex is read from FingerID as an int while Size stays text, so the expected
            // values mix 0 and 6 with "4" and "8".
            Assert.Equal(new object[] { 0, "QUJD", "4", 6, "R0hJSktM", "8" },
                         Fingers(all, 0).Rows.Cast<DataRow>().SelectMany(f => new[] { f["FingerIndex"], f["Template"], f["Size"] }));
            Assert.Empty(Fingers(all, 1).Rows);
            Assert.Empty(Fingers(withoutFingers, 0).Rows);
            // Door 2 is matched against AuthorizeDoorId, which leaves only PIN 7.
            Assert.Equal(new[] { "7" }, Pins(onDoor2));
            Assert.Equal("7001", onDoor2.Rows[0]["CardNumber"]);
            Assert.Equal(new[] { "5" }, Pins(one));
            // A PIN found in the user table comes back Enabled; in RuleTests an unknown PIN comes
            // back disabled.
            Assert.True((bool)one.Rows[0]["Enabled"]);
            Assert.Equal(2, Fingers(one, 0).Rows.Count);
        }

        [Fact]
        public void Job07_DeleteAUserWithItsAuthorizationsAndFingerprints()
        {
            Write("user", "CardNo=5001\tPin=5", "CardNo=7001\tPin=7");
            Write("userauthorize", "Pin=5\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1", "Pin=7\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1");
            Write("templatev10", "Pin=5\tFingerID=0\tTemplate=QUJD", "Pin=5\tFingerID=1\tTemplate=REVG", "Pin=7\tFingerID=0\tTemplate=R0hJ");

            // Deleting PIN 5 removes its records from all three tables: one user line, one
            // authorization and both templates. PIN 7's records stay untouched.
            Assert.True(Connect().DeleteEnrollData(5, 0));

            Assert.Equal(new[] { "CardNo=7001\tPin=7" }, Read("user"));
            Assert.Equal(new[] { "Pin=7\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1" }, Read("userauthorize"));
            Assert.Equal(new[] { "Pin=7\tFingerID=0\tTemplate=R0hJ" }, Read("templatev10"));

            // The controller is gone: each deletion fails after its retries.
            Driver.Disconnect();
            // With the connection closed and the controller's folder removed, DeleteEnrollData
            // returns false rather than throwing.
            Directory.Delete(Folder, true);
            Assert.False(Driver.DeleteEnrollData(7, 0));
        }

        [Fact]
        public void Job08_WriteAndReadFingerprintTemplates()
        {
            DeviceConnection device = Connect();

            // Both overloads append a templatev10 record with Valid=1. Size is the template's
            // character count (4 and 8), and UID is numbered 1, then 2, in the order of writing.
            Assert.True(device.SetEnrollData(5, 0, 0, "QUJD", 0));
            Assert.True(device.SetEnrollData(5, 1, 0, "R0hJSktM", 0, new byte[0]));
            // Asks only for finger 1 of PIN 5, so finger 0's template must not come back.
            DataTable finger = device.GetEnrollDataStr(5, 1, 1);

            Assert.Equal(new[] { "Pin=5\tFingerID=0\tValid=1\tTemplate=QUJD\tSize=4\tUID=1",
                                 "Pin=5\tFingerID=1\tValid=1\tTemplate=R0hJSktM\tSize=8\tUID=2" }, Read("templatev10"));
            Assert.Equal(new[] { "R0hJSktM" }, finger.Rows.Cast<DataRow>().Select(row => row["Template"]));
        }

        [Fact]
        public void Job09_DefineTimeZonesFromValuesAndFromAWeek()
        {
            string[] slots = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Hol1", "Hol2", "Hol3" };
            // Builds the expected first line: value i + 1 goes to slot i % 3 + 1 of day slots[i /
            // 3]. So i = 4 gives MonTime2=5 and i = 29 gives Hol3Time3=30.
            string raw = "TimezoneId=1" + string.Concat(Enumerable.Range(0, 30).Select(i => "\t" + slots[i / 3] + "Time" + (i % 3 + 1) + "=" + (i + 1)));
            DayScheduleBlock block = new DayScheduleBlock();
            block.StartTime = new TimeSpan(8, 0, 0);
            block.EndTime = new TimeSpan(12, 0, 0);
            Hashtable week = new Hashtable();
            week[DayOfWeek.Tuesday] = new ArrayList { block };
            DeviceConnection device = Connect();

            // The thirty values are written as given, from Sun to Sat and then Hol1 to Hol3.
            Assert.True(device.SetTimeZone("1", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30));
            // From a week, only the 21 day fields are written, with no holiday fields and no
            // trailing tab. Tuesday 8:00 to 12:00 becomes (800 << 16) + 1200 = 52430000.
            Assert.True(device.SetTZInfo(2, week));

            Assert.Equal(raw, Read("timezone")[0]);
            Assert.Equal("TimezoneId=2\tSunTime1=0\tSunTime2=0\tSunTime3=0\tMonTime1=0\tMonTime2=0\tMonTime3=0\tTueTime1=52430000\tTueTime2=0\tTueTime3=0\t" +
                         "WedTime1=0\tWedTime2=0\tWedTime3=0\tThuTime1=0\tThuTime2=0\tThuTime3=0\tFriTime1=0\tFriTime2=0\tFriTime3=0\tSatTime1=0\tSatTime2=0\tSatTime3=0",
                         Read("timezone")[1]);
        }

        [Fact]
        public void Job10_AuthorizeUsersOnDoorsInTimeZones()
        {
            DeviceConnection device = Connect();

            // Arguments are PIN, time zone id and door id, and each call adds one userauthorize
            // record.
            Assert.True(device.SetUserAuthorize("5", "1", 1));
            Assert.True(device.SetUserAuthorize("7", "2", 4));

            Assert.Equal(new[] { "Pin=5\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1", "Pin=7\tAuthorizeTimezoneId=2\tAuthorizeDoorId=4" }, Read("userauthorize"));
        }

        // GetNewRecords gives the whole log, and reports that the controller has no call of its own for it.
        [Fact]
        public void Job11_ReadNewRecordsAndClearThePunchLog()
        {
            DateTime first = new DateTime(2026, 12, 31, 23, 59, 59);
            DateTime second = new DateTime(2027, 1, 1, 0, 0, 0);
            // The first two times are one second apart across a year boundary. Seconds counts
            // every month as 31 days from 2000, giving 867801599 and 867801600. The third record
            // has PIN 0 and is left out of every result below.
            Write("transaction", "Cardno=5001\tPin=5\tVerified=1\tDoorID=1\tEventType=0\tInOutState=0\tTime_second=" + Seconds(first),
                                 "Cardno=7001\tPin=7\tVerified=4\tDoorID=2\tEventType=0\tInOutState=1\tTime_second=" + Seconds(second),
                                 "Cardno=0\tPin=0\tVerified=200\tDoorID=1\tEventType=27\tInOutState=2\tTime_second=" + Seconds(second));
            DeviceConnection device = Connect();

            // With the first argument false, the whole log comes back whatever the two dates are.
            DataTable log = device.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            DataTable newRecords = device.GetNewRecords();
            Assert.True(device.ClearLog(false, DateTime.Now, DateTime.Now));

            Assert.Equal(new[] { "5", "7" }, Pins(log));
            Assert.Equal(new object[] { first, second }, log.Rows.Cast<DataRow>().Select(row => row["DateTime"]));
            // For each row, VerifyMode comes from Verified, InOutMode from InOutState, and
            // DoorName from DoorID as text.
            Assert.Equal(new object[] { 1, 0, "1", 4, 1, "2" }, log.Rows.Cast<DataRow>().SelectMany(row => new[] { row["VerifyMode"], row["InOutMode"], row["DoorName"] }));
            Assert.Equal(new[] { "5", "7" }, Pins(newRecords));
            // GetNewRecords raises ErrorConnectingDevice once, with the same message that
            // GetStringFromLastError returns afterwards.
            Assert.Equal(new[] { device.GetStringFromLastError() }, Errors);
            Assert.Empty(Read("transaction"));
        }

        [Fact]
        public void Job12_ClearAllDataLeavesTheTimeZones()
        {
            foreach (string table in new[] { "user", "userauthorize", "holiday", "transaction", "templatev10" })
            {
                // Only the file contents are checked here, so two short records per table are
                // enough.
                Write(table, "Pin=5", "Pin=7");
            }
            Write("timezone", "TimezoneId=1\tSunTime1=1");

            Assert.True(Connect().ClearAllData());

            foreach (string table in new[] { "user", "userauthorize", "holiday", "transaction", "templatev10" })
            {
                Assert.Empty(Read(table));
            }
            Assert.Equal(new[] { "TimezoneId=1\tSunTime1=1" }, Read("timezone"));
        }

        // The sensor names are the host's own: Nenhum 0, Abertura normal 1, Fecho normal 2, anything else 0.
        [Fact]
        public void Job13_SetTheClockDoorsAndParameters()
        {
            DeviceConnection device = Connect();

            Assert.True(device.SetDeviceTime(0));
            // The numbers 5 to 8 end up in Door1..4Drivertime, 1 to 4 in Door1..4Intertime, and
            // the four sensor names in Door1..4SensorType.
            Assert.True(device.SetInBioConfigurations("A", "B", "C", "D", 5, 6, 7, 8, 1, 2, 3, 4, "Nenhum", "Abertura normal", "Fecho normal", "?", 0, 0, 0, 0,
                                                      false, false, false, false));
            // Takes comma-separated pairs. A key that already exists is replaced in place, so
            // Door1Drivertime goes from 5 to 9 and keeps its position. A new key such as DoorAlarm
            // is appended at the end.
            Assert.True(device.setInbioParameters("Door1Drivertime=9,DoorAlarm=1"));

            string[] parameters = Read("params");
            // SetDeviceTime writes DateTime as the first line. Its value depends on the current
            // time, so only the prefix is checked.
            Assert.StartsWith("DateTime=", parameters[0]);
            Assert.Equal(new[] { "Door1Drivertime=9", "Door2Drivertime=6", "Door3Drivertime=7", "Door4Drivertime=8",
                                 "Door1Intertime=1", "Door2Intertime=2", "Door3Intertime=3", "Door4Intertime=4",
                                 "Door1SensorType=0", "Door2SensorType=1", "Door3SensorType=2", "Door4SensorType=0", "DoorAlarm=1" }, parameters.Skip(1));
        }

        [Fact]
        public void Job14_SetAndDeleteLinkageEvents()
        {
            DeviceConnection device = Connect();

            // Records are separated by CRLF and stored as given.
            Assert.True(device.setInbioEvents("Index=1\tEventType=0\tInAddr=1\tOutType=0\tOutAddr=1\tActionType=1\tDelay=5\r\n" +
                                              "Index=2\tEventType=3\tInAddr=2\tOutType=1\tOutAddr=2\tActionType=1\tDelay=10"));
            Assert.True(device.deleteInbioEvents("Index=1"));

            Assert.Equal(new[] { "Index=2\tEventType=3\tInAddr=2\tOutType=1\tOutAddr=2\tActionType=1\tDelay=10" }, Read("inoutfun"));
        }

        // A group given to deleteInbioMultiCard deletes by the first group instead of the index.
        [Fact]
        public void Job15_SetAndDeleteMultiCardOpening()
        {
            DeviceConnection device = Connect();

            // Arguments are index, door id and five groups; empty groups are written as 0.
            Assert.True(device.setInbioMultiCard("1", "1", "2", "3", "", "", ""));
            Assert.True(device.setInbioMultiCard("2", "2", "4", "", "", "", ""));
            Assert.True(device.setInbioMultiCard("3", "1", "5", "", "", "", ""));
            Assert.Equal("Index=1\tDoorId=1\tGroup1=2\tGroup2=3\tGroup3=0\tGroup4=0\tGroup5=0", Read("multimcard")[0]);
            // With no group given, the record with index 1 is deleted.
            Assert.True(device.deleteInbioMultiCard("1", ""));
            // Index 9 does not exist, but group 4 is given, so the record whose Group1 is 4 (index
            // 2) is removed instead.
            Assert.True(device.deleteInbioMultiCard("9", "4"));

            Assert.Equal(new[] { "Index=3\tDoorId=1\tGroup1=5\tGroup2=0\tGroup3=0\tGroup4=0\tGroup5=0" }, Read("multimcard"));
        }

        [Fact]
        public void Job16_RawTableAccess()
        {
            DeviceConnection device = Connect();
            string text;

            // Operation 1 writes the CRLF-separated records into the named table.
            Assert.True(device.InbioData(1, "holiday", "Holiday=20261225\tHolidayType=1\tLoop=1\r\nHoliday=20270101\tHolidayType=2\tLoop=1", "", "", out text));
            // Operation 0 reads the tab-separated fields of records matching Loop=1. It returns
            // CSV text with a header line and CRLF endings, padded with null characters that are
            // trimmed before comparing.
            Assert.True(device.InbioData(0, "holiday", "Holiday\tHolidayType", "Loop=1", "", out text));
            Assert.Equal("Holiday,HolidayType\r\n20261225,1\r\n20270101,2\r\n", text.TrimEnd('\0'));
            // Operation 2 deletes the records matching the condition in the third argument.
            Assert.True(device.InbioData(2, "holiday", "Holiday=20261225", "", "", out text));

            Assert.Equal(new[] { "Holiday=20270101\tHolidayType=2\tLoop=1" }, Read("holiday"));
            device.Disconnect();
            // After Disconnect, a read returns false.
            Assert.False(device.InbioData(0, "holiday", "Holiday", "", "", out text));
        }

        // An unsupported call and an unreachable controller.
        [Fact]
        public void Job17_FailuresReportTheLastError()
        {
            DeviceConnection device = Connect();
            DeviceConnection unreachable = new ZKInBioConnector("2", "Other", "", 0, "127.0.0.2", 4370, true, 1, "", false, true, true, false, -1, false, false, false, 0);

            // ReadCard is not supported: it returns false and raises ErrorConnectingDevice with
            // the message checked below.
            Assert.False(device.ReadCard());
            Assert.Equal(new[] { "The device does not support this operation." }, Errors);
            Assert.Equal(device.GetStringFromLastError(), Errors[0]);
            Assert.False(unreachable.ConnectEthernet());
        }
    }
}
