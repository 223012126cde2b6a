// Stand-in for PlasticGui's repository browser: the order of two items of a repository's tree by a column.
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class BrowseRepositoryViewComparer
    {
        public BrowseRepositoryViewComparer(string columnName)
        {
            mColumnName = columnName;
        }

        public int Compare(TreeNode x, RepositorySpec xRepSpec, TreeNode y, RepositorySpec yRepSpec)
        {
            return BrowseRepositoryInfoView.Compare(x, y, xRepSpec, mColumnName);
        }

        readonly string mColumnName;
    }
}
