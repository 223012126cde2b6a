// Stand-in for the ImagesGui item previews: a generated preview (its image and its properties text) and its generators.
using System;

using ImagesGui.ItemPreview.Readers;

namespace ImagesGui.ItemPreview
{
    public class Preview<T>
    {
        public T Image { get { return mImage; } }
        public string Properties { get { return mProperties; } }

        public Preview(T image, string properties)
        {
            mImage = image;
            mProperties = properties;
        }

        readonly T mImage;
        readonly string mProperties;
    }

    public interface IPreviewGenerator<T>
    {
        Preview<T> GenerateFullSizePreview(
            string path,
            bool bIsDirectory,
            FilePropertiesReader propertiesReader,
            Func<bool> isCancelled);
    }
}
