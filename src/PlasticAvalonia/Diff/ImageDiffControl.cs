/*
 * Shows the differences between the left and right files of a DiffViewerData using an
 * ImageDiffViewer and its ImageDiffToolbar. It routes the data the same way as the single-image
 * control: the big-file prompt, a purged-revision control, or the diff. While the big-file prompt
 * is shown, the toolbar's mode switcher and properties button are disabled, and ShowDiff
 * re-enables them. ReplaceMainView swaps this panel's single child, and ReplaceView swaps the
 * container's single child. The comparison method is fixed at construction and used for every diff
 * shown.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using log4net;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using DiffAvalonia;
using MergetoolGui;
using PlasticAvalonia.Ui;
using ImagesAvalonia.ItemPreview.Factories;
using ImagesAvalonia.ImageDiff;
using ImagesAvalonia.ImageDiff.Views.Differences;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using PlasticGui;

namespace PlasticAvalonia.Diff
{
    internal class ImageDiffControl : 
        DockPanel, 
        XDiffGui.IBigFilePanelListener
    {
        /// <summary>
        /// Delegates to the toolbar, which receives the container in BuildComponents.
        /// </summary>
        internal Button CloseButton { get { return mToolBar.CloseButton; } }

        /// <summary>
        /// The toolbar controls that DisableToolbar and EnableToolBar toggle together.
        /// </summary>
        List<Control> mViewsToDisable;

        DockPanel mNormalContentPanel;
        PurgedRevisionControl mPurgedRevisionControl;

        DiffViewerData mDiffViewerData;
        ImageDiffToolbar mToolBar;

        DockPanel mContainerPanel;
        Control mCurrentView;

        ImageDiffViewer mDiffViewer;

        MessagePanel mMessagePanel;
        BigFileMessagePanel mBigFileMessagePanel;

        readonly ComparisonMethodTypes mComparisonMethod;
        readonly IBigFileDownloader mBigFileDownloader;
        readonly IBigFileChecker mBigFileChecker;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mWindow;

        const int POLLING_TIME_MS = 10;

        /// <summary>
        /// diffViewerContainer is not stored; it is only passed to the toolbar.
        /// </summary>
        internal ImageDiffControl(
            Window window,
            WorkspaceInfo wkInfo,
            IBigFileDownloader bigFileDownloader,
            IBigFileChecker bigFileChecker,
            ComparisonMethodTypes comparisonMethod,
            IDiffViewerContainer diffViewerContainer = null)
        {
            mWindow = window;
            mWkInfo = wkInfo;
            mBigFileDownloader = bigFileDownloader;
            mBigFileChecker = bigFileChecker;
            mComparisonMethod = comparisonMethod;

            BuildComponents(diffViewerContainer);
        }

        /// <summary>
        /// Restores the normal content first, then checks big file before purged, so a large file
        /// always gets the download prompt.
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

            ShowDiff();
        }

        /// <summary>
        /// The toolbar is created in the constructor and disposed unconditionally; the other parts
        /// are checked for null first.
        /// </summary>
        internal void Dispose()
        {
            if (mBigFileMessagePanel != null)
                mBigFileMessagePanel.Dispose();

            if (mPurgedRevisionControl != null)
                mPurgedRevisionControl.Dispose();

            if (mDiffViewer != null)
                mDiffViewer.Dispose();

            mToolBar.Dispose();
        }

        /// <summary>
        /// Disables the prompt, downloads both sides on a worker through a waiter polling every 10
        /// ms, then re-enables the prompt on every outcome. After that it reports any exception,
        /// shows the purged control if a side turned out purged, or else shows the diff.
        /// </summary>
        void XDiffGui.IBigFilePanelListener.OnCalculateDifferencesButtonClick()
        {
            mBigFileMessagePanel.Disable();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(POLLING_TIME_MS);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mLog.Info("OnCalculateDifferencesButtonClick thread about to DownloadFiles");
                    mBigFileDownloader.DownloadFiles(mDiffViewerData, null);
                },
                /*afterOperationDelegate*/ delegate {
                    mBigFileMessagePanel.Enable();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (mDiffViewerData.Left?.IsPurged == true ||
                        mDiffViewerData.Right?.IsPurged == true)
                    {
                        ShowPurgedRevision(mDiffViewerData);
                        return;
                    }

                    ShowDiff();
                });
        }

        /// <summary>
        /// Re-enables the toolbar first, since a previous big-file prompt may have disabled it. It
        /// then swaps the viewer into the container and sends both files, their symbolic names and
        /// the fixed comparison method to the viewer.
        /// </summary>
        void ShowDiff()
        {
            EnableToolBar();
            ReplaceView(mDiffViewer);
            mMessagePanel.HandleMessage(mDiffViewerData.Message);

            mDiffViewer.SetInfo(
                mDiffViewerData.Left.File,
                mDiffViewerData.Right.File,
                mDiffViewerData.Left.SymbolicName,
                mDiffViewerData.Right.SymbolicName,
                mComparisonMethod);
        }

        private void ShowBigFileMessage()
        {
            if (mBigFileMessagePanel == null)
                mBigFileMessagePanel =
                    new BigFileMessagePanel(this, true);

            // Display data is rebuilt on every call, so the prompt reflects the current entry even
            // when the panel is reused.
            mBigFileMessagePanel.UpdateDisplayData(
                BigFileDisplayData.Build(mDiffViewerData, mBigFileDownloader));

            DisableToolbar();
            mMessagePanel.HandleMessage(string.Empty);

            ReplaceView(mBigFileMessagePanel);
        }

        private void DisableToolbar()
        {
            ControlArray.Disable(mViewsToDisable);
        }

        private void EnableToolBar()
        {
            ControlArray.Enable(mViewsToDisable);
        }

        /// <summary>
        /// mCurrentView starts null because BuildComponents never calls this, so the container
        /// stays empty until the first ShowDiff or big-file prompt.
        /// </summary>
        void ReplaceView(Control view)
        {
            if (mCurrentView == view)
                return;

            if (mCurrentView != null)
                mContainerPanel.Children.Remove(mCurrentView);

            mContainerPanel.Children.Add(view);
            mCurrentView = view;
        }

        /// <summary>
        /// Built once from the workspace's repository spec and reused; it replaces the whole normal
        /// content until ShowData restores it.
        /// </summary>
        void ShowPurgedRevision(DiffViewerData data)
        {
            if (mPurgedRevisionControl == null)
            {
                mPurgedRevisionControl = new PurgedRevisionControl(
                    mWindow,
                    PreviewGeneratorFactory.Get(),
                    Plastic.API.GetRepositorySpec(mWkInfo));
            }

            mPurgedRevisionControl.ShowData(data);

            ReplaceMainView(mPurgedRevisionControl);
        }

        void ReplaceMainView(Control panel)
        {
            if (Children.Count == 1 && Children[0] == panel)
                return;

            Children.Clear();
            Children.Add(panel);
        }

        /// <summary>
        /// The viewer must exist before the toolbar, which takes it for two of its arguments; the
        /// viewer then receives the toolbar's mode switcher back, so the two are wired both ways.
        /// The container is added last among the top-docked children, so it fills the remaining
        /// space.
        /// </summary>
        void BuildComponents(IDiffViewerContainer diffViewerContainer)
        {
            mMessagePanel = new MessagePanel();

            mDiffViewer = new ImageDiffViewer(
                mWindow,
                PreviewGeneratorFactory.Get());

            mToolBar = new ImageDiffToolbar(
                mDiffViewer, mDiffViewer, diffViewerContainer);

            mDiffViewer.SetImageDiffToolbar(mToolBar.ImageModeSwitcher);

            mContainerPanel = new DockPanel();
            mContainerPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CommonBackground);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();

            mViewsToDisable = new List<Control>();
            mViewsToDisable.Add(mToolBar.ImageModeSwitcher.ButtonGroup);
            mViewsToDisable.Add(mToolBar.Properties.Button);

            mNormalContentPanel = new DockPanel();

            DockPanel.SetDock(mMessagePanel, Dock.Top);
            DockPanel.SetDock(mToolBar, Dock.Top);
            DockPanel.SetDock(horizontalSeparator, Dock.Top);

            mNormalContentPanel.Children.Add(mMessagePanel);
            mNormalContentPanel.Children.Add(mToolBar);
            mNormalContentPanel.Children.Add(horizontalSeparator);
            mNormalContentPanel.Children.Add(mContainerPanel);

            Children.Add(mNormalContentPanel);
        }

        /// <summary>
        /// Static logger used by the big-file download path.
        /// </summary>
        static ILog mLog = LogManager.GetLogger("ImageDiffControl");
    }
}
