using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using welviZo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Helpers
    {
        public const string Shop = "1001";
        public const string Api = "http://127.0.0.1:5080";

        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>A folder name of letters only, so that no path holds the shop id.</summary>
        public static string TempDir(string prefix)
        {
            var rnd = new Random();
            string dir = Path.Combine(Path.GetTempPath(), prefix + new string(Enumerable.Range(0, 10).Select(_ => (char)('a' + rnd.Next(26))).ToArray()));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>stubs/ first on PATH, as the start command sets it (Notepad.exe, shutdown).</summary>
        public static void StubsFirstOnPath()
        {
            string stubs = Path.Combine(Root, "stubs");
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
                Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public static string Run(string file, string args, string workdir = null, string input = "")
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true, WorkingDirectory = workdir ?? Root };
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(120000), file + " did not end");
                return output;
            }
        }

        /// <summary>A stand-in Materials Manager install (stubs/make-install.sh).</summary>
        public static string MakeInstall()
        {
            string dir = TempDir("mm");
            Run("bash", "stubs/make-install.sh \"" + dir + "\"");
            return dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The state that Start and InitData leave behind a licence check that passed, set by the test
        /// (no licence is made): paths of the install, the shop id and the server.
        /// </summary>
        public static string BehindLicence(string install = null)
        {
            install = install ?? MakeInstall();
            Form1.AppPath = install;
            Form1.LogFolder = Path.Combine(install, "Logs") + Path.DirectorySeparatorChar;
            Form1.InitLog();
            Form1.LocalProgramPath = install;
            Form1.LocalINIPath = install + "Materials Manager.ini";
            Form1.LocaldBPath = install + "MMData.mdb";
            Form1.mdbConnectionString = "Provider = Microsoft.Jet.OLEDB.4.0; Data Source = " + Form1.LocaldBPath + "; User Id = ; Password=;";
            Form1.AzureBaseURL = Api;
            Form1.LocalShopID = Shop;
            Form1.Initialized = true;
            return install;
        }

        public static object Call(string method, params object[] args)
        {
            MethodInfo info = typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            return info.Invoke(info.IsStatic ? null : Form1.MainForm, args);
        }

        public static T Field<T>(string name, object owner = null)
        {
            object o = owner ?? Form1.MainForm;
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Runs the action on a thread of its own that makes and shows the window as Program does.</summary>
        public static void OnWindow(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Shown as Application.Run shows it: Form1_Load runs Start() (here it stops at the licence
                    // check; the instance check is passed as on a restart), and Form1_Shown hides it to the tray.
                    Form1.rerunstartup = true;
                    Form1.MainForm = new Form1();
                    Form1.MainForm.Show();
                    Application.DoEvents();
                    action();
                }
                catch (Exception ex) { error = ex; }
                finally
                {
                    if (!Form1.MainForm.IsDisposed)
                    {
                        // The tray icon is taken down first, as CloseMainWindow does; left up, its finalizer hangs under Mono.
                        Field<NotifyIcon>("notifyIcon").Visible = false;
                        Form1.MainForm.Dispose();
                    }
                    Form1.MainForm = null;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("on the window: " + error.Message, error);
        }

        /// <summary>Lets the window's messages (the window manager's answers, Invoke from a sync) arrive until done.</summary>
        public static void WaitFor(Func<bool> done, int seconds = 3)
        {
            for (int i = 0; i < seconds * 10 && !done(); i++)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        /// <summary>Does the action on the next dialog that opens over the window.</summary>
        public static void OnDialog(Action<Form> action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form1.MainForm && f.Visible);
                if (dialog != null)
                {
                    timer.Dispose();
                    action(dialog);
                }
            };
            timer.Start();
        }

        /// <summary>Answers the next message box or dialog with the button of that text.</summary>
        public static void Answer(string button)
        {
            OnDialog(dialog => dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick());
        }

        public static object Scalar(string db, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + db))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn))
                    return cmd.ExecuteScalar();
            }
        }

        public static string ScreenLog { get { return Form1.MainForm.txtStatus.Text; } }
    }
}
