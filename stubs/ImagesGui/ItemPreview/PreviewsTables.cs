// Stand-in for the ImagesGui preview bookkeeping: who receives a generated preview, the previews being generated and
// the generated ones kept until their provider is disposed.
using System.Collections.Generic;

using ImagesGui.ItemPreview.Descriptors;

namespace ImagesGui.ItemPreview
{
    public interface IPreviewProvider<T>
    {
        void OnPreviewGenerated(PreviewDescriptor descriptor, Preview<T> preview);
    }

    public class RunningPreviewTable
    {
        public static RunningPreviewTable Get()
        {
            return mInstance;
        }

        public bool IsRunning(PreviewDescriptor descriptor)
        {
            lock (mRunning)
                return mRunning.Contains(descriptor);
        }

        public void AddRunningPreview(PreviewDescriptor descriptor)
        {
            lock (mRunning)
                mRunning.Add(descriptor);
        }

        public void RemoveRunningPreview(PreviewDescriptor descriptor)
        {
            lock (mRunning)
                mRunning.Remove(descriptor);
        }

        readonly HashSet<PreviewDescriptor> mRunning = new HashSet<PreviewDescriptor>();

        static readonly RunningPreviewTable mInstance = new RunningPreviewTable();
    }

    public class GeneratedPreviewsCache<T>
    {
        public void AddGeneratedPreview(PreviewDescriptor descriptor, Preview<T> preview)
        {
            lock (mPreviews)
                mPreviews[descriptor] = preview;
        }

        public bool HasPreview(PreviewDescriptor descriptor)
        {
            lock (mPreviews)
                return mPreviews.ContainsKey(descriptor);
        }

        public Preview<T> GetGeneratedPreview(PreviewDescriptor descriptor)
        {
            lock (mPreviews)
                return mPreviews[descriptor];
        }

        public List<Preview<T>> GetGeneratedPreviews()
        {
            lock (mPreviews)
                return new List<Preview<T>>(mPreviews.Values);
        }

        readonly Dictionary<PreviewDescriptor, Preview<T>> mPreviews =
            new Dictionary<PreviewDescriptor, Preview<T>>();
    }
}
