/*
 * Builds a diff view as one Avalonia grid and drives it. The grid holds a comments panel, a
 * notification bar, a toolbar, a tree of changed entries, a side-by-side diff viewer, and a
 * find-in-files results area that starts hidden. The constructor copies the context from the
 * parameters into fields and builds every control through BuildComponents and CreateContentPanel.
 * It then creates a DifferencesLogic over the tree, viewer and toolbar controls, and loads data
 * through UpdateData. The view passes itself into its child controls through many small
 * interfaces, so the tree, viewer and toolbar call back here for entries, selection, navigation,
 * semantic info and find-in-files events. Dispose releases the children and unhooks the key
 * handler.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Client.Gui;

using static PlasticAvalonia.WorkspaceWindow.Views.Diff.DiffModeSelector;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Diff.Annotate;
using PlasticGui.Diff.Semantic;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using static PlasticGui.WorkspaceWindow.Diff.CommentsPanelOperations;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

using SemanticMergeAvalonia.Merge;

using XDiffGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Overlapped view that hosts a full diff session. It is created only through the two static
    /// factories, and it is the listener and provider that its own child controls call back into.
    /// </summary>
    internal class DiffView :
        OverlappedView,
        XDiffGui.IAfterSaveChangesListener,
        IFindInFilesListener,
        IBeforeShowDiffs,
        IShowDiffs,
        ISelectedDiffViewEntryProvider,
        IMultiFileSemanticDiffInfoUpdater,
        IFileNavigator,
        IGetDiffViewEntries,
        IDiffModeListener,
        PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        /// <summary>
        /// Exposes the child controls so that the container hosting this view can reach them. Each
        /// one is assigned once during construction and never replaced.
        /// </summary>
        internal DiffTreeViewPanel DiffTreeViewPanel { get { return mDiffTreeViewPanel; } }
        internal PlasticAvalonia.Diff.DiffViewer DiffViewer { get { return mDiffViewer; } }

        internal NotificationPanel NotificationPanel { get { return mNotificationPanel; } }
        internal FindInFilesResultsPanel FindInFilesResultsPanel { get { return mFindInFilesResultsPanel; } }
        internal CommentsPanel CommentsPanel { get { return mCommentsPanel; } }
        internal ScrollAndHighlightInDiffViewer ScrollAndHighlightInDiffViewer { get { return mScrollAndHighlight; } }

        internal DiffToolbarArea DiffToolbarArea { get { return mDiffToolbarArea; } }

        /// <summary>
        /// Factory for a standalone diff window. It supplies a data provider for DifferencesLogic
        /// and passes null for the shelves container and the comment listener, which only the
        /// comments panel receives.
        /// </summary>
        internal static DiffView CreateForDiffWindow(
            DiffWindowParameters parameters,
            IRefreshView refreshView,
            NotifyStatusBar notifyStatusBar,
            Window parent,
            IDiffViewDataProvider dataProvider)
        {
            return new DiffView(
                parameters, refreshView, notifyStatusBar, parent, dataProvider, null, null);
        }

        /// <summary>
        /// Factory for a view embedded in a container. It passes no data provider and instead gives
        /// the comments panel the container and the listener to notify when a comment is updated.
        /// </summary>
        internal static DiffView CreateForView(
            DiffWindowParameters parameters,
            IRefreshView refreshView,
            NotifyStatusBar notifyStatusBar,
            Window parent,
            ShelvesView.IDiffViewContainer diffViewContainer,
            IUpdateCommentListener updateCommentListener)
        {
            return new DiffView(
                parameters, refreshView, notifyStatusBar, parent, null, diffViewContainer, updateCommentListener);
        }

        /// <summary>
        /// The order of construction matters. BuildComponents must fill the control fields before
        /// DifferencesLogic.BuildForDiff receives them, and UpdateData must run last because it
        /// calls into mDifferencesLogic. The field initializers for mFindInFilesOperation and
        /// mEventExceptionsCatcher run before this body, so both already exist when they are used
        /// here.
        /// </summary>
        private DiffView(
            DiffWindowParameters parameters,
            IRefreshView refreshView,
            NotifyStatusBar notifyStatusBar,
            Window parent,
            IDiffViewDataProvider dataProvider,
            ShelvesView.IDiffViewContainer diffViewContainer,
            IUpdateCommentListener updateCommentListener)
        {
            // Records a feature-use event tagged "diff" against the repository before any UI is
            // built.
            TrackFeatureUseEvent.For(parameters.RepSpec, "diff");

            // These context values are kept only so LaunchBranchDiffs and LaunchChangesetDiffs can
            // open further diff windows with the same workspace, repository, updaters and window
            // registration.
            mWkInfo = parameters.WkInfo;
            mRepSpec = parameters.RepSpec;
            mRegisterDiffWindows = parameters.RegisterDiffWindows;
            mRefreshView = refreshView;
            mPendingChangesUpdater = parameters.PendingChangesUpdater;
            mIncomingChangesUpdater = parameters.IncomingChangesUpdater;
            mShelvedChangesUpdater = parameters.ShelvedChangesUpdater;
            mWorkspaceWindow = parameters.WorkspaceWindow;
            mParent = parent;

            // The out arguments write straight into readonly fields, which C# allows only inside a
            // constructor. That is why the builder returns its controls this way instead of
            // assigning them itself.
            BuildComponents(
                parameters.WkInfo,
                notifyStatusBar,
                parameters.RepSpec,
                parameters.Source,
                refreshView,
                parameters.RegisterDiffWindows,
                diffViewContainer,
                updateCommentListener,
                parameters.PendingChangesUpdater,
                parameters.IncomingChangesUpdater,
                parameters.ShelvedChangesUpdater,
                parameters.WorkspaceWindow,
                parent,
                out mProgressControls,
                out mCommentsPanel,
                out mNotificationPanel,
                out mDiffToolbarArea,
                out mDiffTreeViewPanel,
                out mDiffViewer,
                out mFindResultsSplitter,
                out mFindInFilesResultsPanel,
                out mFindResultsSplitterRow,
                out mFindResultsRow,
                out mScrollAndHighlight);

            // Runs after BuildComponents has assigned MainView, the panel that wraps the content
            // grid in the progress overlay.
            ShowMainView();

            // Registered through the exceptions catcher with the same method group that Dispose
            // later passes to UnsetKeyDownEvent, so the handler can be matched and removed.
            mEventExceptionsCatcher.SetKeyDownEvent(this, DiffView_KeyDown);

            // The logic receives the tree, the viewer, the mode selector, the three toolbar
            // buttons, the filter entry and the notification panel. From then on it fills and
            // filters the entries that the tree and viewer show.
            mDifferencesLogic = DifferencesLogic.BuildForDiff(
                parameters.WkInfo,
                mDiffTreeViewPanel,
                dataProvider,
                mProgressControls,
                "pending to integrate diff",
                0,
                mDiffTreeViewPanel.DiffViewTree,
                mDiffViewer,
                mDiffToolbarArea.DiffModeSelector,
                mDiffToolbarArea.SkipMergeTrackingButton,
                mDiffToolbarArea.PendingToIntegrateButton,
                mDiffToolbarArea.FindInFilesButton,
                mDiffToolbarArea.FilterEntry,
                mNotificationPanel,
                notifyStatusBar);

            // The lambda reads mDifferencesLogic.AnalyzeRefactors each time the panel calls it.
            // The panel was built before the logic existed, and this way it also sees any later
            // change to the flag.
            mDiffTreeViewPanel.SetAnalyzeRefactorsGetter(
                () => mDifferencesLogic.AnalyzeRefactors);

            // Loads the initial source, destination and comment. The same method can be called
            // again later to refill the view.
            UpdateData(parameters);
        }

        /// <summary>
        /// Returns null, not an empty list, when the logic has no shown set yet, for example before
        /// the first FillData completes. Callers must check for null.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetAllEntries()
        {
            DiffViewDifferencesSet diffViewDifferencesSet = mDifferencesLogic.ShownDiffsSet;

            if (diffViewDifferencesSet == null)
                return null;

            // Cast fails with an exception if any element of the set is not a DiffViewEntry.
            return diffViewDifferencesSet.Cast<DiffViewEntry>().ToList();
        }

        /// <summary>
        /// Takes the differences currently in the tree, which reflect filtering, and maps them to
        /// the viewer's cached entries.
        /// </summary>
        List<DiffViewEntry> IGetDiffViewEntries.GetVisibleEntries()
        {
            return mDiffViewer.GetCachedDiffViewEntries(mDiffTreeViewPanel.DiffViewTree.GetDiffs());
        }

        /// <summary>
        /// Same lookup as GetSelectedDiffViewEntry: one entry resolved from the tree selection
        /// together with the viewer.
        /// </summary>
        DiffViewEntry IGetDiffViewEntries.GetCurrentEntry()
        {
            return PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.SelectedDiffViewEntry.GetSingle(
                mDiffTreeViewPanel.DiffViewTree, mDiffViewer);
        }

        /// <summary>
        /// The mode selector reports a change and the logic recomputes what is shown for the new
        /// mode.
        /// </summary>
        void IDiffModeListener.SelectedSegmentChanged()
        {
            mDifferencesLogic.OnDiffModeChanged();
        }

        /// <summary>
        /// Toolbar path into find-in-files. It passes the last remembered results row height so
        /// that the panel reopens at the size it was closed at.
        /// </summary>
        void IFindInFilesListener.OnFindInFilesButton()
        {
            FindInFilesLogic.LaunchFindInFiles(
                mParent, mFindInFilesOperation,
                this, mDiffViewer.DiffViewManager,
                mWkInfo, mFindInFilesResultsPanel,
                mFindResultsRow, mFindResultsSplitter, mFindResultsSplitterRow,
                mFindInFilesResultsRowHeight);
        }

        /// <summary>
        /// Closing writes the current row height back into mFindInFilesResultsRowHeight through the
        /// out argument. For example, if the user dragged the panel to 320 pixels, the next launch
        /// restores 320 instead of the initial 200.
        /// </summary>
        void IFindInFilesListener.OnCloseResultsPanel()
        {
            FindInFilesLogic.CloseFindInFiles(
                mFindInFilesOperation, mFindInFilesResultsPanel,
                mFindResultsRow, mFindResultsSplitter, mFindResultsSplitterRow,
                out mFindInFilesResultsRowHeight);
        }

        /// <summary>
        /// Any result whose type is not Left is treated as a Right-side match. Both targets are
        /// recorded before GoToEntry, so they are waiting when the entry is shown.
        /// </summary>
        void IFindInFilesListener.OnSelectSearchResult(FindInFileResult findResult)
        {
            ScrollMergeRequestWindowDiffViewer.EntryType entryType = findResult.Type == FindResultType.Left ?
                ScrollMergeRequestWindowDiffViewer.EntryType.Left :
                ScrollMergeRequestWindowDiffViewer.EntryType.Right;

            // Scroll to the matching line
            mScrollAndHighlight.SetScrollTarget(findResult.Entry, findResult.Match.Line, entryType);

            // Highlight the matching result
            mScrollAndHighlight.SetHighlightTarget(findResult.Entry,
                findResult.Match.Line, findResult.Match.StartColumn, findResult.Match.EndColumn,
                entryType);

            // Display the entry
            GoToEntry(findResult.Entry);
        }

        /// <summary>
        /// After the viewer saves an edited file, the shared operation updates the tree and viewer
        /// to match the new file content.
        /// </summary>
        void XDiffGui.IAfterSaveChangesListener.AfterSaveChanges(string file)
        {
            DiffWindowOperations.AfterSaveChanges(
                file,
                mDiffTreeViewPanel.DiffViewTree,
                mDiffViewer);
        }

        /// <summary>
        /// Gives the user a chance to deal with unsaved edits in the viewer. It returns true when
        /// they cancel, which tells the caller not to replace the current diffs.
        /// </summary>
        bool IBeforeShowDiffs.IsCanceledByUnsavedChanges()
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer, out bool isTaskCanceled);

            return isTaskCanceled;
        }

        /// <summary>
        /// Shows the localized computing-differences message on the progress controls that
        /// BuildComponents wired to the overlay and the status bar.
        /// </summary>
        void IShowDiffs.ShowWaitingAnimation()
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ComputingDifferencesProgress));
        }

        void IShowDiffs.HideWaitingAnimation()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// Forwards only showDiffsData.Diffs to the logic as the selected changeset's differences.
        /// </summary>
        void IShowDiffs.For(
            ShowDiffsData showDiffsData,
            DiffViewEntryDescriptor selectedItem,
            bool selectItem,
            System.Action afterUpdateDiffs)
        {
            mDifferencesLogic.ShowSelectedChangesetDiffs(showDiffsData.Diffs);
        }

        /// <summary>
        /// Semantic info for multi-file views is held by the logic. This view only relays reads and
        /// updates to it.
        /// </summary>
        SemanticDiffInfo IMultiFileSemanticDiffInfoUpdater.GetSemanticDiffInfo()
        {
            return mDifferencesLogic.GetSemanticDiffInfo();
        }

        void IMultiFileSemanticDiffInfoUpdater.UpdateSemanticDiffInfo(
            SemanticDiffInfo semanticDiffInfo)
        {
            mDifferencesLogic.UpdateSemanticDiffInfo(semanticDiffInfo);
        }

        /// <summary>
        /// Both sides share GoToDeclaration. They differ only in which side of the viewer receives
        /// the scroll target.
        /// </summary>
        void IFileNavigator.GoToDeclarationOnLeft(Codice.Tree.Declaration declaration)
        {
            GoToDeclaration(declaration, ScrollMergeRequestWindowDiffViewer.EntryType.Left);
        }

        void IFileNavigator.GoToDeclarationOnRight(Codice.Tree.Declaration declaration)
        {
            GoToDeclaration(declaration, ScrollMergeRequestWindowDiffViewer.EntryType.Right);
        }

        /// <summary>
        /// Opens a separate diff window for the branch, reusing this view's workspace, repository
        /// and updaters.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);
        }

        /// <summary>
        /// Same as LaunchBranchDiffs, but for a single changeset id.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(
            long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Matches by Path only. If the selection resolves to nothing, no entry is considered
        /// shown; for example, a find result in a file other than the selected one returns false.
        /// </summary>
        bool IsCurrentlyShownEntry(DiffViewEntry diffViewEntry)
        {
            DiffViewEntry currentlyShownEntry = GetSelectedDiffViewEntry();

            if (currentlyShownEntry == null)
                return false;

            return currentlyShownEntry.Path == diffViewEntry.Path;
        }

        /// <summary>
        /// A different entry is selected in the tree and shown. The scroll and highlight targets
        /// stored earlier are then applied by mScrollAndHighlight, which the viewer runs after it
        /// sets the new differences. When the entry is already shown, nothing reloads, so the
        /// targets are applied directly.
        /// </summary>
        void GoToEntry(DiffViewEntry entry)
        {
            if (!IsCurrentlyShownEntry(entry))
            {
                mDiffTreeViewPanel.SelectDiffViewEntryDescriptor(
                    DiffViewEntryUtils.GetItemDescriptorFromEntry(entry),
                    out ClientDiffInfo _);

                mDiffViewer.ShowDiffFromDiffViewEntry(entry);
            }
            else
                mScrollAndHighlight.ApplyScrollAndHighlightTargets();
        }

        /// <summary>
        /// Selects the tree item for the declaration first, because that selection yields the
        /// ClientDiffInfo needed to find the cached entry.
        /// </summary>
        void GoToDeclaration(
            Codice.Tree.Declaration declaration,
            ScrollMergeRequestWindowDiffViewer.EntryType entryType)
        {
            mDiffTreeViewPanel.SelectDiffViewEntryDescriptor(
                DeclarationItemDescriptor.GetEntryDescriptor(declaration),
                out ClientDiffInfo clientDiffInfo);

            // A null info means the tree had no item for this declaration. In that case the method
            // stops without scrolling or showing anything.
            if (clientDiffInfo == null)
                return;

            // Looks the entry up by mount and difference so that the viewer's cached instance is
            // used. That is the instance the scroll target must reference.
            DiffViewEntry entry = mDiffViewer.GetCachedDiffViewEntry(
                clientDiffInfo.DiffWithMount.Mount.Mount, clientDiffInfo.DiffWithMount.Difference);

            // Scrolls to the declaration's first line. The target takes effect once
            // ShowDiffFromDiffViewEntry sets the differences.
            mScrollAndHighlight.SetScrollTarget(entry,
                declaration.LocationSpan.StartLine, entryType);
            mDiffViewer.ShowDiffFromDiffViewEntry(entry);
        }

        /// <summary>
        /// Refreshes the view for new parameters. The comments panel and the tree's selected object
        /// are set before FillData starts computing differences for source against destination.
        /// </summary>
        internal void UpdateData(DiffWindowParameters parameters)
        {
            mCommentsPanel.SetInfo(
                parameters.RepSpec, parameters.Source, parameters.Destination, parameters.Comment);

            mDiffTreeViewPanel.SetSelectedObject(
                parameters.RepSpec, parameters.Source);

            // Each call creates a fresh GetDifferences object for the logic.
            mDifferencesLogic.FillData(
                parameters.RepSpec, parameters.Source, parameters.Destination,
                new GetDifferences());
        }

        /// <summary>
        /// Must be called by the owner; nothing else in this class releases the children. It also
        /// removes the key handler registered in the constructor.
        /// </summary>
        internal void Dispose()
        {
            mCommentsPanel.Dispose();
            mDiffTreeViewPanel.Dispose();
            mDiffViewer.Dispose();
            mNotificationPanel.Dispose();
            mFindInFilesResultsPanel.Dispose();
            mFindInFilesOperation.Dispose();
            mDifferencesLogic.Dispose();
            mDiffToolbarArea.Dispose();

            mEventExceptionsCatcher.UnsetKeyDownEvent(this, DiffView_KeyDown);
        }

        DiffViewEntry ISelectedDiffViewEntryProvider.GetSelectedDiffViewEntry()
        {
            return GetSelectedDiffViewEntry();
        }

        /// <summary>
        /// Reacts only to the find-in-files shortcut and ignores every other key. It marks the
        /// event handled so that no other handler also acts on it, then launches the search just
        /// like the toolbar button does.
        /// </summary>
        void DiffView_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (!GetPlasticShortcut.ForFindInFiles().Matches(keyEvent))
                return;

            keyEvent.Handled = true;

            FindInFilesLogic.LaunchFindInFiles(
                mParent, mFindInFilesOperation,
                this, mDiffViewer.DiffViewManager,
                mWkInfo, mFindInFilesResultsPanel,
                mFindResultsRow, mFindResultsSplitter, mFindResultsSplitterRow,
                mFindInFilesResultsRowHeight);
        }

        /// <summary>
        /// Resolves one selected entry from the tree together with the viewer. Both the selection
        /// provider and IsCurrentlyShownEntry use this lookup.
        /// </summary>
        DiffViewEntry GetSelectedDiffViewEntry()
        {
            return PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.SelectedDiffViewEntry.GetSingle(
                mDiffTreeViewPanel.DiffViewTree, mDiffViewer);
        }

        /// <summary>
        /// Wraps the content grid in an overlay progress control and places that inside an outer
        /// panel set as MainView. The progress controls can then cover the whole content while
        /// differences are being computed.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            NotifyStatusBar notifyStatusBar,
            RepositorySpec repSpec,
            RepObjectInfo repObj,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            ShelvesView.IDiffViewContainer diffViewContainer,
            IUpdateCommentListener updateCommentListener,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            Window parent,
            out IProgressControls progressControls,
            out CommentsPanel commentsPanel,
            out NotificationPanel notificationPanel,
            out DiffToolbarArea diffToolbarArea,
            out DiffTreeViewPanel diffTreeViewPanel,
            out PlasticAvalonia.Diff.DiffViewer diffViewer,
            out GridSplitter findResultsSplitter,
            out FindInFilesResultsPanel findInFilesResultsPanel,
            out RowDefinition findResultsSplitterRow,
            out RowDefinition findResultsRow,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight)
        {
            AppUiFramework.Controls.OverlayProgressControl waitControl =
               new AppUiFramework.Controls.OverlayProgressControl();

            // The progress controls report to the status bar and the overlay; the third argument
            // is null.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar,
                waitControl,
                null);

            // The annotate loader is built from the repository and the source object, so
            // annotations refer to the object being compared.
            Panel contentPanel = CreateContentPanel(
                 wkInfo,
                 notifyStatusBar,
                 repSpec,
                 BuildDiffAnnotateLoader.FromObjectInfo(repSpec, repObj),
                 refreshView,
                 registerDiffWindows,
                 progressControls,
                 diffViewContainer,
                 updateCommentListener,
                 pendingChangesUpdater,
                 incomingChangesUpdater,
                 shelvedChangesUpdater,
                 workspaceWindow,
                 parent,
                 out commentsPanel,
                 out notificationPanel,
                 out diffToolbarArea,
                 out diffTreeViewPanel,
                 out diffViewer,
                 out findResultsSplitter,
                 out findInFilesResultsPanel,
                 out findResultsSplitterRow,
                 out findResultsRow,
                 out scrollAndHighlight);

            // The overlay is told which control it covers while progress is shown.
            waitControl.AddTargetControl(contentPanel);

            Panel mainPanel = new Panel();
            mainPanel.Children.Add(waitControl);

            MainView = mainPanel;
        }

        /// <summary>
        /// Lays out eight grid rows: comments, notifications, toolbar, tree, splitter, viewer,
        /// results splitter and results. Returns each child control through out parameters for the
        /// caller to store.
        /// </summary>
        Panel CreateContentPanel(
            WorkspaceInfo wkInfo,
            NotifyStatusBar notifyStatusBar,
            RepositorySpec repSpec,
            IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IProgressControls progressControls,
            ShelvesView.IDiffViewContainer diffViewContainer,
            IUpdateCommentListener updateCommentListener,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            Window parent,
            out CommentsPanel comments,
            out NotificationPanel notificationPanel,
            out DiffToolbarArea diffToolbarArea,
            out DiffTreeViewPanel diffTreeViewPanel,
            out PlasticAvalonia.Diff.DiffViewer diffViewer,
            out GridSplitter findResultsSplitter,
            out FindInFilesResultsPanel findInFilesResultsPanel,
            out RowDefinition findResultsSplitterRow,
            out RowDefinition findResultsRow,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight)
        {
            // Every RowDefinition is created and sized before the children are placed, so the row
            // indices used below refer to existing rows.
            Grid panel = new Grid();

            RowDefinition commentsRow = new RowDefinition();
            RowDefinition notificationRow = new RowDefinition();
            RowDefinition toolbarRow = new RowDefinition();
            RowDefinition treeViewRow = new RowDefinition();
            RowDefinition splitterRow = new RowDefinition();
            RowDefinition diffViewerRow = new RowDefinition();

            findResultsSplitterRow = new RowDefinition();
            findResultsRow = new RowDefinition();

            // Auto rows take only the height their content needs; the tree and viewer share the
            // rest.
            commentsRow.Height = GridLength.Auto;
            notificationRow.Height = GridLength.Auto;
            toolbarRow.Height = GridLength.Auto;
            // Star sizing splits the remaining height between the tree and the viewer as 0.3 to
            // 0.7. For example, with 1000 pixels left the tree gets 300 and the viewer 700, and
            // neither drops below 100.
            treeViewRow.Height = new GridLength(1 - DIFF_VIEWER_HEIGHT_PERCENT, GridUnitType.Star);
            treeViewRow.MinHeight = DIFF_ROW_MIN_HEIGHT;

            splitterRow.Height = GridLength.Auto;

            diffViewerRow.Height = new GridLength(DIFF_VIEWER_HEIGHT_PERCENT, GridUnitType.Star);
            diffViewerRow.MinHeight = DIFF_ROW_MIN_HEIGHT;

            // Both find-in-files rows start at zero height. FindInFilesLogic opens and closes them
            // using the row references returned to the constructor.
            findResultsSplitterRow.Height = new GridLength(0);
            findResultsRow.MinHeight = 0.0f;
            findResultsRow.Height = new GridLength(0);

            panel.RowDefinitions.Add(commentsRow);
            panel.RowDefinitions.Add(notificationRow);
            panel.RowDefinitions.Add(toolbarRow);
            panel.RowDefinitions.Add(treeViewRow);
            panel.RowDefinitions.Add(splitterRow);
            panel.RowDefinitions.Add(diffViewerRow);
            panel.RowDefinitions.Add(findResultsSplitterRow);
            panel.RowDefinitions.Add(findResultsRow);

            // The comments panel receives this view together with the embedding container and the
            // comment listener, both null for a standalone window.
            comments = new CommentsPanel(repSpec, this, diffViewContainer, updateCommentListener);

            notificationPanel = new NotificationPanel();

            // Create the Diff Viewer first
            diffViewer = new PlasticAvalonia.Diff.DiffViewer(
                wkInfo,
                new BranchResolver(),
                parent,
                this,
                null,
                annotateLoader,
                this,
                this,
                true,
                null);

            // Lets the viewer report saved files back to AfterSaveChanges.
            diffViewer.SetAfterSaveChangesListener(this);

            // Wraps the viewer so that scroll and highlight targets can be stored now and applied
            // later.
            scrollAndHighlight = new ScrollAndHighlightInDiffViewer(diffViewer);
            // The viewer runs the scroll and highlight helper after it sets differences info. This
            // is how targets set before ShowDiffFromDiffViewEntry take effect.
            diffViewer.SetRunAfterSetDifferencesInfo(scrollAndHighlight);

            // Splitter

            GridSplitter splitter = AppUiFramework.ControlBuilder.Splitters
                .CreateHorizontalSplitter();

            // Treeview

            diffTreeViewPanel = new DiffTreeViewPanel(
                wkInfo,
                this,
                notifyStatusBar,
                diffViewer,
                refreshView,
                registerDiffWindows,
                progressControls,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                this,
                this,
                this,
                parent);

            // Toolbar

            diffToolbarArea = DiffToolbarArea.BuildForDiffWindow(
                diffTreeViewPanel.DiffViewTree.DiffTree,
                this,
                this,
                this);

            // Find in files results

            findResultsSplitter = AppUiFramework.ControlBuilder.Splitters
                .CreateHorizontalSplitter();
            // The results splitter and panel stay hidden until find-in-files opens them.
            findResultsSplitter.IsVisible = false;

            findInFilesResultsPanel = new FindInFilesResultsPanel(this);
            findInFilesResultsPanel.IsVisible = false;
            // Clipping keeps the results content inside its row, including while the row is at
            // zero height.
            findInFilesResultsPanel.ClipToBounds = true;

            // Rows & columns

            Grid.SetRow(comments, 0);
            // Row indices 0 through 7 follow the order in which RowDefinitions were added above.
            // Inserting a row means renumbering every later SetRow call.
            Grid.SetRow(notificationPanel, 1);
            Grid.SetRow(diffToolbarArea, 2);
            Grid.SetRow(diffTreeViewPanel, 3);
            Grid.SetRow(splitter, 4);
            Grid.SetRow(diffViewer, 5);

            Grid.SetRow(findResultsSplitter, 6);
            Grid.SetRow(findInFilesResultsPanel, 7);

            // Children are added in row order; their placement comes from Grid.SetRow, not from
            // the order in this list.
            panel.Children.Add(comments);
            panel.Children.Add(notificationPanel);
            panel.Children.Add(diffToolbarArea);
            panel.Children.Add(diffTreeViewPanel);
            panel.Children.Add(splitter);
            panel.Children.Add(diffViewer);

            panel.Children.Add(findResultsSplitter);
            panel.Children.Add(findInFilesResultsPanel);

            return panel;
        }

        /// <summary>
        /// Remembered height of the find-in-files results row. It starts at 200 and is updated each
        /// time the results panel is closed.
        /// </summary>
        double mFindInFilesResultsRowHeight = 200;

        /// <summary>
        /// One operation object is shared by every launch and close of find-in-files and disposed
        /// together with the view.
        /// </summary>
        readonly FindInFilesOperation mFindInFilesOperation = new FindInFilesOperation();
        /// <summary>
        /// Attaches the key handler so that exceptions inside it are caught, and removes the
        /// handler in Dispose.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        /// <summary>
        /// Minimum height for the tree row and the viewer row, so that dragging the splitter cannot
        /// collapse either one.
        /// </summary>
        const double DIFF_ROW_MIN_HEIGHT = 100.0;
        /// <summary>
        /// The viewer's star share; the tree row gets the rest, 1 minus this value.
        /// </summary>
        const double DIFF_VIEWER_HEIGHT_PERCENT = 0.7;

        /// <summary>
        /// Control fields are filled once through the out parameters of BuildComponents and are
        /// disposed in Dispose.
        /// </summary>
        readonly CommentsPanel mCommentsPanel;
        readonly NotificationPanel mNotificationPanel;
        readonly DiffToolbarArea mDiffToolbarArea;
        readonly DiffTreeViewPanel mDiffTreeViewPanel;
        readonly PlasticAvalonia.Diff.DiffViewer mDiffViewer;
        readonly GridSplitter mFindResultsSplitter;
        readonly FindInFilesResultsPanel mFindInFilesResultsPanel;
        readonly RowDefinition mFindResultsSplitterRow;
        readonly RowDefinition mFindResultsRow;
        readonly IProgressControls mProgressControls;
        readonly ScrollAndHighlightInDiffViewer mScrollAndHighlight;
        /// <summary>
        /// Built after the controls and used by the interface callbacks, UpdateData and Dispose.
        /// </summary>
        readonly DifferencesLogic mDifferencesLogic;

        /// <summary>
        /// Owner window for find-in-files and for the diff viewer.
        /// </summary>
        readonly Window mParent;

        /// <summary>
        /// The workspace and repository of this diff, reused by the data load and by the windows
        /// launched from this view.
        /// </summary>
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;

        /// <summary>
        /// Kept only to pass to new diff windows opened from the properties header.
        /// </summary>
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
