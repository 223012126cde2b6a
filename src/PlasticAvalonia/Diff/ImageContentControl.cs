/*
 * Shows a preview of the left file of a DiffViewerData inside a panel with a message bar, a
 * toolbar holding the file label and an optional close button, and a container that swaps among
 * the image, a waiting animation and a big-file prompt. ShowData picks one path in order: the
 * big-file prompt, a purged-revision control that replaces the whole content, or loading the
 * preview. Views swap at two levels: ReplaceMainView swaps this panel's single child, and
 * ReplaceView swaps the container's single child. The big-file button downloads on a background
 * waiter, then re-runs the purged check before previewing.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.Client.Common.Threading;

using DiffAvalonia;
using ImagesAvalonia.ItemPreview.Factories;
using ImagesAvalonia.ImageDiff.Views.Differences;
using MergetoolGui;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using PlasticGui;

namespace PlasticAvalonia.Diff
{
    internal class ImageContentControl : 
        DockPanel, 
        XDiffGui.IBigFilePanelListener
    {
        /// <summary>
        /// Left file path of the shown data, or null when nothing has been shown yet or the data
        /// has no left side.
        /// </summary>
        internal string EntryData
        {
            get
            {
                return mDiffViewerData?.Left?.File;
            }
        }

        internal MessagePanel MessagePanel { get { return mMessagePanel; } }
        internal DifferencesView DifferencesView { get { return mImageViewPanel.DifferencesView; }}
        internal Button CloseButton { get { return mCloseButton; } }

        DockPanel mNormalContentPanel;
        PurgedRevisionControl mPurgedRevisionControl;

        DockPanel mContainerPanel;
        /// <summary>
        /// The one child currently in mContainerPanel; ReplaceView compares against it and removes
        /// it before adding the next view.
        /// </summary>
        Control mCurrentView;

        MessagePanel mMessagePanel;
        ImageViewPanel mImageViewPanel;

        TextBox mFileTextView;

        BigFileMessagePanel mBigFileMessagePanel;
        WaitingAnimationPanel mWaitingAnimationPanel;
        Button mCloseButton;

        readonly Window mParentWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly IGetPreviewGenerator mGetPreviewGenerator;
        readonly IBigFileDownloader mBigFileDownloader;
        readonly IBigFileChecker mBigFileChecker;

        readonly IDiffViewerContainer mDiffViewerContainer;
        DiffViewerData mDiffViewerData;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Polling interval in milliseconds passed to ThreadWaiter.GetWaiter for the big-file
        /// download.
        /// </summary>
        const int POLLING_TIME_MS = 10;

        /// <summary>
        /// When diffViewerContainer is null, no close button is built, so CloseButton and
        /// mCloseButton stay null.
        /// </summary>
        internal ImageContentControl(
            Window parentWindow,
            WorkspaceInfo wkInfo,
            IGetPreviewGenerator getPreviewGenerator,
            IBigFileDownloader bigFileDownloader,
            IBigFileChecker bigFileChecker,
            IDiffViewerContainer diffViewerContainer = null)
        {
            mParentWindow = parentWindow;
            mWkInfo = wkInfo;
            mGetPreviewGenerator = getPreviewGenerator;
            mBigFileDownloader = bigFileDownloader;
            mBigFileChecker = bigFileChecker;
            mDiffViewerContainer = diffViewerContainer;

            BuildComponents(diffViewerContainer != null);
        }

        /// <summary>
        /// Restores the normal content panel first, so a purged-revision control left by an earlier
        /// call is removed before anything else. The big-file check comes before the purged check,
        /// so a large file shows the download prompt even if a side is purged.
        /// </summary>
        internal void ShowData(DiffViewerData data)
        {
            mDiffViewerData = data;
            ReplaceMainView(mNormalContentPanel);

            if (BigFileDiffCalculator.IsBigFileDiff(
                data, mBigFileDownloader, mBigFileChecker))
            {
                ShowBigFileMessage();
                return;
            }

            if (data.Left?.IsPurged == true ||
                data.Right?.IsPurged == true)
            {
                ShowPurgedRevision(data);
                return;
            }

            // Only this path updates the message bar and file label; the big-file path clears the
            // message instead.
            mMessagePanel.HandleMessage(data.Message);
            mFileTextView.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffPanelFileLabel,
                data.Left.SymbolicName);

            ShowPreview(data.Left.File);
        }

        /// <summary>
        /// The big-file panel and purged control are created lazily and the close button exists
        /// only with a container, hence the null checks.
        /// </summary>
        internal void Dispose()
        {
            if (mBigFileMessagePanel != null)
                mBigFileMessagePanel.Dispose();

            if (mPurgedRevisionControl != null)
                mPurgedRevisionControl.Dispose();

            mImageViewPanel.Dispose();

            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
        }

        private void CloseButton_Click(object sender, EventArgs args)
        {
            // Does nothing when the control was built without a container.
            if (mDiffViewerContainer == null)
                return;

            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        /// <summary>
        /// Without a downloader the preview is loaded directly, skipping any download. Otherwise
        /// the prompt is disabled, DownloadFiles runs on a worker through a waiter polling every 10
        /// ms, and the after-operation delegate re-enables the prompt, then either reports the
        /// exception or continues.
        /// </summary>
        void XDiffGui.IBigFilePanelListener.OnCalculateDifferencesButtonClick()
        {
            if (mBigFileDownloader == null)
            {
                ShowPreview(mDiffViewerData.Left.File);
                return;
            }

            mBigFileMessagePanel.Disable();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(POLLING_TIME_MS);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mBigFileDownloader.DownloadFiles(mDiffViewerData, null);
                },
                /*afterOperationDelegate*/ delegate {
                    mBigFileMessagePanel.Enable();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Same purged test as ShowData, run after the download, so a purged revision
                    // gets the purged control instead of a preview.
                    if (mDiffViewerData.Left?.IsPurged == true ||
                        mDiffViewerData.Right?.IsPurged == true)
                    {
                        ShowPurgedRevision(mDiffViewerData);
                        return;
                    }

                    ShowPreview(mDiffViewerData.Left.File);
                });
        }

        /// <summary>
        /// Puts the waiting animation in the container, then hands two callbacks to ShowImage. On
        /// success, HideWaitingAnimation already swaps the image panel in, so the following
        /// ReplaceView is a no-op. On failure, the image panel is also put back and the message bar
        /// shows the exception text, or a generic failure text when ex is null.
        /// </summary>
        void ShowPreview(string file)
        {
            ShowWaitingAnimation();

            mImageViewPanel.ShowImage(
                file,
                () =>
                {
                    HideWaitingAnimation();
                    ReplaceView(mImageViewPanel);
                },
                (ex) =>
                {
                    HideWaitingAnimation();
                    mMessagePanel.HandleMessage(ex != null ? ex.Message :
                        PlasticLocalization.GetString(PlasticLocalization.Name.FailedToLoadImage));
                });
        }

        /// <summary>
        /// Created on first use with this control as its listener; the false flag is fixed for this
        /// single-image control.
        /// </summary>
        private void ShowBigFileMessage()
        {
            if (mBigFileMessagePanel == null)
                mBigFileMessagePanel =
                    new BigFileMessagePanel(this, false);

            mBigFileMessagePanel.UpdateDisplayData(
                BigFileDisplayData.Build(mDiffViewerData, mBigFileDownloader));
            // An empty string clears any message left from a previously shown entry.
            mMessagePanel.HandleMessage(string.Empty);

            ReplaceView(mBigFileMessagePanel);
        }

        private void ShowWaitingAnimation()
        {
            if (mWaitingAnimationPanel == null)
                mWaitingAnimationPanel = new WaitingAnimationPanel(false);

            mWaitingAnimationPanel.Show();
            ReplaceView(mWaitingAnimationPanel);
        }

        /// <summary>
        /// Besides hiding the animation, this always swaps the image panel back into the container,
        /// on both the success and the failure path of ShowPreview.
        /// </summary>
        private void HideWaitingAnimation()
        {
            mWaitingAnimationPanel.Hide();
            ReplaceView(mImageViewPanel);
        }

        /// <summary>
        /// Keeps the container to exactly one child. For example, with the waiting animation
        /// current and the image panel requested, the animation is removed, the image panel is
        /// added, and mCurrentView is updated; asking again for the image panel returns at once.
        /// </summary>
        private void ReplaceView(Control view)
        {
            if (mCurrentView == view)
                return;

            if (mCurrentView != null)
                mContainerPanel.Children.Remove(mCurrentView);

            mContainerPanel.Children.Add(view);
            mCurrentView = view;
        }

        /// <summary>
        /// Built once, with a repository spec taken from the workspace, and reused afterwards. It
        /// replaces the whole normal content, including the toolbar and message bar, until the next
        /// ShowData restores it.
        /// </summary>
        void ShowPurgedRevision(DiffViewerData data)
        {
            if (mPurgedRevisionControl == null)
            {
                mPurgedRevisionControl = new PurgedRevisionControl(
                    mParentWindow,
                    PreviewGeneratorFactory.Get(),
                    Plastic.API.GetRepositorySpec(mWkInfo));
            }

            mPurgedRevisionControl.ShowData(data);

            ReplaceMainView(mPurgedRevisionControl);
        }

        /// <summary>
        /// Leaves Children untouched when the panel is already the only child; otherwise clears it,
        /// so only one main view is ever attached.
        /// </summary>
        void ReplaceMainView(Control panel)
        {
            if (Children.Count == 1 && Children[0] == panel)
                return;

            Children.Clear();
            Children.Add(panel);
        }

        /// <summary>
        /// The message bar, toolbar and separator dock to the top in the order they are added; the
        /// container is added last, so it takes the remaining space. The image panel is placed in
        /// the container here, so mCurrentView is never null after construction.
        /// </summary>
        void BuildComponents(bool bShowCloseButton)
        {
            mMessagePanel = new MessagePanel();
            Panel toolBarPanel = BuildToolBarPanel(bShowCloseButton);
            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();

            mContainerPanel = new DockPanel();
            mContainerPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CommonBackground);

            mNormalContentPanel = new DockPanel();

            DockPanel.SetDock(mMessagePanel, Dock.Top);
            DockPanel.SetDock(toolBarPanel, Dock.Top);
            DockPanel.SetDock(horizontalSeparator, Dock.Top);

            mNormalContentPanel.Children.Add(mMessagePanel);
            mNormalContentPanel.Children.Add(toolBarPanel);
            mNormalContentPanel.Children.Add(horizontalSeparator);
            mNormalContentPanel.Children.Add(mContainerPanel);

            Children.Add(mNormalContentPanel);

            mImageViewPanel = new ImageViewPanel(
                mGetPreviewGenerator);

            ReplaceView(mImageViewPanel);
        }

        /// <summary>
        /// Label docked left, optional close button docked right, and an empty panel added last.
        /// </summary>
        Panel BuildToolBarPanel(bool bShowCloseButton)
        {
            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(5);

            mFileTextView = TextBoxes.CreateSelectableLabel();
            mFileTextView.VerticalContentAlignment = VerticalAlignment.Center;

            DockPanel.SetDock(mFileTextView, Dock.Left);
            panel.Children.Add(mFileTextView);

            if (bShowCloseButton)
            {
                mCloseButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.CloseBig),
                    PlasticLocalization.GetString(PlasticLocalization.Name.HideDifferences));

                mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;

                mEventExceptionsCatcher.SetClickEvent(
                    mCloseButton,
                    CloseButton_Click);

                DockPanel.SetDock(mCloseButton, Dock.Right);
                panel.Children.Add(mCloseButton);
            }

            // This empty last child takes the fill space, so the label and close button keep their
            // docked positions.
            panel.Children.Add(new Panel());
            return panel;
        }
    }
}
