/*
 * A horizontal toolbar strip holding previous and next buttons around a conflict counter label,
 * together with the navigation logic behind them. A ConflictNavigation keeps the conflict list and
 * current position. Each navigation method asks it for a target and, when one exists, SetConflict
 * loads that conflict's file, marks it in contributors and result, scrolls through the declaration
 * synchronizer and refreshes the label. ICurrentConflictUpdater lets other views move the current
 * conflict from a conflict, a contributor line or a result line. SetDeclarationSynchronizer must
 * be called before navigation reaches SetConflict, which uses the synchronizer.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.Tree;

using SemanticMergeAvalonia.Merge;

using DiffImages = DiffAvalonia.XDiffImages;

namespace SemanticMergeAvalonia.ToolBar
{
    class NavigationPanel : StackPanel, ICurrentConflictUpdater
    {
        internal TextBlock ConflictLabel { get { return mConflictLabel; } }
        internal Button PreviousConflictButton { get { return mPreviousConflictButton; } }
        internal Button NextConflictButton { get { return mNextConflictButton; } }

        /// <summary>
        /// Child controls and their handlers are built immediately, but the declaration
        /// synchronizer is left unset until SetDeclarationSynchronizer.
        /// </summary>
        internal NavigationPanel(
            IConflictsNavigator conflictsNavigator,
            IMultiFileUpdater multiFileUpdater)
        {
            mConflictsNavigator = conflictsNavigator;
            mMultiFileUpdater = multiFileUpdater;

            mNavigation = new ConflictNavigation();

            BuildComponents();
        }

        internal void SetDeclarationSynchronizer(IDeclarationSynchronizer synchronizer)
        {
            mDeclarationSynchronizer = synchronizer;
        }

        /// <summary>
        /// The unsolved count is stored first because both the label and the button colors read it.
        /// Replacing the conflicts does not move the view to any conflict.
        /// </summary>
        internal void UpdateConflicts(
            List<ConflictContainer> conflicts,
            int numUnsolvedConflicts,
            ThreeWayVirtualLinesMapping mapping,
            TreeNode resultTree)
        {
            mNumUnsolvedConflicts = numUnsolvedConflicts;

            mNavigation.UpdateConflicts(conflicts, mapping, resultTree);

            UpdateConflictLabel();
            UpdateUnsolvedConflictNavigationButtonColors();
        }

        internal ConflictContainer GetCurrentConflict()
        {
            return mNavigation.GetCurrentConflict();
        }

        /// <summary>
        /// Like the other navigation methods, this returns without changes when the navigation
        /// yields no conflict.
        /// </summary>
        internal void SelectConflict()
        {
            ConflictContainer conflict = mNavigation.SelectConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void FirstConflict()
        {
            ConflictContainer conflict = mNavigation.FirstConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void PreviousConflict()
        {
            ConflictContainer conflict = mNavigation.PreviousConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        /// <summary>
        /// Returns early when there are no conflicts, before asking for the current one.
        /// </summary>
        internal void CurrentConflict()
        {
            if (mNavigation.GetNumConflicts() == 0)
                return;

            ConflictContainer conflict = mNavigation.GetCurrentConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void NextConflict()
        {
            ConflictContainer conflict = mNavigation.NextConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void LastConflict()
        {
            ConflictContainer conflict = mNavigation.LastConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void PreviousUnsolvedConflict()
        {
            ConflictContainer conflict = mNavigation.PreviousUnsolvedConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        internal void NextUnsolvedConflict()
        {
            ConflictContainer conflict = mNavigation.NextUnsolvedConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        /// <summary>
        /// Detaches the three handlers attached in BuildComponents, through the same catcher and
        /// with the same handler methods.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mPreviousConflictButton, PreviousConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNextConflictButton, NextConflictButton_Click);
            mEventExceptionsCatcher.UnsetPointerReleasedEvent(
                mConflictLabel, ConflictLabel_MouseDown);
        }

        /// <summary>
        /// The view is moved only when the navigation reports that the current conflict was set;
        /// otherwise nothing is redrawn.
        /// </summary>
        void ICurrentConflictUpdater.SetCurrentConflict(Conflict conflict)
        {
            if (!mNavigation.SetCurrentConflict(conflict))
                return;

            CurrentConflict();
        }

        void ICurrentConflictUpdater.SetCurrentConflictFromContributors(
            Contributor contributor,
            int line)
        {
            if (!mNavigation.SetCurrentConflictFromContributors(contributor, line))
                return;

            CurrentConflict();
        }

        void ICurrentConflictUpdater.SetCurrentConflictFromResult(int line)
        {
            if (!mNavigation.SetCurrentConflictFromResult(line))
                return;

            CurrentConflict();
        }

        /// <summary>
        /// The navigator gets the current-conflict contributor ranges and only the bare result
        /// range, while the synchronizer gets the general contributor ranges and the whole result
        /// range object. Either result value may be null when no result range exists.
        /// </summary>
        void SetConflict(ConflictContainer conflict)
        {
            mMultiFileUpdater.UpdateFile(conflict);

            ResultDeclarationRange resultRange = mNavigation.GetDeclarationRangeForResult(conflict);

            mConflictsNavigator.SetCurrentConflict(
                conflict,
                mNavigation.GetCurrentConflictDeclarationRangeForContributors(conflict),
                resultRange != null ? resultRange.Range : null);

            mDeclarationSynchronizer.GoToLine(
                mNavigation.GetDeclarationRangeForContributors(conflict), resultRange);

            UpdateConflictLabel();
        }

        void UpdateConflictLabel()
        {
            mConflictLabel.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.MergeCurrentAndTotalConflictsNumber,
                mNavigation.CurrentConflictIndex,
                mNavigation.GetNumConflicts(),
                mNumUnsolvedConflicts);
        }

        /// <summary>
        /// With no unsolved conflicts the arrows use the normal icon brush; otherwise they use the
        /// important-conflict brush.
        /// </summary>
        void UpdateUnsolvedConflictNavigationButtonColors()
        {
            if (mNumUnsolvedConflicts == 0)
            {
                UpdateButtonImageSource(
                    mPreviousConflictButton,
                    DiffImages.Name.ButtonDiffPrevious,
                    ThemeBrushes.Name.Icon);

                UpdateButtonImageSource(
                    mNextConflictButton,
                    DiffImages.Name.ButtonDiffNext,
                    ThemeBrushes.Name.Icon);
            }
            else
            {
                UpdateButtonImageSource(
                    mPreviousConflictButton,
                    DiffImages.Name.ButtonDiffPrevious,
                    ThemeBrushes.Name.IconApprovalConflictImportant);

                UpdateButtonImageSource(
                    mNextConflictButton,
                    DiffImages.Name.ButtonDiffNext,
                    ThemeBrushes.Name.IconApprovalConflictImportant);
            }
        }

        /// <summary>
        /// Requires the button's Content to be an Image, as created in BuildComponents; any other
        /// content makes the cast throw.
        /// </summary>
        static void UpdateButtonImageSource(
            Button button, DiffImages.Name imageName, ThemeBrushes.Name brushName)
        {
            ((Image)button.Content).Source = DiffImages.GetImage(imageName, brushName);
        }

        void PreviousConflictButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            PreviousConflict();
        }

        void NextConflictButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            NextConflict();
        }

        /// <summary>
        /// Clicking the label re-applies the current conflict, taking the view back to it.
        /// </summary>
        void ConflictLabel_MouseDown(object sender, EventArgs e)
        {
            ConflictContainer conflict = mNavigation.GetCurrentConflict();

            if (conflict == null)
                return;

            SetConflict(conflict);
        }

        void BuildComponents()
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal;

            // Each tooltip embeds the display string of the matching keyboard shortcut.
            mPreviousConflictButton = ControlBuilder.Buttons.CreateButton(
                DiffImages.GetImage(DiffImages.Name.ButtonDiffPrevious),
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.PreviousConflictToolTip,
                    MergetoolGui.Merge.GetMergetoolShortcut.ForPreviousConflict().ToDisplayString()),
                18);
            mEventExceptionsCatcher.SetClickEvent(
                mPreviousConflictButton, PreviousConflictButton_Click);

            mConflictLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mConflictLabel.Margin = new Avalonia.Thickness(CONFLICT_LABEL_MARGIN_LEFT, 0, CONFLICT_LABEL_MARGIN_RIGHT, 0);
            mConflictLabel.VerticalAlignment = VerticalAlignment.Center;
            mConflictLabel.HorizontalAlignment = HorizontalAlignment.Center;
            // Shows zeros for current, total and unsolved until UpdateConflicts runs.
            mConflictLabel.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.MergeCurrentAndTotalConflictsNumber, 0, 0, 0);
            mConflictLabel.Cursor = Cursors.Hand;
            mEventExceptionsCatcher.SetPointerReleasedEvent(mConflictLabel, ConflictLabel_MouseDown);

            mNextConflictButton = ControlBuilder.Buttons.CreateButton(
                DiffImages.GetImage(DiffImages.Name.ButtonDiffNext),
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.NextConflictToolTip,
                    MergetoolGui.Merge.GetMergetoolShortcut.ForNextConflict().ToDisplayString()),
                18);
            mEventExceptionsCatcher.SetClickEvent(
                mNextConflictButton, NextConflictButton_Click);

            Children.Add(mPreviousConflictButton);
            Children.Add(mConflictLabel);
            Children.Add(mNextConflictButton);
        }

        /// <summary>
        /// Read by both UpdateConflictLabel and the button coloring. Only UpdateConflicts sets it.
        /// </summary>
        int mNumUnsolvedConflicts = 0;

        Button mPreviousConflictButton;
        Button mNextConflictButton;
        TextBlock mConflictLabel;

        IDeclarationSynchronizer mDeclarationSynchronizer;

        IMultiFileUpdater mMultiFileUpdater;
        IConflictsNavigator mConflictsNavigator;

        ConflictNavigation mNavigation;

        /// <summary>
        /// Attaches and detaches all handlers, so Dispose must use this same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        
        const double CONFLICT_LABEL_MARGIN_LEFT = 18;
        const double CONFLICT_LABEL_MARGIN_RIGHT = 18;
    }
}
