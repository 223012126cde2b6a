// Stand-in for the Codice semantic merge drawing: how the source, base, destination and result panes of a merge are
// painted (each contributor's changed declarations, and the conflicts, pending or solved) and their lines.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.Tree;

using XDiffGui.Drawing;

namespace Codice.CM.Client.Differences.Graphic
{
    public class ThreeWayVirtualLinesMapping
    {
        public List<int> Src { get; } = new List<int>();
        public List<int> Base { get; } = new List<int>();
        public List<int> Dst { get; } = new List<int>();
    }
}

namespace Codice.CM.SemanticMerge.Gui.Model.Sync
{
    public class DrawingInfo
    {
        public TextBoxDrawingInfo Src { get; } = NewTextBoxDrawingInfo();
        public TextBoxDrawingInfo Base { get; } = NewTextBoxDrawingInfo();
        public TextBoxDrawingInfo Dst { get; } = NewTextBoxDrawingInfo();
        public TextBoxDrawingInfo Result { get; } = NewTextBoxDrawingInfo();
        public ThreeWayVirtualLinesMapping Mapping { get; } = new ThreeWayVirtualLinesMapping();

        static TextBoxDrawingInfo NewTextBoxDrawingInfo()
        {
            return new TextBoxDrawingInfo(
                new List<ColorTextRegion>(), new Dictionary<int, List<ColorInsideLineTextRegion>>());
        }
    }

    internal static class MergeDrawingCalculator
    {
        internal static DrawingInfo Calculate(
            SemanticDiffInfo srcDiffInfo,
            SemanticDiffInfo dstDiffInfo,
            SemanticMergeResult mergeResult,
            Dictionary<Conflict, MergeNode> conflictNodes,
            TreeNode resultTree,
            ColorConfiguration colors)
        {
            DrawingInfo result = new DrawingInfo();

            AddDifferences(result.Src, result.Base, srcDiffInfo.DiffResult.Differences, colors.DefaultSourceColor);
            AddDifferences(result.Dst, result.Base, dstDiffInfo.DiffResult.Differences, colors.DefatultDestinationColor);

            Dictionary<long, Declaration> resultDeclarations = resultTree.GetDescendants()
                .GroupBy(n => n.Declaration.Id).ToDictionary(g => g.Key, g => g.First().Declaration);

            foreach (KeyValuePair<Conflict, MergeNode> conflict in conflictNodes)
            {
                ArgbColor color = conflict.Key.IsResolved() ? colors.SolvedConflictColor : colors.ConflictColor;
                MergeNode node = conflict.Value;

                Add(result.Src, node.Src?.Declaration, color);
                Add(result.Base, node.Base?.Declaration, color);
                Add(result.Dst, node.Dst?.Declaration, color);

                if (resultDeclarations.TryGetValue(node.Any.Declaration.Id, out Declaration resultDeclaration))
                    Add(result.Result, resultDeclaration, color);
            }

            AddLines(result.Mapping.Src, srcDiffInfo.DstTree);
            AddLines(result.Mapping.Base, srcDiffInfo.SrcTree);
            AddLines(result.Mapping.Dst, dstDiffInfo.DstTree);
            return result;
        }

        static void AddDifferences(
            TextBoxDrawingInfo contributor, TextBoxDrawingInfo baseInfo, List<Difference> diffs, ArgbColor color)
        {
            foreach (Difference diff in diffs)
            {
                if (diff.Type == DifferenceType.DELETED)
                {
                    Add(baseInfo, diff.Declaration, color);
                    continue;
                }

                Add(contributor, diff.Declaration, color);
                Add(baseInfo, (diff as DiffChanged)?.BaseDeclaration, color);
            }
        }

        static void Add(TextBoxDrawingInfo drawingInfo, Declaration declaration, ArgbColor color)
        {
            if (declaration == null)
                return;

            drawingInfo.Regions.Add(new ColorTextRegion(
                declaration.LocationSpan.StartLine - 1, declaration.LocationSpan.EndLine, color));
        }

        static void AddLines(List<int> mapping, TreeNode tree)
        {
            mapping.AddRange(Enumerable.Range(0, tree.Declaration.LocationSpan.EndLine));
        }
    }
}
