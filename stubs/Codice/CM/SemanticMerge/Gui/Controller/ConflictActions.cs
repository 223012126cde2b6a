// Stand-in for the Codice semantic merge: what the user can do with a conflict (diff its sides, explain a move) and
// how it can be resolved (a contributor, the 3-way text merge of the declaration, or for a declaration added on both
// sides, the 2-way merge or keeping both with the destination one renamed).
using System.Collections.Generic;

namespace Codice.CM.SemanticMerge.Gui.Merge
{
    public static class ConflictActions
    {
        public static List<ConflictAction> GetActionsForConflict(Conflict conflict)
        {
            List<ConflictAction> result = new List<ConflictAction>();

            if (!IsDeletion(conflict))
                result.Add(ConflictAction.DIFF_CONFLICT);

            if (conflict is MovedMovedConflict)
                result.Add(ConflictAction.EXPLAIN_MOVE);

            return result;
        }

        public static List<ResolveConflictAction> GetResolveActionsForConflict(Conflict conflict)
        {
            List<ResolveConflictAction> result = new List<ResolveConflictAction>
            {
                ResolveConflictAction.KEEP_SRC,
                ResolveConflictAction.KEEP_DST
            };

            if (IsDeletion(conflict))
                return result;

            if (conflict.SrcDiff.Type != DifferenceType.ADDED)
            {
                result.Add(ResolveConflictAction.MERGE);
                return result;
            }

            result.Add(ResolveConflictAction.TWO_WAY_MERGE);
            result.Add(ResolveConflictAction.RENAME);
            return result;
        }

        static bool IsDeletion(Conflict conflict)
        {
            return conflict.SrcDiff.Type == DifferenceType.DELETED ||
                conflict.DstDiff.Type == DifferenceType.DELETED;
        }
    }
}
