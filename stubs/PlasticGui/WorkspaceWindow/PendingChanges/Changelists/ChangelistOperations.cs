// Stand-in for PlasticGui's changelist operations: create, edit and validate a workspace's changelists, move pending
// changes to one (a new changelist's refresh posted, so that a move into it that follows is shown), the menu
// operations they allow and the changelists changes can be moved to.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Threading;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistCreationData
    {
        public bool Result { get; set; }
        public ChangeListInfo ChangelistInfo { get; }

        public ChangelistCreationData()
        {
        }

        public ChangelistCreationData(ChangeListInfo changelistInfo)
        {
            ChangelistInfo = changelistInfo;
        }
    }

    public interface IChangelistMenuOperations
    {
        void Checkin();
        void Shelve();
        void Undo();
        void CreateNew();
        void Edit();
        void Delete();
        void MoveToNewChangelist(List<ChangeInfo> changes);
        void MoveToChangelist(List<ChangeInfo> changes, string targetChangelist);
        SelectedChangesGroupInfo GetSelectedChangesGroupInfo();
        List<ChangeListInfo> GetSelectedChangelistInfos();
    }

    [Flags]
    public enum ChangelistMenuOperations
    {
        Checkin = 1,
        Shelve = 2,
        Undo = 4,
        CreateNew = 8,
        Edit = 16,
        Delete = 32,
        MoveToChangelist = 64
    }

    public static class ChangelistMenuUpdater
    {
        public static ChangelistMenuOperations GetAvailableMenuOperations(
            SelectedChangesGroupInfo selectedChanges, List<ChangeListInfo> selectedChangelists)
        {
            ChangelistMenuOperations result = ChangelistMenuOperations.CreateNew;

            if (selectedChanges.SelectedCount > 0 || selectedChangelists.Count > 0)
                result |= ChangelistMenuOperations.Checkin | ChangelistMenuOperations.Shelve |
                    ChangelistMenuOperations.Undo;

            if (selectedChanges.SelectedCount > 0)
                result |= ChangelistMenuOperations.MoveToChangelist;

            if (selectedChangelists.Count == 1 && selectedChangelists[0].Type == ChangeListType.Normal)
                result |= ChangelistMenuOperations.Edit | ChangelistMenuOperations.Delete;

            return result;
        }
    }

    public static class GetTargetChangelists
    {
        public static List<string> ForInvolvedChangelists(WorkspaceInfo wkInfo, List<ChangeListInfo> involvedChangelists)
        {
            return ChangeLists.Load(wkInfo)
                .Where(changelist => involvedChangelists.Count != 1 || !changelist.Equals(involvedChangelists[0]))
                .Select(changelist => changelist.Name)
                .ToList();
        }
    }

    public static class ChangelistCreationValidation
    {
        public static void Validation(
            WorkspaceInfo wkInfo,
            string name,
            bool bCheckForName,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                progressControls.ShowError("The changelist name cannot be empty.");
                return;
            }

            if (bCheckForName && ChangeLists.Load(wkInfo).Any(changelist => changelist.Name == name))
            {
                progressControls.ShowError(string.Format("A changelist named '{0}' already exists.", name));
                return;
            }

            dialog.CloseDialog();
        }
    }

    public static class ChangelistOperations
    {
        public static void CreateNew(WorkspaceInfo wkInfo, IRefreshableView view, ChangelistCreationData data)
        {
            if (!data.Result)
                return;

            List<ChangeListInfo> changelists = ChangeLists.Load(wkInfo);
            changelists.Add(data.ChangelistInfo);
            ChangeLists.Save(wkInfo, changelists);
            Dispatcher.UIThread.Post(view.Refresh);
        }

        public static void Edit(
            WorkspaceInfo wkInfo, IRefreshableView view, ChangeListInfo changelist, ChangelistCreationData data)
        {
            if (!data.Result)
                return;

            List<ChangeListInfo> changelists = ChangeLists.Load(wkInfo);
            ChangeListInfo edited = changelists.First(c => c.Equals(changelist));
            edited.Name = data.ChangelistInfo.Name;
            edited.Description = data.ChangelistInfo.Description;
            edited.IsPersistent = data.ChangelistInfo.IsPersistent;
            ChangeLists.Save(wkInfo, changelists);
            view.Refresh();
        }

        public static void Delete(WorkspaceInfo wkInfo, IRefreshableView view, List<ChangelistNode> nodes)
        {
            List<ChangeListInfo> changelists = ChangeLists.Load(wkInfo);
            changelists.RemoveAll(c => nodes.Any(node => node.ChangelistInfo.Name == c.Name));
            ChangeLists.Save(wkInfo, changelists);
            view.Refresh();
        }

        public static void MoveToChangelist(
            WorkspaceInfo wkInfo, IRefreshableView view, List<ChangeInfo> changes, string targetChangelist)
        {
            List<ChangeListInfo> changelists = ChangeLists.Load(wkInfo);
            List<string> paths = changes.Select(change => change.Path).ToList();

            foreach (ChangeListInfo changelist in changelists)
                changelist.Paths.RemoveAll(paths.Contains);

            changelists.First(c => c.Name == targetChangelist).Paths.AddRange(paths);
            ChangeLists.Save(wkInfo, changelists);
            view.Refresh();
        }
    }
}
