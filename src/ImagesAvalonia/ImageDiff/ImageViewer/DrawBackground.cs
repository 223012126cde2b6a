/*
 * Paints a tiled background under transparent images by filling the given bounds with a repeating
 * image brush.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace ImagesAvalonia.ImageDiff.ImageViewer
{
    internal static class DrawBackground
    {
        internal static void ForTransparentImages(
            DrawingContext context,
            Layoutable control,
            Rect boundsRect)
        {
            // Tile size is the bitmap size divided by the layout scale, so at scale 2 a 16×16
            // bitmap gives 8×8 tiles, and Stretch.None keeps each tile unscaled.
            double scale = LayoutHelper.GetLayoutScale(control);
            var bitmap = TransparentBackgroundImage.GetImage();
            var sourceRect = new RelativeRect(
                new Rect(0, 0, bitmap.Size.Width / scale, bitmap.Size.Height / scale),
                RelativeUnit.Absolute);

            var brush = new ImageBrush(bitmap);
            brush.SourceRect = sourceRect;
            brush.DestinationRect = sourceRect;
            brush.TileMode = TileMode.Tile;
            brush.Stretch = Stretch.None;

            context.DrawRectangle(brush, null, boundsRect);
        }
    }
}
