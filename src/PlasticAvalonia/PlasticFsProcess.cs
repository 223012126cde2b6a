/*
 * Reports running only when a process named NAME exists and PlasticFsAutoStart also reports
 * auto-start enabled.
 */
using System.Diagnostics;

using VcsTray.Vfs;

namespace PlasticAvalonia
{
    public class PlasticFsProcess : IPlasticFsProcess
    {
        public bool IsRunning()
        {
            if (Process.GetProcessesByName(NAME).Length == 0)
                return false;

            return PlasticFsAutoStart.IsEnabled();
        }

        public const string NAME = "unityvcstray";
    }
}
