/*
 * Canvas holding the semantic diff drawing: trees at absolute positions with DrawingLink curves
 * over them. Measuring computes the extent from every non-link child's position plus its desired
 * size. Arranging then lays each link over that whole extent. A pointer press selects the first
 * drawing tree whose header contains the point. If the point also hits an attached left or right
 * adorner, AdornerSelected is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Controls
{
    internal enum DrawingAdornerType
    {
        LeftAdorner,
        RightAdorner
    }

    internal class SelectedAdornersDrawingTree
    {
        internal DrawingTree DrawingTree { get; private set; }
        internal DrawingAdornerType DrawingAdornerType { get; private set; }

        internal SelectedAdornersDrawingTree(DrawingTree drawingTree, DrawingAdornerType type)
        {
            DrawingTree = drawingTree;
            DrawingAdornerType = type;
        }
    }

    internal class VisualDiffCanvas : Canvas
    {
        internal event Action<SelectedAdornersDrawingTree, KeyModifiers> AdornerSelected;

        internal double ExtentWidth { get; private set; }
        internal double ExtentHeight { get; private set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The base call measures the children so DesiredSize is valid below; the size it
            // returns is discarded.
            base.MeasureOverride(availableSize);

            ExtentWidth = 0;
            ExtentHeight = 0;

            // Links are left out because they are later stretched over the very extent this loop
            // computes.
            foreach (Control child in Children.Where(c => !(c is DrawingLink)))
            {
                // An unset Left or Top is NaN and counts as 0. For example, a child at Left 40
                // with width 100 makes ExtentWidth at least 140.
                ExtentWidth = Math.Max(ExtentWidth, GetPosition(GetLeft(child)) + child.DesiredSize.Width);
                ExtentHeight = Math.Max(ExtentHeight, GetPosition(GetTop(child)) + child.DesiredSize.Height);
            }

            return new Size(ExtentWidth, ExtentHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size result = base.ArrangeOverride(finalSize);

            foreach (DrawingLink link in Children.OfType<DrawingLink>())
            {
                // Depends on MeasureOverride having already set the extent. Invalidating makes
                // each link redraw against the adorners' current positions.
                link.Arrange(new Rect(0, 0, ExtentWidth, ExtentHeight));
                link.InvalidateVisual();
            }

            return result;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            foreach (DrawingTree tree in GetDrawingTrees())
            {
                // The point is taken in each tree's own coordinates, because HeaderRectangle and
                // the adorner rectangles are local to that tree.
                Point point = e.GetPosition(tree);

                if (!tree.HeaderRectangle.Contains(point))
                    continue;

                Select(tree);
                RaiseAdornerSelected(tree, point, e.KeyModifiers);
                return;
            }
        }

        /// <summary>
        /// Keeps at most one tree selected by clearing the previous tree's flag first.
        /// </summary>
        void Select(DrawingTree tree)
        {
            if (mSelectedTree != null)
                mSelectedTree.IsSelected = false;

            mSelectedTree = tree;
            mSelectedTree.IsSelected = true;
        }

        void RaiseAdornerSelected(DrawingTree tree, Point point, KeyModifiers keyModifiers)
        {
            // Left adorners are tested first. A point that hits neither side raises nothing, but
            // the tree stays selected.
            if (IsLinkedAdornerAt(tree.LeftAdorners, point))
                AdornerSelected?.Invoke(
                    new SelectedAdornersDrawingTree(tree, DrawingAdornerType.LeftAdorner), keyModifiers);
            else if (IsLinkedAdornerAt(tree.RightAdorners, point))
                AdornerSelected?.Invoke(
                    new SelectedAdornersDrawingTree(tree, DrawingAdornerType.RightAdorner), keyModifiers);
        }

        IEnumerable<DrawingTree> GetDrawingTrees()
        {
            return this.GetVisualDescendants().OfType<DrawingTree>().Where(t => !(t is FileDrawing));
        }

        static bool IsLinkedAdornerAt(List<DrawingAdorner> adorners, Point point)
        {
            // Adorners with a null Parent are ignored even when the point falls inside them.
            return adorners.Any(a => a.Parent != null && a.Rectangle.Contains(point));
        }

        static double GetPosition(double value)
        {
            return double.IsNaN(value) ? 0 : value;
        }

        DrawingTree mSelectedTree;
    }
}
