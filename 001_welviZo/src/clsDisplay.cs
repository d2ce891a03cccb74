using System;
using System.Windows.Forms;

namespace welviZo
{
    /// <summary>
    /// Shows the program's messages: the screen log on the main form, message boxes and the wait cursor.
    /// Every message is written to the log file too.
    /// </summary>
    public abstract class clsDisplay
    {
        public static void Note(string msg)
        {
            Form1.LogAdd(msg);
            Form1 form = Form1.MainForm;
            if (form == null || form.IsDisposed)
                return;

            MethodInvoker add = delegate { form.txtStatus.AppendText(msg + Environment.NewLine); };
            if (form.InvokeRequired)
                form.Invoke(add);
            else
                add();
        }

        public static void Error(string msg)
        {
            Form1.LogError(msg);
            MessageBox.Show(msg, "Background Processor Pro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Unhandled(Exception ex, string where)
        {
            Form1.LogError(where + "\r\n" + ex);
            Note("Error in " + where + ": " + ex.Message);
        }

        public static void Hourglass(bool wait)
        {
            if (Form1.MainForm != null)
                Form1.MainForm.Cursor = wait ? Cursors.WaitCursor : Cursors.Default;
        }
    }
}
