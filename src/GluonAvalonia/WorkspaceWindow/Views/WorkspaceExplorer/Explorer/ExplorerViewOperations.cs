/*
 * Handles the workspace explorer's context-menu commands. Most handlers read the current selection
 * from the explorer tree through ExplorerTreeSelection, which turns it into full paths under the
 * workspace client path. They then pass those paths to a shared operation (add, checkout, update,
 * delete, rename, move, open, diff, filter patterns) together with the injected view host,
 * progress controls and the pending/incoming changes updaters. Collaborators arrive through the
 * constructor and stay in readonly fields, while ProgressControls and Model are set afterwards and
 * must be assigned before the handlers that use them run. Handlers that await a dialog are async
 * void and catch every exception into ExceptionsHandler, because no caller could observe it
 * otherwise.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Open;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using ImagesAvalonia.ImageDiff;
using PlasticAvalonia.WorkspaceWindow.Views;
using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs;
using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;
using PlasticGui.WorkspaceWindow;
using AppUiFramework;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    /// <summary>
    /// Implements four menu interfaces so that one instance can serve the explorer's item menu,
    /// filter-pattern menu, external-tools menu and open menu, all against the same tree selection.
    /// </summary>
    internal class ExplorerViewOperations :
        IExplorerViewMenuOperations,
        IFilesFilterPatternsMenuOperations,
        PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations,
        PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations
    {
        /// <summary>
        /// Write-only and set by the owner after construction; it stays null until then and is
        /// forwarded unchanged to add, checkout, undo, update, delete, move and rename operations.
        /// </summary>
        internal IProgressControls ProgressControls { private get; set; }
        /// <summary>
        /// Write-only tree model; GetSelectedPathsGroupInfo reads its StatusLoader and the
        /// private-item and size handlers call into it, so it must be assigned before those menu
        /// entries are used.
        /// </summary>
        internal ExplorerTreeModel Model { private get; set; }

        /// <summary>
        /// Only stores the references; nothing is validated or started here.
        /// </summary>
        internal ExplorerViewOperations(
            WorkspaceInfo wkInfo,
            Avalonia.Controls.Window window,
            ViewHost viewHost,
            IWorkspaceExplorerView workspaceExplorerView,
            ICheckinViewSwitcher checkinViewSwitcher,
            IUpdateProgress updateProgress,
            PlasticGui.Gluon.IUpdateReport updateReport,
            IToolLauncher xMergeLauncher,
            ExplorerViewTree explorerTree,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            Action checkoutOperationEndDelegate)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mViewHost = viewHost;
            mWorkspaceExplorerView = workspaceExplorerView;
            mCheckinViewSwitcher = checkinViewSwitcher;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
            mXMergeLauncher = xMergeLauncher;
            mExplorerTree = explorerTree;
            mGuiHelpEvents = guiHelpEvents;
            mGuiHelp = guiHelp;
            mHelpPanel = helpPanel;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mCheckoutOperationEndDelegate = checkoutOperationEndDelegate;
        }

        /// <summary>
        /// Launches the tool once per selected node, in selection order, and stops at the first
        /// launch that reports failure; with three nodes where the second fails, the third is never
        /// launched.
        /// </summary>
        void PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.LaunchExternalTool(
            ExternalTool tool)
        {
            List<ExplorerTreeViewNode> nodes = ExplorerTreeSelection.GetSelectedNodes(
                mExplorerTree);

            foreach (ExplorerTreeViewNode node in nodes)
            {
                // Nodes without a repository spec get an empty spec string instead of null.
                string revisionSpec = node.Node.RepSpec != null
                    ? node.Node.RepSpec.ToString() : string.Empty;

                // The item path passed to the tool is the client path joined with the node's
                // relative path, and the client path is also passed separately as the workspace
                // root.
                if (!LaunchExternalToolOperation.Run(
                        tool, FullPath.Get(
                            mWkInfo.ClientPath,
                            node.RelativePath),
                        revisionSpec,
                        mWkInfo.ClientPath))
                {
                    break;
                }
            }
        }

        WorkspaceInfo PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.
            GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// Reports the workspace explorer as the target kind for external tools launched from this
        /// menu.
        /// </summary>
        ExternalTool.ExternalToolTarget
            PlasticGui.WorkspaceWindow.ExternalTools.IExternalToolsMenuOperations.
            GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.WorkspaceExplorer;
        }

        /// <summary>
        /// Combines the selected nodes, with their full paths, and the model's status loader into
        /// one summary of the selection that the menu uses; Model must already be set.
        /// </summary>
        SelectedPathsGroupInfo IExplorerViewMenuOperations.GetSelectedPathsGroupInfo()
        {
            return ExplorerTreeSelectedPathsGroupInfo.Get(
                mWkInfo,
                ExplorerTreeSelection.GetSelectedTreeNodesWithFullPaths(
                    mWkInfo.ClientPath,
                    mExplorerTree),
                    Model.StatusLoader);
        }

        void PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations.Open()
        {
            OpenOperation.Open(
                ExplorerTreeSelection.GetSelectedPaths(mWkInfo.ClientPath, mExplorerTree));
        }

        /// <summary>
        /// Shows an executable picker on the window and opens every selected path with the chosen
        /// program.
        /// </summary>
        async void PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations.OpenWith()
        {
            try
            {
                string result = await AppUiFramework.FileSystemOperation.GetExePath(
                    mWindow,
                    null, "", false);
                // A null result means the picker was dismissed, so nothing is opened.
                if (result == null)
                    return;

                OpenOperation.OpenWith(
                    result,
                    ExplorerTreeSelection.GetSelectedPaths(mWkInfo.ClientPath, mExplorerTree));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The caller-supplied executable and argument string are passed through unchanged,
        /// together with the current selection.
        /// </summary>
        void PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations.OpenWithCustom(
            string exePath,
            string args)
        {
            OpenOperation.OpenWith(
                exePath,
                ExplorerTreeSelection.GetSelectedPaths(mWkInfo.ClientPath, mExplorerTree),
                args);
        }

        /// <summary>
        /// Calls OpenInExplorer once per selected path, so selecting several items opens several
        /// file-manager windows.
        /// </summary>
        void PlasticGui.WorkspaceWindow.Open.IOpenMenuOperations.OpenInExplorer()
        {
            List<string> paths = ExplorerTreeSelection.GetSelectedPaths(
                mWkInfo.ClientPath, mExplorerTree);

            foreach (string path in paths)
                FileSystemOperation.OpenInExplorer(path);
        }

        /// <summary>
        /// Works on the first selected node only; the menu must invoke it with at least one node
        /// selected, because indexing an empty list throws.
        /// </summary>
        void IExplorerViewMenuOperations.DiffWithPrevious()
        {
            ExplorerTreeViewNode node = ExplorerTreeSelection.GetSelectedNodes(
                mExplorerTree)[0];

            DiffOperation.DiffWithPrevious(
                DiffInfoBuilder.GetSelectedDiffInfoForDiffWithPrevious(
                    mWkInfo,
                    node.Node,
                    FullPath.Get(mWkInfo.ClientPath, node.RelativePath)),
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Differs from AddRecursive only in the boolean passed after the paths: false here, true
        /// there.
        /// </summary>
        void IExplorerViewMenuOperations.Add()
        {
            AddOperation.Add(
                mWkInfo, mViewHost, ProgressControls,
                new PlasticGuiMessage(mWindow),
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree).ToArray(),
                false, mPendingChangesUpdater, mIncomingChangesUpdater, null);
        }

        void IExplorerViewMenuOperations.AddRecursive()
        {
            AddOperation.Add(
                mWkInfo, mViewHost, ProgressControls,
                new PlasticGuiMessage(mWindow),
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree).ToArray(),
                true, mPendingChangesUpdater, mIncomingChangesUpdater, null);
        }

        /// <summary>
        /// Passes the end delegate so the owner is called back when the checkout finishes.
        /// </summary>
        void IExplorerViewMenuOperations.Checkout()
        {
            CheckoutOperation.Checkout(
                mViewHost, ProgressControls,
                new PlasticGuiMessage(mWindow),
                ExplorerTreeSelection.GetSelectedPaths(mWkInfo.ClientPath, mExplorerTree).ToArray(),
                false, mPendingChangesUpdater, mIncomingChangesUpdater,
                mCheckoutOperationEndDelegate, mWkInfo);
        }

        /// <summary>
        /// Lock-and-checkout accepts exactly one selected path; with zero or several it returns
        /// without doing anything.
        /// </summary>
        void IExplorerViewMenuOperations.LockAndCheckout()
        {
            List<string> paths = ExplorerTreeSelection.GetSelectedPaths(
                mWkInfo.ClientPath, mExplorerTree);

            if (paths.Count != 1)
                return;

            // The lock-rule dialog collects the rule data before the checkout of that single path.
            CheckoutOperation.AddLockRuleAndCheckout(
                mWkInfo, mViewHost, ProgressControls,
                new GetLockRuleDataDialog(mWindow),
                new PlasticGuiMessage(mWindow),
                paths[0],
                false, mPendingChangesUpdater, mIncomingChangesUpdater,
                mCheckoutOperationEndDelegate);
        }

        /// <summary>
        /// Recursive checkout receives the workspace info first and gets null as its last argument
        /// rather than the checkout end delegate.
        /// </summary>
        void IExplorerViewMenuOperations.CheckoutRecursive()
        {
            CheckoutOperation.CheckoutRecursive(
                mWkInfo, mViewHost, ProgressControls,
                new PlasticGuiMessage(mWindow),
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree).ToArray(),
                mPendingChangesUpdater, mIncomingChangesUpdater, null);
        }

        /// <summary>
        /// Builds a new operation on each call and passes it tree nodes with full paths rather than
        /// plain path strings, so it can use node data as well as locations.
        /// </summary>
        void IExplorerViewMenuOperations.UndoChanges()
        {
            UndoChangesOperation operation = new UndoChangesOperation(
                mWkInfo, mViewHost, ProgressControls,
                mUpdateProgress, mPendingChangesUpdater,
                mIncomingChangesUpdater);

            operation.UndoChanges(
                ExplorerTreeSelection.GetSelectedTreeNodesWithFullPaths(
                    mWkInfo.ClientPath, mExplorerTree), false);
        }

        void IExplorerViewMenuOperations.UndoCheckout()
        {
            UndoCheckoutOperation.UndoCheckout(
                mWkInfo, mViewHost, ProgressControls,
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree).ToArray(),
                false, mPendingChangesUpdater, mIncomingChangesUpdater, null);
        }

        /// <summary>
        /// A fresh UpdateOperation per call receives the update progress, update report and merge
        /// launcher, then updates only the selected paths.
        /// </summary>
        void IExplorerViewMenuOperations.Update()
        {
            UpdateOperation operation = new UpdateOperation(
                mWkInfo, mViewHost, ProgressControls,
                new PlasticGuiMessage(mWindow),
                mUpdateProgress, mUpdateReport, mXMergeLauncher,
                mIncomingChangesUpdater);

            operation.Update(
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree), false);
        }

        void IExplorerViewMenuOperations.Delete()
        {
            // Sorts the selection into three lists (paths, meta and alt) and returns false to
            // abort, in which case nothing is deleted.
            if (!ExplorerTreeSelection.GetSelectedPathsToDelete(
                    mWkInfo.ClientPath, mExplorerTree,
                    out List<string> paths, out List<string> meta, out List<string> alt))
            {
                return;
            }

            DeleteOperation.Delete(
                mWkInfo, mViewHost, ProgressControls, paths, meta, alt,
                mPendingChangesUpdater, mIncomingChangesUpdater);
        }

        /// <summary>
        /// Does not check in directly; it switches to the checkin view preloaded with the selected
        /// paths.
        /// </summary>
        void IExplorerViewMenuOperations.Checkin()
        {
            mCheckinViewSwitcher.ShowCheckinView(ExplorerTreeSelection.GetSelectedPaths(
                mWkInfo.ClientPath, mExplorerTree));
        }

        void IExplorerViewMenuOperations.HidePrivateItems()
        {
            Model.HidePrivateItems(
                mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        void IExplorerViewMenuOperations.ShowPrivateItems()
        {
            Model.ShowPrivateItems(
                mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        /// <summary>
        /// RecalculateSizes takes an exclude flag: false here includes private items in sizes, and
        /// ExcludePrivateItemsSize passes true.
        /// </summary>
        void IExplorerViewMenuOperations.IncludePrivateItemsSize()
        {
            Model.RecalculateSizes(
                false, mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        void IExplorerViewMenuOperations.ExcludePrivateItemsSize()
        {
            Model.RecalculateSizes(
                true, mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        /// <summary>
        /// Proposes an unused default file name in the selected directory, lets the user edit it in
        /// the name dialog, then creates the file at the returned path.
        /// </summary>
        async void IExplorerViewMenuOperations.NewFile()
        {
            try
            {
                string parentDirectory = ExplorerTreeSelection.GetSelectedPath(
                    mWkInfo.ClientPath, mExplorerTree);
                // The final false marks the name as a file name; NewDirectory passes true for a
                // folder.
                string availableName = NewOperation.GetAvailableName(
                    parentDirectory, PlasticLocalization.GetString(
                        PlasticLocalization.Name.ExplorerNewFile),
                    false);
                // The two flags after the default name are true, false here, while Rename passes
                // false, isDirectory and NewDirectory passes true, true.
                string newPath = await NewNameDialog.NewNameAsync(
                    mWindow, parentDirectory,
                    availableName,
                    true, false);
                NewOperation.NewFile(
                    mViewHost, mExplorerTree, newPath,
                    mGuiHelpEvents, mGuiHelp, mHelpPanel,
                    mPendingChangesUpdater);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Same flow as NewFile, but the default name comes from the new-folder string and a
        /// directory is created.
        /// </summary>
        async void IExplorerViewMenuOperations.NewDirectory()
        {
            try
            {
                string parentDirectory = ExplorerTreeSelection.GetSelectedPath(
                    mWkInfo.ClientPath, mExplorerTree);
                string availableName = NewOperation.GetAvailableName(
                    parentDirectory, PlasticLocalization.GetString(
                        PlasticLocalization.Name.ExplorerNewFolder),
                    true);
                string newPath = await NewNameDialog.NewNameAsync(
                    mWindow, parentDirectory,
                    availableName,
                    true, true);
                NewOperation.NewDirectory(
                    mViewHost, mExplorerTree, newPath,
                    mGuiHelpEvents, mGuiHelp, mHelpPanel,
                    mPendingChangesUpdater);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Formats the selected paths as one text, relative to the client path when relativePath is
        /// true; with no clipboard available nothing is copied, and the returned task is not
        /// awaited.
        /// </summary>
        void IExplorerViewMenuOperations.CopyFilePath(bool relativePath)
        {
            mWindow.Clipboard?.SetTextAsync(PlasticGui.WorkspaceWindow.GetFilePathList.FromSelectedPaths(
                ExplorerTreeSelection.GetSelectedPaths(
                    mWkInfo.ClientPath, mExplorerTree),
                relativePath,
                mWkInfo.ClientPath));
        }

        /// <summary>
        /// Records the selection as cut, then redraws the item-icon column of the rows currently
        /// realized so that cut items show their changed icon.
        /// </summary>
        void IExplorerViewMenuOperations.Cut()
        {
            MoveOperation.Cut(ExplorerTreeSelection.GetSelectedPaths(
                mWkInfo.ClientPath, mExplorerTree));

            RedrawColumnInRealizedRows.ForItemIcon(
                mExplorerTree.ExplorerTree, mWkInfo, mExplorerTree.WkExplorerCalculatedFields);
        }

        /// <summary>
        /// Called from outside this class to drop the cut state; the same icon redraw restores the
        /// normal icons.
        /// </summary>
        internal void ClearCut()
        {
            MoveOperation.ClearCut();
            RedrawColumnInRealizedRows.ForItemIcon(
                mExplorerTree.ExplorerTree, mWkInfo, mExplorerTree.WkExplorerCalculatedFields);
        }

        void IExplorerViewMenuOperations.Paste()
        {
            // A null or empty destination means the selection gives no usable paste target, so the
            // paste is skipped.
            string destinationPath = ExplorerTreeSelection.GetSelectedDestinationPath(
                mWkInfo.ClientPath, mExplorerTree);

            if (string.IsNullOrEmpty(destinationPath))
                return;

            MoveOperation.Paste(
                mWkInfo, mViewHost, mExplorerTree, ProgressControls,
                destinationPath, mGuiHelpEvents, mGuiHelp, mHelpPanel,
                mPendingChangesUpdater, mIncomingChangesUpdater);
        }

        async void IExplorerViewMenuOperations.Rename()
        {
            try
            {
                // Returns the single path to rename plus whether it is a directory and whether it
                // is private; an empty result means nothing renameable is selected.
                string selectedPath = ExplorerTreeSelection.GetSelectedPathToRename(
                    mWkInfo.ClientPath, mExplorerTree,
                    out bool isDirectory, out bool isPrivated);

                if (string.IsNullOrEmpty(selectedPath))
                    return;

                string oldName = null;
                // Splits the selected path into its parent folder, which is returned, and its
                // current name, which goes into oldName through the ref parameter; the dialog then
                // opens with that name prefilled.
                string srcFolder = Codice.Client.Common.WorkspacePath
                    .GetWorkspaceItemDirectory(
                        selectedPath, null,
                        ref oldName);

                string newName = await NewNameDialog.NewNameAsync(
                    mWindow, srcFolder, oldName,
                    false, isDirectory);

                // Read from the GUI configuration on every rename, so a settings change takes
                // effect on the next rename.
                bool handleMetaFiles = PlasticGuiConfig.Get().Configuration.HandleMetaFiles;

                RenameOperation.Rename(
                    mWkInfo, mViewHost, mExplorerTree, ProgressControls,
                    isPrivated, isDirectory, selectedPath, newName,
                    handleMetaFiles,
                    mGuiHelpEvents, mGuiHelp, mHelpPanel,
                    mPendingChangesUpdater, mIncomingChangesUpdater);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Delegates to the explorer view, which owns the display mode.
        /// </summary>
        void IExplorerViewMenuOperations.SwitchViewMode()
        {
            mWorkspaceExplorerView.SwitchViewMode();
        }

        /// <summary>
        /// Adds filter patterns of the requested type, action and operation for the selected paths,
        /// with a dialog launcher the operation can use to confirm ignored rules.
        /// </summary>
        void IFilesFilterPatternsMenuOperations.AddFilesFilterPatterns(
            FilterTypes type, FilterActions action, FilterOperationType operation)
        {
            List<string> paths = ExplorerTreeSelection.GetSelectedPaths(
                mWkInfo.ClientPath, mExplorerTree);

            AddFilesFilterPatternsOperation.Run(
                mViewHost, paths, type, action, operation, mWkInfo,
                new LaunchConfirmIgnoredRulesDialog(mWindow),
                mPendingChangesUpdater);
        }

        /// <summary>
        /// Set once in the constructor and shared by all handlers; each operation receives these
        /// same references.
        /// </summary>
        readonly WorkspaceInfo mWkInfo;
        readonly Window mWindow;
        readonly ViewHost mViewHost;
        readonly IWorkspaceExplorerView mWorkspaceExplorerView;
        readonly ICheckinViewSwitcher mCheckinViewSwitcher;
        readonly IUpdateProgress mUpdateProgress;
        readonly PlasticGui.Gluon.IUpdateReport mUpdateReport;
        readonly IToolLauncher mXMergeLauncher;
        readonly ExplorerViewTree mExplorerTree;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly GuiHelp mGuiHelp;
        readonly IHelpPanel mHelpPanel;
        readonly PlasticGui.WorkspaceWindow.IPendingChangesUpdater mPendingChangesUpdater;
        readonly PlasticGui.WorkspaceWindow.IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly Action mCheckoutOperationEndDelegate;
    }
}
