// Stand-in for PlasticGui's top bar update: the bars told a workspace's name and folder, and its branch, repository, server and the branch's comment from the local store.
using System;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public interface IWorkspaceInfoBar
    {
        void SetWorkspaceInfo(string workspaceName, string workspacePath);
    }

    public interface IWorkingObjectInfoBar : PlasticGui.WorkspaceWindow.IWorkspaceStatusChangeListener
    {
        void SetWorkingObjectInfo(string objectType, string objectName, string repository, string server);
        void SetWorkingObjectComment(string comment, bool bFailed);
    }

    public static class UpdateWorkspaceInfoBar
    {
        public static void UpdateWorkspaceInfo(
            WorkspaceInfo wkInfo,
            IWorkspaceInfoBar workspaceInfoBar,
            IWorkingObjectInfoBar workingObjectInfoBar)
        {
            workspaceInfoBar.SetWorkspaceInfo(wkInfo.Name, wkInfo.ClientPath);

            try
            {
                Store store = Store.Open();
                RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
                BranchInfo branch = store.GetWorkingBranch(wkInfo);

                workingObjectInfoBar.SetWorkingObjectInfo(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchObjectName),
                    branch.Name, repSpec.Name, repSpec.Server);
                workingObjectInfoBar.SetWorkingObjectComment(branch.Comment, false);
            }
            catch (Exception ex)
            {
                workingObjectInfoBar.SetWorkingObjectComment(ex.Message, true);
            }
        }
    }
}

namespace PlasticGui.WorkspaceWindow
{
    public interface IWorkspaceStatusChangeListener
    {
        void OnWorkspaceStatusChanged();
    }
}
