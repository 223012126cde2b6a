// Stand-in for the semanticmerge language utilities: finds the node of a declaration in a tree by its id, which
// matched declarations of two trees share.
using Codice.Tree;

namespace com.semanticmerge.util.language
{
    public static class TreeNodeFinder
    {
        public static TreeNode FindNode(long id, TreeNode root)
        {
            if (root == null)
                return null;

            if (root.Declaration.Id == id)
                return root;

            foreach (TreeNode descendant in root.GetDescendants())
            {
                if (descendant.Declaration.Id == id)
                    return descendant;
            }

            return null;
        }
    }
}
