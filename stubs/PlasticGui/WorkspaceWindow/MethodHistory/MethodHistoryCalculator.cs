// Stand-in for PlasticGui's method history: the revisions of a file up to a loaded one, each with the C# method found
// at a line of the loaded revision (by its full name, or followed back through the semantic diff's renames) and whether
// its declaration text changed from the revision before.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.LocalStore;
using Codice.Tree;

namespace PlasticGui.WorkspaceWindow.MethodHistory
{
    public static class MethodHistoryCalculator
    {
        public static List<MethodHistoryRevision> Calculate(
            RepositorySpec repSpec, RevisionInfo revInfo, string fileName, int lineNumber)
        {
            Store store = Store.Open();
            List<HistoryRevision> revisions = store.GetRevisionAncestry(repSpec, revInfo.ItemId, revInfo.Id);
            List<TreeNode> trees = revisions
                .Select(rev => Parse(store.GetRevisionContent(repSpec, rev.Id), fileName))
                .ToList();
            Declaration loadedMethod = FindMethodAt(trees[trees.Count - 1], lineNumber + 1);
            return Calculate(store, repSpec, revisions, trees, FollowMethod(trees, loadedMethod));
        }

        public static string GetMethodName(RepositorySpec repSpec, RevisionInfo revInfo, string fileName, int lineNumber)
        {
            TreeNode tree = Parse(Store.Open().GetRevisionContent(repSpec, revInfo.Id), fileName);
            return FindMethodAt(tree, lineNumber + 1)?.Name;
        }

        static List<MethodHistoryRevision> Calculate(
            Store store, RepositorySpec repSpec, List<HistoryRevision> revisions, List<TreeNode> trees, Declaration[] methods)
        {
            List<MethodHistoryRevision> result = new List<MethodHistoryRevision>();
            Declaration previous = null;

            for (int i = 0; i < revisions.Count; i++)
            {
                Declaration method = methods[i];
                result.Add(BuildRevision(store, repSpec, revisions[i], method, GetStatus(previous, method)));
                previous = method;
            }

            result[result.Count - 1].Status |= MethodStatus.CurrentRevision;
            return result;
        }

        static MethodStatus GetStatus(Declaration previous, Declaration method)
        {
            if (previous == null && method == null)
                return MethodStatus.NoChanges;

            if (previous != null && method != null && previous.GetText() == method.GetText())
                return MethodStatus.NoChanges;

            return MethodStatus.HasChanges | MethodStatus.CodeChange;
        }

        static MethodHistoryRevision BuildRevision(
            Store store, RepositorySpec repSpec, HistoryRevision rev, Declaration method, MethodStatus status)
        {
            MethodHistoryRevision result = new MethodHistoryRevision();
            result.Revision = store.GetObjects(repSpec, new long[] { rev.Id }).OfType<RevisionInfo>().First();
            result.Method = method;
            result.Status = status;
            result.Date = rev.LocalTimeStamp;
            result.Owner = rev.Owner;
            result.Comment = rev.Comment;
            result.Changeset = rev.ChangeSet;
            return result;
        }

        static Declaration FindMethodAt(TreeNode tree, int line)
        {
            return tree?.GetDescendants()
                .Select(node => node.Declaration)
                .Where(decl => decl is MethodDeclaration && decl.StartLine <= line && line <= decl.EndLine)
                .OrderBy(decl => decl.Length)
                .FirstOrDefault();
        }

        static Declaration[] FollowMethod(List<TreeNode> trees, Declaration loadedMethod)
        {
            Declaration[] result = new Declaration[trees.Count];
            result[trees.Count - 1] = loadedMethod;
            string fullName = loadedMethod?.FullName;

            for (int i = trees.Count - 2; i >= 0; i--)
            {
                result[i] = FindMethod(trees[i], fullName) ?? FindRenamed(trees[i], trees[i + 1], result[i + 1]);
                fullName = result[i]?.FullName ?? fullName;
            }

            return result;
        }

        static Declaration FindRenamed(TreeNode tree, TreeNode nextTree, Declaration nextMethod)
        {
            if (tree == null || nextMethod == null)
                return null;

            return SemanticDiffCalculator.Calculate(tree, nextTree, Language.CSharp).DiffResult.Differences
                .OfType<DiffMoved>()
                .FirstOrDefault(moved => moved.Declaration == nextMethod)?.BaseDeclaration;
        }

        static Declaration FindMethod(TreeNode tree, string fullName)
        {
            return tree?.GetDescendants()
                .Select(node => node.Declaration)
                .FirstOrDefault(decl => decl is MethodDeclaration && decl.FullName == fullName);
        }

        static TreeNode Parse(byte[] content, string fileName)
        {
            LanguageInfo language = LanguageInfo.GetLanguageInfo(fileName);
            IParser parser = ParserUtils.InitParser(language.Language, null, false);

            if (parser == null)
                return null;

            string path = TmpFSHelper.GetTmpFilePathWithExtension(language.Extension);

            try
            {
                File.WriteAllBytes(path, content);
                return parser.Parse(path, Encoding.UTF8);
            }
            finally
            {
                TmpFSHelper.DeleteTmpFile(path);
            }
        }
    }
}
