/*
 * Wraps a spec's properties in a preview that has no image.
 */
using Avalonia.Media;

using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.DataStore;

namespace ImagesAvalonia.ItemPreview
{
    internal static class BuildPreview
    {
        internal static Preview<IImage> FromSpec(PreviewSpec spec)
        {
            return new Preview<IImage>(null, spec.Properties);
        }
    }
}
