/*
 * Shows one image, with no overlay or swipe, in a zoomable scrolling canvas.
 */
using Avalonia.Media;

using ImagesAvalonia.ImageDiff.ImageViewer;

namespace ImagesAvalonia.ImageDiff.Views.Differences
{
    internal class DifferencesView : ZoomableView
    {
        protected override ImageCanvas[] Canvases { get { return new ImageCanvas[] { mCanvas }; } }

        internal DifferencesView()
        {
            // The field initializer has already created mCanvas before the constructor body runs.
            Children.Add(CreateScrollViewer(mCanvas));
        }

        internal void SetImage(IImage image)
        {
            mCanvas.SetImages(image, null);
        }

        internal void CleanImage()
        {
            SetImage(null);
        }

        readonly ImageCanvas mCanvas = new ImageCanvas();
    }
}
