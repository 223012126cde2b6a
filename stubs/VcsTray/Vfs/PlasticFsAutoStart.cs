// Stand-in for the tray app's dynamic workspace file system (plasticfs): not part of this build, so its auto start is never on.
namespace VcsTray.Vfs
{
    public static class PlasticFsAutoStart
    {
        public static bool IsEnabled()
        {
            return IS_AVAILABLE;
        }

        const bool IS_AVAILABLE = false;
    }
}
