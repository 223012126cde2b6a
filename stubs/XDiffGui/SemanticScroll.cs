// Stand-in for the XDiffGui semantic scroll: the line of the panes where a synchronized declaration shows, the top
// line a pane scrolls to, and the virtual lines that align the three contributors around their declarations.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Client.Differences.Graphic;

namespace XDiffGui.Semantic
{
    public static class SemanticTopLineSynchronizer
    {
        public static int SyncLinePosition { get; set; }

        public static int GetPhysicalTopLine(List<int> mapping, int virtualLine, bool bForceNavigate)
        {
            return TopLineSynchronizer.GetPhysicalTopLine(mapping, virtualLine, bForceNavigate);
        }
    }

    public static class DeclarationSynchronizerCalculator
    {
        public static int GetSyncLinePosition(DeclarationRange[] ranges)
        {
            return ranges.Where(r => r != null).Select(r => r.StartLine).Append(CONTEXT_LINES).Min();
        }

        public static int GetSyncTopLinePosition(int declarationStartLine, int syncLinePosition)
        {
            return Math.Max(0, declarationStartLine - syncLinePosition);
        }

        const int CONTEXT_LINES = 3;
    }

    public static class SyncCodeBlocksThreeWayMappingCalculator
    {
        public static ThreeWayVirtualLinesMapping CalculateMappingBasedOnSyncLine(
            int srcSyncLine, int baseSyncLine, int dstSyncLine, int srcLines, int baseLines, int dstLines)
        {
            return CalculateMappingBasedOnDeclarationMapping(new ThreeWayVirtualLinesMapping(),
                srcSyncLine, baseSyncLine, dstSyncLine, srcLines, baseLines, dstLines);
        }

        public static ThreeWayVirtualLinesMapping CalculateMappingBasedOnDeclarationMapping(
            ThreeWayVirtualLinesMapping declarationMapping,
            int srcSyncLine, int baseSyncLine, int dstSyncLine, int srcLines, int baseLines, int dstLines)
        {
            int[] starts = {
                First(declarationMapping.Src, srcSyncLine),
                First(declarationMapping.Base, baseSyncLine),
                First(declarationMapping.Dst, dstSyncLine) };
            int[] ends = {
                Last(declarationMapping.Src, starts[0]),
                Last(declarationMapping.Base, starts[1]),
                Last(declarationMapping.Dst, starts[2]) };
            int before = starts.Max();
            int after = Math.Max(srcLines - ends[0], Math.Max(baseLines - ends[1], dstLines - ends[2]));

            ThreeWayVirtualLinesMapping result = new ThreeWayVirtualLinesMapping();
            Fill(result.Src, declarationMapping.Src, starts[0], ends[0], before, after, srcLines);
            Fill(result.Base, declarationMapping.Base, starts[1], ends[1], before, after, baseLines);
            Fill(result.Dst, declarationMapping.Dst, starts[2], ends[2], before, after, dstLines);
            return result;
        }

        static void Fill(
            List<int> result, List<int> declaration, int start, int end, int before, int after, int lines)
        {
            for (int i = before; i > 0; i--)
                result.Add(start - i >= 0 ? start - i : -1);

            result.AddRange(declaration);

            for (int i = 0; i < after; i++)
                result.Add(end + i < lines ? end + i : -1);
        }

        static int First(List<int> lines, int syncLine)
        {
            return lines.Where(l => l >= 0).DefaultIfEmpty(syncLine).First();
        }

        static int Last(List<int> lines, int start)
        {
            return lines.Where(l => l >= 0).Select(l => l + 1).DefaultIfEmpty(start).Last();
        }
    }
}
