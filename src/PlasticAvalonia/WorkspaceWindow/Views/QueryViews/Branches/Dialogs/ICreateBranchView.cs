/*
 * Supplies the branch name, comments and task data entered in the branch creation dialog.
 */
using PlasticGui.WorkspaceWindow.IssueTrackers;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    internal interface ICreateBranchView
    {
        string GetBranchName();
        string GetComments();
        TaskToMarkAsOpenData GetTaskToMarkAsOpenData();
    }
}
