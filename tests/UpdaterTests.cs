/*
 * Runs the updater executable under mono as a child process and checks its effects on disk and in
 * the programupdate.log it writes to the working folder. Each test builds an update zip with a
 * shell script in its own temp folder. It then passes the zip, an install folder, a temp folder
 * and a process name as the four arguments. The constructor points SHUTDOWN_LOG at a file in that
 * folder and puts the stubs first on PATH, so a restart shows up as that file being written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    /// <summary>MMProgUpdate.exe run as a process under mono, Enter given on its standard input.</summary>
    public class UpdaterTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh folder.
        /// </summary>
        readonly string work = Helpers.TempDir("upd");
        readonly string shutdownLog;

        public UpdaterTests()
        {
            shutdownLog = Path.Combine(work, "shutdown.log");
            // Set in the test process so that child processes started later inherit it, including
            // the shutdown stub run by the updater.
            Environment.SetEnvironmentVariable("SHUTDOWN_LOG", shutdownLog);
            Helpers.StubsFirstOnPath();
        }

        /// <summary>The stand-in update (stubs/make-update.sh), alone in its folder; with restart.required added where asked.</summary>
        string MakeUpdate(bool restart)
        {
            Helpers.Run("bash", "stubs/make-update.sh \"" + work + "\"");
            string zip = Path.Combine(work, "download", "mmp20991231.zip");
            // An extra restart.required entry is what the restart test relies on to make the
            // installer ask for a restart.
            if (restart)
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
                    archive.CreateEntry("restart.required");
            return zip;
        }

        string Update(string args)
        {
            // The trailing "\n" is the Enter the updater waits for on standard input; the log is
            // read only after the process has run.
            Helpers.Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MMProgUpdate.exe") + " " + args, work, "\n");
            return File.ReadAllText(Path.Combine(work, "programupdate.log"));
        }

        [Fact]
        public void UpdateIsAppliedAndTheBackgroundProcessorStopped()
        {
            string zip = MakeUpdate(false);
            string sleeper = Path.Combine(work, "bgptest");
            // A copy of sleep named bgptest gives a running process under the name passed as the
            // fourth argument, so the updater has something to stop.
            File.Copy("/bin/sleep", sleeper);
            Helpers.Run("chmod", "+x " + sleeper);
            Process bgp = Process.Start(new ProcessStartInfo(sleeper, "120") { UseShellExecute = false });
            string install = Path.Combine(work, "install"), temp = Path.Combine(work, "temp");

            string log = Update("\"" + zip + "\" \"" + install + "\" \"" + temp + "\" bgptest");

            // WaitForExit returns false if the process is still alive after 5 seconds.
            Assert.True(bgp.WaitForExit(5000), "the background processor still runs");
            Assert.Equal("program file of update 20991231\n", File.ReadAllText(Path.Combine(install, "program.txt")));
            // The download folder holding the zip is expected to be removed after a successful
            // update.
            Assert.False(Directory.Exists(Path.GetDirectoryName(zip)));
            Assert.False(Directory.Exists(temp));
            Assert.Contains("ExitCode: 0", log);
            Assert.Contains("Program Update completed!", log);
            Assert.False(File.Exists(shutdownLog));
        }

        [Fact]
        public void InstallerAskingForARestartRestarts()
        {
            string zip = MakeUpdate(true);
            string log = Update("\"" + zip + "\" \"" + Path.Combine(work, "install") + "\" \"" + Path.Combine(work, "temp") + "\" bgptest");

            // 2000 is 0x7D0, so the reported status is 0xD0, that is 208.
            Assert.Contains("ExitCode: " + (2000 & 0xFF), log);  // a Unix exit status keeps the low 8 bits
            Assert.Contains("Restart required, restarting...", log);
            // Polls up to 50 times at 100 ms, about 5 seconds, because the stub may write its log
            // after the updater has exited.
            for (int i = 0; i < 50 && !File.Exists(shutdownLog); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("/r /t 0", File.ReadAllText(shutdownLog).Trim());
        }

        [Fact]
        public void WrongArgumentsAndAMissingZipAreLogged()
        {
            // Three arguments instead of four.
            Assert.Contains("args count wrong", Update("a b c"));

            string temp = Path.Combine(work, "temp");
            string log = Update("\"" + Path.Combine(work, "none.zip") + "\" \"" + Path.Combine(work, "install") + "\" \"" + temp + "\" bgptest");
            Assert.Contains("The zip file not found!", log);
            // A missing zip stops the update before the temp folder is created.
            Assert.False(Directory.Exists(temp));
        }
    }
}
