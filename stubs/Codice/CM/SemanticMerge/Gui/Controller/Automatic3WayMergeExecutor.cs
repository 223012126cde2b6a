// Stand-in for the Codice semantic merge controller: the 3-way text merge that runs without a window, writing the
// result when no change conflicts and failing otherwise.
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public class Automatic3WayMergeExecutor : I3WayMergeExecutor
    {
        bool I3WayMergeExecutor.CheckIsValid()
        {
            return true;
        }

        bool I3WayMergeExecutor.Merge(
            string baseFile,
            string srcFile,
            string dstFile,
            string baseSymbolicName,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            string resultFile,
            Encoding resultEncoding)
        {
            MergeToolInfo toolInfo = new MergeToolInfo();
            toolInfo.Base = new MergeFileInfo { FileName = baseFile, Encoding = defaultEncoding };
            toolInfo.Left = new MergeFileInfo { FileName = srcFile, Encoding = defaultEncoding };
            toolInfo.Right = new MergeFileInfo { FileName = dstFile, Encoding = defaultEncoding };
            toolInfo.ComparisonMethod = comparisonMethod;

            MergeInfo mergeInfo = new MergeInfo(toolInfo);

            if (mergeInfo.Conflicts.NumNotAutomaticConflicts > 0)
                return false;

            AutomaticMergeResultGenerator.GenerateResultFile(
                mergeInfo.BaseFile, mergeInfo.SrcFile, mergeInfo.DstFile,
                mergeInfo.Conflicts, resultFile, resultEncoding);
            return true;
        }
    }
}
