/*
 * Maps image names for diff navigation buttons and change icons, and .NET and Java icon names, to
 * images. Every overload, tinted or not, returns the same shared transparent 16 by 16 image
 * whatever name is passed.
 */
using Avalonia;
using Avalonia.Media;

using AppUiFramework.Theme;

using XDiffGui.Semantic;

namespace DiffAvalonia
{
    internal static class XDiffImages
    {
        internal enum Name
        {
            ButtonDiffFirst,
            ButtonDiffLast,
            ButtonDiffNext,
            ButtonDiffPrevious,
            IconAdded,
            IconChanged,
            IconDeleted,
            IconMoved,
            IconMultiFileMoved,
            IconRenamed
        }

        internal static IImage GetImage(Name name)
        {
            return mBlankImage;
        }

        internal static IImage GetImage(DotNetIcons.Name name)
        {
            return mBlankImage;
        }

        internal static IImage GetImage(JavaIcons.Name name)
        {
            return mBlankImage;
        }

        internal static IImage GetImage(Name name, ThemeBrushes.Name tint)
        {
            return mBlankImage;
        }

        /// <summary>
        /// Built once and shared by every caller. The transparent-filled square geometry gives the
        /// image a 16x16 size without any visible pixels.
        /// </summary>
        static readonly IImage mBlankImage = new DrawingImage(new GeometryDrawing
        {
            Geometry = new RectangleGeometry(new Rect(0, 0, IMAGE_SIZE, IMAGE_SIZE)),
            Brush = Brushes.Transparent
        });

        const double IMAGE_SIZE = 16;
    }
}
