/*
 * Lists the differences that could be matched with one chosen difference, in a single-column
 * hierarchical TreeDataGrid. The constructor builds the grid and an empty source that allows only
 * single selection. Update then puts one category at the root, holding the opposite kind of
 * change, and expands it. Each row is drawn by a cell template: the category gets an icon and a
 * count label, and each candidate gets a DifferencesItemPanel. That item panel uses the printers
 * and resolver created in Update and receives the listener and callbacks passed to this class.
 * Each item panel created is queued until Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;
using Codice.Utils;

using DiffAvalonia.Semantic.IconPrinters;
using PlasticGui;
using SemanticMergeAvalonia.Merge;
using XDiffGui;
using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.Outline.Matching
{
    internal class FindMatchesTree
    {
        internal TreeDataGrid Tree { get { return mTree; } }

        internal FindMatchesTree(
            Contributor contributor,
            IDiffMatcher matcher,
            FindMatchesPanel.IMatchListener matchListener,
            FindMatchesPanel.IResetDiffPanel resetDiffPanel,
            DifferencesItemPanel.IShowFindMatchesPanel showFindMatchesPanel,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IList<Conflict> solvedConflicts)
        {
            mContributor = contributor;
            mMatcher = matcher;
            mMatchListener = matchListener;
            mResetDiffPanel = resetDiffPanel;
            mShowFindMatchesPanel = showFindMatchesPanel;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mSolvedConflicts = solvedConflicts;

            // The thickness sets a one-unit top and bottom border on the grid, and the next line
            // removes the grid's own border.
            mTree = ControlBuilder.TreeDataGrids.CreateTreeDataGrid(
                new Thickness(0, 1, 0, 1));

            // The grid has only one column, so no column header is shown.
            mTree.ShowColumnHeaders = false;
            mTree.BorderThickness = new Thickness(0);
            mSource = BuildTreeSource();
            ((ITreeSelectionModel)mSource.Selection).SingleSelect = true;

            // Assigning the source between BeginInit and EndInit lets the grid apply it in one
            // step.
            mTree.BeginInit();
            mTree.Source = mSource;
            mTree.EndInit();
        }

        /// <summary>
        /// Disposes all item panels created so far, then the source. Call it once, after the tree
        /// is no longer shown.
        /// </summary>
        internal void Dispose()
        {
            DisposeItems();
            mSource.Dispose();
        }

        /// <summary>
        /// Must run before any row is drawn: the cell template uses mDiffToMatch, mSemanticDiffInfo
        /// and the printers set here. It can be called again to show a different difference.
        /// </summary>
        internal void Update(
            SemanticDiffInfo diffInfo,
            Difference diffToMatch)
        {
            mDiffToMatch = diffToMatch;
            mSemanticDiffInfo = diffInfo;

            // An added difference is matched against deleted ones. Any other type, such as
            // deleted, is matched against added ones.
            List<Difference> candidateDifferences =
                diffToMatch.Type == DifferenceType.Added ?
                    diffInfo.DiffResult.Deleted :
                    diffInfo.DiffResult.Added;

            // The category type follows the same rule as the list, so its icon and name describe
            // the candidates shown, not the difference being matched.
            DifferenceCategory allMatchCategory =
                CreateItemCategory(
                    diffToMatch.Type == DifferenceType.Added ?
                        DifferenceCategoryType.Deleted :
                        DifferenceCategoryType.Added,
                    candidateDifferences);

            // Resolver, icon printer and header printer are created before Items is assigned,
            // because assigning Items can draw cells that use them.
            mDescriptionResolver = new DifferenceDescriptionResolver(
                diffInfo.SrcTree, diffInfo.DstTree);

            mIconPrinter = IconPrinterFactory.CreateIconPrinter(diffInfo.Language);
            mHeaderPrinter = HeaderPrinterFactory.CreateHeaderPrinter(diffInfo.Language);

            // A single root category holds every candidate.
            mSource.Items = new List<ITreeViewNode> { allMatchCategory };
            // Expands the root at index 0 so the candidates are visible without a click.
            mSource.Expand(new IndexPath(0));
        }

        /// <summary>
        /// Empties the queue and disposes each item panel in it. A panel is disposed only once,
        /// because it leaves the queue as it is taken.
        /// </summary>
        void DisposeItems()
        {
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

        /// <summary>
        /// The expander column wraps a template column of star width 1, so the single column fills
        /// the grid. Its header text is not shown, because column headers are off. Children come
        /// from GetChildren, and only nodes with a child count above zero get an expander.
        /// </summary>
        IColumn<ITreeViewNode> BuildTemplateColumn()
        {
            return new HierarchicalExpanderColumn<ITreeViewNode>(
                new TemplateColumn<ITreeViewNode>(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuDescription),
                    new FuncDataTemplate<ITreeViewNode>(BuildCellControl),
                    null,
                    new GridLength(
                        1,
                        GridUnitType.Star)),
                x => GetChildren(x),
                x => x.GetChildrenCount() > 0);
        }

        /// <summary>
        /// A category node gets a header panel. Any other node is cast to DifferenceNode, so
        /// another ITreeViewNode type would throw InvalidCastException.
        /// </summary>
        Control BuildCellControl(ITreeViewNode node, INameScope ns)
        {
            if (node == null)
                return null;

            if (node is DifferenceCategory treeCategory)
                return CreateDifferenceCategoryPanel(treeCategory);

            return CreateDifferencePanel(((DifferenceNode)node).Difference);
        }

        /// <summary>
        /// Sorts the given list in place by location, so the caller's list, here the one in
        /// diffInfo.DiffResult, is reordered too. It then wraps each difference in a node whose
        /// parent is the new category. An empty list yields a category with no children.
        /// </summary>
        static DifferenceCategory CreateItemCategory(
            DifferenceCategoryType type,
            List<Difference> differences)
        {
            differences.Sort(
                new DifferencesByLocationComparer());

            DifferenceCategory result = new DifferenceCategory(type);

            List<DifferenceNode> treeNodes = new List<DifferenceNode>();

            foreach (Difference difference in differences)
            {
                treeNodes.Add(new DifferenceNode(result, difference));
            }

            result.SetDifferences(treeNodes);
            return result;
        }

        /// <summary>
        /// Every call builds a new item panel and queues it for Dispose. Redrawing a cell adds
        /// another panel to the queue.
        /// </summary>
        Panel CreateDifferencePanel(Difference targetDifference)
        {
            DifferencesItemPanel result = DifferencesItemPanel.BuildForFindMatchesTree(
                mDiffToMatch, targetDifference,
                mHeaderPrinter,
                mDescriptionResolver,
                mIconPrinter,
                mMatcher,
                mMatchListener,
                mResetDiffPanel,
                mShowFindMatchesPanel,
                mContributor,
                mSemanticDiffInfo,
                mSolvedConflicts,
                mToolInfo,
                mDiffExecutor);

            mDisposableItems.Enqueue(result);

            return result;
        }

        /// <summary>
        /// Lays out a 16-unit category icon next to a wrapping label. The label passes the category
        /// name and its difference count to the localized title format.
        /// </summary>
        static Panel CreateDifferenceCategoryPanel(DifferenceCategory category)
        {
            DockPanel result = new DockPanel();

            result.Margin = new Thickness(2, 0, 2, 0);

            Image image = ControlBuilder.Images.CreateImage(
                category.Type.GetCategoryImage());

            image.VerticalAlignment = VerticalAlignment.Center;
            image.Width = IMAGE_SIZE;
            image.Height = IMAGE_SIZE;

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Margin = new Thickness(
                LABEL_LEFT_MARGIN,
                LABEL_TOP_MARGIN,
                LABEL_RIGHT_MARGIN,
                0);

            textBlock.Text = XDiffLocalization.GetString(
                XDiffLocalization.Name.DifferenceCategoryTitle,
                DifferenceCategory.GetCategoryName(category.Type),
                category.Differences.Count);

            result.AddChildren(
                null,
                image,
                textBlock,
                null,
                null);

            return result;
        }

        /// <summary>
        /// A DifferenceNode is a leaf, so it returns null. Any other node is treated as a category.
        /// </summary>
        static List<ITreeViewNode> GetChildren(ITreeViewNode node)
        {
            if (node is DifferenceNode)
                return null;

            return ((DifferenceCategory)node).GetChildren();
        }

        const double LABEL_LEFT_MARGIN = 5;
        const double LABEL_TOP_MARGIN = 3;
        const double LABEL_RIGHT_MARGIN = 1;
        const double IMAGE_SIZE = 16;
        const double DEFAULT_MARGIN = 2;

        /// <summary>
        /// Holds every item panel created by the cell template until DisposeItems.
        /// </summary>
        readonly ConcurrentQueue<IDisposable> mDisposableItems =
            new ConcurrentQueue<IDisposable>();

        /// <summary>
        /// Null until the first Update.
        /// </summary>
        IIconPrinter mIconPrinter;
        IHeaderPrinter mHeaderPrinter;
        DifferenceDescriptionResolver mDescriptionResolver;
        SemanticDiffInfo mSemanticDiffInfo;
        Difference mDiffToMatch;
        readonly Contributor mContributor;
        readonly IDiffMatcher mMatcher;
        readonly FindMatchesPanel.IMatchListener mMatchListener;
        readonly FindMatchesPanel.IResetDiffPanel mResetDiffPanel;
        readonly DifferencesItemPanel.IShowFindMatchesPanel mShowFindMatchesPanel;
        IList<Conflict> mSolvedConflicts;
        readonly TreeDataGrid mTree;
        readonly HierarchicalTreeDataGridSource<ITreeViewNode> mSource;
        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;
    }
}
