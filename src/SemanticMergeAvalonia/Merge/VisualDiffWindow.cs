/*
 * Opens a window that shows a semantic diff or merge of declaration trees. With a null source tree
 * it shows a two-way VisualDiffPanel from base to destination, and that panel can send the same
 * two files to an external diff tool. Otherwise, and for a move/move explanation whose trees are
 * rebuilt from the conflict, it shows a three-way VisualMergePanel. The private constructor only
 * stores settings and sets the default size. The panel that was created is disposed when the
 * window closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using AppUiFramework;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.VisualDiff;
using Codice.Tree;

using PlasticGui;

using DiffAvalonia.Semantic.Visual;
using DiffAvalonia.Semantic.Visual.Controls;

using XDiffGui;
using XDiffGui.Options;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class VisualDiffWindow : PlasticWindowBase,
        VisualDiffPanel.ICloseListener,
        IDiffModeListener
    {
        internal VisualDiffWindow(
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            TreeNode srcTree,
            TreeNode dstTree,
            TreeNode baseTree,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs,
            IDifferencesExecutor diffExecutor)
            : this(toolInfo, diffExecutor)
        {
            // A null srcTree selects the two-way diff, and srcDiffs are not shown. The base and
            // destination trees must then be non-null, because their root declarations supply the
            // file names.
            if (srcTree == null)
            {
                ShowDiff(baseTree, dstTree, dstDiffs);
                return;
            }

            ShowMerge(srcTree, baseTree, dstTree, srcDiffs, dstDiffs);
        }

        internal VisualDiffWindow(
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            MoveMoveExplanation explanation,
            IDifferencesExecutor diffExecutor)
            : this(toolInfo, diffExecutor)
        {
            // Trees are built from the explanation's single conflict, and each side shows only
            // that conflict's one difference. Title is set after ShowMerge so the declaration
            // header replaces the file-name title.
            MoveExplanationTrees trees = MoveExplanationTrees.Build(explanation);

            ShowMerge(
                trees.SrcTree, trees.BaseTree, trees.DstTree,
                new List<Difference> { explanation.Conflict.SrcDiff },
                new List<Difference> { explanation.Conflict.DstDiff });

            Title = headerPrinter.Print(explanation.Conflict.SrcDiff.Declaration);
        }

        VisualDiffWindow(SemanticToolInfo toolInfo, IDifferencesExecutor diffExecutor)
            : base(PlasticWindowBase.ZoomResizeBehaviour.Disabled)
        {
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;

            Width = DEFAULT_WIDTH;
            Height = DEFAULT_HEIGHT;
        }

        void VisualDiffPanel.ICloseListener.OnCloseButtonClicked()
        {
            Close();
        }

        /// <summary>
        /// Switching into visual mode needs no action here. Switching out of it opens the external
        /// tool on the files in mDiffData, using UTF-8 encoding. mDiffData is set only in ShowDiff,
        /// which is also the only place this window is passed to a panel as its mode listener.
        /// </summary>
        void IDiffModeListener.OnDiffModeChanged(bool isVisualMode)
        {
            if (isVisualMode)
                return;

            mDiffExecutor.ShowDifferences(
                mDiffData.Left.File, mDiffData.Right.File,
                mDiffData.Left.SymbolicName, mDiffData.Right.SymbolicName,
                mToolInfo.GetComparisonMethodExternalTool(), mDiffData.Extension,
                Encoding.UTF8, false);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Only one of the two panels is created per window, so the other one is null.
            mVisualDiffPanel?.Dispose();
            mVisualMergePanel?.Dispose();
            base.OnClosed(e);
        }

        void ShowDiff(TreeNode baseTree, TreeNode dstTree, List<Difference> differences)
        {
            DiffResult diffResult = new DiffResult();
            diffResult.Differences.AddRange(differences);

            // Base is placed on the left and destination on the right, and the title is built from
            // their file names.
            mDiffData = BuildDiffViewerData(baseTree, dstTree);
            Title = DiffWindowTitle.GetWindowTitle(mDiffData.Left.SymbolicName, mDiffData.Right.SymbolicName);

            mVisualDiffPanel = new VisualDiffPanel(this, this);
            mVisualDiffPanel.SetClosable(true);
            mVisualDiffPanel.SetInfo(
                mDiffData,
                new SemanticDiffInfo(baseTree, dstTree, mToolInfo.FileLanguage, diffResult),
                new SaveGuiClientConfig());
            ((VisualDiffControl.IUnchangedListener)mVisualDiffPanel).Hide();

            Content = mVisualDiffPanel;
        }

        void ShowMerge(
            TreeNode srcTree,
            TreeNode baseTree,
            TreeNode dstTree,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs)
        {
            // The title lists the file names in source, base, destination order, for example "a.cs
            // - a.cs - a.cs".
            Title = string.Join(" - ", GetFileName(srcTree), GetFileName(baseTree), GetFileName(dstTree));

            mVisualMergePanel = new VisualMergePanel(
                srcTree, baseTree, dstTree, srcDiffs, dstDiffs,
                mToolInfo.FileLanguage, new SaveGuiClientConfig());

            Content = mVisualMergePanel;
        }

        DiffViewerData BuildDiffViewerData(TreeNode baseTree, TreeNode dstTree)
        {
            DiffViewerData result = new DiffViewerData();
            result.Left.File = baseTree.Declaration.FileName;
            result.Left.SymbolicName = GetFileName(baseTree);
            result.Right.File = dstTree.Declaration.FileName;
            result.Right.SymbolicName = GetFileName(dstTree);
            // The extension is taken from the destination path, for example ".cs", and is passed
            // to the external tool together with the files.
            result.Extension = Path.GetExtension(result.Right.File);
            return result;
        }

        static string GetFileName(TreeNode tree)
        {
            // Reads the FileName of the root declaration, so the tree must be non-null.
            return Path.GetFileName(tree.Declaration.FileName);
        }

        VisualDiffPanel mVisualDiffPanel;
        VisualMergePanel mVisualMergePanel;
        DiffViewerData mDiffData;

        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;

        const int DEFAULT_WIDTH = 1000;
        const int DEFAULT_HEIGHT = 700;
    }
}
