/*
 * Maps each difference category to the icon shown for it in the outline by looking up a named
 * image through XDiffImages. Moves that span several files get their own icon, separate from
 * ordinary moves.
 */
using Avalonia.Media;

using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.Outline
{
    internal static class DifferenceCategoryTypeExtensions
    {
        internal static IImage GetCategoryImage(this DifferenceCategoryType type)
        {
            switch (type)
            {
                case DifferenceCategoryType.Added:
                    return XDiffImages.GetImage(XDiffImages.Name.IconAdded);
                case DifferenceCategoryType.MultifileMove:
                    return XDiffImages.GetImage(XDiffImages.Name.IconMultiFileMoved);
                case DifferenceCategoryType.Moved:
                    return XDiffImages.GetImage(XDiffImages.Name.IconMoved);
                case DifferenceCategoryType.Modified:
                    return XDiffImages.GetImage(XDiffImages.Name.IconChanged);
                case DifferenceCategoryType.Renamed:
                    return XDiffImages.GetImage(XDiffImages.Name.IconRenamed);
                case DifferenceCategoryType.Deleted:
                    return XDiffImages.GetImage(XDiffImages.Name.IconDeleted);
                // Any category value not handled above gives null, so callers must cope with
                // having no image.
                default:
                    return null;
            }
        }
    }
}
