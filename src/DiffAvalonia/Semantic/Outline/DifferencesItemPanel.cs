/*
 * Builds one row of a semantic differences outline: an icon and header line for the changed
 * declaration, an optional description, and a strip of small action buttons. The two factories set
 * up the row for either the main differences tree or the find-matches tree. The constructor stores
 * every dependency and builds the layout at once. ProcessActionButtons then picks which buttons
 * are visible, while the strip as a whole only appears while the pointer is over a row that has a
 * matcher. Find Matches creates a FindMatchesPanel and hands it to the host, and Match, Unmatch
 * and Diff pass the work to the matcher or the diff tool.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Common;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using XDiffGui.Semantic;
using XDiffGui;

using DiffAvalonia.Semantic.IconPrinters;
using DiffAvalonia.Semantic.Outline.Matching;
using SemanticMergeAvalonia.Merge;

namespace DiffAvalonia.Semantic.Outline
{
    internal class DifferencesItemPanel : Panel, System.IDisposable
    {
        /// <summary>
        /// Builds a row for the main differences tree. It has no difference to match against and no
        /// match listener, and the row is not flagged for the find-matches tree, so only Find
        /// Matches or Unmatch can become visible.
        /// </summary>
        internal static DifferencesItemPanel BuildForDifferencesTree(
            Difference difference,
            IHeaderPrinter headerPrinter,
            DifferenceDescriptionResolver descriptionResolver,
            IIconPrinter iconPrinter,
            IDiffMatcher matcher,
            FindMatchesPanel.IResetDiffPanel resetDiffPanel,
            IShowFindMatchesPanel showFindMatchesPanel,
            Contributor contributor,
            SemanticDiffInfo semanticDiffInfo,
            IList<Conflict> solvedConflicts,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            return new DifferencesItemPanel(
                null,
                difference,
                headerPrinter,
                descriptionResolver,
                iconPrinter,
                matcher,
                null,
                resetDiffPanel,
                showFindMatchesPanel,
                contributor,
                semanticDiffInfo,
                solvedConflicts,
                toolInfo,
                diffExecutor,
                false);
        }

        /// <summary>
        /// Builds a candidate row for the find-matches tree: diffToMatch is the difference being
        /// paired and targetDifference is this candidate. Passing true makes Match and Diff
        /// visible, and matchListener must be non-null because MatchButton_Click calls it without a
        /// check.
        /// </summary>
        internal static DifferencesItemPanel BuildForFindMatchesTree(
            Difference diffToMatch,
            Difference targetDifference,
            IHeaderPrinter headerPrinter,
            DifferenceDescriptionResolver descriptionResolver,
            IIconPrinter iconPrinter,
            IDiffMatcher matcher,
            FindMatchesPanel.IMatchListener matchListener,
            FindMatchesPanel.IResetDiffPanel resetDiffPanel,
            IShowFindMatchesPanel showFindMatchesPanel,
            Contributor contributor,
            SemanticDiffInfo semanticDiffInfo,
            IList<Conflict> solvedConflicts,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            return new DifferencesItemPanel(
                diffToMatch,
                targetDifference,
                headerPrinter,
                descriptionResolver,
                iconPrinter,
                matcher,
                matchListener,
                resetDiffPanel,
                showFindMatchesPanel,
                contributor,
                semanticDiffInfo,
                solvedConflicts,
                toolInfo,
                diffExecutor,
                true);
        }

        /// <summary>
        /// Detaches the four click handlers that BuildComponents registered through the same
        /// catcher.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mFindMatchesButton, FindMatchButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUnmatchButton, UnmatchButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMatchButton, MatchButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffButton, DiffButton_Click);
        }

        public override void ApplyTemplate()
        {
            // The base template is applied first. The enclosing TreeDataGridRow is then looked up
            // through the visual tree, so the row gets hover highlighting once this panel sits
            // inside it.
            base.ApplyTemplate();

            TreeDataGridRow row =
                this.FindAncestorOfType<TreeDataGridRow>();

            TreeDataGrids.AddRowHoverHighlight(row);
        }

        /// <summary>
        /// The button strip is shown on hover only when a matcher exists. Without one the buttons
        /// never appear, whatever visibility ProcessActionButtons gave them.
        /// </summary>
        protected override void OnPointerEntered(PointerEventArgs e)
        {
            if (mMatcher == null)
                return;

            ShowButtons();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            HideButtons();
        }

        /// <summary>
        /// Sets which buttons inside the still-hidden strip are visible. Find-matches rows always
        /// get Match and Diff. Differences-tree rows need both a matcher and a solved-conflicts
        /// list, or every button stays hidden. The resolver's actions then choose between Find
        /// Matches and Unmatch, which exclude each other, so if both actions are returned the later
        /// one in the list wins.
        /// </summary>
        private void ProcessActionButtons()
        {
            if (IsForFindMatchesTree())
            {
                mMatchButton.IsVisible = true;
                mDiffButton.IsVisible = true;
                return;
            }

            if (mMatcher == null)
                return;

            if (mSolvedConflicts == null)
                return;

            // Source maps to the Source container and any other contributor maps to Destination.
            DiffContainerType contributorIndex =
                mContributor == Contributor.Source ?
                    DiffContainerType.Source :
                    DiffContainerType.Destination;

            // With no diff info the null-conditional gives a null int?, and null > 0 is false, so
            // both flags become false.
            bool hasAddedDifferences = mSemanticDiffInfo?.DiffResult.Added.Count > 0;
            bool hasDeletedDifferences = mSemanticDiffInfo?.DiffResult.Deleted.Count > 0;

            IList<DifferenceAction> actions =
                DifferenceActionResolver.GetActionsWithMatchUnmatch(
                    mTargetDifference, contributorIndex, mSolvedConflicts, hasAddedDifferences,
                        hasDeletedDifferences);

            // Actions other than FindMatch and Unmatch leave the buttons unchanged.
            foreach (DifferenceAction action in actions)
            {
                switch (action)
                {
                    case DifferenceAction.FindMatch:
                        mFindMatchesButton.IsVisible = true;
                        mUnmatchButton.IsVisible = false;
                        break;
                    case DifferenceAction.Unmatch:
                        mFindMatchesButton.IsVisible = false;
                        mUnmatchButton.IsVisible = true;
                        break;
                }
            }
        }

        private void ShowButtons()
        {
            mButtonsPanel.IsVisible = true;
        }

        private void HideButtons()
        {
            mButtonsPanel.IsVisible = false;
        }

        private void FindMatchButton_Click(object sender, RoutedEventArgs e)
        {
            // The panel is created on the first click and reused on later clicks, so it keeps its
            // state between them.
            if (mFindMatchesPanel == null)
                mFindMatchesPanel = new FindMatchesPanel(
                    mSemanticDiffInfo,
                    mContributor,
                    mTargetDifference,
                    mMatcher,
                    mResetDiffPanel,
                    mShowFindMatchesPanel,
                    mToolInfo,
                    mDiffExecutor,
                    mSolvedConflicts);

            mShowFindMatchesPanel.Show(mFindMatchesPanel);
        }

        private void UnmatchButton_Click(object sender, RoutedEventArgs e)
        {
            // Unmatch expects the target to be a DiffChanged, and any other Difference type makes
            // this cast throw.
            mMatcher?.UnMatch(mContributor, (DiffChanged)mTargetDifference);
        }

        private void MatchButton_Click(object sender, RoutedEventArgs e)
        {
            // The listener is told before the matcher pairs diffToMatch with this candidate, so it
            // runs first whatever the match then does.
            mMatchListener.OnDifferenceMatched();

            mMatcher?.Match(mContributor, mDiffToMatch, mTargetDifference);
        }

        private void DiffButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a diff of the declaration being matched against this candidate's declaration.
            // Any exception is shown to the user as an error message with its text and does not
            // propagate.
            try
            {
                ConflictDiffToolExecutor.ShowConflictDifferences(
                    mDiffToMatch.Declaration,
                    mTargetDifference.Declaration,
                    mToolInfo,
                    mHeaderPrinter,
                    mDiffExecutor);
            }
            catch (System.Exception ex)
            {
                GuiMessage.ShowError(ex.Message);
            }
        }

        private bool IsForFindMatchesTree()
        {
            return this.mIsForFindMatchesTree;
        }

        /// <summary>
        /// Lays out a vertical stack (header line plus description) next to the button strip and
        /// gives the stack a tooltip that joins both texts. All four buttons start hidden, and
        /// ProcessActionButtons runs last because it needs every button to exist.
        /// </summary>
        void BuildComponents()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;

            Declaration declaration = DeclarationBuilder.GetDeclaration(mTargetDifference);

            string declarationHeader = mHeaderPrinter.Print(declaration);

            string description = DeclarationBuilder.GenerateDescription(
                mTargetDifference,
                mDescriptionResolver);

            ToolTip.SetTip(panel, GetToolTipText(declarationHeader, description));

            IImage icon = mIconPrinter.GetImage(declaration);

            Panel declarationArea = BuildDeclarationArea(icon, declarationHeader);
            TextBlock descriptionArea = BuildDescriptionArea(description);

            panel.Children.Add(declarationArea);
            panel.Children.Add(descriptionArea);

            mFindMatchesButton = CreateMiniButton(
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.FindMatchesDifferenceAllTreeButton));

            mFindMatchesButton.IsVisible = false;
            mFindMatchesButton.Margin = new Thickness(LABEL_LEFT_MARGIN, 1, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mFindMatchesButton, FindMatchButton_Click);

            mUnmatchButton = CreateMiniButton(
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.UnmatchDifferenceAllTreeButton));

            mUnmatchButton.IsVisible = false;
            mUnmatchButton.Margin = new Thickness(LABEL_LEFT_MARGIN, 1, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mUnmatchButton, UnmatchButton_Click);

            mMatchButton = CreateMiniButton(
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.MatchDifferenceFindMatchesTreeButton));

            mMatchButton.IsVisible = false;
            mMatchButton.Margin = new Thickness(LABEL_LEFT_MARGIN, 1, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mMatchButton, MatchButton_Click);

            mDiffButton = CreateMiniButton(
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.DiffDifferenceFindMatchesTreeButton));

            mDiffButton.IsVisible = false;
            mDiffButton.Margin = new Thickness(LABEL_LEFT_MARGIN, 1, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mDiffButton, DiffButton_Click);

            // The strip starts hidden whatever each button's own visibility is; OnPointerEntered
            // and OnPointerExited toggle it.
            mButtonsPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight * 2,
                IsVisible = false
            };

            mButtonsPanel.Children.Add(mFindMatchesButton);
            mButtonsPanel.Children.Add(mUnmatchButton);
            mButtonsPanel.Children.Add(mMatchButton);
            mButtonsPanel.Children.Add(mDiffButton);

            DockPanel dockPanel = new DockPanel()
            {
                Margin = new Thickness(DEFAULT_MARGIN, 0)
            };

            dockPanel.AddChildren(null, null, panel, mButtonsPanel, null);

            Children.Add(dockPanel);

            // A transparent brush, unlike no background at all, makes the empty area of the panel
            // hit-testable, so pointer enter and exit fire over the whole row.
            Background = Brushes.Transparent;

            ProcessActionButtons();
        }

        static TextBlock BuildDescriptionArea(string description)
        {
            TextBlock descriptionArea = TextBlocks.CreateDescriptionTextBlock(
                description);

            // The left margin is DECLARATION_ICON_TOP_MARGIN × 7 = 21, which equals IMAGE_SIZE 16
            // plus LABEL_LEFT_MARGIN 5. The description therefore starts at the same x as the
            // header text above it.
            descriptionArea.Margin = new Thickness(
                DECLARATION_ICON_TOP_MARGIN * 7,
                LABEL_TOP_MARGIN,
                LABEL_RIGHT_MARGIN,
                0);

            // A null or empty description is hidden so it takes no vertical space.
            descriptionArea.IsVisible = !string.IsNullOrEmpty(description);
            return descriptionArea;
        }

        static Panel BuildDeclarationArea(IImage declarationIcon, string declarationHeader)
        {
            DockPanel panel = new DockPanel();

            // The icon is fixed at 16×16 whatever the size of the source image.
            Image image = Images.CreateImage(declarationIcon);
            image.Margin = new Thickness(0, DECLARATION_ICON_TOP_MARGIN, 0, 0);
            image.VerticalAlignment = VerticalAlignment.Center;
            image.Width = IMAGE_SIZE;
            image.Height = IMAGE_SIZE;

            TextBlock header = TextBlocks.CreateTextBlock();
            header.Margin = new Thickness(
                LABEL_LEFT_MARGIN,
                LABEL_TOP_MARGIN,
                LABEL_RIGHT_MARGIN,
                0);
            header.Text = declarationHeader;

            panel.AddChildren(null, image, header, null, null);

            return panel;
        }

        /// <summary>
        /// Joins the texts for the tooltip: for example, header "void Foo()" with description
        /// "Moved" gives two lines, and a null or empty description leaves only the header.
        /// </summary>
        static string GetToolTipText(string declarationHeader, string description)
        {
            string toolTipText = declarationHeader;
            if (!string.IsNullOrEmpty(description))
                toolTipText += System.Environment.NewLine + description;

            return toolTipText;
        }

        /// <summary>
        /// Makes a compact button: MinHeight 0 lets it shrink below any theme minimum, the 5/3
        /// padding keeps it tight, and the font uses the theme's TrialInfoLink size.
        /// </summary>
        static Button CreateMiniButton(string content)
        {
            Button button = AppUiFramework.ControlBuilder.Buttons.CreateButton();
            button.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.TrialInfoLink);
            button.Content = content;
            button.MinHeight = 0;
            button.Padding = new Thickness(5, 3, 5, 3);
            return button;
        }

        /// <summary>
        /// Implemented by the host that displays a FindMatchesPanel in place of the tree;
        /// DifferencesPanel implements it.
        /// </summary>
        internal interface IShowFindMatchesPanel
        {
            void Show(Control findMatchesPanel);
        }

        StackPanel mButtonsPanel;
        Button mFindMatchesButton;
        Button mUnmatchButton;
        Button mMatchButton;
        Button mDiffButton;

        /// <summary>
        /// Null until the first Find Matches click, then reused.
        /// </summary>
        FindMatchesPanel mFindMatchesPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Null for differences-tree rows and set only by BuildForFindMatchesTree.
        /// </summary>
        readonly Difference mDiffToMatch;
        readonly Difference mTargetDifference;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly DifferenceDescriptionResolver mDescriptionResolver;
        readonly IIconPrinter mIconPrinter;
        /// <summary>
        /// When null, the button strip never appears on hover.
        /// </summary>
        readonly IDiffMatcher mMatcher;
        readonly FindMatchesPanel.IMatchListener mMatchListener;
        readonly FindMatchesPanel.IResetDiffPanel mResetDiffPanel;
        readonly IShowFindMatchesPanel mShowFindMatchesPanel;
        readonly Contributor mContributor;
        readonly SemanticDiffInfo mSemanticDiffInfo;
        /// <summary>
        /// When null, a differences-tree row shows neither Find Matches nor Unmatch.
        /// </summary>
        readonly IList<Conflict> mSolvedConflicts;
        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly bool mIsForFindMatchesTree;

        const double LABEL_LEFT_MARGIN = 5;
        const double LABEL_TOP_MARGIN = 4;
        const double LABEL_RIGHT_MARGIN = 1;
        const double DECLARATION_ICON_TOP_MARGIN = 3;
        const double IMAGE_SIZE = 16;

        const double DEFAULT_MARGIN = 2;

        /// <summary>
        /// The constructor is private, so rows are only made through the two factories.
        /// BuildComponents runs immediately, so the target difference, header printer, description
        /// resolver and icon printer must already be usable here.
        /// </summary>
        DifferencesItemPanel(
            Difference diffToMatch,
            Difference targetDifference,
            IHeaderPrinter headerPrinter,
            DifferenceDescriptionResolver descriptionResolver,
            IIconPrinter iconPrinter,
            IDiffMatcher matcher,
            FindMatchesPanel.IMatchListener matchListener,
            FindMatchesPanel.IResetDiffPanel resetDiffPanel,
            IShowFindMatchesPanel showFindMatchesPanel,
            Contributor contributor,
            SemanticDiffInfo semanticDiffInfo,
            IList<Conflict> solvedConflicts,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            bool isForFindMatchesTree)
        {
            mDiffToMatch = diffToMatch;
            mTargetDifference = targetDifference;
            mHeaderPrinter = headerPrinter;
            mDescriptionResolver = descriptionResolver;
            mIconPrinter = iconPrinter;
            mMatcher = matcher;
            mMatchListener = matchListener;
            mResetDiffPanel = resetDiffPanel;
            mShowFindMatchesPanel = showFindMatchesPanel;
            mContributor = contributor;
            mSemanticDiffInfo = semanticDiffInfo;
            mSolvedConflicts = solvedConflicts;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mIsForFindMatchesTree = isForFindMatchesTree;

            BuildComponents();
        }
    }
}
