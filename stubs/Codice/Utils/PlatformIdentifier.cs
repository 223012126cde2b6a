// Stand-in for Codice.Utils: which operating system the program runs on.
using System;

namespace Codice.Utils
{
    public static class PlatformIdentifier
    {
        public static bool IsWindows()
        {
            return OperatingSystem.IsWindows();
        }

        public static bool IsMac()
        {
            return OperatingSystem.IsMacOS();
        }
    }
}
