/*
 * Supplies image previews to PreviewPanel from a stored spec that is still up to date, or
 * otherwise from a background request whose result lands in a cache. StartPreview returns a
 * preview only in the first case. Otherwise it returns null, and the caller polls HasPreview and
 * GetGeneratedPreview, which read the cache that OnPreviewGenerated fills. RunningPreviewTable
 * marks descriptors that are in progress, and OnPreviewGenerated clears the mark.
 */
using Avalonia.Media;

using Codice.CM.Common;

using ImagesAvalonia.ItemPreview;
using ImagesAvalonia.ItemPreview.Factories;

using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.DataStore;
using ImagesGui.ItemPreview.Descriptors;
using ImagesGui.ItemPreview.PreviewGenerators;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    internal class PreviewProvider : IPreviewProvider<IImage>
    {
        public PreviewDescriptorDataStore DataStore
        {
            get
            {
                return mDataStore;
            }
        }

        internal PreviewProvider(WorkspaceInfo wkInfo)
        {
            mDataStore = new PreviewDescriptorDataStore(wkInfo);
        }

        public void OnPreviewGenerated(PreviewDescriptor descriptor, Preview<IImage> preview)
        {
            RunningPreviewTable.Get().RemoveRunningPreview(descriptor);

            mGeneratedPreviewsCache.AddGeneratedPreview(descriptor, preview);
        }

        /// <summary>
        /// Disposes the image of every cached preview whose image implements IDisposable.
        /// </summary>
        internal void Dispose()
        {
            foreach (Preview <IImage> preview in mGeneratedPreviewsCache.GetGeneratedPreviews())
            {
                if (!(preview.Image is System.IDisposable))
                    continue;

                ((System.IDisposable)preview.Image).Dispose();
            }
        }

        internal Preview<IImage> StartPreview(PreviewDescriptor descriptor)
        {
            // A request already running for this descriptor is not started again; the caller just
            // waits on the cache.
            if (RunningPreviewTable.Get().IsRunning(descriptor))
                return null;

            PreviewSpec previewSpec = mDataStore.GetPreviewSpec(descriptor);

            if (previewSpec != null &&
                previewSpec.IsValid() &&
                mDataStore.IsUpToDate(previewSpec))
            {
                return BuildPreview.FromSpec(previewSpec);
            }

            // The generator is chosen for the descriptor and limited by the maximum preview file
            // size in the client configuration.
            IPreviewGenerator<IImage> previewGenerator =
                PreviewGenerator.GetPreviewGeneratorForDescriptor(
                    descriptor, Codice.Client.Common.ClientConfig.Get().GetClientConfigData().MaxPreviewFileSize);

            // Marked as running before the request starts, so a repeated StartPreview for the same
            // descriptor returns null at the check above.
            RunningPreviewTable.Get().AddRunningPreview(descriptor);

            PreviewRequest<IImage> request = new PreviewRequest<IImage>(
                descriptor, previewGenerator, this);
            request.Start();

            return null;
        }

        internal bool HasPreview(PreviewDescriptor descriptor)
        {
            return mGeneratedPreviewsCache.HasPreview(descriptor);
        }

        internal Preview<IImage> GetGeneratedPreview(
            PreviewDescriptor descriptor)
        {
            return mGeneratedPreviewsCache.GetGeneratedPreview(descriptor);
        }

        readonly PreviewDescriptorDataStore mDataStore;
        readonly GeneratedPreviewsCache<IImage> mGeneratedPreviewsCache =
            new GeneratedPreviewsCache<IImage>();
    }
}
