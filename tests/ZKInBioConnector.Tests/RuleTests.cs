/*
 * Checks the rules several jobs depend on: how two-card users are folded together, what a C3
 * controller skips, how dates pass both ways through the controller's seconds, and what an unknown
 * PIN returns. Each test seeds the table files, connects with the options it needs, then checks
 * both the results and the files.
 */
using System;
using System.Data;
using System.Linq;
using DeviceConnections;
using Xunit;

namespace ZKInBioConnector.Tests
{
    // The rules that the jobs rest on.
    public class RuleTests : DriverTest
    {
        // An employee with two cards is two users on the controller: PIN and PIN + NumberToAddTwoCards.
        [Fact]
        public void TwoCardsUsersAreHiddenFoldedBackAndDeletedTogether()
        {
            // With NumberToAddTwoCards set to 1000, PIN 1005 is the second card of PIN 5.
            Write("user", "CardNo=5001\tPin=5", "CardNo=5002\tPin=1005", "CardNo=7001\tPin=7");
            Write("userauthorize", "Pin=5\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1", "Pin=1005\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1");
            Write("transaction", "Cardno=5002\tPin=1005\tVerified=4\tDoorID=1\tEventType=0\tInOutState=0\tTime_second=" + Seconds(new DateTime(2026, 12, 11, 8, 0, 0)));
            DeviceConnection device = Connect(twoCards: 1000);

            // PIN 1005 is not listed as a user of its own. On door 1, where both 5 and 1005 are
            // authorized, PIN 5 appears only once.
            Assert.Equal(new[] { "5", "7" }, device.GetAllUserInfo().Rows.Cast<DataRow>().Select(row => row["EnrollNumber"]));
            Assert.Equal(new[] { "5" }, device.GetAllUserInfoInbioDoors(false, 1).Rows.Cast<DataRow>().Select(row => row["EnrollNumber"]));
            // The punch made with card 5002 under PIN 1005 is reported as PIN 5.
            Assert.Equal("5", device.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows[0]["EnrollNumber"]);
            // Deleting PIN 5 also removes PIN 1005's user and authorization records.
            Assert.True(device.DeleteEnrollData(5, 0));

            Assert.Equal(new[] { "CardNo=7001\tPin=7" }, Read("user"));
            Assert.Empty(Read("userauthorize"));
        }

        [Fact]
        public void C3ControllersHaveNoFingerprintTables()
        {
            string[] templates = { "Size=4\tUID=1\tPin=5\tFingerID=0\tValid=1\tTemplate=QUJD" };
            Write("user", "CardNo=5001\tPin=5");
            Write("templatev10", templates);
            DeviceConnection device = Connect(isC3: true);

            // On a C3, SetEnrollData, DeleteEnrollData and ClearAllData still return true, but
            // templatev10 is neither written nor emptied. Fingerprint reads come back empty even
            // though a template for PIN 5 exists.
            Assert.True(device.SetEnrollData(5, 1, 0, "R0hJ", 0));
            Assert.Empty(((DataTable)device.GetUserInfo(5).Rows[0]["FingerPrints"]).Rows);
            Assert.Empty(device.GetAllUserInfo().Rows.Cast<DataRow>().SelectMany(row => ((DataTable)row["FingerPrints"]).Rows.Cast<DataRow>()));
            Assert.Empty(device.GetEnrollDataStr(5, 1, 0).Rows);
            Assert.True(device.DeleteEnrollData(5, 0));
            Assert.True(device.ClearAllData());

            Assert.Equal(templates, Read("templatev10"));
            Assert.Empty(Read("user"));
        }

        // SetDeviceTime sends now at the given GMT offset, as the controller counts seconds; the punch log reads them back the same way.
        [Fact]
        public void DatesUseTheControllersSecondsBothWays()
        {
            DeviceConnection device = Connect();
            // Expected time: now, minus the local standard UTC offset and three more hours. The
            // three-second range below covers the time between this line and the write.
            DateTime before = DateTime.Now.AddHours(-3 - TimeZoneInfo.Local.BaseUtcOffset.Hours);

            Assert.True(device.SetDeviceTime(-3));
            int sent = int.Parse(Read("params")[0].Substring("DateTime=".Length));
            Write("transaction", "Pin=5\tTime_second=" + sent);
            DateTime read = (DateTime)device.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows[0]["DateTime"];

            Assert.InRange(sent, Seconds(before), Seconds(before) + 3);
            // Reading the same seconds back from the log gives a DateTime that encodes to exactly
            // the value that was sent.
            Assert.Equal(sent, Seconds(read));
            Assert.InRange(read, before.AddSeconds(-1), before.AddSeconds(4));
        }

        [Fact]
        public void UserInfoOfAnUnknownPinIsADisabledUserWithoutFingerprints()
        {
            Write("user", "CardNo=5001\tPin=5");
            Write("templatev10", "Size=4\tUID=1\tPin=5\tFingerID=0\tValid=1\tTemplate=QUJD");

            DataTable user = Connect().GetUserInfo(99);

            // PIN 99 is not in the user table, yet a row still comes back with that PIN, Enabled
            // false, Privilege -1 and no fingerprints; PIN 5's template is not attached to it.
            Assert.Equal("99", user.Rows[0]["EnrollNumber"]);
            Assert.False((bool)user.Rows[0]["Enabled"]);
            Assert.Equal(-1, user.Rows[0]["Privilege"]);
            Assert.Empty(((DataTable)user.Rows[0]["FingerPrints"]).Rows);
        }
    }
}
