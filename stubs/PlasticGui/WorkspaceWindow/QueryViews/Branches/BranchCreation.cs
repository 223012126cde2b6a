// Stand-in for PlasticGui's branch creation: the data of the create branch dialog, where it starts (a branch's head
// or a changeset), the check of its name, and its creation in the local store as a child of the starting branch,
// marking the chosen task as open (the dialog's caller switches its own workspace to it when asked).
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchCreationData
    {
        public BranchCreationData(
            RepositorySpec repSpec,
            BranchInfo parentBranch,
            long changesetId,
            string branchName,
            string comment,
            TaskToMarkAsOpenData taskToMarkAsOpen,
            bool switchToBranch)
        {
            RepSpec = repSpec;
            ParentBranch = parentBranch;
            ChangesetId = changesetId;
            BranchName = branchName;
            Comment = comment;
            TaskToMarkAsOpen = taskToMarkAsOpen;
            SwitchToBranch = switchToBranch;
        }

        public RepositorySpec RepSpec { get; }
        public BranchInfo ParentBranch { get; }
        public long ChangesetId { get; }
        public string BranchName { get; }
        public string Comment { get; }
        public TaskToMarkAsOpenData TaskToMarkAsOpen { get; }
        public bool SwitchToBranch { get; }
        public bool Result { get; set; }
    }

    public static class BranchCreationValidation
    {
        public static void AsyncValidation(
            BranchCreationData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            string error = CheckName((data.BranchName ?? string.Empty).Trim());

            if (error != null)
            {
                progressControls.ShowError(error);
                return;
            }

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    CreateBranch(data);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    closer.CloseDialog();
                });
        }

        static string CheckName(string name)
        {
            if (name.Length == 0)
                return EMPTY_NAME;

            int invalid = name.IndexOfAny(INVALID_CHARS);

            return invalid < 0 ? null : string.Format(INVALID_CHAR, name[invalid]);
        }

        static void CreateBranch(BranchCreationData data)
        {
            Store store = Store.Open();
            store.CreateBranch(
                data.RepSpec, data.ParentBranch.Name, data.BranchName.Trim(), data.Comment, data.ChangesetId);

            if (data.TaskToMarkAsOpen != null)
                data.TaskToMarkAsOpen.Extension.MarkTaskAsOpen(
                    data.TaskToMarkAsOpen.TaskId, data.TaskToMarkAsOpen.User);
        }

        static readonly char[] INVALID_CHARS = "/\\@:#\"*?<>|\t\r\n".ToCharArray();

        const string EMPTY_NAME = "The branch name cannot be empty.";
        const string INVALID_CHAR = "The branch name cannot contain '{0}'.";
    }

    public static class BranchCreationUserInfo
    {
        public static string GetFromObjectString(RepositorySpec repSpec, BranchInfo branch, string changesetStr)
        {
            return string.Format("br:{0} ({1}) @ {2}", branch.Name, changesetStr, repSpec);
        }

        public static string GetFromObjectString(RepositorySpec repSpec, MarkerExtendedInfo label)
        {
            return string.Format("lb:{0} (cs:{1}) @ {2}", label.Name, label.Changeset, repSpec);
        }
    }

    public static class CreateBranchDialogAssertions
    {
        public static void AssertValidBaseBranchChangeArguments(
            BranchInfo mainBranch, BranchInfo currentBranch, bool allowToChangeBaseBranch)
        {
            if (allowToChangeBaseBranch && (mainBranch == null || currentBranch == null))
                throw new ArgumentException(
                    "Changing the base branch needs both the main and the current branch.");
        }
    }
}
