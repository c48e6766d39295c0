/*
 * Checks GetTZStringZKInBio against one week built by hand. The whole field string is spelled out,
 * so the day order, the three slots per day and the 0 for a missing day or slot are all pinned
 * down.
 */
using System;
using System.Collections;
using DeviceConnections;
using Xunit;

namespace ZKInBioConnector.Tests
{
    public class DayScheduleBlockTests
    {
        private static DayScheduleBlock Block(int startHour, int startMinute, int endHour, int endMinute)
        {
            DayScheduleBlock block = new DayScheduleBlock();
            block.StartTime = new TimeSpan(startHour, startMinute, 0);
            block.EndTime = new TimeSpan(endHour, endMinute, 0);
            return block;
        }

        // A week with an empty Sunday, three blocks on Monday, one on Wednesday and one on Saturday, against values worked out by hand:
        // ((start hour * 100 + start minute) << 16) + end hour * 100 + end minute.
        [Fact]
        public void WeekBecomesTheInBioTimeZoneFields()
        {
            Hashtable week = new Hashtable();
            // Worked values: 8:00 to 12:00 gives (800 << 16) + 1200 = 52428800 + 1200 = 52430000.
            // 13:00 to 17:30 gives 85196800 + 1730 = 85198530. 19:05 to 23:59 gives 124846080 +
            // 2359 = 124848439.
            week[DayOfWeek.Monday] = new ArrayList { Block(8, 0, 12, 0), Block(13, 0, 17, 30), Block(19, 5, 23, 59) };
            // A start of 0:00 leaves the high half at zero, so 0:00 to 6:45 is just 645.
            week[DayOfWeek.Wednesday] = new ArrayList { Block(0, 0, 6, 45) };
            // 7:15 to 11:45 gives (715 << 16) + 1145 = 46858240 + 1145 = 46859385.
            week[DayOfWeek.Saturday] = new ArrayList { Block(7, 15, 11, 45) };

            string fields = new DayScheduleBlock().GetTZStringZKInBio(week);

            Assert.Equal("SunTime1=0\tSunTime2=0\tSunTime3=0\t" +
                         "MonTime1=52430000\tMonTime2=85198530\tMonTime3=124848439\t" +
                         "TueTime1=0\tTueTime2=0\tTueTime3=0\t" +
                         "WedTime1=645\tWedTime2=0\tWedTime3=0\t" +
                         "ThuTime1=0\tThuTime2=0\tThuTime3=0\t" +
                         "FriTime1=0\tFriTime2=0\tFriTime3=0\t" +
                         "SatTime1=46859385\tSatTime2=0\tSatTime3=0\t", fields);
        }
    }
}
