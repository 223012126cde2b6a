// Stand-in for the Codice semantic merge drawing: how the source, base, destination and result panes of a merge are
// painted (each contributor's changed declarations, and the conflicts, pending or solved) and their lines.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.Tree;

using XDiffGui.Drawing;
using XDiffGui.Semantic;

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
        public MergeRegions MergeRegions { get { return new MergeRegions(this); } }
        public InsideLineRegions InsideLineRegions { get { return new InsideLineRegions(this); } }
        public SplitterRegions SplitterRegions { get; } = new SplitterRegions();
        public MergeIcons MergeIcons { get; } = new MergeIcons();
        public DeclarationThreeWayVirtualLinesMappings DeclarationMappings { get; } =
            new DeclarationThreeWayVirtualLinesMappings();

        static TextBoxDrawingInfo NewTextBoxDrawingInfo()
        {
            return new TextBoxDrawingInfo(
                new List<ColorTextRegion>(), new Dictionary<int, List<ColorInsideLineTextRegion>>());
        }
    }

    public class MergeRegions
    {
        public List<ColorTextRegion> Src { get { return mInfo.Src.Regions; } }
        public List<ColorTextRegion> Base { get { return mInfo.Base.Regions; } }
        public List<ColorTextRegion> Dst { get { return mInfo.Dst.Regions; } }
        public List<ColorTextRegion> Result { get { return mInfo.Result.Regions; } }

        internal MergeRegions(DrawingInfo info)
        {
            mInfo = info;
        }

        readonly DrawingInfo mInfo;
    }

    public class InsideLineRegions
    {
        public Dictionary<int, List<ColorInsideLineTextRegion>> Src { get { return mInfo.Src.InsideLineRegions; } }
        public Dictionary<int, List<ColorInsideLineTextRegion>> Base { get { return mInfo.Base.InsideLineRegions; } }
        public Dictionary<int, List<ColorInsideLineTextRegion>> Dst { get { return mInfo.Dst.InsideLineRegions; } }
        public Dictionary<int, List<ColorInsideLineTextRegion>> Result { get { return mInfo.Result.InsideLineRegions; } }

        internal InsideLineRegions(DrawingInfo info)
        {
            mInfo = info;
        }

        readonly DrawingInfo mInfo;
    }

    public class SplitterRegions
    {
        public DiffSplitterDrawingInfo SrcBase { get; } = NewSplitter();
        public DiffSplitterDrawingInfo BaseDst { get; } = NewSplitter();

        static DiffSplitterDrawingInfo NewSplitter()
        {
            return new DiffSplitterDrawingInfo
            {
                Left = new List<ColorTextRegion>(), Right = new List<ColorTextRegion>(), IsMergeSplitter = true
            };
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
            AddIcons(result.MergeIcons.SrcBase, result.MergeIcons.Src, srcDiffInfo);
            AddIcons(result.MergeIcons.BaseDst, result.MergeIcons.Dst, dstDiffInfo);
            AddSplitterRegions(result.SplitterRegions.SrcBase, srcDiffInfo.DiffResult.Differences, colors.DefaultSourceColor, true);
            AddSplitterRegions(result.SplitterRegions.BaseDst, dstDiffInfo.DiffResult.Differences, colors.DefatultDestinationColor, false);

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

                result.DeclarationMappings.Add(node.Any.Declaration.Id, DeclarationLines(node));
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

        static void AddIcons(List<DiffIcon> baseIcons, List<DiffIcon> contributorIcons, SemanticDiffInfo diffInfo)
        {
            DiffIcons icons = DiffIconsCalculator.CalculateDiffIcons(
                diffInfo.DiffResult, diffInfo.DstTree.Declaration.FileIdentifier);

            baseIcons.AddRange(icons.Left);
            contributorIcons.AddRange(icons.Right);
        }

        static void AddSplitterRegions(DiffSplitterDrawingInfo splitter, List<Difference> diffs, ArgbColor color, bool bBaseOnRight)
        {
            foreach (DiffChanged diff in diffs.OfType<DiffChanged>())
            {
                ColorTextRegion contributor = Region(diff.Declaration, color);
                ColorTextRegion baseRegion = Region(diff.BaseDeclaration, color);

                if (contributor == null || baseRegion == null)
                    continue;

                splitter.Left.Add(bBaseOnRight ? contributor : baseRegion);
                splitter.Right.Add(bBaseOnRight ? baseRegion : contributor);
            }
        }

        static ThreeWayVirtualLinesMapping DeclarationLines(MergeNode node)
        {
            ThreeWayVirtualLinesMapping result = new ThreeWayVirtualLinesMapping();
            int count = new[] { node.Src, node.Base, node.Dst }.Max(n => n == null ? 0 : LineCount(n.Declaration));

            for (int i = 0; i < count; i++)
            {
                result.Src.Add(DeclarationLine(node.Src, i));
                result.Base.Add(DeclarationLine(node.Base, i));
                result.Dst.Add(DeclarationLine(node.Dst, i));
            }

            return result;
        }

        static int DeclarationLine(TreeNode node, int index)
        {
            return node == null || index >= LineCount(node.Declaration) ?
                -1 : node.Declaration.LocationSpan.StartLine - 1 + index;
        }

        static int LineCount(Declaration declaration)
        {
            return declaration.LocationSpan.EndLine - declaration.LocationSpan.StartLine + 1;
        }

        static ColorTextRegion Region(Declaration declaration, ArgbColor color)
        {
            return declaration == null ? null : new ColorTextRegion(
                declaration.LocationSpan.StartLine - 1, declaration.LocationSpan.EndLine, color);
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
