using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>welviZo.exe started as a user starts it, under mono, on the display of the test run.</summary>
    public class StartTests
    {
        static string StartAndReadLog(string directorypath, string until)
        {
            string dir = Helpers.TempDir("wz");
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !Path.GetFileName(f).StartsWith("Tests")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(dir, "welviZo.exe.config"), File.ReadAllText(Path.Combine(Helpers.Root, "001_welviZo", "App.config"))
                .Replace("key=\"directorypath\" value=\"\"", "key=\"directorypath\" value=\"" + directorypath + "\""));
            string log = Path.Combine(dir, "Logs", "Log.txt");
            using (Process p = Process.Start(new ProcessStartInfo("mono", "welviZo.exe") { WorkingDirectory = dir, UseShellExecute = false }))
            {
                try
                {
                    for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains(until)); i++)
                        Thread.Sleep(200);
                    Thread.Sleep(500);
                    Assert.False(p.HasExited, "the program ended");
                }
                finally
                {
                    if (!p.HasExited) p.Kill();
                }
            }
            return File.ReadAllText(log);
        }

        [Fact]
        public void StartGoesThroughTheStartStepsAndStopsAtTheLicenceCheck()
        {
            string log = StartAndReadLog(Helpers.MakeInstall(), "InitData failed.");
            string[] steps = { "Start------------", "blowfish created", "Checking internet connection.", "CheckMMEInstalled - .ini file path found",
                "GetLocalDBPath - local database path found", "GetLocalProcessCode - process code found", "- InitData failed.", "ERROR: InitData failed." };
            int at = 0;
            foreach (string step in steps)
            {
                at = log.IndexOf(step, at, StringComparison.Ordinal);
                Assert.True(at >= 0, "missing or out of order: " + step + "\n" + log);
            }
            Assert.DoesNotContain("InitData Passed", log);
            Assert.DoesNotContain("ProcessTimer set and running", log);
        }

        [Fact]
        public void StartWithoutTheIniStopsAtCheckMMEInstalled()
        {
            string log = StartAndReadLog(Helpers.TempDir("noini"), "InitData failed.");
            Assert.Contains("ERROR: CheckMMEInstalled - .ini file path failed", log);
            Assert.DoesNotContain("GetLocalDBPath", log);
        }
    }
}
