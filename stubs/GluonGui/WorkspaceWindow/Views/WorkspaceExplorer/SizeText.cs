// Stand-in for GluonGui's workspace explorer: a size in bytes as the explorer shows it (bytes, KB, MB, GB).
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class SizeText
    {
        public static string Get(long bytes)
        {
            string[] units = { "bytes", "KB", "MB", "GB" };
            double size = bytes;
            int unit = 0;

            for (; size >= 1024 && unit < units.Length - 1; unit++)
                size /= 1024;

            return unit == 0 ? string.Format("{0} bytes", bytes) : string.Format("{0:0.#} {1}", size, units[unit]);
        }
    }
}
