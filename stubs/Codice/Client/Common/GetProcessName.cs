// Stand-in for the client library's program names: the executable of the running Gluon program, to start it again.
using System;
using System.Diagnostics;

namespace Codice.Client.Common
{
    public static class GetProcessName
    {
        public static string ForGluonX()
        {
            return Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule.FileName;
        }
    }
}
