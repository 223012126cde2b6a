/*
 * Shows a diff's semantic differences as a one-column, single-select tree. The top-level rows are
 * difference categories, and each category lists its differences as child rows. Update stores the
 * diff info, builds the printers and description resolver for its language, replaces the items and
 * expands every category. The cell template reads those fields when it builds each difference row,
 * so Update must run before any difference row appears. Each difference row panel is queued, and
 * Clear or Dispose drain that queue and dispose the panels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using PlasticGui;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Utils;

using DiffAvalonia.Semantic.IconPrinters;
using DiffAvalonia.Semantic.Outline.Matching;

using SemanticMergeAvalonia.Merge;
using XDiffGui;
using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.Outline
{
    internal class DifferencesTree
    {
        internal TreeDataGrid Tree { get { return mTree; } }

        /// <summary>
        /// Only stores the collaborators and builds an empty tree. The printers, resolver, diff
        /// info and solved conflicts stay null until Update supplies a diff.
        /// </summary>
        internal DifferencesTree(
            Contributor contributor,
            IDiffMatcher matcher,
            FindMatchesPanel.IResetDiffPanel resetDiffPanel,
            DifferencesItemPanel.IShowFindMatchesPanel showFindMatchesPanel,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            mContributor = contributor;
            mMatcher = matcher;
            mResetDiffPanel = resetDiffPanel;
            mShowFindMatchesPanel = showFindMatchesPanel;

            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;

            mTree = ControlBuilder.TreeDataGrids.CreateTreeDataGrid(new Avalonia.Thickness(0, 1, 0, 1));
            mTree.ShowColumnHeaders = false;
            mTree.BorderThickness = new Avalonia.Thickness(0);

            mSource = BuildTreeSource();

            ((ITreeSelectionModel)mSource.Selection).SingleSelect = true;

            // The source is assigned between BeginInit and EndInit, so the control finishes its
            // initialization once, with the source already set.
            mTree.BeginInit();
            mTree.Source = mSource;
            mTree.EndInit();
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected row is a category. Any other
        /// selected node is cast to DifferenceNode to read its Difference.
        /// </summary>
        internal Difference GetSelectedDifference()
        {
            if (mTree.RowSelection.SelectedItems.Count == 0)
                return null;

            ITreeViewNode node = (ITreeViewNode)mTree.RowSelection.SelectedItem;

            if (node is DifferenceCategory)
                return null;

            return ((DifferenceNode)node).Difference;
        }

        /// <summary>
        /// Replaces the items with an empty array first, so the tree shows no rows, and then
        /// disposes every queued row panel.
        /// </summary>
        internal void Clear()
        {
            mSource.Items = Array.Empty<ITreeViewNode>();

            DisposeItems();
        }

        /// <summary>
        /// Unlike Clear, leaves the items in place but disposes the tree source after draining the
        /// panel queue.
        /// </summary>
        internal void Dispose()
        {
            DisposeItems();

            mSource.Dispose();
        }

        /// <summary>
        /// These fields are assigned before Items changes because difference rows, built from the
        /// new items, read them through CreateDifferencePanel. Panels from an earlier diff are not
        /// disposed here; they stay queued until Clear or Dispose.
        /// </summary>
        internal void Update(
            SemanticDiffInfo semanticDiffInfo,
            IList<Conflict> solvedConflicts)
        {
            mSemanticDiffInfo = semanticDiffInfo;
            mSolvedConflicts = solvedConflicts;

            mDescriptionResolver = new DifferenceDescriptionResolver(
                semanticDiffInfo.SrcTree,
                semanticDiffInfo.DstTree);

            mIconPrinter = IconPrinterFactory.CreateIconPrinter(
                semanticDiffInfo.Language);

            mHeaderPrinter = HeaderPrinterFactory.CreateHeaderPrinter(
                semanticDiffInfo.Language);

            List<DifferenceCategory> categories =
                DifferencesTreeBuilder.BuildDifferencesCategories(
                    semanticDiffInfo.DiffResult);

            mSource.Items = categories.Cast<ITreeViewNode>().ToList();

            // Expands each top-level category by its index. For example, three categories expand
            // IndexPath(0), IndexPath(1) and IndexPath(2), so every difference is visible at once.
            for(int i = 0; i < mSource.Items.Count(); i++)
                mSource.Expand(new IndexPath(i));
        }

        void DisposeItems()
        {
            // Dequeues and disposes one panel at a time until the queue is empty, so a second call
            // does nothing.
            while (mDisposableItems.TryDequeue(out IDisposable disposable))
            {
                disposable.Dispose();
            }
        }

        HierarchicalTreeDataGridSource<ITreeViewNode> BuildTreeSource()
        {
            var result = new HierarchicalTreeDataGridSource<ITreeViewNode>(
                new List<ITreeViewNode>());

            result.Columns.Add(BuildTemplateColumn());

            return result;
        }

        IColumn<ITreeViewNode> BuildTemplateColumn()
        {
            // The expander column wraps the template column. GetChildren supplies the child rows,
            // and the predicate shows an expander only when a node reports more than zero
            // children. A star width of 1 lets the single column fill the row.
            return new HierarchicalExpanderColumn<ITreeViewNode>(
                new TemplateColumn<ITreeViewNode>(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.SemanticDifferences),
                    new FuncDataTemplate<ITreeViewNode>(BuildCellControl),
                    width: new GridLength(1, GridUnitType.Star)),
                x => GetChildren(x),
                x => x.GetChildrenCount() > 0);
        }

        /// <summary>
        /// A null node gets no control. Categories get a static icon-and-label panel, and any other
        /// node is treated as a DifferenceNode.
        /// </summary>
        Control BuildCellControl(ITreeViewNode node, INameScope ns)
        {
            if (node == null)
                return null;

            if (node is DifferenceCategory)
                return CreateDifferenceCategoryPanel((DifferenceCategory)node);

            return CreateDifferencePanel(((DifferenceNode)node).Difference);
        }

        Panel CreateDifferencePanel(Difference difference)
        {
            var result = DifferencesItemPanel.BuildForDifferencesTree(
                difference,
                mHeaderPrinter,
                mDescriptionResolver,
                mIconPrinter,
                mMatcher,
                mResetDiffPanel,
                mShowFindMatchesPanel,
                mContributor,
                mSemanticDiffInfo,
                mSolvedConflicts,
                mToolInfo,
                mDiffExecutor);

            // Every panel built here is enqueued. If the tree rebuilds a row for the same
            // difference, the new panel is enqueued again.
            mDisposableItems.Enqueue(result);

            return result;
        }

        static Panel CreateDifferenceCategoryPanel(DifferenceCategory category)
        {
            var result = new DockPanel();
            // The category row has a 2-unit left and right margin. The label adds 5 units after
            // the 16-by-16 icon, with 3 units on top and 1 on the right.
            result.Margin = new Avalonia.Thickness(DEFAULT_MARGIN, 0, DEFAULT_MARGIN, 0);

            var image = ControlBuilder.Images.CreateImage(category.Type.GetCategoryImage());
            image.VerticalAlignment = VerticalAlignment.Center;
            image.Width = IMAGE_SIZE;
            image.Height = IMAGE_SIZE;

            var label = ControlBuilder.TextBlocks.CreateTextBlock();
            label.VerticalAlignment = VerticalAlignment.Center;
            label.TextWrapping = TextWrapping.Wrap;
            label.Margin = new Avalonia.Thickness(LABEL_LEFT_MARGIN, LABEL_TOP_MARGIN, LABEL_RIGHT_MARGIN, 0);

            // The localized group text is filled with the category name and the category's
            // difference count. For example, a category holding 4 differences shows its name
            // together with 4.
            label.Text = XDiffLocalization.GetString(
                XDiffLocalization.Name.SemanticDifferencesGroup,
                DifferenceCategory.GetCategoryName(category.Type),
                category.Differences.Count);

            result.AddChildren(null, image, label);

            return result;
        }

        static List<ITreeViewNode> GetChildren(ITreeViewNode node)
        {
            // Differences are leaves, so they return no children. Any other node is cast to
            // DifferenceCategory.
            if (node is DifferenceNode)
                return null;

            return ((DifferenceCategory)node).GetChildren();
        }

        readonly TreeDataGrid mTree;

        readonly HierarchicalTreeDataGridSource<ITreeViewNode> mSource;

        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;

        IIconPrinter mIconPrinter;
        IHeaderPrinter mHeaderPrinter;
        DifferenceDescriptionResolver mDescriptionResolver;
        SemanticDiffInfo mSemanticDiffInfo;
        IList<Conflict> mSolvedConflicts;
        readonly Contributor mContributor;
        readonly IDiffMatcher mMatcher;
        readonly FindMatchesPanel.IResetDiffPanel mResetDiffPanel;
        readonly DifferencesItemPanel.IShowFindMatchesPanel mShowFindMatchesPanel;

        const double LABEL_LEFT_MARGIN = 5d;
        const double LABEL_TOP_MARGIN = 3d;
        const double LABEL_RIGHT_MARGIN = 1d;
        const double IMAGE_SIZE = 16d;
        const double DEFAULT_MARGIN = 2d;

        /// <summary>
        /// Holds every difference panel built by the cell template until DisposeItems drains it.
        /// </summary>
        readonly ConcurrentQueue<IDisposable> mDisposableItems =
            new ConcurrentQueue<IDisposable>();
    }
}
