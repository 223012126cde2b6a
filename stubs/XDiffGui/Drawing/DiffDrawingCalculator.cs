// Stand-in for the XDiffGui drawing library: turns the line differences of two texts into what each side paints,
// added, deleted and changed blocks, and inside changed lines the characters that differ (DiffPlex).
using System.Collections.Generic;

using DiffPlex;
using DiffPlex.Chunkers;
using DiffPlex.Model;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

namespace XDiffGui.Drawing
{
    public static class DiffDrawingCalculator
    {
        public static void Calculate(
            List<string> srcLines,
            List<string> dstLines,
            List<LineDifference> differences,
            out TextBoxDrawingInfo srcDrawingInfo,
            out TextBoxDrawingInfo dstDrawingInfo)
        {
            srcDrawingInfo = new TextBoxDrawingInfo(
                new List<ColorTextRegion>(), new Dictionary<int, List<ColorInsideLineTextRegion>>());
            dstDrawingInfo = new TextBoxDrawingInfo(
                new List<ColorTextRegion>(), new Dictionary<int, List<ColorInsideLineTextRegion>>());

            foreach (LineDifference difference in differences)
            {
                ArgbColor color = GetColor(difference);

                srcDrawingInfo.Regions.Add(new ColorTextRegion(
                    difference.SrcLine, difference.SrcLine + difference.SrcCount, color));
                dstDrawingInfo.Regions.Add(new ColorTextRegion(
                    difference.DstLine, difference.DstLine + difference.DstCount, color));

                if (difference.SrcCount > 0 && difference.DstCount > 0)
                    AddInsideLineRegions(srcLines, dstLines, difference, srcDrawingInfo, dstDrawingInfo);
            }
        }

        static void AddInsideLineRegions(
            List<string> srcLines,
            List<string> dstLines,
            LineDifference difference,
            TextBoxDrawingInfo srcDrawingInfo,
            TextBoxDrawingInfo dstDrawingInfo)
        {
            int count = System.Math.Min(difference.SrcCount, difference.DstCount);

            for (int i = 0; i < count; i++)
            {
                int srcLine = difference.SrcLine + i;
                int dstLine = difference.DstLine + i;

                DiffResult result = Differ.Instance.CreateDiffs(
                    srcLines[srcLine].TrimEnd('\r', '\n'), dstLines[dstLine].TrimEnd('\r', '\n'),
                    false, false, CharacterChunker.Instance);

                List<ColorInsideLineTextRegion> srcRegions = new List<ColorInsideLineTextRegion>();
                List<ColorInsideLineTextRegion> dstRegions = new List<ColorInsideLineTextRegion>();

                foreach (DiffBlock block in result.DiffBlocks)
                {
                    if (block.DeleteCountA > 0)
                        srcRegions.Add(new ColorInsideLineTextRegion(block.DeleteStartA, block.DeleteCountA, INSIDE_LINE_COLOR));

                    if (block.InsertCountB > 0)
                        dstRegions.Add(new ColorInsideLineTextRegion(block.InsertStartB, block.InsertCountB, INSIDE_LINE_COLOR));
                }

                srcDrawingInfo.InsideLineRegions[srcLine] = srcRegions;
                dstDrawingInfo.InsideLineRegions[dstLine] = dstRegions;
            }
        }

        static ArgbColor GetColor(LineDifference difference)
        {
            if (difference.SrcCount == 0)
                return ADDED_COLOR;

            if (difference.DstCount == 0)
                return DELETED_COLOR;

            return CHANGED_COLOR;
        }

        static readonly ArgbColor ADDED_COLOR = new ArgbColor(0x5A, 0x6C, 0xC8, 0x6C);
        static readonly ArgbColor DELETED_COLOR = new ArgbColor(0x5A, 0xE6, 0x6E, 0x6E);
        static readonly ArgbColor CHANGED_COLOR = new ArgbColor(0x5A, 0x6E, 0xA0, 0xE6);
        static readonly ArgbColor INSIDE_LINE_COLOR = new ArgbColor(0x60, 0x46, 0x78, 0xC8);
    }
}
