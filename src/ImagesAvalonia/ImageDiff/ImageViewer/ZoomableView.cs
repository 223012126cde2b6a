/*
 * Base class for the image diff views. It keeps one zoom factor and applies it to every canvas
 * that the subclass exposes. Zoom steps multiply or divide by 1.25 and are clamped to the range
 * 0.05..32. Fit zoom depends on each canvas having been wrapped by CreateScrollViewer, because it
 * reads the viewport of the canvas's parent.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using ImagesGui.ImageDiff;

namespace ImagesAvalonia.ImageDiff.ImageViewer
{
    internal abstract class ZoomableView : Grid, IImageDiffView
    {
        protected abstract ImageCanvas[] Canvases { get; }

        void IImageDiffView.ZoomIn()
        {
            SetZoom(mZoom * ZOOM_STEP);
        }

        void IImageDiffView.ZoomOut()
        {
            SetZoom(mZoom / ZOOM_STEP);
        }

        void IImageDiffView.ZoomOneToOne()
        {
            SetZoom(1);
        }

        void IImageDiffView.ZoomToFit()
        {
            SetZoom(GetFitZoom());
        }

        protected static ScrollViewer CreateScrollViewer(ImageCanvas canvas)
        {
            ScrollViewer result = new ScrollViewer();
            result.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            result.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            result.Content = canvas;
            return result;
        }

        void SetZoom(double zoom)
        {
            // For example, zooming in from 30 gives 37.5, which is clamped back to 32.
            mZoom = Math.Clamp(zoom, MIN_ZOOM, MAX_ZOOM);

            foreach (ImageCanvas canvas in Canvases)
                canvas.SetZoom(mZoom);
        }

        double GetFitZoom()
        {
            // Starts at the maximum so that, when every canvas is empty, the result is the largest
            // allowed zoom.
            double result = MAX_ZOOM;

            foreach (ImageCanvas canvas in Canvases)
            {
                // The cast holds only for canvases placed with CreateScrollViewer.
                Size viewport = ((ScrollViewer)canvas.Parent).Viewport;
                Size image = canvas.ImagesSize;

                // Empty images are skipped to avoid dividing by zero. A viewport of 800x600 with
                // an image of 1600x600 gives min(0.5, 1) = 0.5.
                if (image.Width > 0 && image.Height > 0)
                    result = Math.Min(result, Math.Min(
                        viewport.Width / image.Width, viewport.Height / image.Height));
            }

            return result;
        }

        double mZoom = 1;

        const double ZOOM_STEP = 1.25;
        const double MIN_ZOOM = 0.05;
        const double MAX_ZOOM = 32;
    }
}
