/*
 * A horizontal toolbar for moving between merge conflicts. It has two groups of controls:
 * previous/next buttons around a counter for unresolved conflicts, then a separator, then
 * first/previous/counter/next/last controls for all conflicts. A ConflictNavigation instance holds
 * the conflict list and the current position. Each move asks it for a conflict, passes the result
 * to the IConflictsNavigator, and then rewrites both counters through SetConflictInfo. Handlers
 * are attached through an EventExceptionsCatcher when the panel is built and removed again in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using DiffAvalonia;
using MergetoolGui;
using MergetoolGui.Merge;

namespace XMergeAvalonia {
    /// <summary>
    /// A StackPanel that also acts as ICurrentConflictUpdater, so code outside the panel can move
    /// the selection by virtual line.
    /// </summary>
    internal class NavigationPanel : StackPanel, ICurrentConflictUpdater {
        /// <summary>
        /// Every figure the panel shows or returns is read live from mNavigation. Nothing is cached
        /// here.
        /// </summary>
        internal int NumNotSolvedConflicts { get {
                return mNavigation.NumNotSolvedConflicts;
            } }
        /// <summary>
        /// These getters expose the built controls. The constructor always runs BuildComponents, so
        /// they are set before any caller can read them.
        /// </summary>
        internal Button FirstConflictButton { get {
                return mFirstConflictButton;
            } }
        internal Button PrevConflictButton { get {
                return mPreviousConflictButton;
            } }
        internal Button NextConflictButton { get {
                return mNextConflictButton;
            } }
        internal Button LastConflictButton { get {
                return mLastConflictButton;
            } }
        internal TextBlock CurrentConflictLabel { get {
                return mNumConflictLabel;
            } }
        internal Button PrevUnresolvedConflictButton { get {
                return mPreviousUnsolvedConflictButton;
            } }
        internal Button NextUnresolvedConflictButton { get {
                return mNextUnsolvedConflictButton;
            } }
        internal TextBlock CurrentUnresolvedConflictLabel { get {
                return mNumUnsolvedConflictLabel;
            } }

        /// <summary>
        /// A field initializer runs before the constructor body, so this catcher already exists
        /// when BuildComponents registers handlers through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The navigator only receives selections. The conflict data arrives later through
        /// UpdateConflicts, so the counters show zero of zero until SetConflictInfo runs.
        /// </summary>
        internal NavigationPanel(IConflictsNavigator conflictsNavigator) {
            mNavigator = conflictsNavigator;
            mNavigation = new ConflictNavigation();
            BuildComponents();
        }

        /// <summary>
        /// Replaces the conflict data that every later move and count reads. The labels are not
        /// refreshed here.
        /// </summary>
        internal void UpdateConflicts(List<ConflictManagerInfo> conflicts, List<int> unSolvedConflictsIndexes) {
            mNavigation.UpdateConflicts(conflicts, unSolvedConflictsIndexes);
        }

        /// <summary>
        /// Prefers the first conflict that is not automatic. For example, with 4 conflicts of which
        /// 1 is not automatic, the selection starts on that one. With no such conflicts it falls
        /// back to the very first conflict.
        /// </summary>
        internal void SetInitialConflict() {
            if (mNavigation.NumNotAutomaticConflicts > 0) {
                FirstManualConflict();
                return;
            }
            FirstConflict();
        }

        /// <summary>
        /// Each of the four plain moves follows the same order: take the conflict from mNavigation,
        /// notify the navigator with true, then refresh the labels. If mNavigation returns null, it
        /// is still passed on, and the counters show zero of zero.
        /// </summary>
        internal void FirstConflict() {
            ConflictManagerInfo info=
                mNavigation.FirstConflict();
            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        internal void PreviousConflict() {
            ConflictManagerInfo info =
                mNavigation.PreviousConflict();
            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        internal void NextConflict() {
            ConflictManagerInfo info =
                mNavigation.NextConflict();
            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        internal void LastConflict() {
            ConflictManagerInfo info =
                mNavigation.LastConflict();
            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        /// <summary>
        /// If there is no unresolved conflict to move to, the method returns early. The navigator
        /// and both counters then keep their current state.
        /// </summary>
        internal void PreviousUnsolvedConflict() {
            ConflictManagerInfo info =
                mNavigation.PreviousUnsolvedConflict();

            if (info == null)
                return;

            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        internal void NextUnsolvedConflict() {
            ConflictManagerInfo info =
                mNavigation.NextUnsolvedConflict();

            if (info == null)
                return;

            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        internal ConflictManagerInfo GetCurrentConflict() {
            return mNavigation.GetCurrentConflict();
        }

        /// <summary>
        /// This and the other solve/unsolve calls below only change mNavigation. The counters and
        /// button colours stay stale until SetConflictInfo is called.
        /// </summary>
        internal MarkAsSolvedResult SolveConflict(int lineChanged) {
            return mNavigation.SolveConflict(lineChanged);
        }

        internal bool IsConflictUnsolved(ConflictManagerInfo conflict) {
            return mNavigation.IsConflictUnSolved(conflict);
        }

        internal bool SolveConflict() {
            return mNavigation.SolveConflict();
        }

        internal bool UnsolveConflict() {
            return mNavigation.UnsolveConflict();
        }

        internal void UpdateNonAutomaticConflictsInfo(ConflictManagerInfo conflict) {
            // A null conflict, or a conflict list with no non-automatic conflicts, resets the
            // counter to zero of zero. This early return also skips the colour update, so the
            // unresolved buttons keep whatever colour they last had.
            if (conflict == null ||
                mNavigation.NumNotAutomaticConflicts == 0) {
                mNumUnsolvedConflictLabel.Text =
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Label_NumUnsolvedConflicts, 0, 0);
                return;
            }

            // The counter shows unresolved conflicts against non-automatic conflicts. For example,
            // 2 unresolved out of 3 non-automatic are passed as 2 and 3.
            mNumUnsolvedConflictLabel.Text = 
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.Label_NumUnsolvedConflicts,
                    mNavigation.NumNotSolvedConflicts,
                    mNavigation.NumNotAutomaticConflicts);

            UpdateUnsolvedConflictNavigationButtonColors();
        }

        /// <summary>
        /// Both counters are rewritten from mNavigation. The conflict argument only decides whether
        /// the zero case applies.
        /// </summary>
        internal void SetConflictInfo(ConflictManagerInfo conflict) {
            UpdateConflictsInfo(conflict);
            UpdateNonAutomaticConflictsInfo(conflict);
        }

        /// <summary>
        /// Detaches exactly the seven handlers that BuildComponents registered, using the same
        /// delegates, so the catcher can match each one it set.
        /// </summary>
        internal void Dispose() {
            mEventExceptionsCatcher.UnsetClickEvent(
                mPreviousUnsolvedConflictButton, PreviousUnsolvedConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNextUnsolvedConflictButton, NextUnsolvedConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mFirstConflictButton, FirstConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPreviousConflictButton, PreviousConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNextConflictButton, NextConflictButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mLastConflictButton, LastConflictButton_Click);
            mEventExceptionsCatcher.UnsetPointerReleasedEvent(
                mNumConflictLabel, NumConflictLabel_PointerReleased);
        }

        /// <summary>
        /// Called only from SetInitialConflict. It follows the same notify-then-refresh order as
        /// the public moves.
        /// </summary>
        void FirstManualConflict() {
            ConflictManagerInfo info =
                mNavigation.FirstManualConflict();

            mNavigator.SetCurrentConflict(info, true);
            SetConflictInfo(info);
        }

        /// <summary>
        /// This path is taken when the selection changes from a line position rather than from this
        /// panel's controls. The navigator is called with false here, whereas every move started
        /// from the panel passes true.
        /// </summary>
        void ICurrentConflictUpdater.SetCurrentConflict(int virtualLine) {
            ConflictManagerInfo info =
                mNavigation.ConflictOfVirtualLine(virtualLine);

            mNavigator.SetCurrentConflict(info, false);
            SetConflictInfo(info);
        }

        void FirstConflictButton_Click(object sender, EventArgs e) {
            FirstConflict();
        }

        void PreviousConflictButton_Click(object sender, EventArgs e) {
            PreviousConflict();
        }

        void NextConflictButton_Click(object sender, EventArgs e) {
            NextConflict();
        }

        void LastConflictButton_Click(object sender, EventArgs e) {
            LastConflict();
        }

        void PreviousUnsolvedConflictButton_Click(object sender, EventArgs e) {
            PreviousUnsolvedConflict();
        }

        void NextUnsolvedConflictButton_Click(object sender, EventArgs e) {
            NextUnsolvedConflict();
        }

        /// <summary>
        /// Clicking the all-conflicts counter sends the current conflict to the navigator again,
        /// with the same flag the buttons use. When no current conflict exists, nothing happens.
        /// </summary>
        void NumConflictLabel_PointerReleased(object sender, EventArgs e) {
            ConflictManagerInfo info = GetCurrentConflict();

            if (info == null)
                return;

            mNavigator.SetCurrentConflict(info,true);
            SetConflictInfo(info);
        }

        /// <summary>
        /// CurrentConflict is zero-based, so one is added for display. For example, position 0 in a
        /// list of 5 is shown as 1 of 5.
        /// </summary>
        void UpdateConflictsInfo(ConflictManagerInfo conflict) {
            if (conflict == null ||
                mNavigation.NumConflicts == 0) {
                mNumConflictLabel.Text =
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Label_NumConflicts, 0, 0);
                return;
            }

            mNumConflictLabel.Text =
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.Label_NumConflicts,
                    mNavigation.CurrentConflict + 1, mNavigation.NumConflicts);
        }

        /// <summary>
        /// The image tint reflects whether anything is left to resolve. It uses the no-conflicts
        /// brush when the unresolved count is zero, and the non-automatic brush otherwise.
        /// </summary>
        void UpdateUnsolvedConflictNavigationButtonColors() {
            if (mNavigation.NumNotSolvedConflicts == 0) {
                UpdateButtonImageSource(mPreviousUnsolvedConflictButton,
                    XDiffImages.Name.ButtonDiffPrevious, ThemeBrushes.Name.Merge_NoConflicts);
                UpdateButtonImageSource(mNextUnsolvedConflictButton,
                    XDiffImages.Name.ButtonDiffNext, ThemeBrushes.Name.Merge_NoConflicts);
                return;
            }

            UpdateButtonImageSource(mPreviousUnsolvedConflictButton,
                XDiffImages.Name.ButtonDiffPrevious, ThemeBrushes.Name.Merge_NonAutomatic);
            UpdateButtonImageSource(mNextUnsolvedConflictButton,
                XDiffImages.Name.ButtonDiffNext, ThemeBrushes.Name.Merge_NonAutomatic);
        }

        /// <summary>
        /// The cast expects an Image as the button's content. Any other content makes it throw
        /// InvalidCastException.
        /// </summary>
        static void UpdateButtonImageSource(
            Button button,
            XDiffImages.Name imageName,
            ThemeBrushes.Name brushName) {
            ((Image)button.Content).Source =
                XDiffImages.GetImage(imageName, brushName);
        }

        /// <summary>
        /// Sets the layout direction, creates each control and wires its handler through the
        /// catcher, then adds the controls in their final left-to-right order.
        /// </summary>
        void BuildComponents() {
            Orientation = Orientation.Horizontal;

            // Each button is built from an arrow image, a localized label that includes the
            // display text of its keyboard shortcut, and a margin constant passed as the third
            // argument.
            mPreviousUnsolvedConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffPrevious),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffUnsolvedPreviousConflict,
                        GetMergetoolShortcut.ForPreviousUnresolvedConflict().ToDisplayString()),
                    NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mPreviousUnsolvedConflictButton,
                PreviousUnsolvedConflictButton_Click);

            mNumUnsolvedConflictLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mNumUnsolvedConflictLabel.Text =
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.Label_NumUnsolvedConflicts, 0, 0);
            mNumUnsolvedConflictLabel.Margin =
                new Thickness(NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_LEFT, 0,
                    NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_RIGHT, 0);
            mNumUnsolvedConflictLabel.VerticalAlignment = VerticalAlignment.Center;
            mNumUnsolvedConflictLabel.HorizontalAlignment = HorizontalAlignment.Center;

            mNextUnsolvedConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffNext),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffUnsolvedNextConflict,
                        GetMergetoolShortcut.ForNextUnresolvedConflict().ToDisplayString()),
                    NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mNextUnsolvedConflictButton,
                NextUnsolvedConflictButton_Click);

            mFirstConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffFirst),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffFirstConflict,
                        GetMergetoolShortcut.ForFirstConflict().ToDisplayString()),
                    NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mFirstConflictButton,
                FirstConflictButton_Click);

            mPreviousConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffPrevious),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffPreviousConflict,
                        GetMergetoolShortcut.ForPreviousConflict().ToDisplayString()),
                    NUM_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mPreviousConflictButton,
                PreviousConflictButton_Click);
            // These assignments replace the margin that came out of CreateButton for this button.
            // The same is done for the last-conflict button.
            mPreviousConflictButton.Margin = ControlBuilder.Margin.DefaultLeft;

            mNumConflictLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            // The hand cursor marks this counter as clickable. Its PointerReleased handler is
            // registered further down.
            mNumConflictLabel.Cursor = Cursors.Hand;
            mNumConflictLabel.Text =
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.Label_NumConflicts, 0, 0);
            mNumConflictLabel.Margin =
                new Thickness(NUM_CONFLICT_LABEL_MARGIN_LEFT,0,
                    NUM_CONFLICT_LABEL_MARGIN_RIGHT, 0);
            mNumConflictLabel.VerticalAlignment = VerticalAlignment.Center;
            mNumConflictLabel.HorizontalAlignment = HorizontalAlignment.Center;
            mEventExceptionsCatcher.SetPointerReleasedEvent(
                mNumConflictLabel,
                NumConflictLabel_PointerReleased);

            mNextConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffNext),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffNextConflict,
                        GetMergetoolShortcut.ForNextConflict().ToDisplayString()),
                        NUM_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mNextConflictButton,
                NextConflictButton_Click);

            mLastConflictButton =
                ControlBuilder.Buttons.CreateButton(
                    XDiffImages.GetImage(
                        XDiffImages.Name.ButtonDiffLast),
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.Button_Label_DiffLastConflict,
                        GetMergetoolShortcut.ForLastConflict().ToDisplayString()),
                    NUM_CONFLICT_LABEL_MARGIN_LEFT);
            mEventExceptionsCatcher.SetClickEvent(
                mLastConflictButton,
                LastConflictButton_Click);
            mLastConflictButton.Margin = ControlBuilder.Margin.DefaultLeft;

            // The order in which children are added is the visual order: the unresolved group
            // first, then the separator, then the all-conflicts group.
            Children.Add(mPreviousUnsolvedConflictButton);
            Children.Add(mNumUnsolvedConflictLabel);
            Children.Add(mNextUnsolvedConflictButton);

            Control separator = ControlBuilder.Separators.CreateVerticalSeparator();
            // This sets 15 on the left and right sides and 3 on the top and bottom, spacing the
            // two groups apart.
            separator.Margin = new Thickness(15, 3);
            Children.Add(separator);

            Children.Add(mFirstConflictButton);
            Children.Add(mPreviousConflictButton);
            Children.Add(mNumConflictLabel);
            Children.Add(mNextConflictButton);
            Children.Add(mLastConflictButton);
        }

        Button mPreviousUnsolvedConflictButton;
        TextBlock mNumUnsolvedConflictLabel;
        Button mNextUnsolvedConflictButton;
        Button mFirstConflictButton;
        Button mPreviousConflictButton;
        TextBlock mNumConflictLabel;
        Button mNextConflictButton;
        Button mLastConflictButton;
        /// <summary>
        /// Receives every selection change. The bool argument tells it whether the change came from
        /// these controls (true) or from a virtual line (false).
        /// </summary>
        IConflictsNavigator mNavigator;

        /// <summary>
        /// Holds the conflict list, the unresolved indexes and the current position behind every
        /// count and move in this panel.
        /// </summary>
        ConflictNavigation mNavigation;

        /// <summary>
        /// The left-margin constants are also passed to CreateButton for the buttons in each group.
        /// The left and right values are currently equal in both groups.
        /// </summary>
        const double NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_LEFT = 18;
        const double NUM_UNSOLVED_CONFLICT_LABEL_MARGIN_RIGHT = 18;

        const double NUM_CONFLICT_LABEL_MARGIN_LEFT = 18;
        const double NUM_CONFLICT_LABEL_MARGIN_RIGHT = 18;
    }
}
