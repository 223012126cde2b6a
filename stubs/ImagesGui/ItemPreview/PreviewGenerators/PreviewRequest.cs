// Stand-in for the ImagesGui preview request: generates a descriptor's preview on a background thread, adds the
// status and revision from the store to its properties, and hands it to the provider.
using System;
using System.Threading.Tasks;

using ImagesGui.ItemPreview.Descriptors;
using ImagesGui.ItemPreview.Readers;

namespace ImagesGui.ItemPreview.PreviewGenerators
{
    public class PreviewRequest<T>
    {
        public PreviewRequest(
            PreviewDescriptor descriptor, IPreviewGenerator<T> generator, IPreviewProvider<T> provider)
        {
            mDescriptor = descriptor;
            mGenerator = generator;
            mProvider = provider;
        }

        public void Start()
        {
            Task.Run(() => mProvider.OnPreviewGenerated(mDescriptor, Generate()));
        }

        Preview<T> Generate()
        {
            Preview<T> preview = TryGenerate(new FilePropertiesReader(
                FileProperties.DisplayResolution | FileProperties.ModificationDate));

            string properties = preview != null ?
                preview.Properties :
                new FilePropertiesReader(FileProperties.Size | FileProperties.ModificationDate)
                    .GetFileSystemEntryProperties(mDescriptor.Path, mDescriptor.IsDirectory);

            return new Preview<T>(
                preview != null ? preview.Image : default(T),
                Join(mDescriptor.GetStoreProperties(), properties));
        }

        Preview<T> TryGenerate(FilePropertiesReader reader)
        {
            try
            {
                return mGenerator?.GenerateFullSizePreview(
                    mDescriptor.Path, mDescriptor.IsDirectory, reader, () => false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static string Join(string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
                return first + second;

            return first + Environment.NewLine + second;
        }

        readonly PreviewDescriptor mDescriptor;
        readonly IPreviewGenerator<T> mGenerator;
        readonly IPreviewProvider<T> mProvider;
    }
}
