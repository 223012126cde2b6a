/*
 * Shows the semantic differences of one file side as a tree, or a message when there are none,
 * inside a container that can swap the tree for a find-matches panel. Selecting a difference in
 * the tree sends it and the file identifier to the navigator. Rows reach back to this panel
 * through the two interfaces it implements, to show a find-matches panel and later to restore the
 * tree. Diff info must be set through SetDifferencesInfo or SetMergeInfo before the tree shows
 * anything, because it starts hidden.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using XDiffGui;

using DiffAvalonia.Semantic.Outline.Matching;
using SemanticMergeAvalonia.Merge;

namespace DiffAvalonia.Semantic.Outline
{
    internal class DifferencesPanel : DockPanel, FindMatchesPanel.IResetDiffPanel,
        DifferencesItemPanel.IShowFindMatchesPanel
    {
        /// <summary>
        /// Used when matching is possible. The navigator is not set here, so
        /// SetDifferencesTreeListener must supply it before a row is selected, because the
        /// selection handler calls it.
        /// </summary>
        internal DifferencesPanel(
            Contributor contributor,
            IDiffMatcher matcher,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            mContributor = contributor;
            mMatcher = matcher;
            BuildComponents(toolInfo, diffExecutor);
        }

        /// <summary>
        /// Navigation-only panel: with no matcher, tool info or executor, its rows never show
        /// action buttons.
        /// </summary>
        internal DifferencesPanel(ISemanticDifferencesNavigator diffsNavigator)
        {
            mDiffsNavigator = diffsNavigator;
            BuildComponents(null, null);
        }

        internal void SetDifferencesTreeListener(ISemanticDifferencesNavigator diffsNavigator)
        {
            mDiffsNavigator = diffsNavigator;
        }

        internal void SetDifferencesInfo(SemanticDiffInfo semanticDiffInfo)
        {
            // Passing no solved conflicts means rows skip the Find Matches and Unmatch buttons.
            SetMergeInfo(semanticDiffInfo, null);
        }

        internal void ClearDifferencesInfo()
        {
            // Hides both the tree and the empty message, so nothing is shown until new info
            // arrives.
            mDifferencesTree.Clear();
            mEmptyDifferencesTextBlock.IsVisible = false;
            mDifferencesTree.Tree.IsVisible = false;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetTemplateAppliedEvent(
                mDifferencesTree.Tree, Tree_TemplateApplied);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mDifferencesTree.Tree.RowSelection,
                TreeSelection_SelectionChanged);

            mDifferencesTree.Dispose();
        }

        internal void SetMergeInfo(
            SemanticDiffInfo semanticDiffInfo,
            IList<Conflict> solvedConflicts)
        {
            // The file identifier is recorded before the empty check, so later navigations always
            // use the latest file.
            mFileIdentifier = semanticDiffInfo.DstTree.Declaration.FileIdentifier;

            // With zero differences only the message is made visible, and the method returns
            // before the tree is updated or shown.
            if (semanticDiffInfo.DiffResult.Differences.Count == 0)
            {
                mEmptyDifferencesTextBlock.IsVisible = true;
                return;
            }

            mDifferencesTree.Update(semanticDiffInfo, solvedConflicts);
            mDifferencesTree.Tree.IsVisible = true;
            // Puts the tree back in the container, replacing any find-matches panel that was open.
            Reset();
        }

        void FindMatchesPanel.IResetDiffPanel.Reset()
        {
            Reset();
        }

        void DifferencesItemPanel.IShowFindMatchesPanel.Show(Control findMatchesPanel)
        {
            // The find-matches panel takes the container's Height and replaces the tree; Reset
            // brings the tree back.
            findMatchesPanel.Height = mTreeContainer.Height;

            mTreeContainer.Children.Clear();
            mTreeContainer.Children.Add(findMatchesPanel);
        }

        void Reset()
        {
            mTreeContainer.Children.Clear();
            mTreeContainer.Children.Add(mDifferencesTree.Tree);
        }

        void Tree_TemplateApplied(object sender, TemplateAppliedEventArgs e)
        {
            // Runs once the tree's template exists, so its scroll viewer is available. Disabling
            // horizontal scrolling keeps content at the visible width.
            ScrollViewer scrollViewer = (ScrollViewer)mDifferencesTree.Tree.Scroll;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        void TreeSelection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            // Selections that are not a Difference are ignored.
            if (!(mDifferencesTree.GetSelectedDifference() is Difference difference))
                return;

            mDiffsNavigator.GoToDifference(difference, mFileIdentifier);
        }

        void BuildComponents(SemanticToolInfo toolInfo, IDifferencesExecutor diffExecutor)
        {
            mEmptyDifferencesTextBlock = TextBlocks.CreateTextBlock(
                XDiffLocalization.GetString(
                    XDiffLocalization.Name.NoDifferencesFoundMessage));

            mEmptyDifferencesTextBlock.Margin = new Thickness(LABEL_MARGIN);
            mEmptyDifferencesTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mEmptyDifferencesTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mEmptyDifferencesTextBlock.IsVisible = false;

            // Due to a bug in the tree view, the  texboxes will size to the full size of the tree 
            // when doing VerticalAlignment.Stretch.  This affects the header column
            // at least. To avoid this behavior, we added a container panel in the middle so 
            // it can size on its own.
            mTreeContainer = new Panel();

            mDifferencesTree = new DifferencesTree(
                mContributor,
                mMatcher,
                this,
                this,
                toolInfo,
                diffExecutor);

            mDifferencesTree.Tree.IsVisible = false;

            mEventExceptionsCatcher.SetTemplateAppliedEvent(
                mDifferencesTree.Tree, Tree_TemplateApplied);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mDifferencesTree.Tree.RowSelection,
                TreeSelection_SelectionChanged);

            mTreeContainer.Children.Add(mDifferencesTree.Tree);

            this.AddChildren(mEmptyDifferencesTextBlock, null, mTreeContainer, null, null);

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextViewBackground);
        }

        TextBlock mEmptyDifferencesTextBlock;

        DifferencesTree mDifferencesTree;
        Panel mTreeContainer;

        /// <summary>
        /// Sent with every navigation request.
        /// </summary>
        string mFileIdentifier;

        ISemanticDifferencesNavigator mDiffsNavigator;

        readonly Contributor mContributor;
        readonly IDiffMatcher mMatcher;

        const double LABEL_MARGIN = 5;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
