/*
 * Updates an installed program from a zip archive named on the command line. Main checks that
 * there are four arguments and that the zip exists, then StartUpdate ends the processes named by
 * the fourth argument, unpacks the archive into the given temporary folder and runs the extracted
 * exe silently into the install folder through LaunchUpdate. Every method reads the static path
 * fields that Main fills, so Main must set them before StartUpdate runs. Each step is appended to
 * programupdate.log in the current directory, and an installer exit code of 2000 triggers an
 * immediate system restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace MMProgUpdate
{
    internal class Program
    {
        private static string filepathZip = "";   // source of the zip file that contains the Program Update
        private static string filenameExe = "";   // the exe file name that is extracted from the zip file
        private static string installpath = "";   // the path where the program is currently installed
        private static string tempdirectory = ""; // the path where we extract the zip file
        private static string bgpVer = ""; // the BGP version for determining which BGP to kill in the Kill

        private static void Main(string[] args)
        {
            LogAdd("----------Starting Update----------");
            // Every argument is logged before validation, so a wrong count can still be diagnosed
            // from the log.
            for (int x = 0; x < args.Length; x++)
            {
                LogAdd("args " + args[x]);
            }
            // At least four arguments are needed (zip, install path, temp folder, process name);
            // any beyond the fourth are ignored.
            if (args.Length > 3)
            {
                bool filevalid = true;
                filepathZip = args[0];
                installpath = args[1];
                tempdirectory = args[2];
                bgpVer = args[3];   // the BGP version - C14_D, C14 or V12
                if (!File.Exists(filepathZip))
                {
                    filevalid = false;
                    LogAdd("The zip file not found!");
                }
                if (filevalid) StartUpdate();
            }
            else LogAdd("args count wrong");
            // Reached on every path, valid or not, so the console stays open until ENTER is
            // pressed.
            Console.WriteLine("Program Update Finished! Press the ENTER key to exit");
            Console.Read();
            Environment.Exit(0);
        }
        private static void LogAdd(string msg)
        {
            // Counts failed appends: failures one and two each wait a second and loop again, and
            // the third failure falls through to break, so the message is dropped after three
            // attempts.
            byte retry = 0;
            string logfile = Path.Combine(Directory.GetCurrentDirectory(), "programupdate.log");
            if (string.IsNullOrEmpty(logfile)) return;
            while (true)
            {
                try
                {
                    // The log is opened and closed for each message, so the file is not held open
                    // between calls.
                    StreamWriter logWriter = File.AppendText(logfile);
                    logWriter.WriteLine(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + "-------" + msg);
                    logWriter.Close();
                    logWriter = null;
                }
                catch
                {
                    retry++;
                    if (retry <= 2)
                    {
                        Thread.Sleep(1000);
                        // The tag is added only once, so a line that needed several retries still
                        // shows a single "(retry)".
                        if (!msg.Contains("(retry)"))
                        {
                            msg = msg + " (retry)";
                        }
                        continue;
                    }
                }
                break;
            }
        }
        private static void StartUpdate()
        {
            // extract program update which is a zip file
            try
            {
                LogAdd("Starting Program Update using: " + filepathZip);
                KillBGP();
                // For example, D:\pkg\App.zip gives App.exe, which must sit at the root of the
                // archive for LaunchUpdate to find it.
                filenameExe = Path.GetFileName(filepathZip.Replace(".zip", ".exe"));
                LogAdd("filenameExe: " + filenameExe);
                // Check if a new Temp directory is all ready made to extract program update
                // One the extraction is over we will remove this directory.
                DirectoryInfo tempDir = Directory.CreateDirectory(tempdirectory);
                
                // need to determine if this is a new program update, or if we already confirmed the zip is good and
                LogAdd("tempDir: " + tempDir);
                // need to extract the exe from zip and then launch update for this case.
                if(!File.Exists(Path.Combine(tempDir.FullName, filenameExe)))
                {
                    LogAdd("Extracting zip file to " + Path.Combine(tempDir.FullName, filenameExe));
                    ZipFile.ExtractToDirectory(filepathZip, tempDir.FullName);
                }
                else LogAdd("zip file has already been extracted..." + Path.Combine(tempDir.FullName, filenameExe));
                // Processes are ended again after extraction, so any that started meanwhile are
                // closed before the install.
                KillBGP();
                KillMM();
                LaunchUpdate(Path.Combine(tempDir.FullName, filenameExe));
                // Reached only when nothing above threw; after an error the catch logs it and the
                // temp folder stays on disk.
                tempDir.Delete(true);
            }
            catch(Exception ex)
            {
                LogAdd("Error in StartUpdate  " + ex.Message);
            }
        }
        private static void KillBGP()
        {
            // need to get the right one of the three possibilities, C14_D, C14, V12
            Process[] bradyProcessList = Process.GetProcessesByName(bgpVer);
            // Each process is killed, polled every 100 ms until it has exited, then given one more
            // second before the next.
            foreach (Process bradyProcess in bradyProcessList)
            {
                LogAdd(bradyProcess + " exiting!");
                bradyProcess.Kill();
                while (!bradyProcess.HasExited)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(1000);
            }
        }
        private static void KillMM()
        {
            // Matched by exact process name, without the .exe extension.
            Process[] processList = Process.GetProcessesByName("Materials Manager");
            foreach (Process process in processList)
            {
                process.Kill();
                LogAdd(process.ProcessName + " exiting!");
                while (!process.HasExited)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(1000);
            }
        }
        private static void CleanupInstaller()
        {
            LogAdd("Cleanup of installer files and folder..." + filepathZip);
            // Removes the whole folder that holds the zip, including any other files in it.
            Directory.Delete(Path.GetDirectoryName(filepathZip), true);
        }
        private static string Quote(string str)
        {
            // Keeps a path with spaces as one argument, e.g. C:\Program Files\App becomes
            // "C:\Program Files\App".
            return "\"" + str + "\"";
        }
        private static void LaunchUpdate(string newFilePath)
        {
            try
            {
                LogAdd("Install Path: " + installpath);
                if (File.Exists(newFilePath))
                {
                    LogAdd("Program Update ready to be installed!");
                    int exitCode;
                    const int RestartExitCode = 2000;
                    string updOutdir = Quote(installpath);
                    LogAdd("target Path: " + updOutdir);
                    // The switches ask the installer to run silently, not restart by itself,
                    // report a needed restart as exit code 2000 and install into installpath.
                    Process theProcess = Process.Start(newFilePath, " /silent /norestart /restartexitcode=" + RestartExitCode + " /dir=" + updOutdir);
                    // ExitCode can only be read once the process has exited, so this polls every
                    // 100 ms.
                    while (!theProcess.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                    exitCode = theProcess.ExitCode;
                    LogAdd("ExitCode: " + exitCode);
                    Thread.Sleep(2000);
                    // Cleanup runs whatever exit code the installer returned.
                    CleanupInstaller();
                    LogAdd("Program Update completed!");
                    // A Unix exit status keeps only the low 8 bits of the code that the installer returns.
                    if (exitCode == (Environment.OSVersion.Platform == PlatformID.Unix ? RestartExitCode & 0xFF : RestartExitCode))
                    {
                        // if restart
                        LogAdd("Restart required, restarting...");
                        // Restarts the machine at once, with a zero-second delay.
                        Process.Start("shutdown", "/r /t 0");
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are only logged, so Main still prints its finished message afterwards.
                LogAdd("Error in Launch Update " + ex.Message);
            }
        }
    }
}
