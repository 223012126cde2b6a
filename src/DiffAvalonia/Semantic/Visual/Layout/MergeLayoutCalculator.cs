/*
 * Sizes the source, base and destination trees of a three-way view, then lines them up left to
 * right on a canvas with each title above its tree. Each tree and title is shifted right by the
 * summed widths of the trees to its left, so all three trees must be sized before any is placed.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Layout
{
    internal class MergeLayoutCalculator : LayoutCalculator
    {
        internal override void PerformLayout(VisualDiffTrees tree)
        {
            LayoutContributor(tree.SrcTree);
            LayoutContributor(tree.BaseTree);
            LayoutContributor(tree.DstTree);

            Canvas.SetLeft(tree.SrcTitle, LayoutProperties.INITIAL_TITLE_LEFT);
            Canvas.SetTop(tree.SrcTitle, LayoutProperties.INITIAL_TITLE_TOP);

            Canvas.SetLeft(tree.BaseTitle, LayoutProperties.INITIAL_TITLE_LEFT + tree.SrcTree.Width);
            Canvas.SetTop(tree.BaseTitle, LayoutProperties.INITIAL_TITLE_TOP);

            // Example: with an empty source tree (400 wide) and a 324-wide base tree, the
            // destination title sits at 20 + 724 = 744.
            Canvas.SetLeft(tree.DstTitle, LayoutProperties.INITIAL_TITLE_LEFT + tree.SrcTree.Width + tree.BaseTree.Width);
            Canvas.SetTop(tree.DstTitle, LayoutProperties.INITIAL_TITLE_TOP);

            Canvas.SetLeft(tree.SrcTree, LayoutProperties.INITIAL_TREE_LEFT);
            Canvas.SetTop(tree.SrcTree, LayoutProperties.INITIAL_TREE_TOP);

            Canvas.SetLeft(tree.BaseTree, LayoutProperties.INITIAL_TREE_LEFT + tree.SrcTree.Width);
            Canvas.SetTop(tree.BaseTree, LayoutProperties.INITIAL_TREE_TOP);

            Canvas.SetLeft(tree.DstTree, LayoutProperties.INITIAL_TREE_LEFT + tree.SrcTree.Width + tree.BaseTree.Width);
            Canvas.SetTop(tree.DstTree, LayoutProperties.INITIAL_TREE_TOP);
        }
    }
}
