/*
 * Swipe comparison. A single canvas shows the left image left of a divider and the right image
 * beyond it, with the divider starting at the middle. A pointer press captures the pointer and
 * moves the divider, and moving with the left button held keeps dragging it. Dispose removes both
 * pointer handlers.
 */
using Avalonia.Input;
using Avalonia.Media;

using ImagesAvalonia.ImageDiff.ImageViewer;

namespace ImagesAvalonia.ImageDiff
{
    internal class SwipeView : ZoomableView
    {
        protected override ImageCanvas[] Canvases { get { return new ImageCanvas[] { mCanvas }; } }

        internal SwipeView()
        {
            BuildComponents();
        }

        internal void SetImages(IImage leftImage, IImage rightImage)
        {
            mCanvas.SetImages(leftImage, rightImage);
        }

        internal void CleanImages()
        {
            SetImages(null, null);
        }

        internal void Dispose()
        {
            mCanvas.PointerPressed -= Canvas_PointerPressed;
            mCanvas.PointerMoved -= Canvas_PointerMoved;
        }

        void Canvas_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Capture keeps move events coming to the canvas while the drag leaves its bounds, and
            // the canvas clamps positions that fall outside.
            e.Pointer.Capture(mCanvas);
            MoveDivider(e);
        }

        void Canvas_PointerMoved(object sender, PointerEventArgs e)
        {
            if (e.GetCurrentPoint(mCanvas).Properties.IsLeftButtonPressed)
                MoveDivider(e);
        }

        void MoveDivider(PointerEventArgs e)
        {
            // The position is a fraction of the canvas width: x=150 on a 300-wide canvas gives
            // 0.5.
            mCanvas.SetSwipePosition(e.GetPosition(mCanvas).X / mCanvas.Bounds.Width);
        }

        void BuildComponents()
        {
            mCanvas = new ImageCanvas();
            mCanvas.SetSwipePosition(INITIAL_POSITION);
            mCanvas.Cursor = new Cursor(StandardCursorType.SizeWestEast);
            mCanvas.PointerPressed += Canvas_PointerPressed;
            mCanvas.PointerMoved += Canvas_PointerMoved;

            Children.Add(CreateScrollViewer(mCanvas));
        }

        ImageCanvas mCanvas;

        const double INITIAL_POSITION = 0.5;
    }
}
