/*
 * Holds a static command-line object and a helper that starts an external program, can wait for it
 * to end, and reports whether the launch worked.
 */
using System;
using System.Diagnostics;

namespace welviZo
{
    public abstract class clsObjects
    {
        public static clsCmdLine CommandLine;

        #region Core methods

        /// <summary>
        /// Returns true once the process has started and any wait has ended, even when a timed wait
        /// runs out before the program finishes. With WaitForExit false it returns right after the
        /// start, and a WaitMS of zero or less waits with no limit. Any exception goes to
        /// clsDisplay.Unhandled and the result stays false.
        /// </summary>
        public static bool ShellToEXE(string EXEFileName, string Args, ProcessWindowStyle WindowStyle, bool WaitForExit, int WaitMS)
        {
            bool Success = false;
            try
            {
                // Disposing the Process object at the end of this block releases its handle but
                // does not stop the launched program.
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = EXEFileName;
                    proc.StartInfo.Arguments = Args;
                    proc.StartInfo.WindowStyle = WindowStyle;
                    proc.Start();
                    if (WaitForExit)
                    {
                        if (WaitMS > 0)
                        {
                            proc.WaitForExit(WaitMS);
                        }
                        else
                        {
                            proc.WaitForExit();
                        }

                    }
                }
                Success = true;
            }
            catch (Exception exc)
            {
                clsDisplay.Unhandled(exc, "");
            }

            return Success;
        }

        #endregion
    }
}
