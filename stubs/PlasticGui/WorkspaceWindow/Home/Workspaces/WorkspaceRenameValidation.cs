// Stand-in for PlasticGui's workspace rename logic: the new name the user typed and its checks against the local store.
using System;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceRenameData
    {
        public readonly WorkspaceInfo WkInfo;
        public readonly string NewName;
        public bool Result;

        public WorkspaceRenameData()
        {
        }

        public WorkspaceRenameData(WorkspaceInfo wkInfo, string newName)
        {
            WkInfo = wkInfo;
            NewName = newName;
        }
    }

    public static class WorkspaceRenameValidation
    {
        public static void AsyncValidation(
            WorkspaceRenameData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(data.NewName))
            {
                progressControls.ShowError(EMPTY_NAME);
                return;
            }

            bool isNameInUse = false;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    isNameInUse = Store.Open().GetWorkspaces().Exists(
                        wk => wk.Name == data.NewName && !wk.Equals(data.WkInfo));
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null || isNameInUse)
                    {
                        progressControls.ShowError(waiter.Exception?.Message ?? string.Format(NAME_IN_USE, data.NewName));
                        return;
                    }

                    closer.CloseDialog();
                });
        }

        const string EMPTY_NAME = "The workspace name cannot be empty.";
        const string NAME_IN_USE = "There is already a workspace named '{0}'.";
    }
}
