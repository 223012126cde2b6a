// Stand-in for the ImagesGui preview data store: a directory of the workspace has no image to generate, so its
// preview spec is its store properties, up to date while the directory is not written.
using System;
using System.IO;

using Codice.CM.Common;

using ImagesGui.ItemPreview.Descriptors;

namespace ImagesGui.ItemPreview.DataStore
{
    public class PreviewSpec
    {
        public string Path { get { return mPath; } }
        public string Properties { get { return mProperties; } }
        public DateTime WriteTime { get { return mWriteTime; } }

        public PreviewSpec(string path, string properties, DateTime writeTime)
        {
            mPath = path;
            mProperties = properties;
            mWriteTime = writeTime;
        }

        public bool IsValid()
        {
            return Directory.Exists(mPath);
        }

        readonly string mPath;
        readonly string mProperties;
        readonly DateTime mWriteTime;
    }

    public class PreviewDescriptorDataStore
    {
        public PreviewDescriptorDataStore(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public PreviewSpec GetPreviewSpec(PreviewDescriptor descriptor)
        {
            if (!descriptor.IsDirectory || !IsInWorkspace(descriptor.Path))
                return null;

            return new PreviewSpec(
                descriptor.Path,
                descriptor.GetStoreProperties(),
                Directory.GetLastWriteTimeUtc(descriptor.Path));
        }

        public bool IsUpToDate(PreviewSpec spec)
        {
            return Directory.GetLastWriteTimeUtc(spec.Path) == spec.WriteTime;
        }

        bool IsInWorkspace(string path)
        {
            string relative = System.IO.Path.GetRelativePath(mWkInfo.ClientPath, path);
            return relative != ".." && !relative.StartsWith(".." + System.IO.Path.DirectorySeparatorChar) &&
                !System.IO.Path.IsPathRooted(relative);
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
