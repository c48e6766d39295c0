using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using InBio = ZKInBioConnector.ZKInBioConnector;

// The stand-in controller's folder is named by an environment variable of the process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZKInBioConnector.Tests
{
    // A stand-in controller for 127.0.0.1 in a temporary folder, and the driver connected to it as a host connects it.
    public abstract class DriverTest : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test, so files written by one test are never seen by another.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "plcommpro-" + Guid.NewGuid().ToString("N"));
        protected readonly string Folder;
        protected readonly List<string> Errors = new List<string>();
        protected InBio Driver;

        protected DriverTest()
        {
            Folder = Path.Combine(root, "127.0.0.1");
            Directory.CreateDirectory(Folder);
            // The variable belongs to the process, which is why the assembly turns parallel tests
            // off.
            Environment.SetEnvironmentVariable("PLCOMMPRO_DEVICES", root);
        }

        protected InBio Connect(bool isC3 = false, int twoCards = 0, int trigger = -1)
        {
            Driver = new InBio("1", "InBio", "", 0, "127.0.0.1", 4370, true, 1, "", isC3, true, true, false, trigger, false, false, twoCards > 0, twoCards);
            // The lock is there because the driver can raise this event from its timer as well as
            // from the test's thread.
            Driver.ErrorConnectingDevice += (sender, e) => { lock (Errors) Errors.Add(e.Message); };
            Assert.True(Driver.ConnectEthernet());
            return Driver;
        }

        protected void Write(string table, params string[] records)
        {
            File.WriteAllLines(Path.Combine(Folder, table), records);
        }

        protected string[] Read(string table)
        {
            string path = Path.Combine(Folder, table);
            // An absent table reads as empty, so a never-written table and a fully cleared one
            // assert the same way.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        // The controller's encoding of a date in seconds (Time_second, the DateTime parameter).
        protected static int Seconds(DateTime t)
        {
            // Every month counts 31 days and every year 372. For example, 2026-12-11 08:00:00 is
            // (26*372 + 11*31 + 10) * 86400 + 28800 = 866016000.
            return (((t.Year - 2000) * 12 * 31 + (t.Month - 1) * 31 + t.Day - 1) * 86400) + t.Hour * 3600 + t.Minute * 60 + t.Second;
        }

        public void Dispose()
        {
            // Disconnect before deleting, so the driver stops touching the folder.
            if (Driver != null)
            {
                Driver.Disconnect();
            }

            Directory.Delete(root, true);
        }
    }
}
