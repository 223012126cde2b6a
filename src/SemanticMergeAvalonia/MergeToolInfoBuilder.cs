/*
 * Builds MergeToolInfo records for a text three-way merge of base, source and destination files.
 * Each side gets its path, symbolic name and an encoding detected from the file; the record is
 * flagged automatic with partial resolution, and the result encoding is either the one given or
 * derived from the three side encodings.
 */
using System.Text;

using Codice.Client.BaseCommands;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

namespace SemanticMergeAvalonia
{
    internal static class MergeToolInfoBuilder
    {
        internal static MergeToolInfo BuildTxtMergeToolInfo(
            string basePath,
            string srcPath,
            string dstPath,
            string baseSymbolicName,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string resultPath)
        {
            // The short overload leaves syntaxType, defaultEncoding and resultEncoding null, so
            // the result encoding is always calculated.
            return BuildTxtMergeToolInfo(
                basePath, srcPath, dstPath,
                baseSymbolicName, srcSymbolicName, dstSymbolicName,
                comparisonMethod, null, null, resultPath, null);
        }

        internal static MergeToolInfo BuildTxtMergeToolInfo(
            string basePath,
            string srcPath,
            string dstPath,
            string baseSymbolicName,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            string resultPath,
            Encoding resultEncoding)
        {
            MergeToolInfo result = new MergeToolInfo();

            result.Base = BuildTxtFileInfo(basePath, baseSymbolicName, defaultEncoding);
            result.Left = BuildTxtFileInfo(srcPath, srcSymbolicName, defaultEncoding);
            result.Right = BuildTxtFileInfo(dstPath, dstSymbolicName, defaultEncoding);

            result.Automatic = true;
            result.ComparisonMethod = comparisonMethod;

            result.MergeResolutionType = MergeResolutionType.Partial;

            // A null syntaxType keeps whatever default MergeToolInfo holds instead of overwriting
            // it.
            if (syntaxType != null)
                result.SyntaxType = syntaxType;

            result.ResultFile = resultPath;

            // An explicit resultEncoding wins; only when it is null are the base, left and right
            // encodings combined, which is why the three side records must be built first.
            result.ResultEncoding = resultEncoding ?? MergeEncodingCalculator.CalculateResultEncoding(
                result.Base.Encoding,
                result.Left.Encoding,
                result.Right.Encoding);

            return result;
        }

        static MergeFileInfo BuildTxtFileInfo(
            string path,
            string name,
            Encoding defaultEncoding)
        {
            // Layers encoding detection on top of the path and name set by BuildBasicFileInfo.
            MergeFileInfo result = BuildBasicFileInfo(path, name);
            result.Encoding = BaseServices.CalcFileEncoding(path, defaultEncoding);
            return result;
        }

        static MergeFileInfo BuildBasicFileInfo(
            string path,
            string name)
        {
            MergeFileInfo result = new MergeFileInfo();
            result.FileName = path;
            result.SymbolicName = name;
            return result;
        }
    }
}
