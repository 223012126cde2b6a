// Stand-in for the Codice tree model: an item of a changeset's tree, a directory or a file, with its revision.
using System.Collections.Generic;

namespace Codice.CM.Common.Tree
{
    public class TreeNode
    {
        public TreeNode(string name, RevisionInfo revInfo, bool bIsDirectory)
        {
            Name = name;
            RevInfo = revInfo;
            mbIsDirectory = bIsDirectory;
        }

        public string Name { get; }
        public RevisionInfo RevInfo { get; }
        public List<TreeNode> Children { get; } = new List<TreeNode>();
        public bool HasChildren { get { return Children.Count > 0; } }

        public bool IsDirectory()
        {
            return mbIsDirectory;
        }

        readonly bool mbIsDirectory;
    }

    public class XlinkTreeNode : TreeNode
    {
        public XlinkTreeNode(string name, RevisionInfo revInfo, RepositorySpec repSpec)
            : base(name, revInfo, true)
        {
            RepSpec = repSpec;
        }

        public RepositorySpec RepSpec { get; }

        public static bool IsXlinkNode(TreeNode node)
        {
            return node is XlinkTreeNode;
        }

        public static Xlink GetXlink(TreeNode node)
        {
            return new Xlink(((XlinkTreeNode)node).RepSpec, node.RevInfo.GUID);
        }
    }

    public class Xlink
    {
        public Xlink(RepositorySpec repSpec, System.Guid changesetGuid)
        {
            RepSpec = repSpec;
            ChangesetGuid = changesetGuid;
        }

        public RepositorySpec RepSpec { get; }
        public System.Guid ChangesetGuid { get; }
    }
}
