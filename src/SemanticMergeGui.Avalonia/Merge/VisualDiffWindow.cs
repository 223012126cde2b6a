using System.Collections.Generic;

using AppUiFramework;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using DiffAvalonia;

using XDiffGui;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class VisualDiffWindow : PlasticWindowBase
    {
        internal DiffControl DiffControl { get { return mDiffControl; } }

        internal VisualDiffWindow(
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            TreeNode srcTree,
            TreeNode dstTree,
            TreeNode baseTree,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs,
            IDifferencesExecutor diffExecutor)
            : this(toolInfo)
        {
            TreeNode leftTree = srcTree ?? baseTree;

            ShowData(
                BuildFileEntry(leftTree.Declaration.FileName),
                BuildFileEntry(dstTree.Declaration.FileName));
        }

        internal VisualDiffWindow(
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            MoveMoveExplanation explanation,
            IDifferencesExecutor diffExecutor)
            : this(toolInfo)
        {
            ShowData(
                BuildContentEntry(explanation.Conflict.SrcDiff.Declaration),
                BuildContentEntry(explanation.Conflict.DstDiff.Declaration));
        }

        VisualDiffWindow(SemanticToolInfo toolInfo)
            : base(PlasticWindowBase.ZoomResizeBehaviour.Disabled)
        {
            Width = DEFAULT_WIDTH;
            Height = DEFAULT_HEIGHT;

            mDiffControl = new DiffControl(
                this, null, null,
                toolInfo.GetComparisonMethodExternalTool(),
                null, null, null, null, null, false);

            Content = mDiffControl;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            mDiffControl.Dispose();
            base.OnClosed(e);
        }

        void ShowData(EntryData left, EntryData right)
        {
            Title = DiffWindowTitle.GetWindowTitle(left.SymbolicName, right.SymbolicName);

            DiffViewerData data = new DiffViewerData();
            data.Left = left;
            data.Right = right;

            mDiffControl.ShowData(data);
        }

        static EntryData BuildFileEntry(string file)
        {
            EntryData result = new EntryData();
            result.File = file;
            result.SymbolicName = System.IO.Path.GetFileName(file);
            return result;
        }

        static EntryData BuildContentEntry(Declaration declaration)
        {
            EntryData result = new EntryData();
            result.SymbolicName = declaration.FullName;
            result.Content = declaration.GetText();
            return result;
        }

        readonly DiffControl mDiffControl;

        const int DEFAULT_WIDTH = 900;
        const int DEFAULT_HEIGHT = 600;
    }
}
