/*
 * Hands out one shared IGetPreviewGenerator. Its GetPreviewGenerator returns the same
 * BitmapPreviewGenerator instance whatever the extension, so each call with any extension gets
 * that one bitmap generator.
 */
using Avalonia.Media;

using ImagesGui.ItemPreview;

namespace ImagesAvalonia.ItemPreview.Factories
{
    internal interface IGetPreviewGenerator
    {
        IPreviewGenerator<IImage> GetPreviewGenerator(string fileExtension);
    }

    internal static class PreviewGeneratorFactory
    {
        internal static IGetPreviewGenerator Get()
        {
            return mGetPreviewGenerator;
        }

        class GetBitmapPreviewGenerator : IGetPreviewGenerator
        {
            /// <summary>
            /// The extension parameter is not consulted.
            /// </summary>
            IPreviewGenerator<IImage> IGetPreviewGenerator.GetPreviewGenerator(string fileExtension)
            {
                return mBitmapPreviewGenerator;
            }

            readonly BitmapPreviewGenerator mBitmapPreviewGenerator = new BitmapPreviewGenerator();
        }

        static readonly IGetPreviewGenerator mGetPreviewGenerator = new GetBitmapPreviewGenerator();
    }
}
