/*
 * Builds once, on the first request, a small checkerboard bitmap and then returns that same cached
 * instance on every later call. The pixels are written row by row straight into the locked
 * framebuffer. A 16x16 bitmap is split into 8x8 tiles of two colours that alternate.
 */
using System.Runtime.InteropServices;

using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace ImagesAvalonia.ImageDiff.ImageViewer
{
    internal static class TransparentBackgroundImage
    {
        internal static Bitmap GetImage()
        {
            if (mImage == null)
                mImage = BuildCheckerboard();

            return mImage;
        }

        static WriteableBitmap BuildCheckerboard()
        {
            WriteableBitmap result = new WriteableBitmap(
                new PixelSize(SIZE, SIZE), new Vector(96, 96),
                PixelFormat.Bgra8888, AlphaFormat.Premul);

            using (ILockedFramebuffer buffer = result.Lock())
            {
                // Each Bgra8888 pixel is four bytes, so one int per pixel is copied; rows start at
                // multiples of RowBytes because the buffer may pad each row.
                for (int y = 0; y < SIZE; y++)
                    Marshal.Copy(BuildRow(y), 0, buffer.Address + y * buffer.RowBytes, SIZE);
            }

            return result;
        }

        static int[] BuildRow(int y)
        {
            int[] result = new int[SIZE];

            for (int x = 0; x < SIZE; x++)
                result[x] = (x / TILE_SIZE + y / TILE_SIZE) % 2 == 0 ? LIGHT_TILE : DARK_TILE;

            return result;
        }

        static WriteableBitmap mImage;

        const int SIZE = 16;
        const int TILE_SIZE = 8;
        const int LIGHT_TILE = unchecked((int)0xFFFFFFFF);
        const int DARK_TILE = unchecked((int)0xFFD6D6D6);
    }
}
