// Stand-in for the MergetoolGui library: what the merge tool paints, the colored blocks of each contributor and of
// the result, the blocks the splitters join, the changed characters inside lines, and the virtual lines that keep
// the four texts aligned (a block takes as many virtual lines as its longest contributor).
using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public class MergeDrawingInfo
    {
        public List<ConflictManagerInfo> Conflicts { get; }
        public List<int> UnSolvedConflictsIndexes { get; }
        public MergeVirtualLinesMapping Mapping { get; set; }
        public MergeRegions MergeRegions { get; } = new MergeRegions();
        public SplitterRegions SplitterRegions { get; } = new SplitterRegions();
        public MergeInsideLineRegions InsideLineRegions { get; }
        public List<int> RemovedResultLines { get; } = new List<int>();

        internal MergeDrawingInfo(
            List<ConflictManagerInfo> conflicts,
            MergeVirtualLinesMapping mapping,
            MergeInsideLineRegions insideLineRegions)
        {
            Conflicts = conflicts;
            Mapping = mapping;
            InsideLineRegions = insideLineRegions;
            UnSolvedConflictsIndexes = new List<int>();

            for (int i = 0; i < conflicts.Count; i++)
            {
                if (conflicts[i].Conflict.Type != FileConflictTypes.Automatic)
                    UnSolvedConflictsIndexes.Add(i);

                MergeRegions.Src.Add(conflicts[i].Contributors[SRC].ContributorDifferenceRegion);
                MergeRegions.Base.Add(conflicts[i].Contributors[BASE].ContributorDifferenceRegion);
                MergeRegions.Dst.Add(conflicts[i].Contributors[DST].ContributorDifferenceRegion);
            }

            MergeLayout.FillResultRegions(conflicts, MergeRegions.Result);
            SplitterRegions.SrcBase = new SplitterSideRegions(MergeRegions.Src, MergeRegions.Base);
            SplitterRegions.BaseDst = new SplitterSideRegions(MergeRegions.Base, MergeRegions.Dst);
        }

        internal const int SRC = 0;
        internal const int BASE = 1;
        internal const int DST = 2;
    }

    public class MergeRegions
    {
        public List<ColorTextRegion> Src { get; } = new List<ColorTextRegion>();
        public List<ColorTextRegion> Base { get; } = new List<ColorTextRegion>();
        public List<ColorTextRegion> Dst { get; } = new List<ColorTextRegion>();
        public List<ColorTextRegion> Result { get; } = new List<ColorTextRegion>();
    }

    public class SplitterRegions
    {
        public SplitterSideRegions SrcBase { get; internal set; }
        public SplitterSideRegions BaseDst { get; internal set; }
    }

    public class SplitterSideRegions
    {
        public List<ColorTextRegion> Left { get; }
        public List<ColorTextRegion> Right { get; }

        internal SplitterSideRegions(List<ColorTextRegion> left, List<ColorTextRegion> right)
        {
            Left = left;
            Right = right;
        }
    }

    public class MergeInsideLineRegions
    {
        public Dictionary<int, List<ColorInsideLineTextRegion>> Src { get; internal set; }
        public Dictionary<int, List<ColorInsideLineTextRegion>> Base { get; internal set; }
        public Dictionary<int, List<ColorInsideLineTextRegion>> Dst { get; internal set; }
    }

    internal static class MergeLayout
    {
        internal static MergeVirtualLinesMapping BuildMapping(
            List<ConflictManagerInfo> conflicts, int srcLines, int baseLines, int dstLines, int resultLines)
        {
            MergeVirtualLinesMapping result = new MergeVirtualLinesMapping();
            int[] previousEnds = new int[4];

            foreach (ConflictManagerInfo conflict in conflicts)
            {
                int[] starts = GetLines(conflict, r => r.InitialLine);
                int[] ends = GetLines(conflict, r => r.EndLine);

                AddLines(result, previousEnds, starts);
                conflict.VirtualInitialPosition = result.Src.Count;
                AddLines(result, starts, ends);
                conflict.VirtualEndPosition = result.Src.Count;

                foreach (ContributorManagerInfo contributor in conflict.Contributors)
                    contributor.VirtualInitialPosition = conflict.VirtualInitialPosition;

                previousEnds = ends;
            }

            AddLines(result, previousEnds, new int[] { srcLines, baseLines, dstLines, resultLines });
            return result;
        }

        internal static void FillResultRegions(List<ConflictManagerInfo> conflicts, List<ColorTextRegion> regions)
        {
            regions.Clear();

            foreach (ConflictManagerInfo conflict in conflicts)
                regions.Add(conflict.ConflictRegion);
        }

        static int[] GetLines(ConflictManagerInfo conflict, Func<ColorTextRegion, int> line)
        {
            return new int[]
            {
                line(conflict.Contributors[MergeDrawingInfo.SRC].ContributorDifferenceRegion),
                line(conflict.Contributors[MergeDrawingInfo.BASE].ContributorDifferenceRegion),
                line(conflict.Contributors[MergeDrawingInfo.DST].ContributorDifferenceRegion),
                line(conflict.ConflictRegion)
            };
        }

        static void AddLines(MergeVirtualLinesMapping mapping, int[] starts, int[] ends)
        {
            List<int>[] lists = new List<int>[] { mapping.Src, mapping.Base, mapping.Dst, mapping.Result };
            int height = 0;

            for (int i = 0; i < lists.Length; i++)
                height = Math.Max(height, ends[i] - starts[i]);

            for (int line = 0; line < height; line++)
            {
                for (int i = 0; i < lists.Length; i++)
                    lists[i].Add(starts[i] + line < ends[i] ? starts[i] + line : -1);
            }
        }
    }
}
