// Stand-in for PlasticGui's branch names: the last level of a full branch name.
namespace PlasticGui.WorkspaceWindow
{
    public static class GetBranchName
    {
        public static string FromFullBranchName(string fullBranchName)
        {
            return fullBranchName.Substring(fullBranchName.LastIndexOf('/') + 1);
        }
    }
}
