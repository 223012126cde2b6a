/*
 * Builds the DiffViewerData records consumed by the diff viewer, filling the left and right
 * entries with path, symbolic name and detected encoding. Both builders force text-only mode; the
 * two-way merge variant also sets an edit path, while the plain diff variant marks both files for
 * deletion when cleanup is requested.
 */
using System.IO;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.CM.Client.Differences.Graphic;

namespace SemanticMergeAvalonia
{
    internal class DiffToolInfoBuilder
    {
        internal static DiffViewerData Build2WayMergeInfo(
            string srcPath,
            string dstPath,
            string srcSymbolicName,
            string dstSymbolicName,
            Encoding defaultEncoding,
            string pathForEdition)
        {
            DiffViewerData result = new DiffViewerData();

            FillDiffEntryData(srcPath, srcSymbolicName, defaultEncoding, result.Left);
            FillDiffEntryData(dstPath, dstSymbolicName, defaultEncoding, result.Right);

            result.Extension = GetExtension(srcPath, dstPath);
            result.PathForEdition = pathForEdition;
            result.IsTextModeOnlyDiff = true;

            return result;
        }

        internal static DiffViewerData BuildDiffInfo(
            string srcPath,
            string dstPath,
            string srcSymbolicName,
            string dstSymbolicName,
            Encoding defaultEncoding,
            bool bCleanUpFile)
        {
            DiffViewerData result = new DiffViewerData();

            FillDiffEntryData(srcPath, srcSymbolicName, defaultEncoding, result.Left);
            FillDiffEntryData(dstPath, dstSymbolicName, defaultEncoding, result.Right);

            result.Extension = GetExtension(srcPath, dstPath);
            result.IsTextModeOnlyDiff = true;
            result.DeleteLeftFile = bCleanUpFile;
            result.DeleteRightFile = bCleanUpFile;

            return result;
        }

        static void FillDiffEntryData(
            string path,
            string name,
            Encoding defaultEncoding,
            EntryData data)
        {
            data.File = path;
            data.SymbolicName = name;
            // The encoding is detected from the file at path, with defaultEncoding passed along to
            // CalcFileEncoding.
            data.Encoding = BaseServices.CalcFileEncoding(path, defaultEncoding);
        }

        static string GetExtension(string srcPath, string dstPath)
        {
            // The destination extension wins unless dstPath is null or empty: srcPath "a.cs" with
            // dstPath "" gives ".cs", while dstPath "b.txt" would give ".txt".
            if (string.IsNullOrEmpty(dstPath))
                return Path.GetExtension(srcPath);

            return Path.GetExtension(dstPath);
        }
    }
}
