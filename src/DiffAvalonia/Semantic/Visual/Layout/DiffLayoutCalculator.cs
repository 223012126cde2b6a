/*
 * Sizes the base and destination trees of a two-way diff, then places them side by side on a
 * canvas with each title above its tree. The destination tree and its title are shifted right by
 * the base tree's computed width.
 */
using Avalonia;
using Avalonia.Controls;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Layout
{
    internal class DiffLayoutCalculator : LayoutCalculator
    {
        internal override void PerformLayout(VisualDiffTrees tree)
        {
            // Both trees must be sized first, because the offsets below read BaseTree.Width.
            LayoutContributor(tree.BaseTree);
            LayoutContributor(tree.DstTree);

            Canvas.SetLeft(tree.BaseTitle, LayoutProperties.INITIAL_TITLE_LEFT);
            Canvas.SetTop(tree.BaseTitle, LayoutProperties.INITIAL_TITLE_TOP);

            Canvas.SetLeft(tree.DstTitle, LayoutProperties.INITIAL_TITLE_LEFT + tree.BaseTree.Width);
            Canvas.SetTop(tree.DstTitle, LayoutProperties.INITIAL_TITLE_TOP);

            Canvas.SetLeft(tree.BaseTree, LayoutProperties.INITIAL_TREE_LEFT);
            Canvas.SetTop(tree.BaseTree, LayoutProperties.INITIAL_TREE_TOP);

            Canvas.SetLeft(tree.DstTree, LayoutProperties.INITIAL_TREE_LEFT + tree.BaseTree.Width);
            Canvas.SetTop(tree.DstTree, LayoutProperties.INITIAL_TREE_TOP);
        }
    }
}
