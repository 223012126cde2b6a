// Stand-in for the Codice utilities: opens an address in the system's browser, reporting whether it could.
using System.ComponentModel;
using System.Diagnostics;

namespace Codice.Utils
{
    public static class OpenBrowser
    {
        public static bool TryOpen(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
