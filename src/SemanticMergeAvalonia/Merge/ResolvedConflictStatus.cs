/*
 * Builds the status text for a conflict. Automatic conflicts are checked first and get a fixed
 * text. A resolved conflict gets a template chosen by its resolution action, filled with that
 * action's label from ResolveConflictActionText. An unresolved conflict gets an empty string.
 */
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;

namespace SemanticMergeAvalonia.Merge
{
    internal static class ResolvedConflictStatus
    {
        internal static string GetStatus(Conflict conflict)
        {
            if (conflict.IsAutomatic())
                return SemanticLocalization.GetString(SemanticLocalization.Name.ResolvedConflictAuto);

            if (conflict.IsResolved())
                return string.Format(
                    GetResolvedConflictText(conflict.ConflictResolutionOption),
                    ResolveConflictActionText.GetActionText(conflict.ConflictResolutionOption));

            return string.Empty;
        }

        static string GetResolvedConflictText(ResolveConflictAction resolveConflictAction)
        {
            // Skip and destination-for-all each have their own template, and every other action
            // uses the generic resolved template.
            if (resolveConflictAction == ResolveConflictAction.SkipMergeAllInSameFile)
                return SemanticLocalization.GetString(SemanticLocalization.Name.ResolvedConflictWithSkip);

            if (resolveConflictAction == ResolveConflictAction.UseDestinationRevisionForAll)
                return SemanticLocalization.GetString(SemanticLocalization.Name.ResolvedConflictForAll);

            return SemanticLocalization.GetString(SemanticLocalization.Name.ResolvedConflict);
        }
    }
}
