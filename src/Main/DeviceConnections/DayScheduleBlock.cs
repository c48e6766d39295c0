using System;
using System.Collections;
using System.Text;

namespace DeviceConnections
{
    // A block of a day's schedule: from a start to an end time of day.
    public class DayScheduleBlock
    {
        private static readonly string[] dayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        // Turns a week (keys DayOfWeek, values an ArrayList of up to three DayScheduleBlock) into the time zone fields of a ZK InBio,
        // each block as ((start hour * 100 + start minute) << 16) + (end hour * 100 + end minute), 0 for a slot without a block.
        public string GetTZStringZKInBio(Hashtable weekTimeZone)
        {
            StringBuilder sb = new StringBuilder();

            for (int day = 0; day < dayNames.Length; day++)
            {
                ArrayList blocks = weekTimeZone[(DayOfWeek)day] as ArrayList;

                for (int slot = 0; slot < 3; slot++)
                {
                    int value = 0;

                    if (blocks != null && slot < blocks.Count)
                    {
                        DayScheduleBlock block = (DayScheduleBlock)blocks[slot];
                        value = ((block.StartTime.Hours * 100 + block.StartTime.Minutes) << 16) + (block.EndTime.Hours * 100 + block.EndTime.Minutes);
                    }

                    sb.Append(dayNames[day] + "Time" + (slot + 1) + "=" + value + "\t");
                }
            }

            return sb.ToString();
        }
    }
}
