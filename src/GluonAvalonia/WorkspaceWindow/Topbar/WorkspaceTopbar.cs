/*
 * A docked bar that shows the workspace switch button, a working-object info button and an
 * incoming-changes panel for the current workspace. SetWorkspace stores the workspace that later
 * callbacks act on, so it has to run before branch switching, branch creation or status updates
 * are used. Switching branches from the branches popup is refused while another operation is
 * running. After a switch it refreshes the info bar, incoming changes, the workspace explorer view
 * and the window title. Creating a branch opens a dialog and, if the user confirmed and asked to
 * switch, reuses that same switch path.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow.Topbar;

using PlasticAvalonia.WorkspaceWindow.BranchesList;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

namespace GluonAvalonia.WorkspaceWindow.Topbar
{
    internal class WorkspaceTopbar :
        DockPanel,
        IWorkspaceInfoBar,
        IWorkingObjectInfoBar,
        BranchesListPopupPanel.IOperations
    {
        internal SwitchWorkspaceButton SwitchWorkspaceButton { get { return mSwitchWorkspaceButton; } }
        internal WorkingObjectInfoButton WorkingObjectInfoButton { get { return mWorkingObjectInfoButton; } }
        internal IncomingChangesNotificationPanel IncomingChangesNotificationPanel
        {
            get { return mIncomingChangesNotificationPanel; }
        }

        internal WorkspaceTopbar(
            IOpenWorkspace openWorkspace,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IProgressOperationHandler progressOperationHandler,
            IGluonViewSwitcher switcher)
        {
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mProgressOperationHandler = progressOperationHandler;

            BuildComponents(openWorkspace, switcher);
        }

        /// <summary>
        /// Puts both buttons in a loading state; the stored workspace and the incoming-changes
        /// panel stay unchanged until SetWorkspace.
        /// </summary>
        internal void SetLoadingForWorkspace(WorkspaceInfo wkInfo)
        {
            mSwitchWorkspaceButton.SetLoadingForWorkspace(wkInfo);
            mWorkingObjectInfoButton.SetLoading();
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            // Stored before the children are updated because the popup callbacks and status
            // updates read this field.
            mWkInfo = wkInfo;

            mSwitchWorkspaceButton.SetWorkspace(wkInfo);
            mWorkingObjectInfoButton.SetWorkspace(wkInfo);
            mIncomingChangesNotificationPanel.SetWorkspace(wkInfo);

            // Starts the incoming-changes check for the new workspace, reporting into the panel
            // that was just given the same workspace.
            CheckIncomingChanges.ForWorkspace(wkInfo, mIncomingChangesNotificationPanel);
        }

        /// <summary>
        /// Disposes the three child controls that BuildComponents created.
        /// </summary>
        internal void Dispose()
        {
            mSwitchWorkspaceButton.Dispose();
            mWorkingObjectInfoButton.Dispose();
            mIncomingChangesNotificationPanel.Dispose();
        }

        void IWorkspaceInfoBar.SetWorkspaceInfo(string workspaceName, string workspacePath)
        {
            mSwitchWorkspaceButton.SetData(workspaceName, workspacePath);
        }

        void IWorkingObjectInfoBar.SetWorkingObjectInfo(
            string objectType, string objectName, string repository, string server)
        {
            mWorkingObjectInfoButton.SetData(objectType, objectName, repository, server);
        }

        void IWorkingObjectInfoBar.SetWorkingObjectComment(string comment, bool bFailed)
        {
            mWorkingObjectInfoButton.SetComment(comment, bFailed);
        }

        /// <summary>
        /// Reloads the workspace data for mWkInfo and passes this topbar in both info-bar roles, so
        /// the results arrive through SetWorkspaceInfo and SetWorkingObjectInfo.
        /// </summary>
        void IWorkspaceStatusChangeListener.OnWorkspaceStatusChanged()
        {
            UpdateWorkspaceInfoBar.UpdateWorkspaceInfo(mWkInfo, this, this);
        }

        void BranchesListPopupPanel.IOperations.SwitchToBranch(BranchInfo branch)
        {
            // Returns without switching while another operation is reported to be in progress.
            if (mProgressOperationHandler.CheckOperationInProgress())
                return;

            // Closes the branches popup before the switch.
            mWorkingObjectInfoButton.HideFlyout();

            // The steps below run after the switch so they read the new branch: info bar, incoming
            // changes, explorer contents, then the window title.
            SwitchToBranch.Run(mWkInfo, branch);

            UpdateWorkspaceInfoBar.UpdateWorkspaceInfo(mWkInfo, this, this);
            CheckIncomingChanges.ForWorkspace(mWkInfo, mIncomingChangesNotificationPanel);

            mRefreshView.RefreshView(ViewType.WorkspaceExplorerView);
            mWorkspaceWindow.UpdateTitle();
        }

        /// <summary>
        /// Async void handler, so callers cannot await it; only the final switch is wrapped, and
        /// its exception goes to ExceptionsHandler.
        /// </summary>
        async void BranchesListPopupPanel.IOperations.CreateBranch(string proposedName)
        {
            mWorkingObjectInfoButton.HideFlyout();

            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);
            // The dialog receives the main branch and the current working branch, and it is
            // parented to the window that holds this topbar.
            BranchCreationData data = await CreateBranchDialog.CreateBranchFromMainOrCurrentBranchAsync(
                GlobalConfig.Instance, repSpec, PlasticGui.Plastic.API.GetMainBranch(repSpec),
                QueryViewsOperations.CalculateWorkingObject(mWkInfo).BranchInfo,
                (Window)TopLevel.GetTopLevel(this), true, proposedName);

            // Stops when the dialog returns nothing, reports no result, or the user did not ask to
            // switch to the new branch.
            if (data == null || !data.Result || !data.SwitchToBranch)
                return;

            // The full name joins the parent branch and the trimmed new name with a slash, so a
            // parent "/main" and a typed " task1 " give "/main/task1".
            try
            {
                ((BranchesListPopupPanel.IOperations)this).SwitchToBranch(
                    new BranchInfo { Name = data.ParentBranch.Name + "/" + data.BranchName.Trim() });
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents(IOpenWorkspace openWorkspace, IGluonViewSwitcher switcher)
        {
            // Clips children that do not fit the bar's bounds.
            ClipToBounds = true;

            mSwitchWorkspaceButton = new SwitchWorkspaceButton(openWorkspace);
            // The info button gets this topbar, which serves it as the
            // BranchesListPopupPanel.IOperations handler.
            mWorkingObjectInfoButton = new WorkingObjectInfoButton(this);

            mIncomingChangesNotificationPanel = new IncomingChangesNotificationPanel(switcher);
            mIncomingChangesNotificationPanel.VerticalAlignment = VerticalAlignment.Center;

            // The children are passed in two groups: the two buttons first, then the
            // incoming-changes panel.
            this.AddChildren(
                new Control[] { mSwitchWorkspaceButton, mWorkingObjectInfoButton },
                new Control[] { mIncomingChangesNotificationPanel });
        }

        /// <summary>
        /// Null until SetWorkspace runs.
        /// </summary>
        WorkspaceInfo mWkInfo;

        SwitchWorkspaceButton mSwitchWorkspaceButton;
        WorkingObjectInfoButton mWorkingObjectInfoButton;
        IncomingChangesNotificationPanel mIncomingChangesNotificationPanel;

        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly IProgressOperationHandler mProgressOperationHandler;
    }
}
