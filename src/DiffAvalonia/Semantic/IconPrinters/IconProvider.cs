/*
 * Stacks a named overlay icon over a base icon by drawing both into one DrawingGroup. Each drawing
 * is anchored at the origin and keeps its own size. An overlay name missing from the dictionary
 * returns the base image unchanged, so callers can pass names that have no overlay.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

namespace DiffAvalonia.Semantic.IconPrinters
{
    class IconProvider
    {
      internal IconProvider(Dictionary<string, IImage> overlays)
      {
        mOverlays = overlays;
      }

      internal IImage GetOverlayedImage(IImage baseImage, string overlay) 
      {
        var overlayImage = GetOverlay(overlay);

        if (overlayImage == null)
            return baseImage;

        // Layering is cumulative: feeding the result back in with another name stacks a further
        // overlay on top.
        return GetOverlayedImage(baseImage, overlayImage);
      }

      IImage GetOverlay(string overlay)
      {
        if (!mOverlays.ContainsKey(overlay))
          return null;

        return mOverlays[overlay];
      }

      IImage GetOverlayedImage(IImage baseImage, IImage overlay)
      {
        // Drawings are painted in the order added, so the base goes first and the overlay is
        // painted over it. The overlay is not scaled to match the base.
        var combinedDrawing = new DrawingGroup();

        var baseImageDrawing = new ImageDrawing
        {
          Rect = new Rect(0, 0, baseImage.Size.Width, baseImage.Size.Height),
          ImageSource = baseImage,
        };

        combinedDrawing.Children.Add(baseImageDrawing);

        var overlayDrawing = new ImageDrawing
        {
            Rect = new Rect(0, 0, overlay.Size.Width, overlay.Size.Height),
            ImageSource = overlay,
        };

        combinedDrawing.Children.Add(overlayDrawing);

        var imageOverlay = new DrawingImage()
        {
            Drawing = combinedDrawing
        };

        return imageOverlay;
      }

      readonly Dictionary<string, IImage> mOverlays;
    }
}
