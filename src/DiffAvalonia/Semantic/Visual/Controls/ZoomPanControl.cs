/*
 * Implements zooming and panning by acting as the ScrollViewer's logical scroll content. It
 * reports an extent equal to the canvas extent times the zoom factor, and turns the offset the
 * ScrollViewer sets into a negative translation of the canvas. Zoom changes from buttons or
 * Ctrl/Cmd+wheel update the shared ScaleTransform, record an anchor point and raise
 * ScrollInvalidated. When the ScrollViewer then reports an extent change, the offset is shifted so
 * the anchor (the pointer under the wheel or the viewport centre) stays in place. Dragging pans by
 * moving the ScrollViewer offset, and handlers attached in the constructor are removed by Dispose.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;

namespace DiffAvalonia.Semantic.Visual.Controls
{
    internal class ZoomPanControl : DockPanel, ILogicalScrollable
    {
        /// <summary>
        /// Positions of one anchor: where it was before the zoom and where it is now. Before is
        /// null when there is nothing to re-anchor.
        /// </summary>
        private class TargetPoints
        {
            internal Point? Before;
            internal Point? Now;
        }

        /// <summary>
        /// The transforms are the ones placed in the canvas RenderTransform group by the owner;
        /// this control only sets their values. The render origin is chosen here and again after
        /// every zoom change.
        /// </summary>
        internal ZoomPanControl(
            ScrollViewer scrollViewer,
            ScaleTransform scaleTransform,
            TranslateTransform translateTransform,
            VisualDiffCanvas panel)
        {
            mScrollViewer = scrollViewer;
            mScaleTransform = scaleTransform;
            mTranslateTransform = translateTransform;
            mPanel = panel;

            SetRenderTransformOrigin();

            mEventExceptionsCatcher.SetPropertyChangedEvent(
                mPanel,
                Canvas_PropertyChanged);

            mEventExceptionsCatcher.SetScrollChangedEvent(
                mScrollViewer,
                ScrollViewer_ScrollChanged);

            mEventExceptionsCatcher.SetPointerPressedEvent(
                mScrollViewer,
                ScrollViewer_PointerPressed);

            mEventExceptionsCatcher.SetPointerReleasedEvent(
                mScrollViewer,
                ScrollViewer_PointerReleased);

            mEventExceptionsCatcher.SetPointerMovedEvent(
                mScrollViewer,
                ScrollViewer_PointerMoved);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                mPanel,
                Canvas_PropertyChanged);

            mEventExceptionsCatcher.UnsetScrollChangedEvent(
                mScrollViewer,
                ScrollViewer_ScrollChanged);

            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                mScrollViewer,
                ScrollViewer_PointerPressed);

            mEventExceptionsCatcher.UnsetPointerReleasedEvent(
                mScrollViewer,
                ScrollViewer_PointerReleased);

            mEventExceptionsCatcher.UnsetPointerMovedEvent(
                mScrollViewer,
                ScrollViewer_PointerMoved);
        }

        internal void ZoomIn()
        {
            IncreaseZoom(BUTTONS_ZOOM_STEP);
            ZoomScaleChanged();
        }

        internal void ZoomOut()
        {
            ReduceZoom(BUTTONS_ZOOM_STEP);
            ZoomScaleChanged();
        }

        /// <summary>
        /// Only Ctrl/Cmd+wheel zooms; other wheel events stay unhandled so the ScrollViewer scrolls
        /// normally. Canvas-relative positions are captured before and after the scale is applied,
        /// and ScrollViewer_ScrollChanged later uses that pair to keep the content under the
        /// pointer in place. A zero vertical delta changes no zoom but still re-applies the current
        /// scale.
        /// </summary>
        internal void HandlePointerWheelChanged(
            PointerWheelEventArgs e)
        {
            if (!AppUiFramework.MouseEvents.IsCtrlOrCmdPressed(e))
            return;

            mLastMousePositionOnTarget = e.GetPosition(mPanel);

            if (e.Delta.Y > 0)
                IncreaseZoom(WHEEL_ZOOM_STEP);

            if (e.Delta.Y < 0)
                ReduceZoom(WHEEL_ZOOM_STEP);

            ZoomScaleChanged();

            mCurrentMousePositionOnTarget = e.GetPosition(mPanel);

            e.Handled = true;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == BoundsProperty)
            {
                RaiseScrollInvalidated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts a drag only when the press is inside the viewport. Presses to the right of or
        /// below it, where the scroll bars sit, are ignored.
        /// </summary>
        private void ScrollViewer_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            Point pos = e.GetPosition(mScrollViewer);

            if (pos.X > mScrollViewer.Viewport.Width)
                return;

            if (pos.Y > mScrollViewer.Viewport.Height)
                return;

            mLastDragPoint = pos;
        }

        private void ScrollViewer_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            mLastDragPoint = null;
        }

        /// <summary>
        /// Pans while a drag is active. Pointer movement is divided by the zoom factor because the
        /// translation is applied before the scale: at zoom 2, moving the pointer 40 units right
        /// lowers offset X by 20, which moves the scaled content 40 units on screen.
        /// </summary>
        private void ScrollViewer_PointerMoved(object sender, PointerEventArgs e)
        {
            if (!mLastDragPoint.HasValue)
                return;

            Point posNow = e.GetPosition(mScrollViewer);

            double dX = (posNow.X - mLastDragPoint.Value.X) / mZoomScale;
            double dY = (posNow.Y - mLastDragPoint.Value.Y) / mZoomScale;

            // The current point becomes the new reference, so each move applies only the movement
            // since the previous event.
            mLastDragPoint = posNow;

            Vector offset = new Vector(
                mScrollViewer.Offset.X - dX,
                mScrollViewer.Offset.Y - dY);

            mScrollViewer.Offset = offset;
        }

        /// <summary>
        /// Only extent changes, which follow a zoom or a canvas size change, trigger re-anchoring.
        /// Ordinary scrolling has a zero ExtentDelta and is left alone.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentDelta.X == 0 && e.ExtentDelta.Y == 0)
                return;

            TargetPoints targetPoints = CalculateTargetPoints();

            if (!targetPoints.Before.HasValue)
                return;

            SetNewScroll(
                targetPoints.Before,
                targetPoints.Now,
                e);
        }

        private void Canvas_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property == BoundsProperty)
            {
                RaiseScrollInvalidated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clamps to MAX_ZOOM: from 9.9, a button step of 0.25 gives 10.0, not 10.15.
        /// </summary>
        private void IncreaseZoom(double zoomStep)
        {
            mZoomScale = mZoomScale + zoomStep;

            if (mZoomScale > MAX_ZOOM)
                mZoomScale = MAX_ZOOM;
        }

        /// <summary>
        /// Clamps to MIN_ZOOM: from 0.2, a button step of 0.25 gives 0.1, not -0.05.
        /// </summary>
        private void ReduceZoom(double zoomStep)
        {
            mZoomScale = mZoomScale - zoomStep;

            if (mZoomScale < MIN_ZOOM)
                mZoomScale = MIN_ZOOM;
        }

        bool ILogicalScrollable.CanHorizontallyScroll { get; set; }
        bool ILogicalScrollable.CanVerticallyScroll { get; set; }
        bool ILogicalScrollable.IsLogicalScrollEnabled { get => true; }

        /// <summary>
        /// The line scroll step is 10 units each way, the same number as MAX_ZOOM; the page step is
        /// 30.
        /// </summary>
        Size ILogicalScrollable.ScrollSize { get => new Size(MAX_ZOOM, MAX_ZOOM); }
        Size ILogicalScrollable.PageScrollSize { get => new Size(30, 30); }

        /// <summary>
        /// Extent grows with the zoom, and the ScrollViewer sizes its scroll range from it: a
        /// canvas extent of 800×600 at zoom 1.5 is reported as 1200×900.
        /// </summary>
        public Avalonia.Size Extent { get => new Avalonia.Size(
            mPanel.ExtentWidth * mZoomScale,
            mPanel.ExtentHeight * mZoomScale); }

        /// <summary>
        /// The ScrollViewer writes the scroll position here, and it is shown by translating the
        /// canvas by the negated offset before scaling.
        /// </summary>
        public Avalonia.Vector Offset
        {
            get
            {
                return mOffset;
            }

            set
            {
                mOffset = value;
                mTranslateTransform.X = -mOffset.X;
                mTranslateTransform.Y = -mOffset.Y;
            }
        }

        /// <summary>
        /// The viewport is this control's own laid-out size.
        /// </summary>
        public Avalonia.Size Viewport { get => new Avalonia.Size(Bounds.Width, Bounds.Height); }

        public event EventHandler ScrollInvalidated;

        /// <summary>
        /// Bringing a child into view is declined, and no keyboard navigation target is offered.
        /// </summary>
        bool ILogicalScrollable.BringIntoView(Control target, Avalonia.Rect targetRect)
        {
            return false;
        }

        Control ILogicalScrollable.GetControlInDirection(NavigationDirection direction, Control from)
        {
            return null;
        }

        /// <summary>
        /// Asks the listening ScrollViewer to read Extent, Offset and Viewport again. It is raised
        /// on size changes, after a zoom, and by the owner after loading trees.
        /// </summary>
        public void RaiseScrollInvalidated(EventArgs e)
        {
            ScrollInvalidated?.Invoke(this, e);
        }

        /// <summary>
        /// Applies the zoom to both axes, then records the viewport centre in this control's
        /// coordinates as the fallback anchor. ScrollInvalidated makes the ScrollViewer pick up the
        /// new Extent, which, when the extent differs, leads to a ScrollChanged that re-anchors.
        /// </summary>
        private void ZoomScaleChanged()
        {
            mScaleTransform.ScaleX = mZoomScale;
            mScaleTransform.ScaleY = mZoomScale;

            Point targetPointNow = new Point(
                mScrollViewer.Viewport.Width / 2,
                mScrollViewer.Viewport.Height / 2);

            mLastCenterPositionOnTarget = mScrollViewer.TranslatePoint(targetPointNow, this);

            RaiseScrollInvalidated(EventArgs.Empty);
            SetRenderTransformOrigin();
        }

        /// <summary>
        /// Wheel positions take precedence and are cleared once used, so they serve a single extent
        /// change. Otherwise the centre recorded at the last zoom is compared with the current
        /// centre. That recorded centre is never cleared, so later extent changes such as a canvas
        /// resize compare against it again. Before stays null only if no zoom has happened yet.
        /// </summary>
        private TargetPoints CalculateTargetPoints()
        {
            TargetPoints targetPoints = new TargetPoints();

            if (mLastMousePositionOnTarget.HasValue &&
                mCurrentMousePositionOnTarget.HasValue)
            {
                targetPoints.Before = mLastMousePositionOnTarget;
                targetPoints.Now = mCurrentMousePositionOnTarget;

                mLastMousePositionOnTarget = null;
                mCurrentMousePositionOnTarget = null;

                return targetPoints;
            }

            if (!mLastCenterPositionOnTarget.HasValue)
                return targetPoints;

            Point targetPoint = new Point(
                mScrollViewer.Viewport.Width / 2,
                mScrollViewer.Viewport.Height / 2);

            Point? targetPointCurrent = mScrollViewer.TranslatePoint(targetPoint, this);

            targetPoints.Before = mLastCenterPositionOnTarget;
            targetPoints.Now = targetPointCurrent;

            return targetPoints;
        }

        /// <summary>
        /// Shifts the scroll offset by how far the anchor moved, so it returns under the same
        /// viewport spot. For example, before (100, 50), now (130, 50) and offset (200, 0) give a
        /// new offset of (170, 0). A NaN result leaves the offset unchanged.
        /// </summary>
        private void SetNewScroll(
            Point? targetBefore,
            Point? targetNow,
            ScrollChangedEventArgs e)
        {
            //newValue = oldValue - (now - before)
            //Doing this somehow messes the next movements
            //newValue[t+2] = oldValue[t+1] - (now[t+2] - before[t+2]) =
            //oldValue[t+1] - now[t+2] + before[t+2] = oldValue[t] - now[t+1] + before[t+2]
            //if we substitute that is not equal to
            //newValue[t+1] = oldValue[t] - (now[t+1] - before[t+1]) =
            //= oldValue[t] - now[t+1] + before[t+1]
            //However if it is done before the value update and from the new value
            //everything goes back to being consistent.

            double deltaX = targetNow.Value.X - targetBefore.Value.X;
            double deltaY = targetNow.Value.Y - targetBefore.Value.Y;
            double newValueX = mScrollViewer.Offset.X - deltaX;
            double newValueY = mScrollViewer.Offset.Y - deltaY;

            if (double.IsNaN(newValueX) || double.IsNaN(newValueY))
                return;

            mScrollViewer.Offset = new Vector(newValueX, newValueY);
        }

        /// <summary>
        /// When the zoomed content is wider than the viewport, scaling is about the canvas's
        /// top-left corner. Otherwise it scales about the top centre, keeping narrow content
        /// horizontally centred.
        /// </summary>
        private void SetRenderTransformOrigin()
        {
            if (Extent.Width > Viewport.Width)
            {
                mPanel.RenderTransformOrigin = new RelativePoint(
                    0,
                    0,
                    RelativeUnit.Absolute);
            }
            else
            {
                mPanel.RenderTransformOrigin = new RelativePoint(
                    0.5,
                    0,
                    RelativeUnit.Relative);
            }
        }

        /// <summary>
        /// Zoom factor steps and bounds; a factor of 1.0 is unscaled.
        /// </summary>
        const double BUTTONS_ZOOM_STEP = 0.25;
        const double WHEEL_ZOOM_STEP = 0.1;
        const double MAX_ZOOM = 10;
        const double MIN_ZOOM = 0.1;

        ScrollViewer mScrollViewer = null;
        ScaleTransform mScaleTransform = null;
        TranslateTransform mTranslateTransform = null;

        Avalonia.Vector mOffset;

        double mZoomScale = 1.0;

        /// <summary>
        /// Anchor inputs for CalculateTargetPoints: the viewport centre recorded at the last zoom,
        /// and the canvas positions of the pointer just before and just after a wheel zoom.
        /// </summary>
        Point? mLastCenterPositionOnTarget;
        Point? mLastMousePositionOnTarget;
        Point? mCurrentMousePositionOnTarget;

        /// <summary>
        /// Last pointer position of an active drag in ScrollViewer coordinates; null when no drag
        /// is in progress.
        /// </summary>
        Point? mLastDragPoint;
        VisualDiffCanvas mPanel;

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
