/*
 * Draws one base image and an optional overlay, scaled by a zoom factor, on top of a background
 * painted across the control's bounds. The control asks for the larger of the two image sizes
 * times the zoom, so a surrounding scroll viewer can scroll a zoomed image. The setters store
 * state and then invalidate layout, rendering or both. When a swipe position is set, the base
 * image shows left of a red divider and the overlay shows right of it. Otherwise the overlay
 * covers the whole base image at the overlay opacity.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;

namespace ImagesAvalonia.ImageDiff.ImageViewer
{
    internal class ImageCanvas : Control
    {
        /// <summary>
        /// Unzoomed size that covers both images, with a missing image counted as 0x0; for example,
        /// 100x50 and 80x120 give 100x120.
        /// </summary>
        internal Size ImagesSize
        {
            get
            {
                Size image = SizeOf(mImage);
                Size overlay = SizeOf(mOverlayImage);
                return new Size(
                    Math.Max(image.Width, overlay.Width),
                    Math.Max(image.Height, overlay.Height));
            }
        }

        internal ImageCanvas()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            // With interpolation off, magnified pixels stay as sharp blocks instead of being
            // smoothed when zoomed in.
            RenderOptions.SetBitmapInterpolationMode(this, BitmapInterpolationMode.None);
        }

        internal void SetImages(IImage image, IImage overlayImage)
        {
            mImage = image;
            mOverlayImage = overlayImage;
            InvalidateMeasure();
            InvalidateVisual();
        }

        internal void SetZoom(double zoom)
        {
            mZoom = zoom;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Opacity does not change the control's size, so only a redraw is requested.
        /// </summary>
        internal void SetOverlayOpacity(double opacity)
        {
            mOverlayOpacity = opacity;
            InvalidateVisual();
        }

        internal void SetSwipePosition(double position)
        {
            // Clamping pins the divider to an edge when a pointer is dragged past the canvas.
            mSwipePosition = Math.Clamp(position, 0, 1);
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size is ignored, so a zoomed image larger than the viewport makes the
            // parent scroll; for example, 100x120 at zoom 2 asks for 200x240.
            return ImagesSize * mZoom;
        }

        public override void Render(DrawingContext context)
        {
            if (mImage == null && mOverlayImage == null)
                return;

            Rect bounds = new Rect(Bounds.Size);
            DrawBackground.ForTransparentImages(context, this, bounds);

            // Without a swipe position the divider is 0, so the base clip below covers the full
            // bounds and the overlay clip also covers everything.
            double divider = bounds.Width * mSwipePosition.GetValueOrDefault();

            using (context.PushClip(mSwipePosition == null ? bounds : bounds.WithWidth(divider)))
                DrawImage(context, mImage);

            if (mOverlayImage == null)
                return;

            // With a width of 400 and a swipe position of 0.25, the base is clipped to x 0..100
            // and the overlay to x 100..400.
            using (context.PushClip(new Rect(divider, 0, bounds.Width - divider, bounds.Height)))
            using (context.PushOpacity(mOverlayOpacity))
                DrawImage(context, mOverlayImage);

            if (mSwipePosition != null)
                context.DrawLine(mDividerPen, new Point(divider, 0), new Point(divider, bounds.Height));
        }

        void DrawImage(DrawingContext context, IImage image)
        {
            if (image == null)
                return;

            // Each image is drawn from the top-left at its own size times the zoom, so a smaller
            // image is not stretched to the larger one.
            context.DrawImage(image, new Rect(SizeOf(image) * mZoom));
        }

        static Size SizeOf(IImage image)
        {
            return image == null ? new Size() : image.Size;
        }

        IImage mImage;
        IImage mOverlayImage;
        double mZoom = 1;
        double mOverlayOpacity = 1;
        /// <summary>
        /// Null means swipe mode is off; otherwise it is a fraction of the width in the range 0..1.
        /// </summary>
        double? mSwipePosition;

        static readonly IPen mDividerPen = new ImmutablePen(Brushes.Red, 2);
    }
}
