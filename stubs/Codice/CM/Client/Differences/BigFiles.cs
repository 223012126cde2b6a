// Stand-in for the Codice differences library: files over a fixed size are diffed only on demand, once their
// contents are downloaded (the local store's are on disk already, so downloading marks them available); the
// message says which files they are and how big.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Client.Differences.Graphic;

namespace Codice.CM.Client.Differences
{
    public interface IBigFileChecker
    {
        bool IsBigFile(string file);
    }

    public interface IBigFileDownloader
    {
        bool IsDownloaded(string file);
        void DownloadFiles(DiffViewerData data, Func<bool> isCancelled);
    }

    public class BigFileChecker : IBigFileChecker
    {
        bool IBigFileChecker.IsBigFile(string file)
        {
            return File.Exists(file) && new FileInfo(file).Length > BIG_FILE_SIZE;
        }

        const long BIG_FILE_SIZE = 10 * 1024 * 1024;
    }

    public class BigFileDownloader : IBigFileDownloader
    {
        bool IBigFileDownloader.IsDownloaded(string file)
        {
            lock (mDownloadedFiles)
                return mDownloadedFiles.Contains(file);
        }

        void IBigFileDownloader.DownloadFiles(DiffViewerData data, Func<bool> isCancelled)
        {
            foreach (EntryData entry in BigFileDiffCalculator.GetFileEntries(data))
            {
                if (isCancelled != null && isCancelled())
                    return;

                lock (mDownloadedFiles)
                    mDownloadedFiles.Add(entry.File);
            }
        }

        readonly HashSet<string> mDownloadedFiles = new HashSet<string>();
    }

    public static class BigFileDiffCalculator
    {
        public static bool IsBigFileDiff(
            DiffViewerData data, IBigFileDownloader downloader, IBigFileChecker checker)
        {
            foreach (EntryData entry in GetFileEntries(data))
            {
                if (checker.IsBigFile(entry.File) &&
                    (downloader == null || !downloader.IsDownloaded(entry.File)))
                    return true;
            }

            return false;
        }

        internal static List<EntryData> GetFileEntries(DiffViewerData data)
        {
            List<EntryData> result = new List<EntryData>();

            foreach (EntryData entry in new EntryData[] { data.Left, data.Right })
            {
                if (entry != null && !string.IsNullOrEmpty(entry.File))
                    result.Add(entry);
            }

            return result;
        }
    }

    public class BigFileDisplayData
    {
        public string Message { get; private set; }

        public static BigFileDisplayData Build(DiffViewerData data, IBigFileDownloader downloader)
        {
            List<string> files = BigFileDiffCalculator.GetFileEntries(data).ConvertAll(
                entry => string.Format("{0} ({1})", entry.SymbolicName, GetSizeText(entry.File)));

            string message = string.Format(
                "Big files are only compared on demand: {0}.", string.Join(", ", files));

            if (downloader != null)
                message += " Their content is downloaded first.";

            return new BigFileDisplayData { Message = message };
        }

        static string GetSizeText(string file)
        {
            double size = File.Exists(file) ? new FileInfo(file).Length : 0;
            int unit = 0;

            while (size >= 1024 && unit < mUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return string.Format("{0:0.#} {1}", size, mUnits[unit]);
        }

        static readonly string[] mUnits = new string[] { "bytes", "KB", "MB", "GB" };
    }
}
