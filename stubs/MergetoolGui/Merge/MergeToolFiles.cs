// Stand-in for the MergetoolGui library: the title of a merge window, the contributor names of its headers, the
// option entries of its files, saving a whole contributor as the result, and what the user chose when leaving.
using System.IO;

using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

namespace MergetoolGui.Merge
{
    public enum ExitResultTypes
    {
        Exit,
        Save,
        Cancel
    }

    public static class MergeWindowTitle
    {
        public static string GetWindowTitle(MergeToolInfo toolInfo)
        {
            return string.Format("{0} - {1}", GetName(toolInfo.Left), GetName(toolInfo.Right));
        }

        static string GetName(MergeFileInfo fileInfo)
        {
            return string.IsNullOrEmpty(fileInfo.SymbolicName) ?
                Path.GetFileName(fileInfo.FileName) : fileInfo.SymbolicName;
        }
    }

    public static class MergeSpecFormatter
    {
        public static string GetContributorSpec(string symbolicName)
        {
            return string.IsNullOrEmpty(symbolicName) ? string.Empty : symbolicName.Trim();
        }
    }

    public static class ContributorSaver
    {
        public static bool SaveFileAs(string contributorFile, string resultFile)
        {
            if (!File.Exists(contributorFile))
                return false;

            if (File.Exists(resultFile))
                SaveFileOperations.SetWritable(resultFile);

            File.Copy(contributorFile, resultFile, true);
            return true;
        }
    }

    public static class EntryDataBuilder
    {
        public static EntryData BuildEntryDataFromMergeFileInfo(MergeFileInfo fileInfo)
        {
            return new EntryData
            {
                File = fileInfo.FileName,
                SymbolicName = fileInfo.SymbolicName,
                Encoding = fileInfo.Encoding
            };
        }

        public static EntryData BuildResultEntryData(MergeToolInfo toolInfo)
        {
            return new EntryData
            {
                File = toolInfo.ResultFile,
                Encoding = toolInfo.ResultEncoding
            };
        }

        public static EntryData BuildEntryDataFromSemanticMergeFileInfo(SemanticMergeFileInfo fileInfo)
        {
            return new EntryData
            {
                File = fileInfo.FileName,
                SymbolicName = fileInfo.SymbolicName,
                Encoding = fileInfo.Encoding
            };
        }

        public static EntryData BuildResultEntryData(ItemContributors itemContributors)
        {
            return new EntryData
            {
                File = itemContributors.ResultFile,
                Encoding = itemContributors.ResultEncoding
            };
        }
    }
}
