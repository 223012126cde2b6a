// Stand-in for PlasticGui's permissions dialog logic: loads the access list of the server, of a repository or of the
// secured paths of a repository from the local store, hands it to the dialog's views, and saves what they changed.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.LocalStore;

using static Codice.Client.Common.GuiMessage;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class PermissionsDialogLogic
    {
        public interface IPermissionsDialog
        {
            void SetOwner(string owner);
            void EnableApplyButton();
            void DisableApplyButton();
            void HideNothingToSaveLabel();
            void ShowNothingToSaveLabel();
            void HidePathsPanel();
        }

        public interface IUsersGroupsView
        {
            void FillUserGroupInfo(
                string serverName,
                ObjectInfo objectInfo,
                PermissionsTable permissionTable,
                PermissionsDialogLogic permissionsDialogLogic);
            void CleanSeidsToAdd();
            void Disable();
        }

        public interface IPermissionsView
        {
            void FillPermissionsInfo(
                ObjectInfo objectInfo,
                PermissionsTable permissionTable,
                System.Collections.IList applicablePermissions,
                SEID owner,
                PermissionsDialogLogic permissionsDialogLogic);
            void Disable();
        }

        public interface ISecuredPathsView
        {
            void FillPathsInfo(
                RepositoryInfo repInfo,
                WorkspaceInfo wkInfo,
                PathsTable pathsTable,
                PermissionsDialogLogic permissionsDialogLogic,
                IPermissionsDialog permissionsDialog);
            void ShowAddButton();
            void HideAddButton();
        }

        public PermissionsDialogLogic(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            string cmPath,
            string serverName,
            IPermissionsDialog dialog,
            IUsersGroupsView usersGroupsView,
            IPermissionsView permissionsView,
            ISecuredPathsView securedPathsView,
            IProgressControls progressControls,
            IGuiMessage guiMessage)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mObjectInfo = objectInfo;
            mCmPath = cmPath;
            mServerName = serverName;
            mDialog = dialog;
            mUsersGroupsView = usersGroupsView;
            mPermissionsView = permissionsView;
            mSecuredPathsView = securedPathsView;
        }

        public string GetServerName()
        {
            return mServerName;
        }

        public void InitializeControls(bool bShowRepositoryServerPermissions, bool bShowSecuredPathsView)
        {
            if (bShowRepositoryServerPermissions)
                mObjectInfo = new RepositoryServerInfo(mServerName);

            if (!bShowSecuredPathsView)
            {
                mObjectTable = new PermissionsTable(Store.Open().GetAcl(GetAclRepSpec(), null));
                Show(mObjectTable);
                return;
            }

            InitializeSecuredPaths();
        }

        public void SetSecuredPath(SecuredPathInfo securedPath)
        {
            mUsersGroupsView.CleanSeidsToAdd();

            if (securedPath == null)
            {
                mCurrentTable = null;
                mPermissionsView.Disable();
                mUsersGroupsView.Disable();
                return;
            }

            if (!mPathTables.TryGetValue(securedPath, out PermissionsTable table))
            {
                table = new PermissionsTable(Store.Open().GetAcl(mRepSpec, securedPath));
                mPathTables.Add(securedPath, table);
            }

            if (table != mCurrentTable)
                Show(table);
        }

        public void UpdateOwner()
        {
            mDialog.SetOwner(mCurrentTable == null ?
                string.Empty : AclSeidName.GetPrintableSeidName(mServerName, mCurrentTable.Owner));
        }

        public void SaveAndUpdate(
            List<SecuredPathInfo> pathsToAdd,
            Dictionary<SecuredPathInfo, long[]> pathsToEdit,
            List<SecuredPathInfo> pathsToRemove)
        {
            mUsersGroupsView.CleanSeidsToAdd();

            Store store = Store.Open();

            if (mObjectTable != null)
                store.SaveAcl(GetAclRepSpec(), null, mObjectTable.Acl);

            if (pathsToAdd == null)
                return;

            store.UpdateSecuredPaths(mRepSpec, pathsToAdd, pathsToEdit, pathsToRemove);

            foreach (KeyValuePair<SecuredPathInfo, PermissionsTable> pathTable in mPathTables)
            {
                if (!pathsToRemove.Contains(pathTable.Key))
                    store.SaveAcl(mRepSpec, pathTable.Key, pathTable.Value.Acl);
            }
        }

        public void CleanBeforeClosing(List<SecuredPathInfo> pathsToAdd)
        {
            pathsToAdd?.Clear();
            mPathTables.Clear();
        }

        void InitializeSecuredPaths()
        {
            Store store = Store.Open();
            RepositoryInfo repInfo = mObjectInfo as RepositoryInfo ??
                store.GetRepositories().First(rep => rep.Name == mRepSpec.Name);

            PathsTable pathsTable = new PathsTable(store.GetSecuredPaths(mRepSpec)
                .Where(securedPath => string.IsNullOrEmpty(mCmPath) || securedPath.Path == mCmPath)
                .ToList());

            if (string.IsNullOrEmpty(mCmPath))
                mSecuredPathsView.ShowAddButton();
            else
                AddPathIfNotSecured(pathsTable, mCmPath);

            SetSecuredPath(null);
            mSecuredPathsView.FillPathsInfo(repInfo, mWkInfo, pathsTable, this, mDialog);
        }

        void Show(PermissionsTable table)
        {
            mCurrentTable = table;
            UpdateOwner();

            mPermissionsView.FillPermissionsInfo(
                mObjectInfo,
                table,
                Permission.GetApplicable(mObjectInfo is RepositoryServerInfo, mObjectTable == null),
                table.Owner,
                this);
            mUsersGroupsView.FillUserGroupInfo(mServerName, mObjectInfo, table, this);
        }

        RepositorySpec GetAclRepSpec()
        {
            return mObjectInfo is RepositoryServerInfo ? null : mRepSpec;
        }

        static void AddPathIfNotSecured(PathsTable pathsTable, string cmPath)
        {
            if (pathsTable.GetPaths().Count == 0)
                pathsTable.Add(new SecuredPathInfo() { Path = cmPath, Tag = string.Empty });
        }

        PermissionsTable mObjectTable;
        PermissionsTable mCurrentTable;
        ObjectInfo mObjectInfo;

        readonly Dictionary<SecuredPathInfo, PermissionsTable> mPathTables =
            new Dictionary<SecuredPathInfo, PermissionsTable>();
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly string mCmPath;
        readonly string mServerName;
        readonly IPermissionsDialog mDialog;
        readonly IUsersGroupsView mUsersGroupsView;
        readonly IPermissionsView mPermissionsView;
        readonly ISecuredPathsView mSecuredPathsView;
    }

    public static class PermissionsDialogTitle
    {
        public static string GetTitle(
            RepositorySpec repSpec, ObjectInfo objectInfo, string cmPath, bool bShowRepositoryServerPermissions)
        {
            if (bShowRepositoryServerPermissions)
                return string.Format("Permissions of the server {0}", repSpec.Server);

            if (!string.IsNullOrEmpty(cmPath))
                return string.Format("Permissions of {0} in {1}", cmPath, repSpec);

            return string.Format("Permissions of the repository {0}", repSpec);
        }

        public static string GetExplanation(bool bIsPath)
        {
            return bIsPath ? PATH_EXPLANATION : EXPLANATION;
        }

        const string EXPLANATION =
            "Pick a user or group to allow or deny each permission. A denied permission wins over an allowed one.";
        const string PATH_EXPLANATION =
            "The permissions of a secured path apply to it and to what is under it, on the branches of its group.";
    }
}
