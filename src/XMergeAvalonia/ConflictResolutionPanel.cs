/*
 * A docked strip that shows whether the current merge conflict is resolved. It has a button to
 * mark the conflict resolved or unresolved, and for binary-file conflicts a toggle that picks the
 * result contributor. The owner sets the state by calling one of the Show methods. The mark button
 * then reports the opposite state to the listener, and the toggle asks the conflicts selector to
 * select the result. Click handlers are attached through an EventExceptionsCatcher in
 * BuildComponents and detached in Dispose.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using AppUiFramework.Exceptions;

using Codice.CM.Client.Differences.Merge;

using MergetoolGui;
using MergetoolGui.Merge;

namespace XMergeAvalonia
{
    internal interface IConflictResolutionPanelListener
    {
        void OnConflictMarkedAsResolved();
        void OnConflictMarkedAsUnResolved();
    }

    internal class ConflictResolutionPanel : DockPanel
    {
        internal TextBlock StatusLabel { get { return mStatusLabel; } }
        internal Button MarkButton { get { return mMarkButton; } }

        internal ConflictResolutionPanel(
            IConflictResolutionPanelListener listener,
            IConflictsSelector conflictsSelector)
        {
            mListener = listener;
            mConflictsSelector = conflictsSelector;

            BuildComponents();
        }

        /// <summary>
        /// Hides the mark button and leaves mbIsConflictSolved unchanged.
        /// </summary>
        internal void ShowAutomaticConflictResolution()
        {
            mStatusLabel.Text = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.ChangeMergedAutomatically);
            mMarkButton.IsVisible = false;
        }

        internal void ShowConflictAsUnsolved()
        {
            ShowConflict(false,
                MergetoolLocalization.Name.UnresolvedConflictLabel,
                MergetoolLocalization.Name.MarkAsResolvedButton);
        }

        internal void ShowConflictAsSolved()
        {
            ShowConflict(true,
                MergetoolLocalization.Name.ResolvedConflictLabel,
                MergetoolLocalization.Name.MarkAsUnresolvedButton);
        }

        /// <summary>
        /// The toggle appears only for binary-file conflicts. It is checked when any contributor of
        /// type Result is selected.
        /// </summary>
        internal void UpdateResultButton(ConflictManagerInfo conflict)
        {
            mResultButton.IsVisible = conflict.Conflict.Type == FileConflictTypes.BinaryFile;
            mResultButton.IsChecked = conflict.Contributors.Exists(
                c => c.Type == ContributorTypes.Result && c.Selected);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mMarkButton, MarkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResultButton, ResultButton_Click);
        }

        /// <summary>
        /// Stores the state that MarkButton_Click inverts. The solved view labels the button as
        /// "mark as unresolved", and the unsolved view as "mark as resolved".
        /// </summary>
        void ShowConflict(bool bIsSolved, MergetoolLocalization.Name status, MergetoolLocalization.Name action)
        {
            mbIsConflictSolved = bIsSolved;
            mStatusLabel.Text = MergetoolLocalization.GetString(status);
            mMarkButton.Content = MergetoolLocalization.GetString(action);
            mMarkButton.IsVisible = true;
        }

        /// <summary>
        /// Reports the opposite of the last shown state without changing the panel itself. The
        /// label and button change only when the owner calls ShowConflictAsSolved or
        /// ShowConflictAsUnsolved.
        /// </summary>
        void MarkButton_Click(object sender, EventArgs e)
        {
            if (mbIsConflictSolved)
            {
                mListener.OnConflictMarkedAsUnResolved();
                return;
            }

            mListener.OnConflictMarkedAsResolved();
        }

        void ResultButton_Click(object sender, EventArgs e)
        {
            mConflictsSelector.SelectConflict(ContributorTypes.Result);
        }

        /// <summary>
        /// LastChildFill is off, so the mark button, added last, keeps its natural width right
        /// after the status label instead of stretching. The result toggle docks to the far right.
        /// </summary>
        void BuildComponents()
        {
            Margin = new Thickness(5, 3);

            mStatusLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mMarkButton = ControlBuilder.Buttons.CreateButton();
            mResultButton = ControlBuilder.Buttons.CreateToggleButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ResultContributorButton));
            mResultButton.IsVisible = false;

            mEventExceptionsCatcher.SetClickEvent(mMarkButton, MarkButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mResultButton, ResultButton_Click);

            mMarkButton.Margin = ControlBuilder.Margin.DefaultLeft;
            LastChildFill = false;
            SetDock(mResultButton, Dock.Right);
            SetDock(mStatusLabel, Dock.Left);
            SetDock(mMarkButton, Dock.Left);

            Children.Add(mResultButton);
            Children.Add(mStatusLabel);
            Children.Add(mMarkButton);
        }

        TextBlock mStatusLabel;
        Button mMarkButton;
        ToggleButton mResultButton;
        bool mbIsConflictSolved;

        readonly IConflictResolutionPanelListener mListener;
        readonly IConflictsSelector mConflictsSelector;
        /// <summary>
        /// Routes both click handlers so they can be removed again in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
