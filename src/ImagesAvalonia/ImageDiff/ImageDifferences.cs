/*
 * Builds a per-pixel difference image from two bitmaps. The diff bitmap is as wide and as tall as
 * the larger of the two images. Pixels that differ, or that lie outside either image, get a fixed
 * marker value; matching pixels get a dimmed copy of the left pixel.
 */
using System;
using System.Runtime.InteropServices;

using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace ImagesAvalonia.ImageDiff
{
    internal static class ImageDifferences
    {
        internal static WriteableBitmap CreateEmptyDiffImage(
            WriteableBitmap leftImage, WriteableBitmap rightImage)
        {
            PixelSize size = new PixelSize(
                Math.Max(leftImage.PixelSize.Width, rightImage.PixelSize.Width),
                Math.Max(leftImage.PixelSize.Height, rightImage.PixelSize.Height));

            // Uses 32-bit BGRA with premultiplied alpha at 96 DPI, the same four-byte-per-pixel
            // layout that PixelDiff reads as ints.
            return new WriteableBitmap(
                size, new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        }

        internal static void PixelDiff(
            WriteableBitmap leftImage, WriteableBitmap rightImage, WriteableBitmap diffImage)
        {
            // All three buffers stay locked until every row has been written.
            using (ILockedFramebuffer left = leftImage.Lock())
            using (ILockedFramebuffer right = rightImage.Lock())
            using (ILockedFramebuffer diff = diffImage.Lock())
            {
                // One row buffer is reused for every line of the diff.
                int[] diffRow = new int[diff.Size.Width];

                for (int y = 0; y < diff.Size.Height; y++)
                {
                    DiffRow(ReadRow(left, y), ReadRow(right, y), diffRow);
                    // Each row is written at its stride offset, so padding at the end of a bitmap
                    // row is skipped.
                    Marshal.Copy(diffRow, 0, diff.Address + y * diff.RowBytes, diffRow.Length);
                }
            }
        }

        static int[] ReadRow(ILockedFramebuffer buffer, int y)
        {
            // A row below the image's height comes back empty, so every pixel on it counts as
            // changed.
            if (y >= buffer.Size.Height)
                return Array.Empty<int>();

            int[] result = new int[buffer.Size.Width];
            Marshal.Copy(buffer.Address + y * buffer.RowBytes, result, 0, result.Length);
            return result;
        }

        internal static void DiffRow(int[] leftRow, int[] rightRow, int[] diffRow)
        {
            for (int x = 0; x < diffRow.Length; x++)
            {
                // Short-circuiting means leftRow[x] is read for fading only when both rows reach
                // column x; columns beyond either image's width count as changed.
                bool bChanged = x >= leftRow.Length || x >= rightRow.Length ||
                    leftRow[x] != rightRow[x];

                diffRow[x] = bChanged ? CHANGED_PIXEL : Faded(leftRow[x]);
            }
        }

        static int Faded(int premultipliedPixel)
        {
            // Shifts all four channels right by two and masks off the bits that spill in from the
            // next channel. For example, 0xFF804020 shifts to 0x3FE01008 and masks to 0x3F201008,
            // a quarter of each channel. Alpha is scaled too, so the result stays valid
            // premultiplied data.
            return (int)(((uint)premultipliedPixel >> 2) & QUARTER_OF_EACH_CHANNEL);
        }

        const int CHANGED_PIXEL = unchecked((int)0xFFFF00FF);
        const uint QUARTER_OF_EACH_CHANNEL = 0x3F3F3F3F;
    }
}
