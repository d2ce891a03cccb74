// Stand-in for the Windows setup program that a program update holds (a host program, not rebuilt):
// setup.exe /silent /norestart /restartexitcode=N /dir="<installdir>" copies the files beside it into
// <installdir> and exits 0, or N when the update holds a file named restart.required.
using System;
using System.IO;
using System.Linq;

static class Setup
{
    static int Main(string[] args)
    {
        string Switch(string name) => args.Where(a => a.StartsWith("/" + name + "=", StringComparison.OrdinalIgnoreCase))
            .Select(a => a.Substring(name.Length + 2).Trim('"')).FirstOrDefault();
        string dir = Switch("dir");
        if (dir == null)
        {
            Console.Error.WriteLine("setup: no /dir given");
            return 1;
        }
        string self = typeof(Setup).Assembly.Location;
        string from = Path.GetDirectoryName(self);
        Directory.CreateDirectory(dir);
        bool restart = false;
        foreach (string file in Directory.GetFiles(from))
        {
            string name = Path.GetFileName(file);
            if (name == "restart.required")
                restart = true;
            else if (file != self)
                File.Copy(file, Path.Combine(dir, name), true);
        }
        return restart ? int.Parse(Switch("restartexitcode") ?? "0") : 0;
    }
}
