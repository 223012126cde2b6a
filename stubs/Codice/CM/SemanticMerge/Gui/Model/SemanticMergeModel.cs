// Stand-in for the Codice semantic merge model: the conflicts of a declaration grouped for the pending conflicts list,
// and the interfaces through which the views match differences, explain moves and launch a text diff tool.
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.CM.Client.Differences;

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public class ConflictContainer
    {
        public string Header { get; }
        public IList<Conflict> ConflictList { get; }

        public ConflictContainer(string header, IList<Conflict> conflictList)
        {
            Header = header;
            ConflictList = conflictList;
        }

        public bool HasUnsolvedConflicts()
        {
            return ConflictList.Any(c => !c.IsResolved());
        }

        public bool HasResolvedConflicts()
        {
            return ConflictList.Any(c => c.IsResolved());
        }
    }

    public class MoveMoveExplanation
    {
        public MovedMovedConflict Conflict { get; }

        public MoveMoveExplanation(MovedMovedConflict conflict)
        {
            Conflict = conflict;
        }
    }

    public interface IMoveExplanationCalculator
    {
        MoveMoveExplanation GetMoveMoveExplanation(MovedMovedConflict conflict);
    }

    public interface IDiffMatcher
    {
        void Match(Contributor contributor, Difference source, Difference target);
        void UnMatch(Contributor contributor, DiffChanged diff);
    }

    public interface IDifferencesExecutor
    {
        bool CheckIsValid();

        bool ShowDifferences(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            bool bCleanUpFile);

        bool ShowDifferencesWaitForExit(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            bool bCleanUpFile);
    }
}
