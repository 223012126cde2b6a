/*
 * Shows two image files against each other in one of four modes: onion skin, side by side, pixel
 * differences or swipe. A resizable properties diff can be shown below the image. SetInfo stores
 * the paths and names and calls FillView, which loads both previews on a worker thread. Back on
 * the UI side, FillView hands the images to every created view, builds the properties diff and
 * reapplies the current mode. Views and their zoom panels are built on first use, reused
 * afterwards and swapped into grid row 0 by ReplaceView, while the differences image is computed
 * only when that mode is first shown for the loaded pair.
 */
using System;
using System.IO;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.Client.Common.Threading;
using DiffAvalonia;
using ImagesAvalonia.ImageDiff.Toolbar;
using ImagesAvalonia.ItemPreview.Factories;
using ImagesAvalonia.ImageDiff.Views.SideBySide;
using ImagesAvalonia.ImageDiff.Views.Differences;
using ImagesGui;
using ImagesGui.ImageDiff;
using ImagesGui.ItemPreview;
using ImagesGui.ItemPreview.Readers;
using PlasticAvalonia.Ui;
using AppUiFramework;
using PlasticGui;

namespace ImagesAvalonia.ImageDiff
{
    internal class ImageDiffViewer : DockPanel, ImageDiffToolbarViewModeListener, IImageDiffToolbarPropertiesListener
    {
        internal MessagePanel MessagePanel { get { return mMessagePanel; } }
        internal IImage LeftImage { get { return mLeftImage; } }
        internal IImage RightImage { get { return mRightImage; } }

        internal ImageDiffViewer(Window window, IGetPreviewGenerator getPreviewGenerator)
        {
            mWindow = window;
            mGetPreviewGenerator = getPreviewGenerator;
            BuildComponents();
        }

        /// <summary>
        /// Can be called again for a new pair, because FillView disposes the previous images and
        /// properties diff before it loads.
        /// </summary>
        internal void SetInfo(
            string leftFile, string rightFile,
            string leftSymbolicName, string rightSymbolicName,
            ComparisonMethodTypes comparisonMethod)
        {
            mLeftFile = leftFile;
            mRightFile = rightFile;
            mLeftSymbolicName = leftSymbolicName;
            mRightSymbolicName = rightSymbolicName;
            mComparisonMethod = comparisonMethod;

            FillView();
        }

        /// <summary>
        /// Images and temp files are released before the views, and only views that were shown at
        /// least once are non-null and disposed.
        /// </summary>
        internal void Dispose()
        {
            DisposeImages();
            CleanPropertiesDiff();

            if (mOnionSkinView != null)
                mOnionSkinView.Dispose();

            if (mSideBySideView != null)
                mSideBySideView.Dispose();

            if (mPropertiesDiffControl != null)
                mPropertiesDiffControl.Dispose();

            if (mZoomOptionsView != null)
                mZoomOptionsView.Dispose();
        }

        void ImageDiffToolbarViewModeListener.ViewModeSwitcherClicked(ImageDiffMode mode)
        {
            SetViewMode(mode);
        }

        /// <summary>
        /// A pressed button shows the properties panel and a released one hides it.
        /// </summary>
        void IImageDiffToolbarPropertiesListener.PropertiesButtonClicked(bool isPushed)
        {
            if (isPushed)
            {
                ShowPropertiesDiffView();
                return;
            }

            HidePropertiesDiffView();
        }

        void FillView()
        {
            // Progress is shown first so the overlay covers the grid while the old data is
            // cleared.
            mProgressControls.ShowProgress(ImagesLocalization.GetString(
                ImagesLocalization.Name.LoadingChanges));

            DisposeImages();
            CleanPropertiesDiff();

            Preview<IImage> leftPreview = null;
            Preview<IImage> rightPreview = null;

            // Clears any error message left by an earlier load.
            mMessagePanel.HandleMessage(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs off the UI thread and writes only the local variables; the fields are
                    // filled in the after-operation delegate.
                    leftPreview = GetPreview(mLeftFile);
                    rightPreview = GetPreview(mRightFile);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // An exception, a missing preview or a preview without an image all count as
                    // failure, and the exception text is preferred over the generic load-error
                    // string.
                    if (waiter.Exception != null || leftPreview?.Image == null ||
                        rightPreview?.Image == null)
                    {
                        mMessagePanel.HandleMessage(
                            waiter.Exception != null ?
                            waiter.Exception.Message :
                            PlasticLocalization.GetString(PlasticLocalization.Name.DiffLoadError));

                        // A properties diff is still built from nulls, so an open properties panel
                        // is refreshed instead of keeping the old pair's data.
                        SetPropertiesDiff(null, null);
                        return;
                    }

                    SetImages(leftPreview.Image, rightPreview.Image, null);
                    SetPropertiesDiff(
                        leftPreview.Properties, rightPreview.Properties);
                    // Reapplying the current mode builds its view if needed. For Blend,
                    // DisposeImages cleared mDiffImage, so the differences are computed again for
                    // the new pair.
                    SetViewMode(mCurrentMode);
                }
            );
        }

        internal void SetImageDiffToolbar(IImageDiffToolbar imageDiffToolbar)
        {
            mImageDiffToolbar = imageDiffToolbar;
        }

        void FillDifferencesView()
        {
            // Pixel differences need WriteableBitmap inputs; with any other image type this
            // returns without generating or showing the differences view.
            WriteableBitmap leftImageRep = mLeftImage as WriteableBitmap;
            WriteableBitmap rightImageRep = mRightImage as WriteableBitmap;

            if (leftImageRep == null || rightImageRep == null)
                return;

            mProgressControls.ShowProgress(ImagesLocalization.GetString(
                ImagesLocalization.Name.GeneratingDifferences));

            // The empty target is created on the UI thread before the worker fills it. mDiffImage
            // is therefore non-null while PixelDiff runs, so a repeated Blend request goes to
            // ShowDifferencesView instead of starting another pass.
            mDiffImage = ImageDifferences.CreateEmptyDiffImage(
                leftImageRep, rightImageRep);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    ImageDifferences.PixelDiff(
                        leftImageRep, rightImageRep, mDiffImage);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure the error is displayed and the view is not shown, but the
                        // finally block still hides progress.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // An existing view gets the new image. Otherwise ShowDifferencesView
                        // creates the view and passes it mDiffImage itself.
                        if (mDifferencesView != null)
                            mDifferencesView.SetImage(mDiffImage);
                        ShowDifferencesView();
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                    }
                } );
        }

        void DisposeImages()
        {
            // Views drop their references first so that none still holds a bitmap once it is
            // disposed.
            CleanImagesInViews();

            // Only images that are Bitmap instances are disposed; other IImage types are just
            // dropped.
            Bitmap leftBitmap = mLeftImage as Bitmap;
            if (leftBitmap != null)
                leftBitmap.Dispose();

            Bitmap rightBitmap = mRightImage as Bitmap;
            if (rightBitmap != null)
                rightBitmap.Dispose();

            if (mDiffImage != null)
                mDiffImage.Dispose();

            // Nulling the fields makes the next Blend request regenerate the differences and lets
            // a repeated call skip the disposals.
            mLeftImage = null;
            mRightImage = null;
            mDiffImage = null;
        }

        void CleanImagesInViews()
        {
            if (mOnionSkinView != null)
                mOnionSkinView.CleanImages();

            if (mSideBySideView != null)
                mSideBySideView.CleanImages();

            if (mDifferencesView != null)
                mDifferencesView.CleanImage();

            if (mSwipeView != null)
                mSwipeView.CleanImages();
        }

        void SetImages(IImage leftImage, IImage rightImage, IImage diffImage)
        {
            DisposeImages();

            mLeftImage = leftImage;
            mRightImage = rightImage;

            SetImagesInViews(leftImage, rightImage, null);
        }

        void SetImagesInViews(IImage leftImage, IImage rightImage, IImage diffImage)
        {
            if (mOnionSkinView != null)
                mOnionSkinView.SetImages(leftImage, rightImage);

            if (mSideBySideView != null)
                mSideBySideView.SetImages(leftImage, rightImage);

            if (mDifferencesView != null && diffImage != null)
                mDifferencesView.SetImage(diffImage);

            if (mSwipeView != null)
                mSwipeView.SetImages(leftImage, rightImage);
        }

        void SetPropertiesDiff(string leftImageProperties, string rightImageProperties)
        {
            // Either property string may be null after a failed load; the symbolic names of both
            // sides are passed along with them.
            mPropertiesDiff = ImagesPropertiesDiff.GetPropertiesDiff(
                leftImageProperties, rightImageProperties,
                mLeftSymbolicName, mRightSymbolicName);

            // Only a visible panel is refreshed. A hidden one picks up mPropertiesDiff the next
            // time ShowPropertiesDiffView runs.
            if (IsShownPropertiesDiffView())
                ShowPropertiesDiffView();
        }

        void CleanPropertiesDiff()
        {
            if (mPropertiesDiff == null)
                return;

            // The properties diff has temp files, which are deleted before the reference is
            // dropped.
            ImagesPropertiesDiff.CleanTempFiles(mPropertiesDiff);
            mPropertiesDiff = null;
        }

        /// <summary>
        /// mCurrentMode becomes Blend even when the differences cannot be generated, so the next
        /// load tries that mode again. An unknown mode changes neither the view nor mCurrentMode.
        /// </summary>
        void SetViewMode(ImageDiffMode viewMode)
        {
            switch (viewMode)
            {
                case ImageDiffMode.OnionSkin:
                    ShowOnionSkinView();
                    mCurrentMode = ImageDiffMode.OnionSkin;
                    break;
                case ImageDiffMode.SideBySide:
                    ShowSideBySideView();
                    mCurrentMode = ImageDiffMode.SideBySide;
                    break;
                case ImageDiffMode.Blend:
                    if (mDiffImage == null)
                        FillDifferencesView();
                    else
                        ShowDifferencesView();
                    mCurrentMode = ImageDiffMode.Blend;
                    break;
                case ImageDiffMode.Swipe:
                    ShowSwipeView();
                    mCurrentMode = ImageDiffMode.Swipe;
                    break;
            }
        }

        void ShowOnionSkinView()
        {
            // Each mode's panel is created once and later calls only swap it back in. On first
            // creation the images are set after the panel is in the grid, using the fields from
            // the last load.
            if (mOnionSkinPanel != null)
            {
                ReplaceView(mOnionSkinPanel);
                return;
            }

            mOnionSkinView = new OnionSkinView();
            // Each new zoom options view is bound to the content view it zooms, and the field
            // holds only the most recently created one.
            mZoomOptionsView = new ZoomOptionsView(mOnionSkinView);
            mOnionSkinPanel = ControlBuilder.Panels.CreatePanelWithZoomControls(
                mOnionSkinView, mZoomOptionsView);
            ReplaceView(mOnionSkinPanel);
            mOnionSkinView.SetImages(mLeftImage, mRightImage);
        }

        void ShowSideBySideView()
        {
            if (mSideBySidePanel != null)
            {
                ReplaceView(mSideBySidePanel);
                return;
            }

            mSideBySideView = new SideBySideView();
            mZoomOptionsView = new ZoomOptionsView(mSideBySideView);
            mSideBySidePanel = ControlBuilder.Panels.CreatePanelWithZoomControls(
                mSideBySideView, mZoomOptionsView);
            ReplaceView(mSideBySidePanel);
            mSideBySideView.SetImages(mLeftImage, mRightImage);
        }

        void ShowDifferencesView()
        {
            if (mDifferencesView != null)
            {
                ReplaceView(mDifferencesView);
                return;
            }

            // This view gets no zoom panel. If mDiffImage is still null here, the view receives
            // null.
            mDifferencesView = new DifferencesView();
            ReplaceView(mDifferencesView);
            mDifferencesView.SetImage(mDiffImage);
        }

        void ShowSwipeView()
        {
            if (mSwipePanel != null)
            {
                ReplaceView(mSwipePanel);
                return;
            }

            mSwipeView = new SwipeView();
            mZoomOptionsView = new ZoomOptionsView(mSwipeView);
            mSwipePanel = ControlBuilder.Panels.CreatePanelWithZoomControls(
                mSwipeView, mZoomOptionsView);

            ReplaceView(mSwipePanel);
            mSwipeView.SetImages(mLeftImage, mRightImage);
        }

        void ShowPropertiesDiffView()
        {
            // The diff control is created once and placed in grid row 2, below the splitter, then
            // reused. ClipToBounds keeps its content from drawing outside that row.
            if (mPropertiesDiffControl == null)
            {
                mPropertiesDiffControl =
                    new DiffControl(
                        mWindow,
                        null,
                        null,
                        mComparisonMethod,
                        null,
                        null,
                        null,
                        null,
                        null,
                        false);

                mPropertiesDiffControl.ClipToBounds = true;

                Avalonia.Controls.Grid.SetRow(mPropertiesDiffControl, 2);
                mContainerGrid.Children.Add(mPropertiesDiffControl);
            }

            // Data is pushed on every show, so the panel always shows the current mPropertiesDiff.
            mPropertiesDiffControl.ShowData(mPropertiesDiff);
            mPropertiesDiffControl.IsVisible = true;
            mSplitter.IsVisible = true;
            mSplitterRow.Height = GridLength.Auto;

            // The first opening uses a third of the viewer height, 0.5 × height / (1 + 0.5), so a
            // viewer 600 units tall gives 200. Later openings reuse the height saved when the
            // panel was hidden.
            if (mPropertiesDiffRowHeight == 0)
                mPropertiesDiffRowHeight = 0.5 * this.Bounds.Height / (1.0 + SPLIT_VIEW_INITIAL_PROPORTION);

            // Expands the row toward that height, with a minimum of 100 units.
            ControlAnimation.ForGrid.ExpandRow(mPropertiesDiffRow, mPropertiesDiffRowHeight, SPLIT_VIEW_MIN_HEIGHT, this);
        }

        void HidePropertiesDiffView()
        {
            // The height is saved before collapsing so the next show reopens at the user's last
            // size.
            mPropertiesDiffRowHeight = mPropertiesDiffRow.ActualHeight;

            ControlAnimation.ForGrid.MinimizeRow(mPropertiesDiffRow, this);
            mPropertiesDiffControl.IsVisible = false;

            // MinHeight is cleared first; otherwise the row could not collapse to zero.
            mPropertiesDiffRow.MinHeight = 0;
            mPropertiesDiffRow.Height = new GridLength(0);
            mSplitterRow.Height = new GridLength(0);
            mSplitter.IsVisible = false;
        }

        bool IsShownPropertiesDiffView()
        {
            // A control that was never created has never been shown.
            if (mPropertiesDiffControl == null)
                return false;

            return mPropertiesDiffControl.IsVisible;
        }

        void ReplaceView(Avalonia.Controls.Control view)
        {
            // Returning early avoids removing and re-adding the same control.
            if (mCurrentView == view)
                return;

            if (mCurrentView != null)
                mContainerGrid.Children.Remove(mCurrentView);

            mCurrentView = view;
            Grid.SetRow(mCurrentView, 0);
            mContainerGrid.Children.Add(mCurrentView);
        }

        Preview<IImage> GetPreview(string imagePath)
        {
            // The generator is chosen by the file's extension, which includes the dot, for example
            // ".png". The shared properties reader is set to display resolution.
            string fileExtension = System.IO.Path.GetExtension(imagePath);
            var previewGenerator = mGetPreviewGenerator.GetPreviewGenerator(fileExtension);

            return previewGenerator.GenerateFullSizePreview(
                imagePath,
                false,
                mPropertiesReader,
                null);
        }

        void BuildComponents()
        {
            mContainerGrid = new Grid();

            // Row 0 holds the current mode's view and keeps at least 100 units. Row 1 is the
            // splitter, created at 10 pixels but set to 0 until properties are shown. Row 2 is the
            // properties diff, sized 0 star so it takes no space at first.
            RowDefinition viewRow = new RowDefinition(1, GridUnitType.Star);
            viewRow.MinHeight = SPLIT_VIEW_MIN_HEIGHT;

            mSplitterRow = new RowDefinition(10, GridUnitType.Pixel);
            mSplitterRow.Height = new GridLength(0);

            mPropertiesDiffRow = new RowDefinition(0, GridUnitType.Star);

            mContainerGrid.RowDefinitions.Add(viewRow);
            mContainerGrid.RowDefinitions.Add(mSplitterRow);
            mContainerGrid.RowDefinitions.Add(mPropertiesDiffRow);

            mSplitter = ControlBuilder.Splitters.CreateHorizontalSplitter();
            mSplitter.IsVisible = false;

            mMessagePanel = new MessagePanel();
            Avalonia.Controls.DockPanel.SetDock(mMessagePanel, Dock.Top);

            Grid.SetRow(mSplitter, 1);
            mContainerGrid.Children.Add(mSplitter);
            // The overlay wraps the grid so progress can be drawn over it. Because it is added
            // last, it fills the dock panel below the top-docked message panel.
            AppUiFramework.Controls.OverlayProgressControl overlayProgressControl =
                new AppUiFramework.Controls.OverlayProgressControl(mContainerGrid);

            Children.Add(mMessagePanel);
            Children.Add(overlayProgressControl);

            mProgressControls = new ProgressControlsForViews(
                overlayProgressControl);
        }

        /// <summary>
        /// Side by side is the mode applied on the first load until the toolbar picks another.
        /// </summary>
        ImageDiffMode mCurrentMode = ImageDiffMode.SideBySide;

        Grid mContainerGrid;
        IImage mRightImage;
        IImage mLeftImage;
        WriteableBitmap mDiffImage;
        DiffViewerData mPropertiesDiff;

        Avalonia.Controls.Panel mSideBySidePanel;
        Avalonia.Controls.Panel mOnionSkinPanel;
        Avalonia.Controls.Panel mSwipePanel;
        ZoomOptionsView mZoomOptionsView;
        OnionSkinView mOnionSkinView;
        SideBySideView mSideBySideView;
        DifferencesView mDifferencesView;
        SwipeView mSwipeView;

        MessagePanel mMessagePanel;
        Avalonia.Controls.Control mCurrentView;
        DiffControl mPropertiesDiffControl;

        IProgressControls mProgressControls;
        IImageDiffToolbar mImageDiffToolbar;

        RowDefinition mSplitterRow;
        RowDefinition mPropertiesDiffRow;
        GridSplitter mSplitter;
        /// <summary>
        /// Zero means the properties row has never been sized. HidePropertiesDiffView sets it to
        /// the last shown height.
        /// </summary>
        double mPropertiesDiffRowHeight;

        ComparisonMethodTypes mComparisonMethod;
        string mRightSymbolicName;
        string mLeftSymbolicName;
        string mRightFile;
        string mLeftFile;

        readonly FilePropertiesReader mPropertiesReader = new FilePropertiesReader(
        FileProperties.DisplayResolution);
        readonly Window mWindow;
        readonly IGetPreviewGenerator mGetPreviewGenerator;

        const int SPLIT_VIEW_MIN_HEIGHT = 100;
        const double SPLIT_VIEW_INITIAL_PROPORTION = 0.5;
    }
}
