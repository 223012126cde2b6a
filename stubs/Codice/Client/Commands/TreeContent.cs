// Stand-in for the Codice client's tree listing: the items of a changeset as a tree of directories and files.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands
{
    public class TreeContent
    {
        public TreeContent(TreeNode tree)
        {
            Tree = tree;
        }

        public TreeNode Tree { get; }

        internal static TreeContent Build(ChangesetInfo cset, Dictionary<string, RevisionInfo> revisions)
        {
            TreeNode root = new TreeNode("/", RootRevision(cset), true);

            foreach (KeyValuePair<string, RevisionInfo> entry in revisions)
                Add(root, entry.Key.Split('/', StringSplitOptions.RemoveEmptyEntries), entry.Value);

            Sort(root);
            return new TreeContent(root);
        }

        static void Add(TreeNode root, string[] names, RevisionInfo rev)
        {
            TreeNode parent = root;

            for (int i = 0; i < names.Length - 1; i++)
            {
                TreeNode dir = parent.Children.FirstOrDefault(child => child.Name == names[i]);

                if (dir == null)
                {
                    dir = new TreeNode(names[i], new RevisionInfo { Changeset = -1 }, true);
                    parent.Children.Add(dir);
                }

                if (rev.Changeset > dir.RevInfo.Changeset)
                    CopyChange(rev, dir.RevInfo);

                parent = dir;
            }

            parent.Children.Add(new TreeNode(names[names.Length - 1], rev, false));
        }

        static RevisionInfo RootRevision(ChangesetInfo cset)
        {
            RevisionInfo result = new RevisionInfo();
            result.Changeset = cset.ChangesetId;
            result.BranchId = cset.BranchId;
            result.Owner = cset.Owner;
            result.UtcTimeStamp = cset.UtcTimeStamp;
            return result;
        }

        static void CopyChange(RevisionInfo from, RevisionInfo to)
        {
            to.Changeset = from.Changeset;
            to.BranchId = from.BranchId;
            to.Owner = from.Owner;
            to.UtcTimeStamp = from.UtcTimeStamp;
        }

        static void Sort(TreeNode node)
        {
            node.Children.Sort((x, y) => x.IsDirectory() != y.IsDirectory() ?
                y.IsDirectory().CompareTo(x.IsDirectory()) :
                StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name));

            foreach (TreeNode child in node.Children)
                Sort(child);
        }
    }
}
