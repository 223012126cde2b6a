/*
 * Builds the drawing trees of a semantic diff from parsed declaration trees. The constructor turns
 * the source and destination difference lists into per-declaration adorner maps once. Each
 * AdaptSrcTree, AdaptDstTree or AdaptBaseTree call then sets a title, installs the matching
 * adorner adapter in mAdornerAdapter and runs the subclass's Adapt, which calls AdaptNode for
 * every declaration it keeps. The source and destination link maps live as long as this object and
 * are shared by all three adorner adapters, so adapting the base tree and a side tree on the same
 * instance pairs their adorners through DrawingLink. The subclasses differ in what they keep:
 * every declaration, only changed ones plus the containers holding them, or changed ones with runs
 * of unchanged siblings folded into one placeholder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avalonia.Controls;

using Codice.Tree;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal abstract class DrawingAdapter
    {
        internal TextBlock BaseTitle { get; private set; }
        internal TextBlock SrcTitle { get; private set; }
        internal TextBlock DstTitle { get; private set; }
        internal ICollection<DrawingLink> SrcDrawingLinks { get { return mSrcDrawingLinks.Values; } }
        internal ICollection<DrawingLink> DstDrawingLinks { get { return mDstDrawingLinks.Values; } }
        Dictionary<long, DrawingLink> mSrcDrawingLinks = new Dictionary<long, DrawingLink>();
        Dictionary<long, DrawingLink> mDstDrawingLinks = new Dictionary<long, DrawingLink>();
        /// <summary>
        /// Replaced by each Adapt*Tree call. AdaptNode uses whichever adapter was installed last,
        /// so nodes must be adapted only inside one of those calls.
        /// </summary>
        protected DrawingAdornerAdapter mAdornerAdapter;


        /// <summary>
        /// Both difference lists are grouped by declaration id here, once, and reused by every
        /// later tree adaptation.
        /// </summary>
        internal DrawingAdapter(List<Difference> srcDiffs, List<Difference> dstDiffs, Language language)
        {
            mSrcDrawingDiffs = GetDrawingDiffs(srcDiffs);
            mDstDrawingDiffs = GetDrawingDiffs(dstDiffs);
            mHeaderPrinter = XDiffGui.Semantic.HeaderPrinterFactory.CreateHeaderPrinter(language);
        }

        internal DrawingTree AdaptSrcTree(TreeNode treeNode)
        {
            SrcTitle = GetTextBlock(SemanticLocalization.GetString(SemanticLocalization.Name.SourceTreeTitle),
                SemanticLocalization.GetString(SemanticLocalization.Name.SourceTreeTooltip));

            mAdornerAdapter = new SrcDrawingAdornerAdapter(mSrcDrawingDiffs, mSrcDrawingLinks);

            return Adapt(treeNode);
        }

        internal DrawingTree AdaptDstTree(TreeNode treeNode)
        {
            DstTitle = GetTextBlock(SemanticLocalization.GetString(SemanticLocalization.Name.DestinationTreeTitle),
                SemanticLocalization.GetString(SemanticLocalization.Name.DestinationTreeTooltip));

            mAdornerAdapter = new DstDrawingAdornerAdapter(mDstDrawingDiffs, mDstDrawingLinks);

            return Adapt(treeNode);
        }

        internal DrawingTree AdaptBaseTree(TreeNode treeNode)
        {
            BaseTitle = GetTextBlock(SemanticLocalization.GetString(SemanticLocalization.Name.Relationshiptitle),
                SemanticLocalization.GetString(SemanticLocalization.Name.Relationshiptooltip));

            mAdornerAdapter = new BaseDrawingAdornerAdapter(mSrcDrawingDiffs, mDstDrawingDiffs,
                mSrcDrawingLinks, mDstDrawingLinks);

            return Adapt(treeNode);
        }

        protected abstract DrawingTree Adapt(TreeNode treeNode);

        /// <summary>
        /// Only a file or multi-file root is grouped, and a multi-file root groups each of its
        /// direct children as a separate file. Any other tag leaves the tree unchanged.
        /// </summary>
        protected void GroupUsingDeclarations(DrawingTree tree)
        {
            if (tree.Tag is FileDeclaration)
            {
                GroupFileUsingDeclarations(tree);
                return;
            }

            if (!(tree.Tag is MultiFileDeclaration))
                return;

            foreach (DrawingTree fileTree in tree.Children)
            {
                GroupFileUsingDeclarations(fileTree);
            }
        }

        /// <summary>
        /// Walks the children backwards so RemoveAt never shifts an index that is still to be
        /// visited. Example: children [U1, C, U2] are collected as [U2, U1], reversed to [U1, U2],
        /// and the file ends as [usings container {U1, U2}, C]. The using nodes are detached before
        /// they are added to the container, so each has only one parent at a time.
        /// </summary>
        protected void GroupFileUsingDeclarations(DrawingTree tree)
        {
            List<DrawingTree> usingDeclarations = new List<DrawingTree>();
            for (int i = tree.Children.Count - 1; i >= 0; i--)
            {
                DrawingTree node = tree.Children[i] as DrawingTree;

                if (!(node.Tag is UsingDeclaration))
                    continue;

                usingDeclarations.Add(node);
                tree.Children.RemoveAt(i);
            }

            // With no using declarations, no empty container is added.
            if (usingDeclarations.Count == 0)
                return;

            usingDeclarations.Reverse();


            ContainerDrawing usingContainerDrawin = new UsingContainerDrawing();
            usingContainerDrawin.Caption = PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.SemanticDiffUsingsContainerCaption);

            foreach (DrawingTree usingDeclaration in usingDeclarations)
            {
                usingContainerDrawin.Children.Add(usingDeclaration);
            }

            tree.Children.Insert(0, usingContainerDrawin);
        }

        /// <summary>
        /// Tag is set before Adorne because the adorner adapter reads the declaration id from it.
        /// The header text doubles as the node's tooltip.
        /// </summary>
        protected DrawingTree AdaptNode(TreeNode node)
        {
            DrawingTree result = InstanceNode(node);
            result.Tag = node.Declaration;
            result.Caption = GetCaption(node.Declaration);
            result.HeaderText = mHeaderPrinter.Print(node.Declaration);

            ToolTip.SetTip(result, result.HeaderText);

            mAdornerAdapter.Adorne(result);

            return result;
        }

        /// <summary>
        /// Falls back to the alias in brackets when the identifier is null or empty; for example,
        /// alias X gives "[X]".
        /// </summary>
        string GetCaption(Declaration declaration)
        {
            if (!string.IsNullOrEmpty(declaration.Identifier))
                return declaration.Identifier;

            return string.Format(
                "[{0}]", declaration.Alias);
        }

        /// <summary>
        /// A declaration that ContainerDeclaration counts as a container becomes a ContainerDrawing
        /// even when it has no children.
        /// </summary>
        DrawingTree InstanceNode(TreeNode node)
        {
            if (ContainerDeclaration.IsContainer(node.Declaration))
                return new ContainerDrawing();

            return new NodeDrawing();
        }

        /// <summary>
        /// Several differences on one declaration append to the same list; for example, a change
        /// and a move on id 7 give {7: [C, M]}. A difference whose type yields no adorners still
        /// creates an entry with an empty list. The side adorner adapters treat such an entry as
        /// changed, and the base adapter treats it as unchanged.
        /// </summary>
        Dictionary<long, List<DrawingAdorner>> GetDrawingDiffs(List<Difference> differences)
        {
            Dictionary<long, List<DrawingAdorner>> drawingDiffs = new Dictionary<long, List<DrawingAdorner>>();

            foreach (Difference diff in differences)
            {
                List<DrawingAdorner> drawingAdorners;
                if (!drawingDiffs.TryGetValue(diff.Declaration.Id, out drawingAdorners))
                {
                    drawingAdorners = new List<DrawingAdorner>();
                    drawingDiffs.Add(diff.Declaration.Id, drawingAdorners);
                }

                drawingAdorners.AddRange(DifferenceDrawingAdorner.GetDifferenceDrawingAdorners(diff));
            }

            return drawingDiffs;
        }

        /// <summary>
        /// Tree title shown as demibold text at font size 16, with a localized tooltip.
        /// </summary>
        TextBlock GetTextBlock(string title, string tooltipContent)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = title;
            textBlock.FontSize = 16;
            textBlock.FontWeight = Avalonia.Media.FontWeight.DemiBold;

            ToolTip.SetTip(textBlock, tooltipContent);

            return textBlock;
        }

        Dictionary<long, List<DrawingAdorner>> mSrcDrawingDiffs;
        Dictionary<long, List<DrawingAdorner>> mDstDrawingDiffs;
        XDiffGui.Semantic.IHeaderPrinter mHeaderPrinter;
    }

    internal class DrawingExpandedAdapter : DrawingAdapter
    {
        public DrawingExpandedAdapter(List<Difference> srcDiffs, List<Difference> dstDiffs, Language language)
            :base(srcDiffs, dstDiffs, language)
        {
        }

        /// <summary>
        /// Depth-first walk with two parallel stacks that keep each declaration paired with its
        /// drawing. Children are appended in source order when their parent is popped, so the
        /// result mirrors the tree even though subtrees are expanded last-first. Leaves are not
        /// pushed because they have nothing to expand.
        /// </summary>
        protected override DrawingTree Adapt(TreeNode tree)
        {
            Stack<TreeNode> nodeStack = new Stack<TreeNode>();
            Stack<DrawingTree> nodeDrawStack = new Stack<DrawingTree>();

            // The root is a FileDrawing that gets its declaration as Tag but does not go through
            // AdaptNode, so it has no caption, header or adorners.
            DrawingTree result = new FileDrawing();
            result.Tag = tree.Declaration;

            nodeStack.Push(tree);
            nodeDrawStack.Push(result);

            while (nodeStack.Count > 0)
            {
                TreeNode treeNode = nodeStack.Pop();
                DrawingTree nodeDraw = nodeDrawStack.Pop();

                if (!treeNode.HasChildren)
                    continue;

                foreach (TreeNode childBase in treeNode.Children)
                {
                    DrawingTree drawChildBase = AdaptNode(childBase);
                    nodeDraw.Children.Add(drawChildBase);

                    if (!childBase.HasChildren)
                        continue;

                    nodeStack.Push(childBase);
                    nodeDrawStack.Push(drawChildBase);
                }
            }

            GroupUsingDeclarations(result);

            return result;
        }
    }

    internal class DrawingUnchangedHiddenAdapter : DrawingAdapter
    {
        public DrawingUnchangedHiddenAdapter(List<Difference> srcDiffs, List<Difference> dstDiffs, Language language)
            :base(srcDiffs, dstDiffs, language)
        {
        }

        protected override DrawingTree Adapt(TreeNode treeNode)
        {
            DrawingTree result = new FileDrawing();
            result.Tag = treeNode.Declaration;

            // A root without children comes back as an empty file drawing.
            if (!treeNode.HasChildren)
                return result;

            List<DrawingTree> childDraws = new List<DrawingTree>();
            AdaptChildren(childDraws, treeNode.Children);

            result.Children.AddRange(childDraws);

            // Only the grouped subclass can report the whole file unchanged; in that case the
            // using grouping is skipped.
            if (IsUnchanged(result))
                return result;

            GroupUsingDeclarations(result);
            return result;
        }

        /// <summary>
        /// Drops every child that adapts to null: an unchanged leaf, or an unchanged container with
        /// nothing changed below it.
        /// </summary>
        protected virtual void AdaptChildren(List<DrawingTree> childDraws,
            List<TreeNode> children)
        {
            foreach (TreeNode child in children)
            {
                DrawingTree childDraw = AdaptNodeGroupingUnchanged(child);
                if (childDraw == null)
                    continue;

                childDraws.Add(childDraw);
            }
        }

        /// <summary>
        /// Any declaration with children takes the container path, whatever its type. Leaves are
        /// kept only if they are changed.
        /// </summary>
        protected DrawingTree AdaptNodeGroupingUnchanged(TreeNode treeNode)
        {
            if (treeNode.HasChildren)
            {
                return AdaptChangedContainer(treeNode);
            }

            return AdaptChangedNode(treeNode);
        }

        /// <summary>
        /// Children are adapted first so the container can decide from what survived. Example:
        /// class C is unchanged, its method m1 is changed and its method m2 is unchanged; this
        /// yields [m1], so C is drawn to hold m1. If both methods are unchanged the list is empty,
        /// and C appears only when C itself has differences.
        /// </summary>
        protected DrawingTree AdaptChangedContainer(TreeNode node)
        {
            List<DrawingTree> childDraws = new List<DrawingTree>();
            AdaptChildren(childDraws, node.Children);

            if (!HasUnchangedChildren(childDraws))
            {
                return AdaptChangedContainerWithUnchangedChildren(node, childDraws);
            }

            DrawingTree result = AdaptNode(node);
            AddItems(result, childDraws);
            return result;
        }

        /// <summary>
        /// Here it just reports whether any child drawing survived.
        /// </summary>
        protected virtual bool HasUnchangedChildren(IList childDraws)
        {
            return childDraws.Count != 0;
        }

        /// <summary>
        /// Never true in this class.
        /// </summary>
        protected virtual bool IsUnchanged(DrawingTree result)
        {
            return false;
        }

        /// <summary>
        /// Returns null for a declaration the current adorner adapter finds no differences for. In
        /// the base tree, both sides must have none.
        /// </summary>
        protected DrawingTree AdaptChangedNode(TreeNode node)
        {
            if (mAdornerAdapter.IsUnchanged(node.Declaration.Id))
                return null;

            return AdaptNode(node);
        }

        protected void AddItems(DrawingTree nodeDraw, IList childDraws)
        {
            foreach (DrawingTree childDraw in childDraws)
            {
                nodeDraw.Children.Add(childDraw);
            }
        }

        DrawingTree AdaptChangedContainerWithUnchangedChildren(TreeNode node, IList childDraws)
        {
            DrawingTree result = AdaptChangedNode(node);

            if (result == null)
                return null;

            AddItems(result, childDraws);
            return result;
        }
    }

    internal class DrawingUnchangedGroupedAdapter : DrawingUnchangedHiddenAdapter
    {
        public DrawingUnchangedGroupedAdapter(List<Difference> srcDiffs, List<Difference> dstDiffs, Language language)
            :base(srcDiffs, dstDiffs, language)
        {
        }

        /// <summary>
        /// Replaces each run of consecutive unchanged children with one placeholder drawing; for
        /// example, [a unchanged, b unchanged, c changed, d unchanged] becomes [placeholder, c,
        /// placeholder]. The placeholder is marked as a using when the first child of its run is a
        /// using declaration, so the using grouping moves it into the usings container.
        /// </summary>
        protected override void AdaptChildren(List<DrawingTree> childDraws, List<TreeNode> children)
        {
            bool bHiddenUnchanged = false;
            foreach (TreeNode child in children)
            {
                DrawingTree childDraw = AdaptNodeGroupingUnchanged(child);

                if (childDraw == null)
                {
                    if (bHiddenUnchanged)
                        continue;
                    childDraws.Add(GetUnchangedDraw(child.Declaration is UsingDeclaration));
                    bHiddenUnchanged = true;
                    continue;
                }

                childDraws.Add(childDraw);
                bHiddenUnchanged = false;
            }
        }

        /// <summary>
        /// A single child that is the placeholder means everything inside was unchanged. The
        /// container is then shown, with the placeholder, only if it is changed itself; otherwise
        /// it returns null and joins its parent's placeholder run.
        /// </summary>
        protected override bool HasUnchangedChildren(IList childDraws)
        {
            if (childDraws.Count == 0)
                return false;

            if (childDraws.Count > 1)
                return true;

            return ((DrawingTree)childDraws[0]).Caption != PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.HiddenUnchanged);
        }

        /// <summary>
        /// Every child now yields either a drawing or a placeholder, so a root that reaches this
        /// point has at least one child and index 0 exists. A file whose only child is the
        /// placeholder is wholly unchanged.
        /// </summary>
        protected override bool IsUnchanged(DrawingTree result)
        {
            if (result.Children.Count > 1)
                return false;

            DrawingTree child = result.Children[0] as DrawingTree;
            return child.Caption == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.HiddenUnchanged);
        }

        /// <summary>
        /// The placeholder has no adorners. It gets a UsingDeclaration tag only so the using
        /// grouping recognizes it; otherwise its Tag stays null.
        /// </summary>
        DrawingTree GetUnchangedDraw(bool bIsUsingDeclaration)
        {
            DrawingTree result = new NodeDrawing();
            result.Caption = PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.HiddenUnchanged);

            if (!bIsUsingDeclaration)
                return result;

            result.Tag = new UsingDeclaration(null, null, null, null, null, null, null);
            return result;
        }
    }
}
