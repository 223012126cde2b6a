// Stand-in for PlasticGui's workspace details: the size of a workspace folder's files on disk (not its .plastic metadata
// folder), counted in the background until cancelled.
using System;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public static class DirectorySizeCalculator
    {
        public static void Calculate(
            string path, Action<string> showSize, IProgressControls progressControls, CancelToken cancelToken)
        {
            long size = 0;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => size = GetSize(new DirectoryInfo(path), cancelToken),
                () =>
                {
                    if (cancelToken.IsCancelled)
                        return;

                    showSize(waiter.Exception != null ?
                        waiter.Exception.Message : FormatSize(size));
                });
        }

        static string FormatSize(long size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;

            for (; value >= 1024 && unit < units.Length - 1; unit++)
                value /= 1024;

            return string.Format("{0:0.##} {1}", value, units[unit]);
        }

        static long GetSize(DirectoryInfo directory, CancelToken cancelToken)
        {
            long result = 0;

            if (!directory.Exists)
                return result;

            string metadataFolder = Path.Combine(directory.FullName, METADATA_FOLDER) + Path.DirectorySeparatorChar;

            foreach (FileInfo file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                if (cancelToken.IsCancelled)
                    break;

                if (!file.FullName.StartsWith(metadataFolder, StringComparison.Ordinal))
                    result += file.Length;
            }

            return result;
        }

        const string METADATA_FOLDER = ".plastic";
    }
}
