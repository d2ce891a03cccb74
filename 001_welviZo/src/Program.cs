using System;
using System.Windows.Forms;

namespace welviZo
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            clsObjects.CommandLine = new clsCmdLine(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1.MainForm = new Form1();
            Application.Run(Form1.MainForm);
        }
    }
}
