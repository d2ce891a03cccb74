/*
 * Drives Form1's menu and tray handlers by name through Helpers.Call, inside Helpers.OnWindow,
 * against the window Program creates. Most tests first pass the licence step with BehindLicence.
 * Replies to message boxes are set with Answer, and dialog handling is registered with OnDialog,
 * always before the handler call that raises them. Notepad runs as a PATH stub that records its
 * argument in the file named by NOTEPAD_LOG, and tests poll that file. The log file, screen log,
 * clipboard and app config are shared state, which the tests check directly or restore afterwards.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using welviZo;
using Xunit;

namespace Tests
{
    /// <summary>The window's menus and tray, through Form1's own handlers, on the window that Program makes.</summary>
    public class WindowTests
    {
        public WindowTests()
        {
            Helpers.StubsFirstOnPath();
        }

        [Fact]
        public void ScreenLogIsCopiedToTheClipboardAndCleared()
        {
            Helpers.OnWindow(() =>
            {
                Helpers.BehindLicence();
                clsDisplay.Note("Sync Process Starting...");
                Helpers.Call("mnuCopyScreenLog_Click", null, EventArgs.Empty);
                // The clipboard must hold the whole screen log, not just the last note.
                Assert.Equal(Helpers.ScreenLog, Clipboard.GetText());
                Assert.Contains("Sync Process Starting...", Clipboard.GetText());

                Helpers.Call("mnuClearScreenLog_Click", null, EventArgs.Empty);
                Assert.Equal("", Helpers.ScreenLog);
            });
        }

        [Fact]
        public void LogFileIsDeletedOnlyAfterYesAndAMissingOneIsReported()
        {
            Helpers.OnWindow(() =>
            {
                Helpers.BehindLicence();
                Form1.LogAdd("a line");
                // "No" to the delete prompt must leave the log file in place.
                Helpers.Answer("No");
                Helpers.Call("mnuDeleteLog_Click", null, EventArgs.Empty);
                Assert.True(File.Exists(Form1.LogFullName));

                Helpers.Answer("Yes");
                Helpers.Call("mnuDeleteLog_Click", null, EventArgs.Empty);
                Assert.DoesNotContain("a line", File.ReadAllText(Form1.LogFullName));   // a new log holds only what came after

                // With the file gone, the handler reports it as missing; that error line itself
                // lands in a newly written log, and "OK" dismisses the message.
                File.Delete(Form1.LogFullName);
                Helpers.Answer("OK");
                Helpers.Call("mnuDeleteLog_Click", null, EventArgs.Empty);
                Assert.Contains("ERROR: Missing file - " + Form1.LogFullName, File.ReadAllText(Form1.LogFullName));
            });
        }

        [Fact]
        public void ViewLogStartsNotepadWithTheLogFile()
        {
            string notepadLog = Path.Combine(Helpers.TempDir("np"), "notepad.log");
            Environment.SetEnvironmentVariable("NOTEPAD_LOG", notepadLog);
            Helpers.OnWindow(() =>
            {
                Helpers.BehindLicence();
                Form1.LogAdd("a line");
                Helpers.Call("mnuViewLog_Click", null, EventArgs.Empty);
            });
            // Checked after the window is closed, polling up to about 5 seconds for the stub
            // process to write its file.
            for (int i = 0; i < 50 && !File.Exists(notepadLog); i++)
                Thread.Sleep(100);
            Assert.Equal(Form1.LogFullName, File.ReadAllText(notepadLog).Trim());
        }

        [Fact]
        public void OptionsSavesAChangedSettingOnOkAndNotOnCancel()
        {
            // Pressing OK writes to this config file, so its text is kept and written back in
            // finally to avoid leaking 45 into other tests.
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string original = File.ReadAllText(config);
            try
            {
                Helpers.OnWindow(() =>
                {
                    Helpers.BehindLicence();
                    Action<Form, string, string> edit = (dialog, value, button) =>
                    {
                        DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
                        // Column 0 holds the setting key and column 1 its value; Single fails if
                        // the key is missing or listed twice.
                        grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "timerintervalminutes").Cells[1].Value = value;
                        dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                    };
                    Helpers.OnDialog(dialog => edit(dialog, "45", "Cancel"));
                    Helpers.Call("mnuOptions_Click", null, EventArgs.Empty);
                    // After Cancel the setting still reads 30.
                    Assert.Equal("30", ConfigurationManager.AppSettings.Get("timerintervalminutes"));

                    Helpers.OnDialog(dialog => edit(dialog, "45", "OK"));
                    Helpers.Call("mnuOptions_Click", null, EventArgs.Empty);
                    // The file is opened afresh rather than read through ConfigurationManager, to
                    // prove the value reached disk.
                    var saved = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
                    Assert.Equal("45", saved.AppSettings.Settings["timerintervalminutes"].Value);
                });
            }
            finally
            {
                File.WriteAllText(config, original);
                // Drops the cached appSettings section so later reads see the restored file.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Fact]
        public void AboutOpens()
        {
            Helpers.OnWindow(() =>
            {
                string title = null;
                // The callback records the title and clicks the dialog's only button, which lets
                // the handler call return.
                Helpers.OnDialog(dialog => { title = dialog.Text; dialog.Controls.OfType<Button>().Single().PerformClick(); });
                Helpers.Call("mnuAbout_Click", null, EventArgs.Empty);
                Assert.Equal("About", title);
            });
        }

        [Fact]
        public void TrayAndDoubleClickShowTheWindowAndMinimizingHidesIt()
        {
            Helpers.OnWindow(() =>
            {
                Helpers.BehindLicence();
                // After BehindLicence the window is expected to have gone to the tray.
                Assert.False(Form1.MainForm.Visible);   // hidden to the tray once shown
                foreach (string handler in new[] { "mnuTrayOpen_Click", "notifyIcon_DoubleClick", "notifyIcon_BalloonTipClicked" })
                {
                    Helpers.Call(handler, null, EventArgs.Empty);
                    // Showing may happen through queued messages, so the check waits for it.
                    Helpers.WaitFor(() => Form1.MainForm.Visible);
                    Assert.True(Form1.MainForm.Visible, handler);
                    // Hidden again so that each handler in the loop starts from the tray.
                    Form1.MainForm.Hide();
                }

                Helpers.Call("mnuTrayOpen_Click", null, EventArgs.Empty);
                // Minimizing alone must hide the window; the test never calls Hide here.
                Form1.MainForm.WindowState = FormWindowState.Minimized;
                Helpers.WaitFor(() => !Form1.MainForm.Visible);
                Assert.False(Form1.MainForm.Visible, "minimized");
            });
        }

        [Fact]
        public void ExitAsksWaitsForTheSyncAndCloses()
        {
            Helpers.OnWindow(() =>
            {
                Helpers.BehindLicence();
                Helpers.Call("mnuTrayOpen_Click", null, EventArgs.Empty);
                // "No" to the exit prompt keeps the window open.
                Helpers.Answer("No");
                Helpers.Call("mnuExit_Click", null, EventArgs.Empty);
                Assert.True(Form1.MainForm.Visible);

                // processSyncing is held true for 1.5 seconds on another thread, and exit must
                // block until it is cleared. The 1400 ms bound leaves 100 ms of slack for timer
                // precision.
                Form1.processSyncing = true;
                new Thread(() => { Thread.Sleep(1500); Form1.processSyncing = false; }).Start();
                var watch = Stopwatch.StartNew();
                Helpers.Answer("Yes");
                Helpers.Call("mnuTrayExit_Click", null, EventArgs.Empty);
                Assert.True(watch.ElapsedMilliseconds >= 1400, "did not wait for the sync");
                Assert.False(Form1.MainForm.Visible);
                // Closing is expected to log the stop of the background processor.
                Assert.Contains("BackgroundProcessor exited", File.ReadAllText(Form1.LogFullName));
            });
        }
    }
}
