// Stand-in for the Codice semantic merge: the 3-way merge of the declaration trees of base, source and destination
// (matched by kind and full name), whose conflicts the user resolves, and the merged file text it renders.
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    internal enum MergeNodeState
    {
        Dropped,
        TakeSrc,
        TakeDst,
        Conflict
    }

    internal class MergeNode
    {
        internal TreeNode Base { get; set; }
        internal TreeNode Src { get; set; }
        internal TreeNode Dst { get; set; }
        internal MergeNodeState State { get; set; }
        internal MergeNodeState Resolution { get; set; } = MergeNodeState.Conflict;
        internal string ResolvedText { get; set; }
        internal List<MergeNode> Children { get; } = new List<MergeNode>();

        internal bool IsDeletion { get { return Src == null || Dst == null; } }

        internal TreeNode Any { get { return Dst ?? Src ?? Base; } }
    }

    internal static class DeclarationMerge
    {
        internal static MergeNode Build(TreeNode baseTree, TreeNode srcTree, TreeNode dstTree)
        {
            MergeNode result = new MergeNode { Base = baseTree, Src = srcTree, Dst = dstTree };
            result.State = DecideRoot(result);
            AddChildren(result);
            return result;
        }

        internal static void CollectConflicts(MergeNode node, List<MergeNode> conflicts)
        {
            if (node.State == MergeNodeState.Conflict)
                conflicts.Add(node);

            if (node.State == MergeNodeState.Conflict && node.IsDeletion)
                return;

            foreach (MergeNode child in node.Children)
                CollectConflicts(child, conflicts);
        }

        internal static string Render(MergeNode node)
        {
            MergeNodeState state = node.State == MergeNodeState.Conflict ? node.Resolution : node.State;

            if (node.ResolvedText != null)
                return node.ResolvedText;

            if (state == MergeNodeState.Conflict)
                state = node.Dst != null ? MergeNodeState.TakeDst : MergeNodeState.Dropped;

            if (state == MergeNodeState.Dropped)
                return string.Empty;

            TreeNode frame = state == MergeNodeState.TakeSrc ? node.Src : node.Dst;

            if (frame == null)
                return string.Empty;

            if (node.State == MergeNodeState.Conflict && node.IsDeletion)
                return frame.Declaration.GetText();

            return RenderFrame(frame, state == MergeNodeState.TakeSrc ? node.Dst : node.Src, node);
        }

        internal static string OwnText(TreeNode node)
        {
            if (node == null)
                return null;

            StringBuilder result = new StringBuilder(node.Declaration.GetText());
            int start = node.Declaration.LocationSpan.Start;

            foreach (LocationSpan span in UniqueChildren(node).Select(c => c.Declaration.LocationSpan).Reverse())
                result.Remove(span.Start - start, span.End - span.Start);

            return result.ToString();
        }

        static MergeNodeState DecideRoot(MergeNode node)
        {
            MergeNodeState result = Decide(node);
            return result == MergeNodeState.Conflict ? MergeNodeState.TakeDst : result;
        }

        static MergeNodeState Decide(MergeNode node)
        {
            if (node.Src == null && node.Dst == null)
                return MergeNodeState.Dropped;

            if (node.Src == null)
                return DecideDeletion(node.Base, node.Dst, MergeNodeState.TakeDst);

            if (node.Dst == null)
                return DecideDeletion(node.Base, node.Src, MergeNodeState.TakeSrc);

            string baseOwn = OwnText(node.Base);
            string srcOwn = OwnText(node.Src);
            string dstOwn = OwnText(node.Dst);

            if (srcOwn == dstOwn || srcOwn == baseOwn)
                return MergeNodeState.TakeDst;

            if (dstOwn == baseOwn)
                return MergeNodeState.TakeSrc;

            return MergeNodeState.Conflict;
        }

        static MergeNodeState DecideDeletion(TreeNode baseNode, TreeNode kept, MergeNodeState keepState)
        {
            if (baseNode == null)
                return keepState;

            if (baseNode.Declaration.GetText() == kept.Declaration.GetText())
                return MergeNodeState.Dropped;

            return MergeNodeState.Conflict;
        }

        static void AddChildren(MergeNode node)
        {
            Dictionary<long, MergeNode> byId = new Dictionary<long, MergeNode>();

            AddChildren(node, byId, node.Base, (child, tree) => child.Base = tree);
            AddChildren(node, byId, node.Src, (child, tree) => child.Src = tree);
            AddChildren(node, byId, node.Dst, (child, tree) => child.Dst = tree);

            foreach (MergeNode child in node.Children)
            {
                child.State = Decide(child);
                AddChildren(child);
            }
        }

        static void AddChildren(
            MergeNode node,
            Dictionary<long, MergeNode> byId,
            TreeNode tree,
            System.Action<MergeNode, TreeNode> setContributor)
        {
            if (tree == null)
                return;

            foreach (TreeNode childTree in tree.Children)
            {
                if (!byId.TryGetValue(childTree.Declaration.Id, out MergeNode child))
                {
                    child = new MergeNode();
                    byId.Add(childTree.Declaration.Id, child);
                    node.Children.Add(child);
                }

                setContributor(child, childTree);
            }
        }

        static string RenderFrame(TreeNode frame, TreeNode other, MergeNode node)
        {
            string text = frame.Declaration.GetText();
            int start = frame.Declaration.LocationSpan.Start;
            List<TreeNode> frameChildren = UniqueChildren(frame);

            List<KeyValuePair<string, MergeNode>> items = new List<KeyValuePair<string, MergeNode>>();
            Dictionary<long, MergeNode> byId = node.Children.ToDictionary(c => c.Any.Declaration.Id);

            for (int i = 0; i < frameChildren.Count; i++)
            {
                string gap = i == 0 ? null : text.Substring(
                    frameChildren[i - 1].Declaration.LocationSpan.End - start,
                    frameChildren[i].Declaration.LocationSpan.Start - frameChildren[i - 1].Declaration.LocationSpan.End);
                items.Add(new KeyValuePair<string, MergeNode>(gap, byId[frameChildren[i].Declaration.Id]));
            }

            InsertOtherChildren(items, other, node, frame);

            int headerEnd = frameChildren.Count > 0 ?
                frameChildren[0].Declaration.LocationSpan.Start - start : LastBrace(text);
            int trailerStart = frameChildren.Count > 0 ?
                frameChildren[frameChildren.Count - 1].Declaration.LocationSpan.End - start : headerEnd;

            StringBuilder result = new StringBuilder(text.Substring(0, headerEnd));
            bool isFirst = true;

            foreach (KeyValuePair<string, MergeNode> item in items)
            {
                string rendered = Render(item.Value);

                if (rendered.Length == 0)
                    continue;

                if (!isFirst && item.Key != null)
                    result.Append(item.Key);

                result.Append(rendered);
                isFirst = false;
            }

            result.Append(text.Substring(trailerStart));
            return result.ToString();
        }

        static void InsertOtherChildren(
            List<KeyValuePair<string, MergeNode>> items, TreeNode other, MergeNode node, TreeNode frame)
        {
            if (other == null)
                return;

            List<TreeNode> otherChildren = UniqueChildren(other);
            string otherText = other.Declaration.GetText();
            int otherStart = other.Declaration.LocationSpan.Start;

            for (int i = 0; i < otherChildren.Count; i++)
            {
                MergeNode child = node.Children.Find(c => c.Any.Declaration.Id == otherChildren[i].Declaration.Id);

                if (items.Exists(item => item.Value == child))
                    continue;

                int position = i == 0 ? -1 :
                    items.FindIndex(item => item.Value.Any.Declaration.Id == otherChildren[i - 1].Declaration.Id);

                if (position < 0 && items.Count > 0)
                    items[0] = new KeyValuePair<string, MergeNode>(
                        GapAfter(otherChildren, i, otherText, otherStart), items[0].Value);

                items.Insert(position + 1, new KeyValuePair<string, MergeNode>(
                    i == 0 ? null : GapAfter(otherChildren, i - 1, otherText, otherStart), child));
            }
        }

        static string GapAfter(List<TreeNode> children, int index, string text, int start)
        {
            if (index + 1 >= children.Count)
                return "\n";

            int end = children[index].Declaration.LocationSpan.End;
            return text.Substring(end - start, children[index + 1].Declaration.LocationSpan.Start - end);
        }

        static List<TreeNode> UniqueChildren(TreeNode node)
        {
            return node.Children
                .GroupBy(c => c.Declaration.LocationSpan.Start)
                .Select(g => g.First())
                .OrderBy(c => c.Declaration.LocationSpan.Start)
                .ToList();
        }

        static int LastBrace(string text)
        {
            int result = text.LastIndexOf('}');
            return result < 0 ? text.Length : result;
        }
    }
}
