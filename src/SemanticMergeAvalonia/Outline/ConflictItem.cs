/*
 * Shows one merge conflict as a bordered card with a description, a row per side (source and
 * destination) holding an icon, text and a diff button, a row of action and resolution buttons,
 * and a resolution status badge. The constructor builds the controls, attaches click handlers and
 * fills them from the conflict. When the card is reused, OnDataContextChanged swaps in the new
 * conflict, or detaches the handlers when the context is not a conflict. ConflictUpdated is the
 * single repaint path: it rewrites texts and icons and recomputes which buttons are visible.
 * Resolving runs the resolver through a thread waiter and repaints the card once it finishes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Merge;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.VisualDiff;
using Codice.Client.Common.Threading;
using SemanticMergeAvalonia.Merge;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Outline
{
    /// <summary>
    /// Every click handler reads mConflict when it runs, so replacing that field through
    /// DataContext points every button at the new conflict without rewiring anything.
    /// </summary>
    internal class ConflictItem : Border
    {
        /// <summary>
        /// These accessors expose inner controls to code outside the card; the resolution text
        /// lives inside the nested ResolutionTextPanel.
        /// </summary>
        internal TextBlock ResolutionText { get { return mResolutionTextPanel.ResolutionTextBlock; } }
        internal Button ResolveKeepSrcButton { get { return mResolveKeepSrcButton; } }
        internal Button ResolveKeepDstButton { get { return mResolveKeepDstButton; } }
        internal Button ExplainMoveButton { get { return mExplainMoveButton; } }

        internal Button DiffConflictButton { get { return mDiffConflictButton; } }

        internal ConflictItem(
            Window window,
            Conflict conflict,
            IMoveExplanationCalculator moveExplanationCalculator,
            IConflictResolver conflictResolver,
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            IDifferencesExecutor diffExecutor)
        {
            mWindow = window;
            // mConflict must be set before BuildComponents runs, because BuildConflictButtonsPanel
            // calls UpdateConflictButtons, which reads mConflict to choose the visible buttons.
            mConflict = conflict;
            mConflictResolver = conflictResolver;
            mToolInfo = toolInfo;
            mHeaderPrinter = headerPrinter;
            mDiffExecutor = diffExecutor;
            mMoveExplanationCalculator = moveExplanationCalculator;

            BuildComponents();

            // BuildComponents only sets button visibility, so this first repaint fills the
            // description, icons, side texts and resolution badge.
            ConflictUpdated();
        }

        /// <summary>
        /// Detaches the same nine handlers that SetEvents attaches and clears the flag, so the next
        /// Conflict data context attaches them again exactly once.
        /// </summary>
        internal void UnsetEvents()
        {
            mAreEventsSet = false;

            mEventExceptionsCatcher.UnsetClickEvent(mSrcDiffButton, SrcDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDstDiffButton, DstDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffConflictButton, DiffConflict_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResolveKeepDstButton, ResolveKeepDst_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResolveKeepSrcButton, ResolveKeepSrc_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResolveRenameButton, ResolveRename_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResolveMergeButton, ResolveMerge_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResolveTwoWayMergeButton, ResolveTwoWayMerge_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mExplainMoveButton, ExplainMove_Click);
        }

        /// <summary>
        /// A DataContext that is null or not a Conflict detaches the handlers and leaves the
        /// previous conflict's content on screen. A Conflict reattaches the handlers only if they
        /// were removed, then repaints.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            Conflict conflict = DataContext as Conflict;

            if (conflict == null)
            {
                UnsetEvents();
                return;
            }

            // SetEvents already ran from BuildComponents, so this guard keeps the handlers from
            // being attached a second time.
            if (!mAreEventsSet)
                SetEvents();

            mConflict = conflict;
            ConflictUpdated();
        }

        /// <summary>
        /// Repaints the whole card from mConflict and is called after construction, after a
        /// DataContext change, after a successful resolution and after the destination diff is
        /// shown.
        /// </summary>
        void ConflictUpdated()
        {
            mConflictDescriptionText.Text = mConflict.Description;

            mSrcDiffInitialsIcon.Source = PlasticImages.GetImage(
                DifferenceHelper.GetDiffInitialsImage(mConflict.SrcDiff));
            mSrcDiffText.Text = mConflict.SrcDiff.Description;

            mDstDiffInitialsIcon.Source = PlasticImages.GetImage(
                DifferenceHelper.GetDiffInitialsImage(mConflict.DstDiff));
            mDstDiffText.Text = mConflict.DstDiff.Description;

            // The per-side diff buttons appear only for CHANGED differences, because their
            // handlers need a DiffChanged to get a base declaration to compare against.
            mSrcDiffButton.IsVisible = mConflict.SrcDiff.Type ==
                Codice.CM.SemanticMerge.DifferenceType.CHANGED;
            mDstDiffButton.IsVisible = mConflict.DstDiff.Type ==
                Codice.CM.SemanticMerge.DifferenceType.CHANGED;

            UpdateConflictButtons();
            mResolutionTextPanel.SetResolutionText(
                ResolvedConflictStatus.GetStatus(mConflict));
        }

        /// <summary>
        /// Hides all seven action buttons, then shows those that ConflictActions lists for this
        /// conflict; actions without a mapped button are skipped. Resolve buttons are added only
        /// while the conflict is unresolved, so after resolving, only the diff or explain buttons
        /// can remain.
        /// </summary>
        void UpdateConflictButtons()
        {
            HideConflictAndResolveConflictButtons();

            foreach (ConflictAction action in
                ConflictActions.GetActionsForConflict(mConflict))
            {
                Button button = GetButtonForConflict(action);

                if (button == null)
                    continue;

                button.IsVisible = true;
            }

            if (mConflict.IsResolved())
                return;

            foreach (ResolveConflictAction action in
                ConflictActions.GetResolveActionsForConflict(mConflict))
            {
                Button button = GetButtonForResolveConflict(action);

                if (button == null)
                    continue;

                button.IsVisible = true;
            }
        }

        /// <summary>
        /// The side diff buttons, mSrcDiffButton and mDstDiffButton, are not touched here; their
        /// visibility follows the difference type in ConflictUpdated.
        /// </summary>
        void HideConflictAndResolveConflictButtons()
        {
            mDiffConflictButton.IsVisible = false;
            mResolveKeepDstButton.IsVisible = false;
            mResolveKeepSrcButton.IsVisible = false;
            mResolveRenameButton.IsVisible = false;
            mResolveMergeButton.IsVisible = false;
            mResolveTwoWayMergeButton.IsVisible = false;
            mExplainMoveButton.IsVisible = false;
        }

        /// <summary>
        /// Returns null for any action that has no button on this card, which the caller treats as
        /// skip.
        /// </summary>
        Button GetButtonForConflict(ConflictAction action)
        {
            switch (action)
            {
                case ConflictAction.DIFF_CONFLICT:
                    return mDiffConflictButton;
                case ConflictAction.EXPLAIN_MOVE:
                    return mExplainMoveButton;
            }

            return null;
        }

        /// <summary>
        /// Same mapping for resolution actions; any value not listed yields null and is skipped.
        /// </summary>
        Button GetButtonForResolveConflict(ResolveConflictAction action)
        {
            switch (action)
            {
                case ResolveConflictAction.KEEP_DST:
                    return mResolveKeepDstButton;
                case ResolveConflictAction.KEEP_SRC:
                    return mResolveKeepSrcButton;
                case ResolveConflictAction.RENAME:
                    return mResolveRenameButton;
                case ResolveConflictAction.MERGE:
                    return mResolveMergeButton;
                case ResolveConflictAction.TWO_WAY_MERGE:
                    return mResolveTwoWayMergeButton;
            }

            return null;
        }

        /// <summary>
        /// The resolver runs through the thread waiter, and the second delegate runs after it
        /// finishes. On an exception, the error is shown and the card keeps its old state;
        /// otherwise, the card repaints so the badge and buttons reflect the resolution. newName is
        /// always wrapped in a one-element array, which holds null for every action except RENAME.
        /// </summary>
        internal void ResolveConflict(
            ResolveConflictAction resolutionAction,
            string newName = null)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                delegate
                {
                    mConflictResolver.ResolveConflict(
                        mConflict, 
                        resolutionAction, new string[] { newName });
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    ConflictUpdated();
                });
        }

        /// <summary>
        /// Compares the source side's declaration directly with the destination side's declaration.
        /// </summary>
        void DiffConflict_Click(object sender, RoutedEventArgs e)
        {
            ConflictDiffToolExecutor.ShowConflictDifferences(
                mConflict.SrcDiff.Declaration, mConflict.DstDiff.Declaration,
                mToolInfo, mHeaderPrinter, mDiffExecutor);
        }

        /// <summary>
        /// Compares the destination's base declaration with its current one, then repaints the
        /// card. A destination difference that is not a DiffChanged does nothing.
        /// </summary>
        void DstDiffButton_Click(object sender, RoutedEventArgs e)
        {
            DiffChanged dstDiff = mConflict.DstDiff as DiffChanged;

            if (dstDiff == null)
                return;

            ConflictDiffToolExecutor.ShowConflictDifferences(
                dstDiff.BaseDeclaration, dstDiff.Declaration,
                mToolInfo, mHeaderPrinter, mDiffExecutor);
            ConflictUpdated();
        }

        void ResolveKeepDst_Click(object sender, RoutedEventArgs e)
        {
            ResolveConflict(ResolveConflictAction.KEEP_DST);
        }

        void ResolveKeepSrc_Click(object sender, RoutedEventArgs e)
        {
            ResolveConflict(ResolveConflictAction.KEEP_SRC);
        }

        void ResolveMerge_Click(object sender, RoutedEventArgs e)
        {
            ResolveConflict(ResolveConflictAction.MERGE);
        }

        /// <summary>
        /// Because this handler is async void, nothing awaits it, so exceptions are caught and
        /// handled here. The dialog opens prefilled with the destination identifier. A null or
        /// empty result, as on cancel, leaves the conflict untouched.
        /// </summary>
        async void ResolveRename_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string newName = await RenameDeclarationDialog.RenameDeclarationAsync(
                    mWindow,
                    mConflict.DstDiff.Declaration.Identifier);

                if (string.IsNullOrEmpty(newName))
                    return;

                ResolveConflict(ResolveConflictAction.RENAME, newName);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void ResolveTwoWayMerge_Click(object sender, RoutedEventArgs e)
        {
            ResolveConflict(ResolveConflictAction.TWO_WAY_MERGE);
        }

        /// <summary>
        /// Compares the source's base declaration with its current one. A source difference that is
        /// not a DiffChanged does nothing.
        /// </summary>
        void SrcDiffButton_Click(object sender, RoutedEventArgs e)
        {
            DiffChanged srcDiff = mConflict.SrcDiff as DiffChanged;

            if (srcDiff == null)
                return;

            ConflictDiffToolExecutor.ShowConflictDifferences(
                srcDiff.BaseDeclaration, srcDiff.Declaration,
                mToolInfo, mHeaderPrinter, mDiffExecutor);
        }

        /// <summary>
        /// Precondition: mConflict must be a MovedMovedConflict, because the cast below throws
        /// otherwise. The explanation opens in a separate window shown with Show, without waiting
        /// for it to close.
        /// </summary>
        void ExplainMove_Click(object sender, RoutedEventArgs e)
        {
            MoveMoveExplanation moveMoveExplanation =
                mMoveExplanationCalculator.GetMoveMoveExplanation(
                    (MovedMovedConflict)mConflict);

            VisualDiffWindow visualDiffWindow = new VisualDiffWindow(
                mToolInfo, mHeaderPrinter, moveMoveExplanation, mDiffExecutor);
            visualDiffWindow.Show();
        }

        /// <summary>
        /// A status badge inside the card. A non-empty resolution text shows in warning colors; a
        /// null or empty text shows the localized unresolved message on an error background.
        /// </summary>
        class ResolutionTextPanel : Border
        {
            internal TextBlock ResolutionTextBlock { get { return mResolutionTextBlock; } }

            internal ResolutionTextPanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                CornerRadius = ThemeCornerRadius.GetCornerRadius(
                    ThemeCornerRadius.Name.Value0);
                mResolutionTextBlock = TextBlocks.CreateTextBlock();
                mResolutionTextBlock.TextWrapping = TextWrapping.Wrap;
                mResolutionTextBlock.Margin = new Thickness(5, 2);
                mResolutionTextBlock.Foreground = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.Text_Warning);
                mResolutionTextBlock.FontSize =
                    ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Title6);

                Child = mResolutionTextBlock;
            }

            /// <summary>
            /// The text comes from ResolvedConflictStatus.GetStatus, and an empty value is taken to
            /// mean the conflict is still unresolved.
            /// </summary>
            internal void SetResolutionText(string resolutionText)
            {
                if (string.IsNullOrEmpty(resolutionText))
                {
                    SetUnresolved();
                    return;
                }

                mResolutionTextBlock.Text = resolutionText;
                Background = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.Control_Background_Warning);
            }

            void SetUnresolved()
            {
                mResolutionTextBlock.Text = SemanticLocalization.GetString(
                    SemanticLocalization.Name.ResolveConflictsUnresolved);
                Background = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.Control_Background_Error);
            }

            TextBlock mResolutionTextBlock;
        }

        /// <summary>
        /// Creates one action button with its localized caption and a minimum height of 22.
        /// </summary>
        static Button BuildConflictButton(SemanticLocalization.Name text)
        {
            Button result = Buttons.CreateButton(SemanticLocalization.GetString(text));
            result.MinHeight = 22;
            return result;
        }

        /// <summary>
        /// The AddRange order sets the left-to-right button order, independent of the order in
        /// which the fields are created. The UpdateConflictButtons call depends on mConflict
        /// already being assigned.
        /// </summary>
        Panel BuildConflictButtonsPanel()
        {
            mDiffConflictButton = BuildConflictButton(SemanticLocalization.Name.DiffConflict);
            mResolveKeepDstButton = BuildConflictButton(SemanticLocalization.Name.KeepDestinationButtonText);
            mResolveKeepSrcButton = BuildConflictButton(SemanticLocalization.Name.KeepSourceButtonText);
            mResolveRenameButton = BuildConflictButton(SemanticLocalization.Name.EditButtonText);
            mResolveMergeButton = BuildConflictButton(SemanticLocalization.Name.MergeButtonText);
            mResolveTwoWayMergeButton = BuildConflictButton(SemanticLocalization.Name.TwoWayMergeButtonText);
            mExplainMoveButton = BuildConflictButton(SemanticLocalization.Name.ExplainButtonText);

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            stackPanel.Spacing = 5;
            stackPanel.Children.AddRange(new[]
            {
                mDiffConflictButton,
                mExplainMoveButton,
                mResolveKeepSrcButton,
                mResolveKeepDstButton,
                mResolveRenameButton,
                mResolveMergeButton,
                mResolveTwoWayMergeButton
            });

            UpdateConflictButtons();

            return stackPanel;
        }

        /// <summary>
        /// Builds one side's row, a fixed-height row of 26 with a 16x16 icon. The icon, text and
        /// button come back through out parameters so BuildComponents can store them in the source
        /// or destination fields.
        /// </summary>
        DockPanel BuildDiffPanel(
            out Image initialsIcon,
            out TextBlock descriptionText,
            out Button diffButton)
        {
            initialsIcon = new Image();
            initialsIcon.Height = IMAGE_SIZE;
            initialsIcon.Width = IMAGE_SIZE;
            initialsIcon.VerticalAlignment = VerticalAlignment.Center;

            descriptionText = TextBlocks.CreateTextBlock();
            descriptionText.VerticalAlignment = VerticalAlignment.Center;
            descriptionText.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

            diffButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.DiffConflict));
            diffButton.MinHeight = 0;
            DockPanel result = new DockPanel();
            result.Height = DIFF_PANEL_HEIGHT;
            result.Margin = new Thickness(0, 0, 0, 3);
            result.AddChildren(null, new Control[] { initialsIcon, descriptionText }, null, new[] { diffButton });

            return result;
        }

        /// <summary>
        /// Sets the flag before attaching so that OnDataContextChanged sees the handlers as
        /// present.
        /// </summary>
        void SetEvents()
        {
            mAreEventsSet = true;

            mEventExceptionsCatcher.SetClickEvent(mSrcDiffButton, SrcDiffButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mDstDiffButton, DstDiffButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mDiffConflictButton, DiffConflict_Click);
            mEventExceptionsCatcher.SetClickEvent(mResolveKeepDstButton, ResolveKeepDst_Click);
            mEventExceptionsCatcher.SetClickEvent(mResolveKeepSrcButton, ResolveKeepSrc_Click);
            mEventExceptionsCatcher.SetClickEvent(mResolveRenameButton, ResolveRename_Click);
            mEventExceptionsCatcher.SetClickEvent(mResolveMergeButton, ResolveMerge_Click);
            mEventExceptionsCatcher.SetClickEvent(mResolveTwoWayMergeButton, ResolveTwoWayMerge_Click);
            mEventExceptionsCatcher.SetClickEvent(mExplainMoveButton, ExplainMove_Click);
        }

        /// <summary>
        /// Builds the whole tree, then attaches the handlers last, after every button field exists.
        /// SetEvents would fail on a null button if it ran earlier.
        /// </summary>
        void BuildComponents()
        {
            Margin = new Thickness(15, 10, 15, 0);

            mConflictDescriptionText = TextBlocks.CreateTextBlock();
            mConflictDescriptionText.TextWrapping = TextWrapping.WrapWithOverflow;
            mConflictDescriptionText.FontWeight = FontWeight.SemiBold;
            mConflictDescriptionText.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom * 2;
            // This Wrap setting replaces the WrapWithOverflow value assigned three lines above.
            mConflictDescriptionText.TextWrapping = TextWrapping.Wrap;

            DockPanel srcDiffPanel = BuildDiffPanel(
                out mSrcDiffInitialsIcon,
                out mSrcDiffText,
                out mSrcDiffButton);

            DockPanel dstDiffPanel = BuildDiffPanel(
                out mDstDiffInitialsIcon,
                out mDstDiffText,
                out mDstDiffButton);

            Panel conflictButtonsPanel = BuildConflictButtonsPanel();
            conflictButtonsPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            mResolutionTextPanel = new ResolutionTextPanel();
            mResolutionTextPanel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            mResolutionTextPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            DockPanel rootPanel = new DockPanel();

            rootPanel.AddChildren(null, null, mConflictDescriptionText, null,
                                  new Control[] { mResolutionTextPanel, conflictButtonsPanel, dstDiffPanel, srcDiffPanel });

            BorderBrush = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Control_Line_Default);
            Child = rootPanel;

            SetEvents();
        }

        const double IMAGE_SIZE = 16f;
        const int DIFF_PANEL_HEIGHT = 26;

        /// <summary>
        /// Whether the click handlers are currently attached; it is switched only by SetEvents and
        /// UnsetEvents.
        /// </summary>
        bool mAreEventsSet;

        /// <summary>
        /// Handlers are attached and detached through this one instance, so removal must go through
        /// it as well.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Window mWindow;
        Conflict mConflict;

        readonly SemanticToolInfo mToolInfo;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IDifferencesExecutor mDiffExecutor;

        readonly IConflictResolver mConflictResolver;
        readonly IMoveExplanationCalculator mMoveExplanationCalculator;

        TextBlock mConflictDescriptionText;
        ResolutionTextPanel mResolutionTextPanel;
        TextBlock mSrcDiffText, mDstDiffText;
        Image mSrcDiffInitialsIcon, mDstDiffInitialsIcon;
        Button mSrcDiffButton, mDstDiffButton;

        Button mDiffConflictButton;
        Button mResolveKeepDstButton, mResolveKeepSrcButton, mResolveRenameButton,
            mResolveMergeButton, mResolveTwoWayMergeButton, mExplainMoveButton;
    }
}
