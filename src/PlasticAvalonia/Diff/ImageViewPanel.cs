/*
 * Loads an image file into a differences view that comes with zoom controls. The preview generator
 * is picked by file extension and runs inside a ThreadWaiter operation polled every 10 ms. The
 * after-operation delegate then applies the result and calls the caller's success or error
 * callback. The panel disposes each bitmap it showed once that bitmap is replaced, and again on
 * Dispose.
 */
using System;
using System.IO;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.Client.Common.Threading;

using ImagesAvalonia.ImageDiff.Toolbar;
using ImagesAvalonia.ImageDiff.Views.Differences;
using ImagesAvalonia.ItemPreview.Factories;
using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Readers;

namespace PlasticAvalonia.Diff
{
    internal class ImageViewPanel : DockPanel
    {
        internal DifferencesView DifferencesView { get { return mDifferencesView; } }

        internal ImageViewPanel(IGetPreviewGenerator getPreviewGenerator)
        {
            mGetPreviewGenerator = getPreviewGenerator;

            BuildComponents();
        }

        internal void ShowImage(string file, Action onLoaded, Action<Exception> onError)
        {
            Preview<IImage> preview = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(POLLING_TIME_MS);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    preview = mGetPreviewGenerator
                        .GetPreviewGenerator(Path.GetExtension(file))
                        .GenerateFullSizePreview(file, false, mPropertiesReader, null);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // A null preview, or a preview without an image, also counts as failure. In
                    // that case onError receives null because no exception was thrown.
                    if (waiter.Exception != null || preview?.Image == null)
                    {
                        onError(waiter.Exception);
                        return;
                    }

                    SetImage(preview.Image);
                    onLoaded();
                });
        }

        internal void Dispose()
        {
            mZoomOptionsView.Dispose();
            // Passing null clears the view and disposes the last bitmap shown.
            SetImage(null);
        }

        /// <summary>
        /// The old bitmap is captured before the swap and disposed only after the view holds the
        /// new image, so the view never holds a disposed bitmap. Images that are not bitmaps are
        /// dropped without disposal.
        /// </summary>
        void SetImage(IImage image)
        {
            Bitmap shownBitmap = mImage as Bitmap;

            mImage = image;
            mDifferencesView.SetImage(image);

            if (shownBitmap != null)
                shownBitmap.Dispose();
        }

        void BuildComponents()
        {
            mDifferencesView = new DifferencesView();
            mZoomOptionsView = new ZoomOptionsView(mDifferencesView);

            Children.Add(ControlBuilder.Panels.CreatePanelWithZoomControls(
                mDifferencesView, mZoomOptionsView));
        }

        IImage mImage;
        DifferencesView mDifferencesView;
        ZoomOptionsView mZoomOptionsView;

        readonly IGetPreviewGenerator mGetPreviewGenerator;
        /// <summary>
        /// One reader is reused for every preview and asks for the display resolution property.
        /// </summary>
        readonly FilePropertiesReader mPropertiesReader = new FilePropertiesReader(
            FileProperties.DisplayResolution);

        const int POLLING_TIME_MS = 10;
    }
}
