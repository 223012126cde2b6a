/*
 * Draws one declaration of a semantic tree as a bordered control. Its children, held in an inner
 * StackPanel, are the drawings of the nested declarations. Layout rectangles and brushes are
 * assigned from outside. Each drawing owns a left and a right adorner list, which it paints before
 * its image and before the base border rendering. A file root draws nothing of its own.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using AppUiFramework.Controls;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class DrawingTree : DrawableBorder
    {
        internal DrawingTree()
        {
            // Clipping is turned off here and on the panel so that content painted outside the
            // control's bounds stays visible.
            ClipToBounds = false;

            mContentPanel = new StackPanel();
            mContentPanel.ClipToBounds = false;
            Child = mContentPanel;
        }

        internal bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                // Invalidating makes Render run again, so the pen from GetSelectedPen reflects the
                // new state.
                mIsSelected = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Adding or removing here reparents the child drawings directly, which the using-grouping
        /// code relies on.
        /// </summary>
        internal Avalonia.Controls.Controls Children
        {
            get
            {
                return mContentPanel.Children;
            }
        }

        internal bool HasItems
        {
            get
            {
                return Children.Count > 0;
            }
        }

        internal IImage Image { get; set; }

        internal string HeaderText { get; set; }
        internal string Caption { get; set; }
        internal double CaptionFontSize { get; set; }
        internal IBrush BackgroundBrush { get; set; }
        internal IBrush ForegroundBrush { get; set; }
        internal IBrush SelectedBorderBrush { get; set; }
        internal IBrush ContainerBorderBrush { get; set; }

        internal Rect HeaderRectangle { get; set; }
        internal Rect CaptionRectangle { get; set; }
        internal Rect ImageRectangle { get; set; }
        internal Rect TextRectangle { get; set; }

        public List<DrawingAdorner> LeftAdorners { get { return mLeftAdorners; } }

        public List<DrawingAdorner> RightAdorners { get { return mRightAdorners; } }

        internal bool HasAdorners()
        {
            return LeftAdorners.Count > 0 || RightAdorners.Count > 0;
        }

        /// <summary>
        /// Selected drawings get a 3-pixel selection pen. Unselected containers get a default-width
        /// pen in the container brush, and other nodes get no border (null).
        /// </summary>
        protected Pen GetSelectedPen()
        {
            if (IsSelected)
            {
                return new Pen(SelectedBorderBrush, 3.0);
            }

            return ContainerDrawing.IsContainer(this) ? new Pen(ContainerBorderBrush) : null;
        }

        /// <summary>
        /// Adorners, left then right, and the image are painted before base.Render, so anything the
        /// base draws lands on top where they overlap.
        /// </summary>
        public override void Render(DrawingContext drawingContext)
        {
            foreach (DrawingAdorner adorner in mLeftAdorners)
            {
                adorner.Render(drawingContext);
            }

            foreach (DrawingAdorner adorner in mRightAdorners)
            {
                adorner.Render(drawingContext);
            }

            if (Image != null)
            {
                drawingContext.DrawImage(Image, ImageRectangle);
            }

            base.Render(drawingContext);
        }

        Panel mContentPanel;

        List<DrawingAdorner> mLeftAdorners = new List<DrawingAdorner>();
        List<DrawingAdorner> mRightAdorners = new List<DrawingAdorner>();

        protected bool mIsSelected;
    }

    internal class FileDrawing : ContainerDrawing
    {
        /// <summary>
        /// Left empty so the file root paints no adorners, image or border. Its child drawings
        /// still render as separate controls.
        /// </summary>
        public override void Render(DrawingContext drawingContext)
        {
        }
    }
}
