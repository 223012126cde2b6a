// Stand-in for PlasticGui's switch operation: the workspace's items replaced by the head of another branch.
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class SwitchToBranch
    {
        public static void Run(WorkspaceInfo wkInfo, BranchInfo branch)
        {
            Store.Open().SwitchToBranch(wkInfo, branch.Name);
        }
    }
}
