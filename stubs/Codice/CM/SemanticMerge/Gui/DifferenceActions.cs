// Stand-in for the Codice semantic merge GUI logic: the match actions a difference of the outline offers, finding a
// match for an added or deleted declaration, or undoing a match.
using System.Collections.Generic;
using System.Linq;

namespace Codice.CM.SemanticMerge.Gui
{
    public enum DiffContainerType
    {
        Source,
        Destination
    }

    public enum DifferenceAction
    {
        FindMatch,
        Unmatch
    }

    public static class DifferenceActionResolver
    {
        public static IList<DifferenceAction> GetActionsWithMatchUnmatch(
            Difference difference,
            DiffContainerType container,
            IList<Conflict> solvedConflicts,
            bool hasAddedDifferences,
            bool hasDeletedDifferences)
        {
            List<DifferenceAction> result = new List<DifferenceAction>();

            if (IsInConflict(difference, container, solvedConflicts))
                return result;

            if (difference.Type == DifferenceType.ADDED && hasDeletedDifferences ||
                difference.Type == DifferenceType.DELETED && hasAddedDifferences)
                result.Add(DifferenceAction.FindMatch);

            if (difference is DiffMoved)
                result.Add(DifferenceAction.Unmatch);

            return result;
        }

        static bool IsInConflict(Difference difference, DiffContainerType container, IList<Conflict> conflicts)
        {
            return conflicts.Any(c =>
                (container == DiffContainerType.Source ? c.SrcDiff : c.DstDiff) == difference);
        }
    }
}
