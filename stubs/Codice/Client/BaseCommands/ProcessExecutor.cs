// Stand-in for the Codice client base commands: starts a program, optionally waiting for it to end.
using System.Diagnostics;

namespace Codice.Client.BaseCommands
{
    public static class ProcessExecutor
    {
        public static void Execute(string program, string arguments, bool waitForExit, bool hideWindow = false)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.CreateNoWindow = hideWindow;
            startInfo.UseShellExecute = false;

            using (Process process = Process.Start(startInfo))
            {
                if (waitForExit)
                    process.WaitForExit();
            }
        }
    }
}
