// Stand-in for the Codice semantic merge visual diff: the two sides a visual diff compares, the files of two
// declaration trees (a contributor against its base, or source against destination) or the text of the two
// declarations a move conflict is about.
using System.IO;

using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui.VisualDiff
{
    public class VisualDiffSide
    {
        public string Name { get; }
        public string File { get; }
        public string Text { get; }

        VisualDiffSide(string name, string file, string text)
        {
            Name = name;
            File = file;
            Text = text;
        }

        internal static VisualDiffSide FromTree(TreeNode tree)
        {
            string file = tree.Declaration.FileName;
            return new VisualDiffSide(Path.GetFileName(file), file, null);
        }

        internal static VisualDiffSide FromDeclaration(Declaration declaration)
        {
            return new VisualDiffSide(declaration.FullName, null, declaration.GetText());
        }
    }

    public static class VisualDiffSides
    {
        public static VisualDiffSide[] ForTrees(TreeNode srcTree, TreeNode dstTree, TreeNode baseTree)
        {
            return new VisualDiffSide[]
            {
                VisualDiffSide.FromTree(srcTree ?? baseTree),
                VisualDiffSide.FromTree(dstTree)
            };
        }

        public static VisualDiffSide[] ForMove(MoveMoveExplanation explanation)
        {
            return new VisualDiffSide[]
            {
                VisualDiffSide.FromDeclaration(explanation.Conflict.SrcDiff.Declaration),
                VisualDiffSide.FromDeclaration(explanation.Conflict.DstDiff.Declaration)
            };
        }
    }
}
