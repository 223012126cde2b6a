/*
 * Shows an image preview for the selected item and writes text into a separate PropertiesPanel. A
 * set call asks PreviewProvider for the preview. A preview that is already available is shown at
 * once; otherwise a dispatcher timer polls the provider until the generated result appears, and a
 * progress ring appears once 300 ms have passed. mCurrentPreviewDescriptor ties the polling to the
 * latest request, and clearing it makes the next tick stop the timer. When mDirUpdateMode is set,
 * the properties text is a configuration explanation instead of the preview's own properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;

using Codice.CM.Common;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;

using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Descriptors;

using PlasticGui;


namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    internal class PreviewPanel : Grid
    {
        internal PreviewDescriptor CurrentPreviewDescriptor { get { return mCurrentPreviewDescriptor; } }
        internal PropertiesPanel PropertiesPanel { get { return mPropertiesView; } }

        internal PreviewPanel(
            WorkspaceInfo wkInfo,
            PropertiesPanel propertiesView)
        {
            mPreviewProvider = new PreviewProvider(wkInfo);
            mPropertiesView = propertiesView;
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTickEvent(
                mTimer, Timer_Tick);

            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                mImageView, ImageView_PropertyChanged);

            mTimer.Stop();
        }

        internal void CleanPreviewDescriptor()
        {
            mCurrentPreviewDescriptor = null;
            CleanPreview();
        }

        /// <summary>
        /// Explanation mode: mDirUpdateMode stays set, so SetPreview writes the configuration
        /// explanation rather than preview.Properties.
        /// </summary>
        internal void SetPreviewDescriptorExplanationMode(
            PreviewDescriptor descriptor, DirectoryUpdateMode dirMode)
        {
            mDirUpdateMode = dirMode;
            SetPreviewDescriptor(descriptor);
        }

        /// <summary>
        /// Clears the mode so that the preview's own properties text is shown.
        /// </summary>
        internal void SetPreviewDescriptorFSAttributesMode(
            PreviewDescriptor descriptor)
        {
            mDirUpdateMode = null;
            SetPreviewDescriptor(descriptor);
        }

        /// <summary>
        /// Clears the old image and text first. A null descriptor therefore leaves the panel empty,
        /// and a running timer stops at its next tick.
        /// </summary>
        internal void SetPreviewDescriptor(PreviewDescriptor descriptor)
        {
            CleanPreviewDescriptor();

            if (descriptor == null)
                return;

            mCurrentPreviewDescriptor = descriptor;

            Preview<IImage> preview = mPreviewProvider.StartPreview(descriptor);

            // A non-null result means the preview was already available; null means generation is
            // in progress and must be polled.
            if (preview != null)
            {
                SetPreview(preview);
                return;
            }

            StartPreviewProgress();
        }

        void StartPreviewProgress()
        {
            mProgressStartTime = System.Environment.TickCount;
            // Stopping before starting restarts the timer when a new request replaces one that is
            // still being polled.
            mTimer.Stop();
            mTimer.Start();
        }

        void StopPreviewProgress()
        {
            mTimer.Stop();
            mProgressIndicator.IsVisible = false;
        }

        void ImageView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty)
                return;

            AdjustImageViewStretchMode(mImageView);
        }

        void Timer_Tick(object sender, System.EventArgs e)
        {
            // TickCount is in milliseconds, so the ring appears only after 300 ms of waiting. From
            // then on, each tick also clears the old image and text.
            if (System.Environment.TickCount - mProgressStartTime > ELAPSED_TIME_TO_SHOW_PROGRESS)
            {
                mProgressIndicator.IsVisible = true;
                CleanPreview();
            }

            if (mCurrentPreviewDescriptor == null)
            {
                StopPreviewProgress();
                return;
            }

            // Keep polling until the provider's cache holds the result for this descriptor.
            if (!mPreviewProvider.HasPreview(mCurrentPreviewDescriptor))
                return;

            SetPreview(mPreviewProvider.GetGeneratedPreview(mCurrentPreviewDescriptor));
        }

        void SetPreview(Preview<IImage> preview)
        {
            StopPreviewProgress();

            // The replaced preview's image is disposed when it is IDisposable.
            DisposePreview(mCurrentPreview);

            mCurrentPreview = preview;

            mImageView.Source = preview.Image;
            AdjustImageViewStretchMode(mImageView);

            mPropertiesView.SetText(mDirUpdateMode != null ?
                GetConfigurationExplanationText() : preview.Properties);
        }

        static void AdjustImageViewStretchMode(Image imageView)
        {
            if (imageView.Source == null)
                return;

            // Scales down only. If either side of the image exceeds the control's bounds, Uniform
            // fits it while keeping its aspect ratio; for example, a 400x50 image in 200x100
            // bounds is fitted because 400 > 200. Otherwise the image is shown at natural size.
            if (imageView.Bounds.Width < imageView.Source.Size.Width ||
                imageView.Bounds.Height < imageView.Source.Size.Height)
            {
                imageView.Stretch = Stretch.Uniform;
                return;
            }

            imageView.Stretch = Stretch.None;
        }

        void CleanPreview()
        {
            mImageView.Source = null;
            mPropertiesView.SetText(string.Empty);
        }

        string GetConfigurationExplanationText()
        {
            string noConfigurationLabel = PlasticLocalization.GetString(
                PlasticLocalization.Name.FSObjectInfoNoConfiguration);

            DirectoryUpdateMode? dirUpdateMode = mDirUpdateMode;

            // All gets the empty variant of the label; any other mode keeps the plain
            // no-configuration label.
            if (dirUpdateMode == DirectoryUpdateMode.All)
            {
                noConfigurationLabel = PlasticLocalization.GetString(
                    PlasticLocalization.Name.FSObjectInfoNoConfigurationEmpty);
            }

            return noConfigurationLabel;
        }

        static void DisposePreview(Preview<IImage> preview)
        {
            if (preview == null)
                return;

            if (!(preview.Image is System.IDisposable))
                return;

            ((System.IDisposable)preview.Image).Dispose();
        }

        void BuildComponents()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PreviewPanelBg);

            mTimer = new PlasticDispatcherTimer(
                100,
                0,
                Avalonia.Threading.DispatcherPriority.Background);

            mEventExceptionsCatcher.SetTickEvent(
                mTimer, Timer_Tick);

            mImageView = new Image();

            // Each Bounds change recomputes the stretch mode, so resizing the panel switches
            // between fitting and natural size.
            mEventExceptionsCatcher.SetPropertyChangedEvent(
                mImageView, ImageView_PropertyChanged);

            mProgressIndicator = ProgressBars.CreateProgressRing();
            mProgressIndicator.IsVisible = false;

            // Both children share the grid's single cell, so the ring is drawn over the image
            // area.
            Children.Add(mImageView);
            Children.Add(mProgressIndicator);
        }

        Image mImageView;
        ProgressBar mProgressIndicator;
        PlasticDispatcherTimer mTimer;

        Preview<IImage> mCurrentPreview;

        PreviewDescriptor mCurrentPreviewDescriptor;
        DirectoryUpdateMode? mDirUpdateMode;

        int mProgressStartTime;

        const int ELAPSED_TIME_TO_SHOW_PROGRESS = 300;

        readonly PropertiesPanel mPropertiesView;
        readonly PreviewProvider mPreviewProvider;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
