/*
 * Chooses the preview generator for a path, or null when no preview applies. Directories, missing
 * files and files larger than the limit give null. A known image extension goes to the factory's
 * generator. Any other file goes to the shared text generator only if its start looks like text.
 */
using System;
using System.IO;

using Avalonia.Media;

using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Descriptors;

namespace ImagesAvalonia.ItemPreview.Factories
{
    internal static class PreviewGenerator
    {
        internal static IPreviewGenerator<IImage> GetPreviewGeneratorForDescriptor(
            PreviewDescriptor descriptor, long maxPreviewFileSize)
        {
            if (descriptor.IsDirectory || !File.Exists(descriptor.Path))
                return null;

            // The test is strictly greater, so a file exactly at the limit still gets a preview.
            if (new FileInfo(descriptor.Path).Length > maxPreviewFileSize)
                return null;

            string extension = Path.GetExtension(descriptor.Path);

            // The extension is lowercased before the lookup, so ".PNG" matches ".png".
            if (Array.IndexOf(mImageExtensions, extension.ToLowerInvariant()) >= 0)
                return PreviewGeneratorFactory.Get().GetPreviewGenerator(extension);

            // This reads the head of the file, which is only opened after the size check has
            // passed.
            return TextPreviewGenerator.IsText(descriptor.Path) ? mTextPreviewGenerator : null;
        }

        static readonly string[] mImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp", ".ico" };
        static readonly IPreviewGenerator<IImage> mTextPreviewGenerator = new TextPreviewGenerator();
    }
}
