// Stand-in for the Codice semantic diff: matches the declarations of two trees by kind and full name, then the rest by
// their text (a matched declaration takes the id of its source), and classifies them as added, deleted, changed (own
// text differs), moved or renamed.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public static class SemanticDiffCalculator
    {
        public static SemanticDiffInfo ForFiles(string srcPath, string dstPath, Encoding encoding)
        {
            LanguageInfo languageInfo = LanguageInfo.GetLanguageInfo(dstPath);
            IParser parser = ParserUtils.InitParser(languageInfo.Language, null, false);

            if (parser == null)
                return null;

            return Calculate(
                parser.Parse(srcPath, encoding), parser.Parse(dstPath, encoding), languageInfo.Language);
        }

        public static SemanticDiffInfo Calculate(TreeNode srcTree, TreeNode dstTree, Language language)
        {
            List<TreeNode> srcNodes = srcTree.GetDescendants().ToList();
            List<TreeNode> dstNodes = dstTree.GetDescendants().ToList();
            Dictionary<TreeNode, TreeNode> matches = MatchByName(srcNodes, dstNodes);

            DiffResult result = new DiffResult();
            AddMatched(result, matches);
            AddMovedByText(result, srcNodes, dstNodes, matches);
            AddUnmatched(result, srcNodes, dstNodes, matches);

            return new SemanticDiffInfo(srcTree, dstTree, language, result);
        }

        static Dictionary<TreeNode, TreeNode> MatchByName(List<TreeNode> srcNodes, List<TreeNode> dstNodes)
        {
            Dictionary<string, TreeNode> dstByKey = new Dictionary<string, TreeNode>();

            foreach (TreeNode dst in dstNodes)
                dstByKey.TryAdd(Key(dst), dst);

            Dictionary<TreeNode, TreeNode> result = new Dictionary<TreeNode, TreeNode>();

            foreach (TreeNode src in srcNodes)
            {
                if (dstByKey.Remove(Key(src), out TreeNode dst))
                    result.Add(src, dst);
            }

            return result;
        }

        static void AddMatched(DiffResult result, Dictionary<TreeNode, TreeNode> matches)
        {
            HashSet<TreeNode> reordered = FindReordered(matches);

            foreach (KeyValuePair<TreeNode, TreeNode> match in matches)
            {
                bool isChanged = OwnText(match.Key) != OwnText(match.Value);

                if (reordered.Contains(match.Value))
                    result.Differences.Add(new DiffMoved(
                        match.Key.Declaration, match.Value.Declaration, MovedType.MOVED, isChanged));
                else if (isChanged)
                    result.Differences.Add(new DiffChanged(match.Key.Declaration, match.Value.Declaration));
            }
        }

        static void AddMovedByText(
            DiffResult result, List<TreeNode> srcNodes, List<TreeNode> dstNodes, Dictionary<TreeNode, TreeNode> matches)
        {
            HashSet<TreeNode> matchedDst = new HashSet<TreeNode>(matches.Values);
            List<TreeNode> added = dstNodes.Where(n => !matchedDst.Contains(n)).ToList();

            foreach (TreeNode src in srcNodes.Where(n => !matches.ContainsKey(n)).ToList())
            {
                TreeNode dst = added.Find(n => IsSameBody(src, n));

                if (dst == null)
                    continue;

                added.Remove(dst);
                matches.Add(src, dst);
                dst.Declaration.Id = src.Declaration.Id;

                if (IsCarriedByParent(src, dst, matches))
                    continue;

                result.Differences.Add(new DiffMoved(
                    src.Declaration, dst.Declaration, GetMovedType(src, dst), false));
            }
        }

        static bool IsCarriedByParent(TreeNode src, TreeNode dst, Dictionary<TreeNode, TreeNode> matches)
        {
            return src.Declaration.Name == dst.Declaration.Name &&
                matches.TryGetValue(src.Parent, out TreeNode dstParent) && dstParent == dst.Parent;
        }

        static void AddUnmatched(
            DiffResult result, List<TreeNode> srcNodes, List<TreeNode> dstNodes, Dictionary<TreeNode, TreeNode> matches)
        {
            HashSet<TreeNode> matchedDst = new HashSet<TreeNode>(matches.Values);

            foreach (TreeNode src in srcNodes)
            {
                if (!matches.ContainsKey(src) && IsParentKept(src, matches.Keys))
                    result.Differences.Add(new DiffDeleted(src.Declaration));
            }

            foreach (TreeNode dst in dstNodes)
            {
                if (!matchedDst.Contains(dst) && IsParentKept(dst, matchedDst))
                    result.Differences.Add(new DiffAdded(dst.Declaration));
            }
        }

        static bool IsParentKept(TreeNode node, ICollection<TreeNode> matched)
        {
            return node.Parent.Parent == null || matched.Contains(node.Parent);
        }

        static HashSet<TreeNode> FindReordered(Dictionary<TreeNode, TreeNode> matches)
        {
            HashSet<TreeNode> result = new HashSet<TreeNode>();

            foreach (IGrouping<TreeNode, KeyValuePair<TreeNode, TreeNode>> siblings in
                matches.GroupBy(m => m.Value.Parent))
            {
                List<TreeNode> srcOrder = siblings.Select(m => m.Key)
                    .OrderBy(n => n.Declaration.LocationSpan.Start).Select(n => matches[n]).ToList();
                List<TreeNode> dstOrder = siblings.Select(m => m.Value)
                    .OrderBy(n => n.Declaration.LocationSpan.Start).ToList();

                HashSet<TreeNode> kept = LongestCommonSubsequence(srcOrder, dstOrder);
                result.UnionWith(dstOrder.Where(n => !kept.Contains(n)));
            }

            return result;
        }

        static HashSet<TreeNode> LongestCommonSubsequence(List<TreeNode> a, List<TreeNode> b)
        {
            int[,] lengths = new int[a.Count + 1, b.Count + 1];

            for (int i = a.Count - 1; i >= 0; i--)
                for (int j = b.Count - 1; j >= 0; j--)
                    lengths[i, j] = a[i] == b[j] ?
                        lengths[i + 1, j + 1] + 1 :
                        System.Math.Max(lengths[i + 1, j], lengths[i, j + 1]);

            HashSet<TreeNode> result = new HashSet<TreeNode>();

            for (int i = 0, j = 0; i < a.Count && j < b.Count;)
            {
                if (a[i] == b[j])
                {
                    result.Add(a[i]);
                    i++;
                    j++;
                }
                else if (lengths[i + 1, j] >= lengths[i, j + 1])
                    i++;
                else
                    j++;
            }

            return result;
        }

        static MovedType GetMovedType(TreeNode src, TreeNode dst)
        {
            MovedType result = MovedType.NONE;

            if (src.Declaration.Name != dst.Declaration.Name)
                result |= MovedType.RENAMED;

            if (Key(src.Parent) != Key(dst.Parent))
                result |= MovedType.MOVED;

            return result;
        }

        static bool IsSameBody(TreeNode src, TreeNode dst)
        {
            return src.Declaration.Alias == dst.Declaration.Alias &&
                Normalize(src.Declaration.GetText(), src.Declaration.Name) ==
                Normalize(dst.Declaration.GetText(), dst.Declaration.Name);
        }

        static string OwnText(TreeNode node)
        {
            StringBuilder result = new StringBuilder(node.Declaration.GetText());
            int start = node.Declaration.LocationSpan.Start;

            foreach (LocationSpan span in node.Children.Select(c => c.Declaration.LocationSpan)
                .GroupBy(s => s.Start).Select(g => g.First()).OrderByDescending(s => s.Start))
            {
                result.Remove(span.Start - start, span.End - span.Start);
            }

            return Normalize(result.ToString(), null);
        }

        static string Normalize(string text, string name)
        {
            if (name != null)
                text = Regex.Replace(text, @"\b" + Regex.Escape(name) + @"\b", string.Empty);

            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        static string Key(TreeNode node)
        {
            return node.Declaration.Alias + " " + node.Declaration.FullName;
        }
    }
}
