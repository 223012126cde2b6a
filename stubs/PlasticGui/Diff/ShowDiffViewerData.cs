// Stand-in for PlasticGui's diff viewer dispatch: shows a diff viewer data in the control that fits it (the text diff
// for two text sides, the content for one, the image diff or content for images, a message otherwise), the data
// computed off the UI thread when it is asked for asynchronously.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;

namespace PlasticGui.Diff
{
    public class ShowDiffViewerData
    {
        public interface IDiffViewer
        {
            void ShowContentControl(DiffViewerData data);
            void ShowDiffControl(DiffViewerData data);
            void ShowImageContentControl(DiffViewerData data);
            void ShowImageDiffControl(DiffViewerData data);
            void ShowMessage(string message);
        }

        public ShowDiffViewerData(object previewGenerator, IDiffViewer diffViewer)
        {
            mDiffViewer = diffViewer;
        }

        public void FromAsyncData(Func<DiffViewerData> getData)
        {
            DiffViewerData data = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { data = getData(); },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        mDiffViewer.ShowMessage(waiter.Exception.Message);
                        return;
                    }

                    FromData(data);
                });
        }

        public void FromData(DiffViewerData data)
        {
            bool bHasRight = !string.IsNullOrEmpty(data.Right?.File);

            if (string.IsNullOrEmpty(data.Left?.File))
            {
                mDiffViewer.ShowMessage(data.Message);
                return;
            }

            if (IsImage(data.Left.File) && (!bHasRight || IsImage(data.Right.File)))
            {
                if (bHasRight)
                    mDiffViewer.ShowImageDiffControl(data);
                else
                    mDiffViewer.ShowImageContentControl(data);
                return;
            }

            if (bHasRight)
                mDiffViewer.ShowDiffControl(data);
            else
                mDiffViewer.ShowContentControl(data);
        }

        public static bool IsImage(string file)
        {
            return mImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        readonly IDiffViewer mDiffViewer;

        static readonly HashSet<string> mImageExtensions = new HashSet<string>
        {
            ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".ico", ".tif", ".tiff", ".webp"
        };
    }
}
