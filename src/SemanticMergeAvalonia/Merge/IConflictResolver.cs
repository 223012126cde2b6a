/*
 * Contracts for resolving a semantic merge conflict with an action, and for setting the current
 * conflict directly or from a line in a contributor or in the result.
 */
using Codice.CM.SemanticMerge;

namespace SemanticMergeAvalonia.Merge
{
    internal interface IConflictResolver
    {
        void ResolveConflict(Conflict conflict, ResolveConflictAction action, params string[] renameParams);
    }

    internal interface ICurrentConflictUpdater
    {
        void SetCurrentConflict(Conflict conflict);
        void SetCurrentConflictFromContributors(Contributor contributor, int line);
        void SetCurrentConflictFromResult(int line);
    }
}
