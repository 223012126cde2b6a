// Stand-in for the Codice semantic merge controller: the text tools a semantic merge falls back to, a 3-way merge
// of base, source and destination into a result file, and a 2-way merge that edits the destination.
using System.Text;

using Codice.CM.Client.Differences;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public interface I3WayMergeExecutor
    {
        bool CheckIsValid();
        bool Merge(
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
            Encoding resultEncoding);
    }

    public interface I2WayMergeExecutor
    {
        bool CheckIsValid();
        bool Merge(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            string pathForEdition,
            Encoding resultEncoding);
    }
}
