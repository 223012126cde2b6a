/*
 * Shows the revision history of one item as a multi-select list of text rows and serves as the
 * target of the history, open and external-tools menus. SetHistoryDescriptor reads the item's
 * history and its loaded revision through a thread waiter, then stores the descriptor and shows
 * the revisions newest first; a failure is reported and the list is cleared. mRevisions always
 * holds the entries in the same order as the list rows, so every menu operation turns the list's
 * selected indexes into revisions by plain indexing. A changeset to focus may be set before or
 * after a load, because it is applied again each time revisions are shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ListBox;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Open;

using ImagesAvalonia.ImageDiff;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.Details.History;

namespace GluonAvalonia.WorkspaceWindow.Views.Details.History
{
    /// <summary>
    /// Passes itself to HistoryPanelMenu once for each of the three menu interfaces it implements,
    /// so every menu action comes back to a method below.
    /// </summary>
    internal class HistoryPanel : DockPanel,
        IHistoryViewMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        IDisposable
    {
        internal ListBox List { get { return mListBox; } }
        internal ContextMenu Menu { get { return mMenu.Menu; } }

        /// <summary>
        /// Only the workspace, window, view host, updaters and comments panel are kept; the list
        /// stays empty until SetHistoryDescriptor is called.
        /// </summary>
        internal HistoryPanel(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            ViewHost viewHost,
            IUpdateProgress updateProgressPanel,
            NotifyStatusBar notifyStatusBar,
            CommentsPanel commentsPanel,
            PreviewPanel previewPanel,
            GuiHelpEvents guiHelpEvents,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mViewHost = viewHost;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mCommentsPanel = commentsPanel;
            // The status bar is needed here because the progress controls built in BuildComponents
            // report through it.
            BuildComponents(notifyStatusBar);
        }

        /// <summary>
        /// Swaps the shown history for the item the descriptor names; the store reads run through
        /// the waiter, and the panel state changes only in the completion delegate.
        /// </summary>
        internal void SetHistoryDescriptor(HistoryDescriptor historyDescriptor)
        {
            // A null descriptor just empties the list and the comment; mHistoryDescriptor and
            // mLoadedRevision keep their previous values.
            if (historyDescriptor == null)
            {
                CleanHistoryDescriptor();
                return;
            }

            List<RepObjectInfo> revisions = null;
            RevisionInfo loadedRevision = null;
            // The locals carry the results from the first delegate, which does the reads, to the
            // second, which applies them.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    revisions = Store.Open().GetItemHistory(
                        historyDescriptor.RepSpec, historyDescriptor.ItemId);
                    loadedRevision = LoadedRevision.ForPath(historyDescriptor.Path);
                },
                delegate
                {
                    // On failure the previous descriptor is kept, but the rows are cleared, so the
                    // list and the descriptor no longer describe the same load.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        CleanHistoryDescriptor();
                        return;
                    }

                    // The descriptor and the loaded revision are replaced only after a successful
                    // read, so the menu operations that use them see a matching pair.
                    mHistoryDescriptor = historyDescriptor;
                    mLoadedRevision = loadedRevision;
                    ShowRevisions(revisions);
                });
        }

        /// <summary>
        /// mRevisions is reset before the items are dropped. If clearing ItemsSource raises
        /// SelectionChanged, the handler's range check then sees Count 0 and shows no comment,
        /// instead of reading a stale entry.
        /// </summary>
        internal void CleanHistoryDescriptor()
        {
            mRevisions = new List<RepObjectInfo>();
            mListBox.ItemsSource = null;
            mCommentsPanel.SetComment(null);
        }

        /// <summary>
        /// The value is kept so that each later ShowRevisions also applies it, and it is tried at
        /// once against the rows already shown.
        /// </summary>
        internal void SetChangesetToFocus(string changeset)
        {
            mChangesetToFocus = changeset;
            SelectChangesetToFocus();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Unhooks the three list handlers added in BuildComponents and disposes the menu; the list
        /// itself is not cleared.
        /// </summary>
        internal void Dispose()
        {
            mListBox.SelectionChanged -= ListBox_SelectionChanged;
            mListBox.ContextRequested -= ListBox_ContextRequested;
            mListBox.KeyDown -= ListBox_KeyDown;
            mMenu.Dispose();
        }

        /// <summary>
        /// Passes the menu both views of the selection: every selected entry, including move and
        /// remove entries, and only the HistoryRevision ones. With no loaded revision the id is -1
        /// and the text-file flag is false.
        /// </summary>
        SelectedHistoryGroupInfo IHistoryViewMenuOperations.GetSelectedHistoryGroupInfo()
        {
            return SelectedHistoryGroupInfo.BuildFromSelection(
                GetSelectedRevisions(),
                GetSelectedHistoryRevisions(),
                mLoadedRevision == null ? -1 : mLoadedRevision.Id,
                mLoadedRevision != null && mLoadedRevision.Type == EnumRevisionType.enTextFile);
        }

        /// <summary>
        /// async void, so any exception, including one from the awaited path picker, must be caught
        /// here or it would escape the panel.
        /// </summary>
        async void IHistoryViewMenuOperations.SaveRevisionAs()
        {
            try
            {
                // Only the first selected HistoryRevision is saved; with none selected the
                // indexing throws and the catch reports it.
                HistoryRevision revision = GetSelectedHistoryRevisions()[0];

                SaveRevisionOperation.SaveRevision(
                    mHistoryDescriptor.RepSpec,
                    await FileSystemOperation.GetSaveDestinationPath(
                        mWindow,
                        PlasticLocalization.GetString(PlasticLocalization.Name.SaveItemCaption),
                        DefaultRevisionName.Get(GetName(), revision.ChangeSet)),
                    revision,
                    mProgressControls);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IHistoryViewMenuOperations.DiffWithPrevious()
        {
            HistoryRevision revision = GetSelectedHistoryRevisions()[0];

            DiffOperation.DiffWithPrevious(
                mWkInfo,
                mHistoryDescriptor.RepSpec,
                GetName(),
                string.Empty,
                revision.Id,
                mHistoryDescriptor.ItemId,
                revision.ChangeSet,
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Sorting by Id puts the lower id first, so the older revision is always the first
        /// argument whatever the click order: selected ids 9 and 4 diff 4 against 9. At least two
        /// HistoryRevisions must be selected.
        /// </summary>
        void IHistoryViewMenuOperations.DiffSelectedRevisions()
        {
            List<HistoryRevision> revisions = GetSelectedHistoryRevisions()
                .OrderBy(revision => revision.Id).ToList();

            DiffOperation.DiffRevisions(
                mWkInfo,
                mHistoryDescriptor.RepSpec,
                GetName(),
                string.Empty,
                mHistoryDescriptor.ItemId,
                revisions[0],
                revisions[1],
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Uses the first selected entry of any kind; GetChangeset picks the changeset field that
        /// matches that kind.
        /// </summary>
        void IHistoryViewMenuOperations.DiffChangeset()
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mHistoryDescriptor.RepSpec,
                mWindow,
                mViewHost,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mWindow.WorkspacePanel.ShelvedChangesUpdater,
                mWindow,
                GetChangeset(GetSelectedRevisions()[0]));
        }

        /// <summary>
        /// The callback refreshes the workspace explorer after the revert, because reverting
        /// changes the workspace files that view lists.
        /// </summary>
        void IHistoryViewMenuOperations.RevertToThisRevision()
        {
            RevertOperation.RevertToThisRevision(
                mWkInfo,
                mProgressControls,
                mWindow,
                mHistoryDescriptor.RepSpec,
                GetSelectedHistoryRevisions()[0],
                mHistoryDescriptor.Path,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mWindow.WorkspacePanel.ShelvedChangesUpdater,
                () => ((IRefreshView)mViewHost).RefreshView(ViewType.WorkspaceExplorerView));
        }

        /// <summary>
        /// Opens every selected HistoryRevision, not just the first; move and remove entries are
        /// skipped by the filter.
        /// </summary>
        void IOpenMenuOperations.Open()
        {
            OpenRevisionOperation.Open(
                mHistoryDescriptor.RepSpec, GetName(), GetSelectedHistoryRevisions());
        }

        /// <summary>
        /// A null path from the picker ends the operation without opening anything; exceptions are
        /// caught because this is async void.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                string exePath = await FileSystemOperation.GetExePath(
                    mWindow, null, string.Empty, false);

                if (exePath == null)
                    return;

                OpenRevisionOperation.OpenWith(
                    mHistoryDescriptor.RepSpec, exePath, GetName(), GetSelectedHistoryRevisions());
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenWithCustom(string exePath, string args)
        {
            OpenRevisionOperation.OpenWith(
                mHistoryDescriptor.RepSpec, exePath, GetName(), GetSelectedHistoryRevisions(), args);
        }

        void IOpenMenuOperations.OpenInExplorer()
        {
        }

        /// <summary>
        /// Runs the tool for each selected HistoryRevision, with the workspace root as the tool's
        /// working path.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            OpenRevisionOperation.LaunchExternalToolOnRevisions(
                mHistoryDescriptor.RepSpec,
                mWkInfo.ClientPath,
                GetName(),
                GetSelectedHistoryRevisions(),
                tool);
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.RepositoryFile;
        }

        /// <summary>
        /// The revisions are named after the item's file name only: a descriptor path of
        /// "/art/b.png" gives "b.png".
        /// </summary>
        string GetName()
        {
            return Path.GetFileName(mHistoryDescriptor.Path);
        }

        /// <summary>
        /// Works only because ShowRevisions builds the rows from mRevisions in the same order, so
        /// row index i is mRevisions[i].
        /// </summary>
        List<RepObjectInfo> GetSelectedRevisions()
        {
            return mListBox.Selection.SelectedIndexes.Select(index => mRevisions[index]).ToList();
        }

        /// <summary>
        /// Drops move and remove entries, which are not HistoryRevision objects.
        /// </summary>
        List<HistoryRevision> GetSelectedHistoryRevisions()
        {
            return GetSelectedRevisions().OfType<HistoryRevision>().ToList();
        }

        /// <summary>
        /// A move entry reports the changeset of its source directory revision and a remove entry
        /// that of its directory revision. Any other entry is cast to HistoryRevision, so an entry
        /// of a further type throws InvalidCastException.
        /// </summary>
        static long GetChangeset(RepObjectInfo revision)
        {
            if (revision is MoveRealizationInfo)
                return ((MoveRealizationInfo)revision).SrcDirRev.Changeset;

            if (revision is RemovedRealizationInfo)
                return ((RemovedRealizationInfo)revision).DirRev.Changeset;

            return ((HistoryRevision)revision).ChangeSet;
        }

        /// <summary>
        /// Sorted newest first by UTC time; OrderByDescending is stable, so entries with equal
        /// timestamps keep the store's order. The rows are plain strings, which is why selection
        /// must be mapped back through mRevisions.
        /// </summary>
        void ShowRevisions(List<RepObjectInfo> revisions)
        {
            mRevisions = revisions.OrderByDescending(rev => rev.UtcTimeStamp).ToList();
            mListBox.ItemsSource = mRevisions.Select(GetRevisionText).ToList();
            SelectChangesetToFocus();
        }

        /// <summary>
        /// Does nothing while no changeset is set. Only HistoryRevision entries can match, compared
        /// as text: "42" matches ChangeSet 42. The first match, the newest, is selected; with no
        /// match the selection is left as it is.
        /// </summary>
        void SelectChangesetToFocus()
        {
            if (string.IsNullOrEmpty(mChangesetToFocus))
                return;

            int index = mRevisions.FindIndex(rev =>
                rev is HistoryRevision && ((HistoryRevision)rev).ChangeSet.ToString() == mChangesetToFocus);

            if (index >= 0)
                mListBox.SelectedIndex = index;
        }

        /// <summary>
        /// Shows the comment of the list's SelectedIndex entry; -1 or an index past the end of
        /// mRevisions clears the comment panel.
        /// </summary>
        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = mListBox.SelectedIndex;
            mCommentsPanel.SetComment(
                index < 0 || index >= mRevisions.Count ? null : mRevisions[index].Comment);
        }

        void ListBox_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessListBoxEvent.ContextRequested(mMenu, mListBox, e);
        }

        /// <summary>
        /// Handled follows the menu's answer, so keys the menu does not process keep routing to
        /// other handlers.
        /// </summary>
        void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = mMenu.ProcessKeyEvent(e);
        }

        /// <summary>
        /// A history revision gives "cs:42  owner  local time", with two spaces between fields; any
        /// other entry shows "-" in place of the changeset.
        /// </summary>
        static string GetRevisionText(RepObjectInfo revision)
        {
            HistoryRevision historyRevision = revision as HistoryRevision;
            string changeset = historyRevision == null ? "-" : "cs:" + historyRevision.ChangeSet;

            return string.Format("{0}  {1}  {2}", changeset, revision.Owner, revision.LocalTimeStamp);
        }

        /// <summary>
        /// The title is docked at the top. The overlay progress control wraps the list and is added
        /// last, so under DockPanel's default last-child fill it takes the rest of the panel.
        /// </summary>
        void BuildComponents(NotifyStatusBar notifyStatusBar)
        {
            TextBlock title = new TextBlock();
            title.Text = PlasticLocalization.GetString(PlasticLocalization.Name.History);
            title.FontWeight = FontWeight.Bold;
            title.Margin = new Avalonia.Thickness(5);
            DockPanel.SetDock(title, Dock.Top);

            mListBox = new ListBox();
            // Multiple selection is what lets DiffSelectedRevisions get its two revisions.
            mListBox.SelectionMode = SelectionMode.Multiple;
            mListBox.SelectionChanged += ListBox_SelectionChanged;
            mListBox.ContextRequested += ListBox_ContextRequested;
            mListBox.KeyDown += ListBox_KeyDown;

            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(mListBox);
            // The overlay and the status bar are handed to every store operation started from the
            // menu, so progress shows over the list.
            mProgressControls = new ProgressControlsForViews(notifyStatusBar, overlayProgressControl);
            mMenu = new HistoryPanelMenu(this, this, this);

            Children.Add(title);
            Children.Add(overlayProgressControl);
        }

        ListBox mListBox;
        HistoryPanelMenu mMenu;
        IProgressControls mProgressControls;
        /// <summary>
        /// Kept across loads, so a focus request set once is applied to every later history.
        /// </summary>
        string mChangesetToFocus;
        HistoryDescriptor mHistoryDescriptor;
        RevisionInfo mLoadedRevision;
        /// <summary>
        /// Starts empty rather than null so that the selection handler and the lookups work before
        /// the first load.
        /// </summary>
        List<RepObjectInfo> mRevisions = new List<RepObjectInfo>();

        readonly WorkspaceInfo mWkInfo;
        readonly GluonWindow mWindow;
        readonly ViewHost mViewHost;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly CommentsPanel mCommentsPanel;
    }
}
