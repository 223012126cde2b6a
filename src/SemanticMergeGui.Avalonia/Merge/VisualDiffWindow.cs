using System.Collections.Generic;

using AppUiFramework;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.VisualDiff;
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
            ShowData(VisualDiffSides.ForTrees(srcTree, dstTree, baseTree));
        }

        internal VisualDiffWindow(
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            MoveMoveExplanation explanation,
            IDifferencesExecutor diffExecutor)
            : this(toolInfo)
        {
            ShowData(VisualDiffSides.ForMove(explanation));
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

        void ShowData(VisualDiffSide[] sides)
        {
            Title = DiffWindowTitle.GetWindowTitle(sides[0].Name, sides[1].Name);

            DiffViewerData data = new DiffViewerData();
            data.Left = BuildEntry(sides[0]);
            data.Right = BuildEntry(sides[1]);

            mDiffControl.ShowData(data);
        }

        static EntryData BuildEntry(VisualDiffSide side)
        {
            EntryData result = new EntryData();
            result.SymbolicName = side.Name;
            result.File = side.File;
            result.Content = side.Text;
            return result;
        }

        readonly DiffControl mDiffControl;

        const int DEFAULT_WIDTH = 900;
        const int DEFAULT_HEIGHT = 600;
    }
}
