// Stand-in for the MergetoolGui library: the color of a conflict's blocks once the user solves or unsolves it, and
// the marks of the merge blocks for the summary beside the scroll bar.
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public static class BorderColorRegionsUpdater
    {
        public static void UpdateRegionsColorForConflict(
            ConflictManagerInfo conflict,
            MergeRegions regions,
            SplitterRegions splitterRegions,
            bool isConflictUnsolved)
        {
            if (conflict == null || conflict.Conflict.Type == FileConflictTypes.Automatic)
                return;

            ArgbColor color = isConflictUnsolved ?
                ColorConfiguration.Value.ConflictColor : ColorConfiguration.Value.SolvedConflictColor;

            foreach (ContributorManagerInfo contributor in conflict.Contributors)
                contributor.ContributorDifferenceRegion.Color = color;

            conflict.ConflictRegion.Color = color;
        }
    }

    public static class MergeSummaryDrawBuilder
    {
        public static List<DiffSummaryDraw> BuildSummaryDraws(
            List<ConflictManagerInfo> conflicts,
            IConflictSolvedStatusProvider conflictSolvedStatusProvider)
        {
            List<DiffSummaryDraw> result = new List<DiffSummaryDraw>();

            foreach (ConflictManagerInfo conflict in conflicts)
            {
                ArgbColor color = conflictSolvedStatusProvider.IsConflictUnsolved(conflict) ?
                    ColorConfiguration.Value.ConflictColor : conflict.ConflictRegion.Color;

                result.Add(new DiffSummaryDraw(
                    conflict.VirtualInitialPosition,
                    conflict.VirtualEndPosition - conflict.VirtualInitialPosition,
                    color));
            }

            return result;
        }
    }
}
