/*
 * Parses a command line into connection options and one command, builds a ZKInBioConnector from
 * those options and drives it through the DeviceConnection base. Main checks the argument count
 * against the commands table, attaches console printers to the connector's three notifications and
 * connects over Ethernet. It then hands the command to Run and passes whatever Run returns to
 * Print, disconnecting in every case once the connection has succeeded. Run maps each command onto
 * one device call, and uses Week to build the hashtable that SetTZInfo takes. The exit code is 0
 * after Run returns, even when the printed result is failed, 1 when the controller cannot be
 * reached and 2 for a malformed command line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DeviceConnections;

namespace ZKInBioExample
{
    // Example host: does the part of the time-attendance program that loads the driver. It creates a ZKInBioConnector,
    // subscribes to its notifications, connects, runs one command and disconnects.
    public class Program
    {
        /// <summary>
        /// Printed for every malformed command line; Main turns the two characters \t into a real
        /// tab in each positional argument, so table rows and filters can be typed on one line.
        /// </summary>
        private const string Usage =
            "usage: ZKInBioExample.exe <ip> [--password P] [--c3] [--trigger READER] [--two-cards N] <command> [arguments]\n" +
            "commands: check | monitor SECONDS | unlock DOOR SECONDS | restart\n" +
            "          setuser PIN CARD PASSWORD GROUP START END | group PIN GROUP | user PIN | users [DOOR] | deluser PIN\n" +
            "          setfinger PIN FINGER TEMPLATE | finger PIN FINGER\n" +
            "          timezone ID V1 ... V30 | week ID DAY=HH:MM-HH:MM ... (DAY: Sun ... Sat) | authorize PIN TZ DOOR\n" +
            "          logs | newrecords | clearlog | clearall\n" +
            "          settime GMT | doors LOCKSECONDS PUNCHSECONDS SENSOR | param NAME=VALUE[,NAME=VALUE...]\n" +
            "          events DATA | delevents FILTER | multicard INDEX DOOR GROUP1 [GROUP2 ... GROUP5] | delmulticard INDEX [GROUP]\n" +
            "          data get TABLE FIELDS [FILTER] | data set TABLE DATA | data delete TABLE FILTER   (a tab may be written as \\t)";

        // The least and the most arguments of each command.
        private static readonly Dictionary<string, int[]> commands = new Dictionary<string, int[]>
        {
            { "check", new[] { 0, 0 } }, { "monitor", new[] { 1, 1 } }, { "unlock", new[] { 2, 2 } }, { "restart", new[] { 0, 0 } },
            { "setuser", new[] { 6, 6 } }, { "group", new[] { 2, 2 } }, { "user", new[] { 1, 1 } }, { "users", new[] { 0, 1 } },
            { "deluser", new[] { 1, 1 } }, { "setfinger", new[] { 3, 3 } }, { "finger", new[] { 2, 2 } },
            { "timezone", new[] { 31, 31 } }, { "week", new[] { 1, 22 } }, { "authorize", new[] { 3, 3 } },
            { "logs", new[] { 0, 0 } }, { "newrecords", new[] { 0, 0 } }, { "clearlog", new[] { 0, 0 } }, { "clearall", new[] { 0, 0 } },
            { "settime", new[] { 1, 1 } }, { "doors", new[] { 3, 3 } }, { "param", new[] { 1, 1 } },
            { "events", new[] { 1, 1 } }, { "delevents", new[] { 1, 1 } }, { "multicard", new[] { 3, 7 } }, { "delmulticard", new[] { 1, 2 } },
            { "data", new[] { 3, 4 } }
        };

        /// <summary>
        /// A name's position equals the matching DayOfWeek value, with Sun at 0; Week relies on
        /// this when it casts the index to DayOfWeek.
        /// </summary>
        private static readonly string[] dayNames = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        public static int Main(string[] args)
        {
            string password = "";
            bool isC3 = false;
            int trigger = -1;
            int twoCards = 0;
            List<string> rest = new List<string>();

            try
            {
                // Options may stand anywhere among the positional arguments; an option that takes
                // a value consumes the next argument, so --trigger 2 sets trigger to 2 and skips
                // the 2.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--password") password = args[++i];
                    else if (args[i] == "--c3") isC3 = true;
                    else if (args[i] == "--trigger") trigger = int.Parse(args[++i]);
                    else if (args[i] == "--two-cards") twoCards = int.Parse(args[++i]);
                    else rest.Add(args[i].Replace("\\t", "\t"));
                }
            }
            catch (Exception)
            {
                // A value missing at the end of the arguments or an unparsable number lands here;
                // clearing rest forces the usage branch below and exit code 2.
                rest.Clear();
            }

            // rest[0] is the controller address and rest[1] the command; the remaining count must
            // lie within the command's bounds, e.g. ip unlock 1 5 leaves 2, inside unlock's 2..2,
            // while ip users 1 2 leaves 2, above users' 0..1.
            if (rest.Count < 2 || !commands.ContainsKey(rest[1]) || rest.Count - 2 < commands[rest[1]][0] || rest.Count - 2 > commands[rest[1]][1])
            {
                Console.WriteLine(Usage);
                return 2;
            }

            string ip = rest[0];
            string command = rest[1];
            string[] a = rest.GetRange(2, rest.Count - 2).ToArray();

            // The last two arguments come from --two-cards: a flag that is true only for N > 0,
            // and N itself, so --two-cards 0 leaves the two-card mode off.
            DeviceConnection device = new ZKInBioConnector.ZKInBioConnector("1", "InBio", "", 0, ip, 4370, true, 1, password, isC3, true, true, false, trigger, false, false,
                                                                            twoCards > 0, twoCards);

            // The handlers only write to the console and stay attached for the whole run, so
            // anything the connector raises while monitor sleeps is printed.
            device.ErrorConnectingDevice += (sender, e) =>
                Console.WriteLine("error: {0} (device {1} {2}, {3}, {4:yyyy-MM-dd HH:mm:ss})", e.Message, e.IdDevice, e.Name, e.Ip, e.DateTime);
            device.UserVerify += (sender, e) =>
                Console.WriteLine("punch: PIN {0}, verify mode {1}, {2:yyyy-MM-dd HH:mm:ss}, event {3}, door {4}, reader {5} (device {6} {7}, {8})",
                                  e.EnrollNumber, e.VerifyMode, e.DateTime, e.EventType, e.DoorName, e.ReaderNumber, e.IdDevice, e.Name, e.Ip);
            device.InbioEventTriggerReceived += (sender, e) =>
                Console.WriteLine("trigger: device {0} {1}", e.IdDevice, e.Name);

            // On failure the try below is never entered, so Disconnect runs only after a
            // successful connection.
            if (!device.ConnectEthernet())
            {
                Console.WriteLine("cannot connect to the controller at " + ip);
                return 1;
            }

            try
            {
                Print(Run(device, command, a), "");
                return 0;
            }
            catch (FormatException)
            {
                // int.Parse, TimeSpan.Parse and Run's own checks throw FormatException for a bad
                // argument, which is reported as a usage error rather than as a device failure.
                Console.WriteLine(Usage);
                return 2;
            }
            finally
            {
                // Runs on success, on a usage error and on any other exception, which still
                // propagates after the disconnect.
                device.Disconnect();
            }
        }

        // Runs a command and returns its result.
        private static object Run(DeviceConnection device, string command, string[] a)
        {
            string text;

            switch (command)
            {
                case "check": return device.CheckConnection();
                case "monitor":
                    // Keeps the connection open for SECONDS while the handlers attached in Main
                    // print what arrives, e.g. 30 sleeps 30000 ms; the result is always true.
                    System.Threading.Thread.Sleep(int.Parse(a[0]) * 1000);
                    return true;
                // Usage lists DOOR before SECONDS but UnlockDoor takes the delay first, hence a[1]
                // before a[0].
                case "unlock": return device.UnlockDoor(int.Parse(a[1]), int.Parse(a[0]));
                case "restart": return device.Restart();
                // PIN CARD PASSWORD GROUP START END is rearranged for the overload with hasAccess:
                // empty name, password a[2], privilege 0, enabled, card a[1], access granted,
                // group a[3], then start and end.
                case "setuser": return device.SetUserInfo(int.Parse(a[0]), "", a[2], 0, true, a[1], true, a[3], a[4], a[5]);
                case "group": return device.SetUserGroup(int.Parse(a[0]), a[1], 0);
                case "user": return device.GetUserInfo(int.Parse(a[0]));
                // With no argument all users are read with fingerprints but without faces or
                // palms; with a DOOR argument the door-filtered call is used instead.
                case "users": return a.Length == 0 ? device.GetAllUserInfo(true, false, false) : device.GetAllUserInfoInbioDoors(true, int.Parse(a[0]));
                case "deluser": return device.DeleteEnrollData(int.Parse(a[0]), 0);
                case "setfinger": return device.SetEnrollData(int.Parse(a[0]), int.Parse(a[1]), 0, a[2], 0);
                // Machine number 1 and FINGER as the backup number, the same number setfinger
                // stores the template under.
                case "finger": return device.GetEnrollDataStr(int.Parse(a[0]), 1, int.Parse(a[1]));
                case "timezone":
                    // Every argument is parsed, the ID included, so a non-numeric ID throws
                    // FormatException; v[1]..v[30] are Sun1..Sat3 and then the three holiday
                    // triplets, while the ID is passed as the original text.
                    int[] v = Array.ConvertAll(a, int.Parse);
                    return device.SetTimeZone(a[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15], v[16], v[17], v[18],
                                              v[19], v[20], v[21], v[22], v[23], v[24], v[25], v[26], v[27], v[28], v[29], v[30]);
                case "week": return device.SetTZInfo(int.Parse(a[0]), Week(a));
                case "authorize": return device.SetUserAuthorize(a[0], a[1], int.Parse(a[2]));
                // byPeriod is false; both dates are the current time.
                case "logs": return device.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
                case "newrecords": return device.GetNewRecords();
                case "clearlog": return device.ClearLog(false, DateTime.Now, DateTime.Now);
                case "clearall": return device.ClearAllData();
                case "settime": return device.SetDeviceTime(int.Parse(a[0]));
                case "doors":
                    int lockSeconds = int.Parse(a[0]);
                    int punchSeconds = int.Parse(a[1]);
                    // The same lock time, punch time and sensor value go to all four doors, with
                    // status delays of 0 and no door locked.
                    return device.SetInBioConfigurations("Door1", "Door2", "Door3", "Door4", lockSeconds, lockSeconds, lockSeconds, lockSeconds, punchSeconds, punchSeconds,
                                                         punchSeconds, punchSeconds, a[2], a[2], a[2], a[2], 0, 0, 0, 0, false, false, false, false);
                case "param": return device.setInbioParameters(a[0]);
                case "events": return device.setInbioEvents(a[0]);
                case "delevents": return device.deleteInbioEvents(a[0]);
                case "multicard":
                    string[] groups = new string[5];
                    // Missing groups become empty strings, e.g. multicard 1 2 A B gives A, B and
                    // three empty groups.
                    for (int i = 0; i < 5; i++) groups[i] = i + 2 < a.Length ? a[i + 2] : "";
                    return device.setInbioMultiCard(a[0], a[1], groups[0], groups[1], groups[2], groups[3], groups[4]);
                case "delmulticard": return device.deleteInbioMultiCard(a[0], a.Length > 1 ? a[1] : "");
                case "data":
                    if (a[0] == "get")
                    {
                        // Type 0 reads TABLE's FIELDS with an optional FILTER; trailing NUL
                        // characters are cut from the text before it is printed, and a failed read
                        // prints failed.
                        bool done = device.InbioData(0, a[1], a[2], a.Length > 3 ? a[3] : "", "", out text);
                        return done ? (object)text.TrimEnd('\0') : false;
                    }
                    // Set and delete need exactly TABLE and one more argument; a fourth argument
                    // falls through to the FormatException.
                    if (a[0] == "set" && a.Length == 3) return device.InbioData(1, a[1], a[2], "", "", out text);
                    if (a[0] == "delete" && a.Length == 3) return device.InbioData(2, a[1], a[2], "", "", out text);
                    throw new FormatException();
                default: throw new FormatException();
            }
        }

        // A week of DayScheduleBlocks from DAY=HH:MM-HH:MM arguments, up to three a day.
        private static Hashtable Week(string[] a)
        {
            // Keys are boxed DayOfWeek values and each value an ArrayList of DayScheduleBlock, the
            // shape that GetTZStringZKInBio reads.
            Hashtable week = new Hashtable();

            for (int i = 1; i < a.Length; i++)
            {
                string[] dayAndTimes = a[i].Split('=');
                int day = Array.IndexOf(dayNames, dayAndTimes[0]);
                // A missing = yields no times and a time without - yields one, and both are
                // rejected below.
                string[] times = dayAndTimes.Length == 2 ? dayAndTimes[1].Split('-') : new string[0];

                // e.g. Mon=08:00-12:00 gives day 1 with times 08:00 and 12:00, while
                // Monday=08:00-12:00 or Mon=08:00 throws FormatException.
                if (day < 0 || times.Length != 2)
                {
                    throw new FormatException();
                }

                // A day named twice gets its blocks appended in argument order.
                if (!week.ContainsKey((DayOfWeek)day))
                {
                    week[(DayOfWeek)day] = new ArrayList();
                }

                DayScheduleBlock block = new DayScheduleBlock();
                // TimeSpan.Parse reads 08:00 as eight hours and throws FormatException for text it
                // cannot read.
                block.StartTime = TimeSpan.Parse(times[0]);
                block.EndTime = TimeSpan.Parse(times[1]);
                ((ArrayList)week[(DayOfWeek)day]).Add(block);
            }

            return week;
        }

        // Prints a result: a bool as ok or failed, a DataTable a row a line (the tables in a row on the lines below it), else its text.
        private static void Print(object result, string indent)
        {
            if (result is bool)
            {
                Console.WriteLine((bool)result ? "ok" : "failed");
            }
            else if (result is DataTable)
            {
                foreach (DataRow row in ((DataTable)result).Rows)
                {
                    StringBuilder line = new StringBuilder(indent);
                    List<DataTable> tables = new List<DataTable>();

                    foreach (DataColumn column in row.Table.Columns)
                    {
                        // A DataTable value such as FingerPrints is printed after the row, a
                        // byte[] value such as TemplateBytes is left out, and a DBNull prints as
                        // an empty value.
                        object value = row[column];

                        if (value is DataTable) tables.Add((DataTable)value);
                        else if (value is DateTime) line.AppendFormat("{0}={1:yyyy-MM-dd HH:mm:ss}  ", column.ColumnName, value);
                        else if (!(value is byte[])) line.AppendFormat("{0}={1}  ", column.ColumnName, value);
                    }

                    Console.WriteLine(line.ToString().TrimEnd());

                    foreach (DataTable table in tables)
                    {
                        // Each level of nesting adds four spaces, so a user's fingerprints appear
                        // under that user's line.
                        Print(table, indent + "    ");
                    }
                }
            }
            else if (result == null)
            {
                // A null result from a call that returns a DataTable or a string prints the same
                // as false.
                Console.WriteLine("failed");
            }
            else
            {
                // Strings and numbers print through ToString, e.g. the text from data get.
                Console.WriteLine(result);
            }
        }
    }
}
