/*
 * Shows the screen for picking a counterpart to one difference: a header with a back button and a
 * bold title, above a FindMatchesTree that lists the candidate differences. The constructor stores
 * the diff info, the difference to match and the services the tree needs, then builds the controls
 * and fills the tree in one pass. The panel passes itself to the tree as the match listener, so a
 * completed match and the back button both end the same way, by calling the reset callback. Event
 * handlers are hooked through one EventExceptionsCatcher and must be unhooked through it in
 * Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

using DiffAvalonia.Semantic.Outline;
using SemanticMergeAvalonia.Merge;

namespace DiffAvalonia.Semantic.Outline.Matching
{
    internal class FindMatchesPanel : DockPanel, FindMatchesPanel.IMatchListener, IDisposable
    {
        /// <summary>
        /// Callback that takes the outline out of match-finding mode. Both the back button and a
        /// successful match call it.
        /// </summary>
        internal interface IResetDiffPanel
        {
            void Reset();
        }

        /// <summary>
        /// Raised by the tree's rows once a difference has been matched to a candidate.
        /// </summary>
        internal interface IMatchListener
        {
            void OnDifferenceMatched();
        }

        internal FindMatchesPanel(
            SemanticDiffInfo semanticDiffInfo,
            Contributor contributor,
            Difference diffToMatch,
            IDiffMatcher matcher,
            IResetDiffPanel resetDiffPanel,
            DifferencesItemPanel.IShowFindMatchesPanel showFindMatchesPanel,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IList<Conflict> solvedConflicts)
        {
            mSemanticDiffInfo = semanticDiffInfo;
            mContributor = contributor;
            mDiffToMatch = diffToMatch;
            mMatcher = matcher;
            mResetDiffPanel = resetDiffPanel;
            mShowFindMatchesPanel = showFindMatchesPanel;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mSolvedConflicts = solvedConflicts;

            // Builds the controls only after every field is set, because the tree built there
            // needs these values.
            BuildComponents();
        }

        /// <summary>
        /// Unhooks both handlers and disposes the tree, which disposes the row panels it created.
        /// Call it once the panel is no longer shown.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mBackButton, BackButton_Click);

            mEventExceptionsCatcher.UnsetTemplateAppliedEvent(
                mFindMatchesTree.Tree, Tree_TemplateApplied);

            mFindMatchesTree.Dispose();
        }

        /// <summary>
        /// A successful match leaves this panel in the same way the back button does.
        /// </summary>
        void IMatchListener.OnDifferenceMatched()
        {
            mResetDiffPanel.Reset();
        }

        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            mResetDiffPanel.Reset();
        }

        /// <summary>
        /// Disables horizontal scrolling so long rows stay within the panel width. It runs on
        /// TemplateApplied, when the grid's scroll viewer can be reached.
        /// </summary>
        void Tree_TemplateApplied(object sender, TemplateAppliedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)mFindMatchesTree.Tree.Scroll;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        void BuildComponents()
        {
            WrapPanel headerPanel = BuildHeaderPanel();

            // The panel passes itself as the match listener, so matches made inside the tree come
            // back to OnDifferenceMatched.
            mFindMatchesTree = new FindMatchesTree(
                mContributor, mMatcher, this,
                mResetDiffPanel,
                mShowFindMatchesPanel,
                mToolInfo, mDiffExecutor, mSolvedConflicts);

            // Hooked before Update and before the grid joins the panel, so the handler is in place
            // when the template is first applied.
            mEventExceptionsCatcher.SetTemplateAppliedEvent(
                mFindMatchesTree.Tree, Tree_TemplateApplied);

            // Fills the tree with candidates for mDiffToMatch. The tree's printers and resolver
            // are only created here, not in its constructor.
            mFindMatchesTree.Update(mSemanticDiffInfo, mDiffToMatch);

            this.AddChildren(
                headerPanel,
                null,
                mFindMatchesTree.Tree,
                null,
                null);
        }

        /// <summary>
        /// Builds the header row: the back arrow button, then the localized title in the theme's
        /// largest font size.
        /// </summary>
        WrapPanel BuildHeaderPanel()
        {
            WrapPanel panel = new WrapPanel();
            panel.Orientation = Avalonia.Layout.Orientation.Horizontal;

            mBackButton = ControlBuilder.Buttons.CreateButton();
            mBackButton.Content = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.ArrowLeftBig,
                    ThemeBrushes.Name.ForegroundColor),
                14);
            // With no minimum height, the button's height follows its small arrow image, so it
            // does not raise the header row.
            mBackButton.MinHeight = 0;
            // Doubles the default right margin to separate the arrow from the title.
            mBackButton.Margin = ControlBuilder.Margin.DefaultRight * 2;

            // Hooked through the catcher so Dispose can unhook the same handler.
            mEventExceptionsCatcher.SetClickEvent(
                mBackButton, BackButton_Click);

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            textBlock.FontWeight = Avalonia.Media.FontWeight.Bold;
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.X2Large);
            textBlock.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.SemanticMergeQualifyMatchesTitle);

            panel.Children.Add(mBackButton);
            panel.Children.Add(textBlock);
            return panel;
        }

        /// <summary>
        /// Created in BuildComponents and disposed in Dispose.
        /// </summary>
        FindMatchesTree mFindMatchesTree;
        Button mBackButton;

        readonly SemanticDiffInfo mSemanticDiffInfo;
        readonly Contributor mContributor;
        readonly Difference mDiffToMatch;
        readonly IDiffMatcher mMatcher;
        readonly IResetDiffPanel mResetDiffPanel;
        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly IList<Conflict> mSolvedConflicts;
        readonly DifferencesItemPanel.IShowFindMatchesPanel mShowFindMatchesPanel;

        /// <summary>
        /// One shared catcher is used to hook and unhook every handler in this panel.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
