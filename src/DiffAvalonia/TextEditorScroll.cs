/*
 * Dock panel that wraps the editor; SetCodeReviewIconsBar docks an icons bar along its right edge.
 */
using Avalonia.Controls;

using DiffAvalonia.CodeReview;

namespace DiffAvalonia
{
    internal class TextEditorScroll : DockPanel
    {
        internal void SetCodeReviewIconsBar(CodeReviewIconsBar codeReviewIconsBar)
        {
            SetDock(codeReviewIconsBar, Dock.Right);
            // The bar is inserted first because a DockPanel docks children in order and lets the
            // last child fill the remaining space.
            Children.Insert(0, codeReviewIconsBar);
        }
    }
}
