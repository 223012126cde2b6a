/*
 * Text preview generator. IsText reads up to 8000 bytes and counts the file as text when none of
 * them is zero. Generating a preview builds an image from at most the first 80 lines, each cut to
 * 200 characters. That image comes with the same format, size and file system properties text that
 * bitmap previews use.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Media;

using ImagesGui;
using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Readers;

namespace ImagesAvalonia.ItemPreview.Factories
{
    internal class TextPreviewGenerator : IPreviewGenerator<IImage>
    {
        internal static bool IsText(string path)
        {
            byte[] head = new byte[SNIFF_SIZE];
            int read;
            using (FileStream stream = File.OpenRead(path))
                read = stream.ReadAtLeast(head, SNIFF_SIZE, false);

            // An empty file reads 0 bytes, so nothing is searched and it counts as text.
            return Array.IndexOf(head, (byte)0, 0, read) < 0;
        }

        Preview<IImage> IPreviewGenerator<IImage>.GenerateFullSizePreview(
            string path,
            bool bIsDirectory,
            FilePropertiesReader propertiesReader,
            Func<bool> isCancelled)
        {
            if (isCancelled != null && isCancelled())
                return null;

            string format = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
            string size = string.Format("{0:N0} bytes", new FileInfo(path).Length);

            return new Preview<IImage>(
                new TextPreviewImage(ReadFirstLines(path)),
                string.Join(Environment.NewLine,
                    ImagesLocalization.GetString(ImagesLocalization.Name.Format, format),
                    ImagesLocalization.GetString(ImagesLocalization.Name.Size, size),
                    propertiesReader.GetFileSystemEntryProperties(path, bIsDirectory)));
        }

        static string ReadFirstLines(string path)
        {
            List<string> lines = new List<string>();

            foreach (string line in File.ReadLines(path))
            {
                // The check comes before the add, so the 81st line is read and then dropped,
                // leaving at most 80 lines.
                if (lines.Count == MAX_LINES)
                    break;

                // The cut counts UTF-16 characters, so a 250-character line keeps its first 200.
                lines.Add(line.Length > MAX_LINE_LENGTH ? line.Substring(0, MAX_LINE_LENGTH) : line);
            }

            return string.Join(Environment.NewLine, lines);
        }

        const int SNIFF_SIZE = 8000;
        const int MAX_LINES = 80;
        const int MAX_LINE_LENGTH = 200;
    }
}
