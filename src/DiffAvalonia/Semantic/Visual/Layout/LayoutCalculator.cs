/*
 * Computes sizes and header geometry for drawing trees bottom-up, and subclasses place the results
 * through PerformLayout. LayoutContributor starts a recursive pass that sizes each child before
 * its parent. Plain nodes get fixed dimensions, and containers with items grow to fit their
 * children. Empty containers cannot size themselves, so they are deferred and then given the
 * widest width among their siblings. Each sized element then gets adorner rectangles, plus
 * caption, image and text rectangles fitted inside its header.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia;
using Avalonia.Layout;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Layout
{
    internal abstract class LayoutCalculator
    {
        internal abstract void PerformLayout(VisualDiffTrees tree);

        internal void LayoutContributor(DrawingTree draw)
        {
            // An empty root gets only a fixed width of 400, so callers that offset trees by Width
            // still have a value.
            if (!draw.HasItems)
            {
                draw.Width = mProperties.EmptyContributorWidth;
                return;
            }

            LayoutRoot(draw);
        }

        // Returns false if it can't be performed now
        bool LayoutRoot(DrawingTree draw)
        {
            // A childless element is sized directly; an empty container returns false here and is
            // left for its parent to size.
            if (!draw.HasItems)
            {
                return LayoutDraw(draw);
            }

            bool hasPendingToCalculate = false;
            List<DrawingTree> pending = null;

            // Children come first because a container's size is derived from theirs; any child
            // reporting false is collected for sizing from its siblings.
            foreach (DrawingTree child in draw.Children)
            {
                bool doneChild = LayoutRoot(child);

                if (doneChild)
                    continue;

                hasPendingToCalculate = true;

                if (pending == null)
                    pending = new List<DrawingTree>();

                pending.Add(child);
            }

            // Deferred children need a width before LayoutDraw below measures this container's
            // children.
            if (hasPendingToCalculate)
                CalculateBasedOnBrothers(draw, pending);

            return LayoutDraw(draw);
        }

        // Returns false if it can't be performed now
        bool LayoutDraw(DrawingTree draw)
        {
            // A container without items has no children to measure, so it reports false and keeps
            // its unset size.
            if (ContainerDrawing.IsContainer(draw))
            {
                if (!draw.HasItems)
                {
                    return false;
                }

                LayoutContainerBasedOnChildren(draw as ContainerDrawing);
                return true;
            }

            LayoutNode(draw);
            return true;
        }

        void CalculateBasedOnBrothers(DrawingTree parent, List<DrawingTree> pending)
        {
            // Finds the widest sibling, skipping NaN widths, which include deferred siblings not
            // yet sized. Example: siblings of 280 and 324 give 324.
            double maxWidth = 0.0;
            foreach  (DrawingTree draw in parent.Children)
            {
                if (double.IsNaN(draw.Width))
                    continue;

                if (draw.Width <= maxWidth)
                    continue;

                maxWidth = draw.Width;
            }

            // If no sibling has a usable width, the plain node width (280) is used.
            if (maxWidth == 0)
                maxWidth = mProperties.NodeWidth;

            foreach (DrawingTree child in pending)
            {
                // Each deferred child is treated as a container with a starting height of 0, so
                // with padding and header it ends up 12 + 30 = 42 tall.
                LayoutContainerBasedOnWidth(child as ContainerDrawing, maxWidth);
            }
        }

        void LayoutNode(DrawingTree draw)
        {
            draw.Width = mProperties.NodeWidth;
            draw.Height = mProperties.NodeHeight;

            draw.Margin = new Thickness(0, mProperties.NodeMargin, 0, 0);

            draw.HeaderRectangle = new Rect(
                0,
                0,
                draw.Width,
                draw.Height);

            LayoutAdorners(draw);
        }

        void LayoutContainerBasedOnWidth(
            ContainerDrawing draw,
            double width)
        {
            DoLayoutContainer(draw, width, 0.0);
        }

        /// <summary>
        /// Width is the widest child plus 22 on each side, and height is the child heights plus 12
        /// per child. Example: two 280 x 30 nodes give 324 wide and 84 high, which
        /// DoLayoutContainer raises to 126. Each nesting level adds another 44 to the width.
        /// </summary>
        void LayoutContainerBasedOnChildren(ContainerDrawing draw)
        {
            double maxWidth = 0.0;
            double totalHeight = 0.0;

            foreach (DrawingTree child in draw.Children)
            {
                double childWidth = child.Width +
                    2 * mProperties.ContainerHorizontalPadding;

                if (maxWidth < childWidth)
                    maxWidth = childWidth;

                totalHeight += child.Height +
                    mProperties.ContainerVerticalPadding;
            }

            DoLayoutContainer(
                draw,
                maxWidth,
                totalHeight);
        }

        void DoLayoutContainer(
            ContainerDrawing draw,
            double width,
            double height)
        {
            // The incoming height covers only the children; padding and header are added on top,
            // so a zero-height container is still 42 tall.
            draw.Width = width;
            draw.Height = height;

            draw.Height += mProperties.ContainerVerticalPadding;
            draw.Height += mProperties.ContainerHeaderHeight;

            draw.HeaderHeight = mProperties.ContainerHeaderHeight;
            draw.BorderWidth = mProperties.ContainerBorderWidth;

            draw.Padding = new Thickness(
                0,
                mProperties.ContainerHeaderHeight,
                0,
                mProperties.ContainerHeaderHeight);

            draw.Margin = new Thickness(0, mProperties.NodeMargin, 0, 0);

            draw.UncollapsedHeight = draw.Height;

            draw.HeaderRectangle = new Rect(
               0,
               0,
               draw.Width,
               mProperties.ContainerHeaderHeight);

            LayoutAdorners(draw);
        }

        void LayoutAdorners(DrawingTree draw)
        {
            // Adorners go first because the caption fills the gap between the last left adorner
            // and the first right one, less 10 on each side. Example: a 280-wide node with one
            // left adorner (right edge 32) and none on the right gets a caption starting at 42,
            // 280 - 32 - 20 = 228 wide.
            LayoutLeftAdorners(draw);
            LayoutRightAdorners(draw);

            double leftRight = GetLeftAdornersRight(draw);
            double rightLeft = GetRightAdornersLeft(draw);

            draw.CaptionRectangle = new Rect(
                leftRight + mProperties.CaptionMargin,
                draw.HeaderRectangle.Top,
                rightLeft - leftRight - 2 * mProperties.CaptionMargin,
                draw.HeaderRectangle.Height);

            if (draw.Image != null)
            {
                // The image sits at the caption's left edge and is centred vertically; the text
                // takes the rest of the caption after a 4 gap.
                draw.ImageRectangle = new Rect(
                    draw.CaptionRectangle.Left,
                    draw.CaptionRectangle.Top +
                        (draw.CaptionRectangle.Height - draw.Image.Size.Height) / 2,
                    draw.Image.Size.Width,
                    draw.Image.Size.Height);

                draw.TextRectangle = new Rect(
                    draw.ImageRectangle.Right + mProperties.TextMargin,
                    draw.CaptionRectangle.Top,
                    draw.CaptionRectangle.Width - draw.Image.Size.Width -
                        mProperties.TextMargin,
                    draw.CaptionRectangle.Height);
                return;
            }

            draw.TextRectangle = draw.CaptionRectangle;
        }

        double GetLeftAdornersRight(DrawingTree draw)
        {
            // Left adorners run left to right in list order, so the last one has the right-most
            // edge; with none, the caption starts from 0.
            if (draw.LeftAdorners.Count == 0)
                return 0.0;

            DrawingAdorner leftMost = draw.LeftAdorners
                [draw.LeftAdorners.Count - 1];

            return leftMost.Rectangle.Right;
        }

        double GetRightAdornersLeft(DrawingTree draw)
        {
            // LayoutRightAdorners puts element 0 left-most; with none, the caption can reach the
            // full element width.
            if (draw.RightAdorners.Count == 0)
                return draw.Width;

            DrawingAdorner rightMost = draw.RightAdorners[0];
            return rightMost.Rectangle.X;
        }

        void LayoutLeftAdorners(DrawingTree draw)
        {
            if (draw.LeftAdorners == null ||
                draw.LeftAdorners.Count == 0)
                return;

            int index = 0;
            foreach (DrawingAdorner adorner in  draw.LeftAdorners)
            {
                Rect headerRectangle = draw.HeaderRectangle;

                // Each left adorner steps 26 (22 wide plus a 4 gap) from a 10 margin, so index 0
                // sits at 10 and index 1 at 36.
                double x = headerRectangle.X +
                    mProperties.AdornerMargin +
                    (index * mProperties.AdornerWidth + index * mProperties.AdornerPadding);

                // Centred in the header: with a 30 header and 13 adorner height, y is the header
                // top plus 8.5.
                double y = headerRectangle.Y +
                    (headerRectangle.Height - mProperties.AdornerHeight) / 2;

                Rect adornerRectangle = new Rect(
                    x,
                    y,
                    mProperties.AdornerWidth,
                    mProperties.AdornerHeight);

                adorner.Rectangle = adornerRectangle;
                index++;
            }
        }

        void LayoutRightAdorners(DrawingTree draw)
        {
            if (draw.RightAdorners == null ||
                draw.RightAdorners.Count == 0)
                return;

            // right to left
            for (int i = draw.RightAdorners.Count - 1; i >= 0; i--)
            {
                // reversedI counts from the right edge, so the last list item is right-most.
                // Example: on a 280-wide element with two adorners, item 1 gets x = 280 - 10 - 22
                // = 248 and item 0 gets 248 - 26 = 222.
                int reversedI = draw.RightAdorners.Count - (i + 1);
                DrawingAdorner adorner = draw.RightAdorners[i];

                Rect headerRectangle = draw.HeaderRectangle;

                double x = draw.Width - mProperties.AdornerMargin -
                    mProperties.AdornerWidth -
                    (reversedI * mProperties.AdornerPadding +
                     reversedI * mProperties.AdornerWidth);

                double y = headerRectangle.Y +
                    (headerRectangle.Height - mProperties.AdornerHeight) / 2;

                Rect adornerRectangle = new Rect(
                    x,
                    y,
                    mProperties.AdornerWidth,
                    mProperties.AdornerHeight);

                adorner.Rectangle = adornerRectangle;
            }
        }

        LayoutProperties mProperties = new LayoutProperties();
    }

    /// <summary>
    /// Fixed layout metrics: the constants place titles and trees on the canvas, and the properties
    /// size nodes, containers, adorners and caption gaps.
    /// </summary>
    internal class LayoutProperties
    {
        internal const int INITIAL_TITLE_LEFT = 20;
        internal const int INITIAL_TITLE_TOP = 5;
        internal const int INITIAL_TREE_LEFT = 0;
        internal const int INITIAL_TREE_TOP = 0;

        internal int NodeWidth { get { return 280; } }
        internal int NodeHeight { get { return 30; } }
        internal int ContainerHeaderHeight { get { return 30; } }
        internal int ContainerBorderWidth { get { return 1; } }
        internal int ContainerVerticalPadding { get { return 12; } }
        internal int ContainerHorizontalPadding { get { return 22; } }
        internal int AdornerMargin { get { return 10; } }
        internal int AdornerPadding { get { return 4; } }
        internal int AdornerWidth { get { return 22; } }
        internal int AdornerHeight { get { return 13; } }
        internal int NodeMargin { get { return 10; } }
        internal int CaptionMargin { get { return 10; } }
        internal int TextMargin { get { return 4; } }
        internal int EmptyContributorWidth { get { return 400; } }
    }
}
