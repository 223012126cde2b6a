/*
 * Hosts a three-way semantic merge view built from source, base and destination trees plus the two
 * diff lists. The whole drawing is rebuilt from these stored inputs each time the
 * unchanged-elements mode changes. ShowView runs a fixed pipeline: a mode-specific drawing adapter
 * converts trees and links, a customizer applies default drawing properties, the merge layout
 * calculator positions everything, and the result goes to the VisualDiffControl. The control calls
 * back through IUnchangedListener to show, hide or group unchanged elements. Selecting an adorner
 * on its canvas runs a code diff for that selection.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.SemanticMerge;
using Codice.Tree;

using DiffAvalonia.Semantic.Visual.Controls;
using DiffAvalonia.Semantic.Visual.Drawing;
using DiffAvalonia.Semantic.Visual.DrawingObjects;
using DiffAvalonia.Semantic.Visual.Layout;

using XDiffGui;

namespace DiffAvalonia.Semantic.Visual
{
    internal class VisualMergePanel : DockPanel,
        VisualDiffControl.IUnchangedListener
    {
        internal VisualMergePanel(
            TreeNode srcTree,
            TreeNode baseTree,
            TreeNode dstTree,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs,
            Language language,
            IComparisonMethodListener comparisonMethodListener)
        {
            mSrcTree = srcTree;
            mBaseTree = baseTree;
            mDstTree = dstTree;
            mSrcDiffs = srcDiffs;
            mDstDiffs = dstDiffs;
            mLanguage = language;

            // This executor is built once from the trees passed in, and ShowView never replaces
            // it, so code diffs do not depend on the current visual mode.
            mDiffCodeExecutor = new DiffCodeFromAdornerExecutor(
                srcTree, baseTree, dstTree, language,
                language.GetFileExtension(), comparisonMethodListener);

            mVisualDiffControl = new VisualDiffControl(this);
            mVisualDiffControl.VisualDiffCanvas.AdornerSelected += DiffFromAdornerSelected;
            Children.Add(mVisualDiffControl);

            // The first drawing hides unchanged elements and is built after the control has been
            // added to the panel.
            mVisualDiffControl.SelectUnchangedView();
            ShowView(VisualMode.HideUnchanged);
        }

        internal void Dispose()
        {
            mVisualDiffControl.VisualDiffCanvas.AdornerSelected -= DiffFromAdornerSelected;
            mVisualDiffControl.Dispose();
        }

        void VisualDiffControl.IUnchangedListener.Show()
        {
            ShowView(VisualMode.ShowUnchanged);
        }

        void VisualDiffControl.IUnchangedListener.Hide()
        {
            ShowView(VisualMode.HideUnchanged);
        }

        void VisualDiffControl.IUnchangedListener.Group()
        {
            ShowView(VisualMode.GroupUnchanged);
        }

        void ShowView(VisualMode mode)
        {
            // Every call starts from the stored trees and diffs and produces a new
            // VisualDiffTrees; nothing is carried over from the previous mode's drawing.
            DrawingAdapter drawingAdapter = DrawingAdapterFactory.GetDrawingAdapter(
                mode, mSrcDiffs, mDstDiffs, mLanguage);

            VisualDiffTrees tree = new VisualDiffTrees
            {
                SrcTree = drawingAdapter.AdaptSrcTree(mSrcTree),
                BaseTree = drawingAdapter.AdaptBaseTree(mBaseTree),
                DstTree = drawingAdapter.AdaptDstTree(mDstTree),
                SrcTitle = drawingAdapter.SrcTitle,
                BaseTitle = drawingAdapter.BaseTitle,
                DstTitle = drawingAdapter.DstTitle,
                SrcDrawingLinks = drawingAdapter.SrcDrawingLinks,
                DstDrawingLinks = drawingAdapter.DstDrawingLinks
            };

            DrawingCustomizer drawCustomizer = new DrawingCustomizer(
                DrawingProperties.GetByDefault(), mLanguage);

            // All five parts are customized before PerformLayout runs on the assembled tree.
            drawCustomizer.Customize(tree.SrcTree);
            drawCustomizer.Customize(tree.BaseTree);
            drawCustomizer.Customize(tree.DstTree);
            drawCustomizer.Customize(tree.SrcDrawingLinks);
            drawCustomizer.Customize(tree.DstDrawingLinks);

            new MergeLayoutCalculator().PerformLayout(tree);

            mVisualDiffControl.SetVisualMergeTree(tree);
        }

        void DiffFromAdornerSelected(
            SelectedAdornersDrawingTree selectedAdornersDrawingTree,
            KeyModifiers keyModifiers)
        {
            // Any failure in the code diff is passed to ExceptionsHandler instead of escaping from
            // the canvas event.
            try
            {
                mDiffCodeExecutor.Execute(selectedAdornersDrawingTree);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        readonly TreeNode mSrcTree;
        readonly TreeNode mBaseTree;
        readonly TreeNode mDstTree;
        readonly List<Difference> mSrcDiffs;
        readonly List<Difference> mDstDiffs;
        readonly Language mLanguage;

        readonly VisualDiffControl mVisualDiffControl;
        readonly DiffCodeFromAdornerExecutor mDiffCodeExecutor;
    }
}
