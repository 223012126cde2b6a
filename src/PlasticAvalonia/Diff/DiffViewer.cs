/*
 * Hosts one diff view at a time inside a Border and swaps its Child between a text diff control, a
 * content control, two image controls, a no-selection panel and a message panel. Data requests go
 * through a diff viewer data provider and ShowDiffViewerData, which is given this instance as its
 * IDiffViewer, so each loaded result reaches one of the explicit ShowXxx implementations that
 * fills a view and makes it current. The text diff and content controls are built in the
 * constructor; the others are created on first use and then reused. Save state and the close
 * button follow the current Child, while Dispose releases every view that was created.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.CM.SemanticMerge;
using Difference = Codice.CM.Common.Merge.Difference;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;
using Codice.Client.Commands;
using ClientDiffInfoData = PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo;
using PlasticGuiConfig = PlasticGui.PlasticGuiConfig;
using PreviewGeneratorFactory = ImagesAvalonia.ItemPreview.Factories.PreviewGeneratorFactory;
using SaveGuiClientConfig = PlasticGui.SaveGuiClientConfig;
using ShowDiffViewerData = PlasticGui.Diff.ShowDiffViewerData;
using XDiffGui;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using SemanticMergeAvalonia.Merge;

namespace PlasticAvalonia.Diff
{
    internal class DiffViewer : Border, ShowDiffViewerData.IDiffViewer
    {
        public DiffMessagePanel DiffMessagePanel
        {
            get { return mDiffMessagePanel; }
        }

        internal DiffAvalonia.DiffControl DiffControl
        {
            get { return mDiffControl; }
        }

        internal ContentControl ContentControl
        {
            get { return mContentControl; }
        }

        internal Codice.Client.BaseCommands.Differences.DiffViewManager DiffViewManager
        {
            get { return mDiffViewManager; }
        }

        internal IRunAfterSetDifferencesInfo RunAfterSetDifferencesInfo
        {
            get { return mRunAfterSetDifferencesInfo; }
        }

        /// <summary>
        /// Returns the close button of whichever view is current, which may itself be null when
        /// that view was built without a diff viewer container; any other Child yields null.
        /// </summary>
        internal Button CloseButton
        {
            get
            {
                if (Child == mDiffControl)
                    return mDiffControl?.CloseButton;
                if (Child == mContentControl)
                    return mContentControl?.CloseButton;
                if (Child == mImageContentControl)
                    return mImageContentControl?.CloseButton;
                if (Child == mImageDiffControl)
                    return mImageDiffControl?.CloseButton;
                if (Child == mNoItemSelectedPanel)
                    return mNoItemSelectedPanel?.CloseButton;
                if (Child == mDiffMessagePanel)
                    return mDiffMessagePanel?.CloseButton;
                return null;
            }
        }

        internal DiffViewer(
            WorkspaceInfo wkInfo,
            BranchResolver brResolver,
            Window parentWindow,
            PlasticGui.WorkspaceWindow.Diff.ISelectedDiffViewEntryProvider selection,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            PlasticGui.Diff.Annotate.IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            XDiffGui.IMultiFileSemanticDiffInfoUpdater multiFileSemanticDiffInfoUpdater,
            IFileNavigator fileNavigator,
            bool bUseSemanticDiffByDefault,
            PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel.IDiffViewerContainer diffViewerContainer = null)
        {
            // The big file downloader and checker taken from this manager below are shared by
            // every view this viewer builds, the lazily created image controls included.
            mDiffViewManager = new DiffViewManager(
                wkInfo, brResolver, new BigFileChecker(), PreviewGeneratorFactory.Get());

            mDiffViewerDataProvider = PlasticGui.Plastic.API.GetDiffViewerDataProvider(
                wkInfo, mDiffViewManager, brResolver, PreviewGeneratorFactory.Get());

            mShowDiffViewerData = new ShowDiffViewerData(
                PreviewGeneratorFactory.Get(), this);
            mBigFileDownloader = mDiffViewManager.BigFileDownloader;
            mBigFileChecker = mDiffViewManager.BigFileChecker;
            mParentWindow = parentWindow;
            mAnnotateLoader = annotateLoader;
            mWkInfo = wkInfo;
            mDiffViewerContainer = diffViewerContainer;

            // Must run after the field assignments above, since BuildComponents reads
            // mParentWindow, mWkInfo and mDiffViewerContainer when creating the controls; called
            // earlier, those fields would still be null.
            BuildComponents(
                bUseSemanticDiffByDefault,
                mBigFileDownloader,
                mBigFileChecker,
                codeReviewIconsBarListener, 
                annotateLoader,
                selection,
                multiFileSemanticDiffInfoUpdater,
                fileNavigator);
        }

        /// <summary>
        /// Only the text diff and content controls can hold edits; for image, message or
        /// empty-selection views, or no Child at all, this reports false.
        /// </summary>
        internal bool HasUnsavedChanges()
        {
            if (this.Child == null)
                return false;

            if (this.Child.Equals(mDiffControl))
                return mDiffControl.HasUnsavedChanges();

            if (this.Child.Equals(mContentControl))
                return mContentControl.HasUnsavedChanges();

            return false;
        }

        /// <summary>
        /// Saves through the current view only; with any other view showing, the call does nothing.
        /// </summary>
        internal void SaveChanges()
        {
            if (this.Child == mDiffControl)
                mDiffControl.SaveChanges();

            if (this.Child == mContentControl)
                mContentControl.SaveChanges();
        }

        internal void ShowDiffFromHistory(
            HistoryRevision leftRevision,
            HistoryRevision rightRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId)
        {
            // The lookup is passed as a delegate rather than run here, so ShowDiffViewerData
            // controls when it is evaluated and which ShowXxx method receives the result. The
            // three methods below follow the same pattern with other inputs.
            mShowDiffViewerData.FromAsyncData(
                delegate ()
                {
                    return mDiffViewerDataProvider.GetDiffViewerInfo(
                        leftRevision, rightRevision, repSpec, cmPath, itemId);
                });
        }

        internal void ShowDiffFromChange(
            Codice.Client.BaseCommands.ChangeInfo changeInfo,
            Codice.Client.BaseCommands.ChangeInfo changedForMoved)
        {
            mShowDiffViewerData.FromAsyncData(
                delegate ()
                {
                    return mDiffViewerDataProvider.GetDiffViewerInfo(
                        changeInfo, changedForMoved);
                });
        }

        internal void ShowDiffFromDiff(MountPoint mount, Difference diff)
        {
            mShowDiffViewerData.FromAsyncData(
                delegate ()
                {
                    return mDiffViewerDataProvider.GetDiffViewerInfo(mount, diff);
                });
        }

        internal void ShowDiffFromDiffViewEntry(DiffViewEntry entry)
        {
            mShowDiffViewerData.FromAsyncData(
                delegate ()
                {
                    return mDiffViewerDataProvider.GetDiffViewerInfo(entry, false);
                });
        }

        internal DiffViewEntry GetCachedDiffViewEntry(MountPoint mount, Difference diff)
        {
            return mDiffViewerDataProvider.GetCachedDiffViewEntry(mount, diff);
        }

        /// <summary>
        /// ConvertAll keeps order and length, so entry i corresponds to diffs[i]; each lookup uses
        /// the mount point and difference inside that item's DiffWithMount.
        /// </summary>
        internal List<DiffViewEntry> GetCachedDiffViewEntries(List<ClientDiffInfoData> diffs)
        {
            return diffs.ConvertAll(delegate (ClientDiffInfoData diff) {
                return GetCachedDiffViewEntry(
                    diff.DiffWithMount.Mount.Mount, diff.DiffWithMount.Difference);
            });
        }

        /// <summary>
        /// The panel is created once and then reused, so forHistoryView only affects the first
        /// call: a first call with false followed by one with true still shows the non-history
        /// text.
        /// </summary>
        internal void ShowNoItemsSelectedPanel(bool forHistoryView = false)
        {
            if (mNoItemSelectedPanel == null)
                mNoItemSelectedPanel = new NoItemsSelectedPanel(forHistoryView, mDiffViewerContainer);

            ReplaceView(mNoItemSelectedPanel);
        }

        /// <summary>
        /// Skips the delegate lookup used by the ShowDiffFrom methods and hands already built data
        /// to ShowDiffViewerData.
        /// </summary>
        internal void ShowData(DiffViewerData data)
        {
            mShowDiffViewerData.FromData(data);
        }

        internal void ShowMessage(string message)
        {
            ShowDiffMessagePanel(message);
        }

        /// <summary>
        /// Both eager controls exist from construction, so the listener can be set at any time; the
        /// lazily built image views do not receive it.
        /// </summary>
        internal void SetAfterSaveChangesListener(IAfterSaveChangesListener listener)
        {
            mDiffControl.SetAfterSaveChangesListener(listener);
            mContentControl.SetAfterSaveChangesListener(listener);
        }

        /// <summary>
        /// The value is kept here for the content and image views, which run it after showing data,
        /// and is also handed to the text diff control, for which this class never runs it itself.
        /// </summary>
        internal void SetRunAfterSetDifferencesInfo(IRunAfterSetDifferencesInfo runAfterSetDifferencesInfo)
        {
            mRunAfterSetDifferencesInfo = runAfterSetDifferencesInfo;
            mDiffControl.SetRunAfterSetDifferencesInfo(mRunAfterSetDifferencesInfo);
        }

        internal void ClearDataProvider()
        {
            mDiffViewerDataProvider.Clear();
        }

        /// <summary>
        /// The annotate loader is optional; when present it also receives the same diffs for its
        /// xlink targets.
        /// </summary>
        internal void SetClientDiffs(List<ClientDiff> diffs)
        {
            mDiffViewerDataProvider.SetClientDiffs(diffs);

            if (mAnnotateLoader != null)
                mAnnotateLoader.FillXlinksTargets(diffs);
        }

        /// <summary>
        /// Clears the provider, then disposes every view that was created; the null checks cover
        /// the lazily built ones that were never shown.
        /// </summary>
        internal void Dispose()
        {
            mDiffViewerDataProvider.Clear();

            if (mContentControl != null)
                mContentControl.Dispose();

            if (mDiffControl != null)
                mDiffControl.Dispose();

            if (mImageContentControl != null)
                mImageContentControl.Dispose();

            if (mImageDiffControl != null)
                mImageDiffControl.Dispose();

            if (mNoItemSelectedPanel != null)
                mNoItemSelectedPanel.Dispose();

            if (mDiffMessagePanel != null)
                mDiffMessagePanel.Dispose();
        }

        internal void ShowVisualMultiFileDifferences(SemanticDiffInfo multiFileDiffs)
        {
            mDiffControl.ShowVisualMultiFileDifferences(multiFileDiffs);
        }

        /// <summary>
        /// Fills the view before making it current, then runs the after-set callback if one was
        /// registered.
        /// </summary>
        void ShowDiffViewerData.IDiffViewer.ShowContentControl(DiffViewerData data)
        {
            mContentControl.ShowData(data);
            ReplaceView(mContentControl);

            if (mRunAfterSetDifferencesInfo != null)
                mRunAfterSetDifferencesInfo.Run();
        }

        /// <summary>
        /// Unlike the other views, the after-set callback is not run here; the text diff control
        /// got it through SetRunAfterSetDifferencesInfo.
        /// </summary>
        void ShowDiffViewerData.IDiffViewer.ShowDiffControl(DiffViewerData data)
        {
            mDiffControl.ShowData(data);
            ReplaceView(mDiffControl);
        }

        void ShowDiffViewerData.IDiffViewer.ShowImageContentControl(
            DiffViewerData data)
        {
            // Built on first use with the shared big file helpers and reused for later image
            // content.
            if (mImageContentControl == null)
            {
                mImageContentControl = new ImageContentControl(
                    mParentWindow,
                    mWkInfo,
                    PreviewGeneratorFactory.Get(),
                    mBigFileDownloader,
                    mBigFileChecker,
                    mDiffViewerContainer);
            }

            mImageContentControl.ShowData(data);
            ReplaceView(mImageContentControl);

            if (mRunAfterSetDifferencesInfo != null)
                mRunAfterSetDifferencesInfo.Run();
        }

        void ShowDiffViewerData.IDiffViewer.ShowImageDiffControl(
            DiffViewerData data)
        {
            // Tracked on every image diff, before the control is built or filled.
            TrackDiffEvent.ImageDiff(data);

            if (mImageDiffControl == null)
            {
                // The configured comparison method is read only when the control is first built,
                // so later config changes do not reach an existing control; the parse's boolean
                // result is ignored.
                ComparisonMethod.TryGetTypeFromString(
                    PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                    out ComparisonMethodTypes comparisonMethodTypes);

                mImageDiffControl = new ImageDiffControl(
                    mParentWindow,
                    mWkInfo,
                    mBigFileDownloader,
                    mBigFileChecker,
                    comparisonMethodTypes,
                    mDiffViewerContainer);
            }

            mImageDiffControl.ShowData(data);
            ReplaceView(mImageDiffControl);

            if (mRunAfterSetDifferencesInfo != null)
                mRunAfterSetDifferencesInfo.Run();
        }

        void ShowDiffViewerData.IDiffViewer.ShowMessage(string message)
        {
            ShowDiffMessagePanel(message);
        }

        /// <summary>
        /// Shared by ShowMessage and the IDiffViewer callback so both reuse one lazily built panel;
        /// a null message keeps the panel's previous text but still makes the panel current.
        /// </summary>
        void ShowDiffMessagePanel(string message)
        {
            if (mDiffMessagePanel == null)
                mDiffMessagePanel = new DiffMessagePanel(mDiffViewerContainer);

            mDiffMessagePanel.ShowMessage(message);
            ReplaceView(mDiffMessagePanel);
        }

        /// <summary>
        /// Returns early when the view is already the Child, so only a real change of view assigns
        /// Child.
        /// </summary>
        void ReplaceView(Panel view)
        {
            if (this.Child != null && this.Child.Equals(view))
                return;

            this.Child = view;
        }

        void BuildComponents(
            bool bUseSemanticDiffByDefault,
            IBigFileDownloader bigFileDownloader,
            IBigFileChecker bigFileChecker,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            PlasticGui.Diff.Annotate.IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            PlasticGui.WorkspaceWindow.Diff.ISelectedDiffViewEntryProvider selection,
            XDiffGui.IMultiFileSemanticDiffInfoUpdater multiFileSemanticDiffInfoUpdater,
            IFileNavigator fileNavigator)
        {
            // Parsed from the GUI config for the text diff control; the boolean result of the
            // parse is ignored.
            ComparisonMethod.TryGetTypeFromString(
                    PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                    out ComparisonMethodTypes comparisonMethodTypes);

            // Built eagerly, so methods such as SetAfterSaveChangesListener and
            // ShowVisualMultiFileDifferences can use it without null checks.
            mDiffControl = new DiffAvalonia.DiffControl(
                mParentWindow,
                mWkInfo,
                selection,
                comparisonMethodTypes,
                new SaveGuiClientConfig(),
                codeReviewIconsBarListener,
                annotateLoader,
                multiFileSemanticDiffInfoUpdater,
                fileNavigator,
                bUseSemanticDiffByDefault,
                mDiffViewerContainer);

            mDiffControl.SetBigFileDownloader(bigFileDownloader);
            mDiffControl.SetBigFileChecker(bigFileChecker);

            mContentControl = new ContentControl(
                mParentWindow,
                mWkInfo,
                codeReviewIconsBarListener,
                multiFileSemanticDiffInfoUpdater,
                fileNavigator,
                mDiffViewerContainer);

            mContentControl.SetBigFileDownloader(bigFileDownloader);
            mContentControl.SetBigFileChecker(bigFileChecker);

        }

        /// <summary>
        /// mNoItemSelectedPanel, mImageContentControl, mImageDiffControl and mDiffMessagePanel stay
        /// null until first needed; mContentControl and mDiffControl are set during construction.
        /// </summary>
        NoItemsSelectedPanel mNoItemSelectedPanel;
        ImageContentControl mImageContentControl;
        ContentControl mContentControl;
        DiffAvalonia.DiffControl mDiffControl;
        ImageDiffControl mImageDiffControl;
        DiffMessagePanel mDiffMessagePanel;
        /// <summary>
        /// Null until SetRunAfterSetDifferencesInfo is called; the Show methods check it before
        /// running.
        /// </summary>
        IRunAfterSetDifferencesInfo mRunAfterSetDifferencesInfo;

        readonly IDiffViewerContainer mDiffViewerContainer;
        readonly PlasticGui.Diff.Annotate.IDiffAnnotateLoader<DiffAnnotation> mAnnotateLoader;
        readonly DiffViewManager mDiffViewManager;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mParentWindow;
        readonly IBigFileDownloader mBigFileDownloader;
        readonly IBigFileChecker mBigFileChecker;
        readonly PlasticGui.Diff.IDiffViewerDataProvider mDiffViewerDataProvider;
        readonly ShowDiffViewerData mShowDiffViewerData;
    }
}
