/*
 * Tests the log cleaner in two forms. FileManage.exe runs under mono from a temp copy, and
 * Hardware.FileManage.FileManage.FileManageStart runs against the test host's startup folder. Both
 * read Config/SetInfor.json with LogKeepDays 3 and face log files whose names carry their date.
 * The two keep different boundaries: the program already deletes a 3-day-old log, while the
 * library keeps it and deletes a 4-day-old one. A last test checks that Progress.StartProgressBar
 * shows FrmProgress while its task runs and passes on the task's bool result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProgressbarEx;
using Xunit;

namespace Tests
{
    [Collection("broker")]
    public class CleanerTests
    {
        /// <summary>
        /// Each name starts with the date d days ago as yyyyMMdd, so the name gives the file's age;
        /// the "_d" suffix keeps names apart, and the paths come back in argument order.
        /// </summary>
        private static string[] LogFiles(string log, params int[] daysAgo)
        {
            Directory.CreateDirectory(log);
            var names = daysAgo.Select(d => Path.Combine(log, DateTime.Now.AddDays(-d).ToString("yyyyMMdd") + "_" + d + ".log")).ToArray();
            foreach (var name in names) File.WriteAllText(name, "x");
            return names;
        }

        /// <summary>
        /// Every setting is written as a JSON string; only LogKeepDays varies between tests.
        /// </summary>
        private static void Settings(string folder, int logKeepDays)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Config"));
            File.WriteAllText(Path.Combine(folder, "Config", "SetInfor.json"), "{\"SleepTime\":\"60\",\"LogKeepDays\":\"" + logKeepDays + "\",\"ImageKeepDays\":\"30\",\"IsHadSetingSelfStart\":\"False\"}");
        }

        [Fact]
        public void FileManageProgramDeletesLogsOfKeepDaysOrMore()
        {
            // The exe and Newtonsoft.Json.dll are copied into <temp>/FileManage while Config and
            // Log go into <temp>, so the test expects the program to look one folder above its
            // own.
            var app = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var exeDir = Path.Combine(app, "FileManage");
            Directory.CreateDirectory(exeDir);
            foreach (var f in new[] { "FileManage.exe", "Newtonsoft.Json.dll" }) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(exeDir, f));
            Settings(app, 3);
            // With LogKeepDays 3, the logs aged 0 and 2 days stay and the 3-day one goes; the
            // 40-day log in the "old" subfolder also goes, showing the pass descends into
            // subfolders.
            var logs = LogFiles(Path.Combine(app, "Log"), 0, 2, 3);
            // A file with no date in its name, listed before the old log in the subfolder: the pass goes past it.
            File.WriteAllText(Path.Combine(app, "Log", "readme.txt"), "x");
            var old = LogFiles(Path.Combine(app, "Log", "old"), 40)[0];
            var program = Process.Start(new ProcessStartInfo("mono", "FileManage.exe") { WorkingDirectory = exeDir, UseShellExecute = false });
            try
            {
                // The program runs on its own schedule, so the test polls for up to 20 s; the
                // finally block kills it whether the wait succeeds or times out.
                Host.WaitFor(() => !File.Exists(old) && !File.Exists(logs[2]), 20000);
                Assert.True(File.Exists(logs[0]) && File.Exists(logs[1]));
            }
            finally
            {
                program.Kill();
            }
        }

        [Fact]
        public void FileManageLibraryDeletesLogsOlderThanKeepDays()
        {
            // Application.StartupPath is the test host's folder, and Config and Log are removed
            // afterwards only if the test created both, so existing folders stay.
            var folder = Application.StartupPath;
            var config = Path.Combine(folder, "Config");
            var log = Path.Combine(folder, "Log");
            var made = !Directory.Exists(config) && !Directory.Exists(log);
            Settings(folder, 3);
            // With LogKeepDays 3, the 3-day log stays and the 4-day log is deleted: the library
            // removes only logs older than the keep days.
            var logs = LogFiles(log, 3, 4);
            try
            {
                new Hardware.FileManage.FileManage().FileManageStart();
                Assert.True(File.Exists(logs[0]));
                Assert.False(File.Exists(logs[1]));
            }
            finally
            {
                // Only the kept log needs removing; the 4-day log is already gone.
                File.Delete(logs[0]);
                if (made)
                {
                    Directory.Delete(config, true);
                    Directory.Delete(log, true);
                }
            }
        }

        [Fact]
        public void ProgressWindowShowsWhileTheTaskRuns()
        {
            bool Open() => Application.OpenForms.OfType<FrmProgress>().Any();
            var seen = false;
            // The task itself waits up to 15 s for the window, so seen being true as soon as
            // StartProgressBar returns shows the window opened while the task ran and the call
            // returned only after the task finished.
            Progress.StartProgressBar(() => { Host.WaitFor(Open, 15000); seen = true; });
            Assert.True(seen);
            // The window closes on its own once the task is done.
            Host.WaitFor(() => !Open());
            // The Func<bool> overload returns the task's result: true here and false on the next
            // line.
            Assert.True(Progress.StartProgressBar(() => { Host.WaitFor(Open); return true; }));
            Assert.False(Progress.StartProgressBar(() => false));
            Host.WaitFor(() => !Open());
        }
    }
}
