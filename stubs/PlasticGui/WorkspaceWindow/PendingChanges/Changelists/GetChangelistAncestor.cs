// Stand-in for PlasticGui's changelists: the changelist node a pending changes tree node is, or is under.
namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class GetChangelistAncestor
    {
        public static ChangelistNode ForNode(IPlasticTreeNode node)
        {
            while (node != null && !(node is ChangelistNode))
                node = node.GetParent();

            return node as ChangelistNode;
        }
    }
}
