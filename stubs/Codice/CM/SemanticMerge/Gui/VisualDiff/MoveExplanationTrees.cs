// Stand-in for the Codice semantic merge visual diff: the trees that explain a move conflict, for base, source and
// destination the moved declaration inside the containers its full name goes through.
using System;
using System.IO;

using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui.VisualDiff
{
    public class MoveExplanationTrees
    {
        public TreeNode SrcTree { get; }
        public TreeNode BaseTree { get; }
        public TreeNode DstTree { get; }

        MoveExplanationTrees(TreeNode srcTree, TreeNode baseTree, TreeNode dstTree)
        {
            SrcTree = srcTree;
            BaseTree = baseTree;
            DstTree = dstTree;
        }

        public static MoveExplanationTrees Build(MoveMoveExplanation explanation)
        {
            DiffMoved srcDiff = (DiffMoved)explanation.Conflict.SrcDiff;
            DiffMoved dstDiff = (DiffMoved)explanation.Conflict.DstDiff;

            return new MoveExplanationTrees(
                BuildTree(srcDiff.Declaration),
                BuildTree(srcDiff.BaseDeclaration),
                BuildTree(dstDiff.Declaration));
        }

        static TreeNode BuildTree(Declaration declaration)
        {
            TreeNode root = new TreeNode(new FileDeclaration(
                Path.GetFileName(declaration.FileName), declaration.FileName,
                declaration.LocationSpan, declaration.GetText()));

            TreeNode parent = root;
            string fullName = string.Empty;

            foreach (string name in GetContainerNames(declaration.FullName))
            {
                fullName = fullName.Length == 0 ? name : fullName + "." + name;

                TreeNode container = new TreeNode(new ContainerDeclaration(
                    CONTAINER_ALIAS, name, fullName, declaration.FileName, declaration.FileIdentifier,
                    declaration.LocationSpan, string.Empty, Array.Empty<string>()));
                parent.Add(container);
                parent = container;
            }

            parent.Add(new TreeNode(declaration));
            return root;
        }

        static string[] GetContainerNames(string fullName)
        {
            int signature = fullName.IndexOfAny(SIGNATURE_STARTS);
            string[] names = (signature < 0 ? fullName : fullName.Substring(0, signature)).Split('.');
            return names[..^1];
        }

        static readonly char[] SIGNATURE_STARTS = new char[] { '(', '[' };

        const string CONTAINER_ALIAS = "container";
    }
}
