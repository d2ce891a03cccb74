using System;
using System.Linq;

namespace welviZo
{
    /// <summary>
    /// The program's command line: a switch is given as its name, with or without a leading - or /.
    /// </summary>
    public class clsCmdLine
    {
        private readonly string[] m_args;

        public clsCmdLine(string[] args)
        {
            m_args = args ?? new string[0];
        }

        public bool GetBool(string name)
        {
            return m_args.Any(a => string.Equals(a.TrimStart('-', '/'), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
