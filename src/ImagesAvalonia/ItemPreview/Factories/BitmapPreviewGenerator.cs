/*
 * Image preview generator. It returns null at once if cancellation is requested, decodes the whole
 * file into a WriteableBitmap, and pairs that bitmap with a text block of properties. The text
 * lists the format taken from the extension, the size in bytes, and the file system properties
 * from the supplied reader, one per line.
 */
using System;
using System.IO;

using Avalonia.Media;
using Avalonia.Media.Imaging;

using ImagesGui;
using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Readers;

namespace ImagesAvalonia.ItemPreview.Factories
{
    internal class BitmapPreviewGenerator : IPreviewGenerator<IImage>
    {
        Preview<IImage> IPreviewGenerator<IImage>.GenerateFullSizePreview(
            string path,
            bool bIsDirectory,
            FilePropertiesReader propertiesReader,
            Func<bool> isCancelled)
        {
            // Cancellation is checked only once, before decoding begins.
            if (isCancelled != null && isCancelled())
                return null;

            WriteableBitmap image;
            // The stream is disposed once decoding returns, so the bitmap is built from the stream
            // before it closes.
            using (FileStream stream = File.OpenRead(path))
                image = WriteableBitmap.Decode(stream);

            return new Preview<IImage>(
                image, GetProperties(path, bIsDirectory, propertiesReader));
        }

        static string GetProperties(
            string path, bool bIsDirectory, FilePropertiesReader propertiesReader)
        {
            // The format comes from the extension alone: "photo.jpeg" becomes "JPEG", and a file
            // without an extension gives an empty format.
            string format = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
            // N0 uses group separators from the current culture, so 1234567 can appear as
            // "1,234,567 bytes".
            string size = string.Format("{0:N0} bytes", new FileInfo(path).Length);

            return string.Join(Environment.NewLine,
                ImagesLocalization.GetString(ImagesLocalization.Name.Format, format),
                ImagesLocalization.GetString(ImagesLocalization.Name.Size, size),
                propertiesReader.GetFileSystemEntryProperties(path, bIsDirectory));
        }
    }
}
