/*
 * Maps a conflict resolution action to its localized result label. The destination revision is
 * labeled as yours and the source revision as theirs. UseDestinationRevisionForAll and
 * SkipMergeAllInSameFile share the "use yours for all" label. Any action without a case gets an
 * empty string. ResolvedConflictStatus formats its status template with this label.
 */
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;

namespace SemanticMergeAvalonia.Merge
{
    internal static class ResolveConflictActionText
    {
        internal static string GetActionText(ResolveConflictAction action)
        {
            switch (action)
            {
                case ResolveConflictAction.UseDestinationRevision:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseYours);
                case ResolveConflictAction.UseSourceRevision:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseTheirs);
                case ResolveConflictAction.UseBaseRevision:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseBase);
                case ResolveConflictAction.SolveConflict:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultSolveConflict);
                case ResolveConflictAction.UseDestinationRevisionForAll:
                case ResolveConflictAction.SkipMergeAllInSameFile:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseYoursForAll);
                case ResolveConflictAction.UseSourceRevisionForAll:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseTheirsForAll);
                case ResolveConflictAction.UseBaseRevisionForAll:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.ConflictResultUseBaseForAll);
                // Unmapped actions give callers an empty label rather than an exception.
                default:
                    return string.Empty;
            }
        }
    }
}
