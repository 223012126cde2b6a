// Stand-in for PlasticGui's secured paths logic: the secured paths of a repository grouped by path, each for a branch
// group (all branches, or a tag naming some branches), added, edited and removed until the dialog saves them.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

using static Codice.Client.Common.GuiMessage;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class PathsTable
    {
        public List<SecuredPathInfo> SecuredPathsToAdd { get; } = new List<SecuredPathInfo>();
        public Dictionary<SecuredPathInfo, long[]> SecuredPathsToEdit { get; } =
            new Dictionary<SecuredPathInfo, long[]>();
        public List<SecuredPathInfo> SecuredPathsToRemove { get; } = new List<SecuredPathInfo>();

        public PathsTable(List<SecuredPathInfo> securedPaths)
        {
            mSecuredPaths = securedPaths;
        }

        public List<string> GetPaths()
        {
            return GetAll().Select(securedPath => securedPath.Path).Distinct().OrderBy(path => path).ToList();
        }

        public List<SecuredPathInfo> GetSecuredPaths(string path)
        {
            return GetAll().Where(securedPath => securedPath.Path == path).ToList();
        }

        public bool Add(SecuredPathInfo securedPath)
        {
            if (GetAll().Contains(securedPath))
                return false;

            SecuredPathsToAdd.Add(securedPath);
            return true;
        }

        public void Edit(SecuredPathInfo securedPath, long[] branchIds)
        {
            securedPath.BranchIds = branchIds;

            if (!SecuredPathsToAdd.Contains(securedPath))
                SecuredPathsToEdit[securedPath] = branchIds;
        }

        public void Remove(SecuredPathInfo securedPath)
        {
            SecuredPathsToEdit.Remove(securedPath);

            if (!SecuredPathsToAdd.Remove(securedPath))
                SecuredPathsToRemove.Add(securedPath);
        }

        IEnumerable<SecuredPathInfo> GetAll()
        {
            return mSecuredPaths.Except(SecuredPathsToRemove).Concat(SecuredPathsToAdd);
        }

        readonly List<SecuredPathInfo> mSecuredPaths;
    }

    public class SecuredPathsViewLogic
    {
        public interface ISecuredPathsView
        {
            void SetupPathsView(PathsTable pathsTable);
            void SelectFirstItem();
            object GetSelectedPath();
            NewSecuredPathDialogResult ShowNewSecuredPathDialog();
            NewBranchGroupDialogResult ShowNewBranchGroupDialog();
            EditBranchGroupDialogResult ShowEditBranchGroupDialog(SecuredPathInfo branchGroup);
        }

        public class NewSecuredPathDialogResult
        {
            public string SecuredPath;
            public bool DefineBranchesAfterClose;
            public bool Canceled;
        }

        public class NewBranchGroupDialogResult
        {
            public string BranchesTag;
            public long[] BranchIds;
            public bool Canceled;
        }

        public class EditBranchGroupDialogResult
        {
            public long[] BranchIds;
            public bool Canceled;
        }

        public List<SecuredPathInfo> PathsToAdd { get { return mPathsTable.SecuredPathsToAdd; } }
        public Dictionary<SecuredPathInfo, long[]> PathsToEdit { get { return mPathsTable.SecuredPathsToEdit; } }
        public List<SecuredPathInfo> PathsToRemove { get { return mPathsTable.SecuredPathsToRemove; } }

        public SecuredPathsViewLogic(ISecuredPathsView view, IGuiMessage guiMessage)
        {
            mView = view;
            mGuiMessage = guiMessage;
        }

        public void Initialize(
            PathsTable pathsTable,
            PermissionsDialogLogic permissionsDialogLogic,
            PermissionsDialogLogic.IPermissionsDialog permissionsDialog)
        {
            mPathsTable = pathsTable;
            mPermissionsDialogLogic = permissionsDialogLogic;

            mView.SetupPathsView(mPathsTable);
            mView.SelectFirstItem();
        }

        public object GetItemToSelect()
        {
            return mItemToSelect;
        }

        public void SetSelectedPath(object path)
        {
            mItemToSelect = path;
            mPermissionsDialogLogic.SetSecuredPath(path as SecuredPathInfo);
        }

        public void OnSelectedPathChanged(bool bRefresh)
        {
            SetSelectedPath(mView.GetSelectedPath());
        }

        public void OnAddButtonClick(RepId repId)
        {
            NewSecuredPathDialogResult result = mView.ShowNewSecuredPathDialog();

            if (result.Canceled)
                return;

            if (!result.DefineBranchesAfterClose)
            {
                Add(new SecuredPathInfo() { Path = result.SecuredPath, Tag = string.Empty });
                return;
            }

            AddBranchGroup(result.SecuredPath);
        }

        public void OnEditButtonClick(RepId repId)
        {
            object selected = mView.GetSelectedPath();

            if (selected is string path)
            {
                AddBranchGroup(path);
                return;
            }

            SecuredPathInfo securedPath = (SecuredPathInfo)selected;
            EditBranchGroupDialogResult result = mView.ShowEditBranchGroupDialog(securedPath);

            if (result.Canceled)
                return;

            mPathsTable.Edit(securedPath, result.BranchIds);
            Refresh(securedPath);
        }

        public void OnRemoveButtonClick()
        {
            object selected = mView.GetSelectedPath();
            List<SecuredPathInfo> securedPaths = selected is string path ?
                mPathsTable.GetSecuredPaths(path) : new List<SecuredPathInfo>() { (SecuredPathInfo)selected };

            foreach (SecuredPathInfo securedPath in securedPaths)
                mPathsTable.Remove(securedPath);

            mItemToSelect = null;
            mView.SetupPathsView(mPathsTable);
            mView.SelectFirstItem();
        }

        public static List<string> IncludeNewlyAddedPathsInExpansion(
            List<SecuredPathInfo> pathsToAdd, List<string> pathsExpansion)
        {
            if (pathsToAdd.Count == 0)
                return pathsExpansion;

            return (pathsExpansion ?? new List<string>())
                .Concat(pathsToAdd.Select(securedPath => securedPath.Path))
                .Distinct()
                .ToList();
        }

        public static string GetBranchGroupText(SecuredPathInfo securedPath, RepositoryInfo repInfo)
        {
            if (securedPath.IsForAllBranches())
                return ALL_BRANCHES;

            IEnumerable<string> branchNames = Store.Open()
                .GetObjects(repInfo.GetRepSpec(), securedPath.BranchIds)
                .OfType<BranchInfo>()
                .Select(branch => branch.Name);

            return string.Format("{0} ({1})", securedPath.Tag, string.Join(", ", branchNames));
        }

        void AddBranchGroup(string path)
        {
            NewBranchGroupDialogResult result = mView.ShowNewBranchGroupDialog();

            if (result.Canceled)
                return;

            bool bIsForAllBranches = result.BranchIds.Length == 0;

            Add(new SecuredPathInfo()
            {
                Path = path,
                Tag = bIsForAllBranches ? string.Empty : result.BranchesTag,
                BranchIds = result.BranchIds
            });
        }

        void Add(SecuredPathInfo securedPath)
        {
            if (!mPathsTable.Add(securedPath))
            {
                mGuiMessage.ShowError(string.Format(
                    "The path '{0}' is already secured for that branch group.", securedPath.Path));
                return;
            }

            Refresh(securedPath);
        }

        void Refresh(SecuredPathInfo securedPathToSelect)
        {
            mItemToSelect = securedPathToSelect;
            mView.SetupPathsView(mPathsTable);
            SetSelectedPath(securedPathToSelect);
        }

        PathsTable mPathsTable;
        PermissionsDialogLogic mPermissionsDialogLogic;
        object mItemToSelect;

        readonly ISecuredPathsView mView;
        readonly IGuiMessage mGuiMessage;

        const string ALL_BRANCHES = "All branches";
    }
}
