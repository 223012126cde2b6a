/*
 * Shows a centered two-segment button group for choosing how a diff is displayed: the whole branch
 * at once, or one changeset at a time. The group sits on a themed background. The constructor
 * builds the group and hooks its selection change through an EventExceptionsCatcher. Each change
 * calls the listener's parameterless SelectedSegmentChanged, so the listener reads SelectedSegment
 * back to learn the new mode. Dispose releases the group and unhooks that handler.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using Codice.Client.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal class DiffModeSelector : DockPanel
    {
        internal DiffModeSelector(
            IDiffModeListener diffModeListener)
        {
            mDiffModeListener = diffModeListener;

            BuildComponents(out mDiffModeButtonGroup);
        }

        internal void Dispose()
        {
            mDiffModeButtonGroup.Dispose();
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mDiffModeButtonGroup, DiffModeButtonGroup_SelectedSegmentChanged);
        }

        internal int SelectedSegment
        {
            get
            {
                return mDiffModeButtonGroup.SelectedSegment;
            }
        }

        internal ButtonGroup ButtonGroup
        {
            get
            {
                return mDiffModeButtonGroup;
            }
        }

        void DiffModeButtonGroup_SelectedSegmentChanged(
            object sender, EventArgs args)
        {
            mDiffModeListener.SelectedSegmentChanged();
        }

        void BuildComponents(out ButtonGroup diffModeButtonGroup)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundRegionAlternate);

            diffModeButtonGroup = ButtonGroups.CreateButtonGroup();
            // Segment order defines the indices: the first label is segment 0 (DIFF_ENTIRE_BRANCH)
            // and the second is segment 1 (DIFF_CHANGESET_BY_CHANGESET).
            diffModeButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffEntireBranch),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesetByChangeset));

            diffModeButtonGroup.SetButtonsMinHeight(BUTTON_MIN_HEIGHT);
            diffModeButtonGroup.SetButtonsPadding(
                new Avalonia.Thickness(14, 6));

            diffModeButtonGroup.HorizontalAlignment = HorizontalAlignment.Center;
            diffModeButtonGroup.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;
            // This is set before the handler is hooked in the next step, so the initial selection
            // never reaches the listener.
            diffModeButtonGroup.SelectedSegment = DIFF_ENTIRE_BRANCH;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                diffModeButtonGroup,
                DiffModeButtonGroup_SelectedSegmentChanged);

            // The button group is the only non-null child passed to AddChildren.
            this.AddChildren(null, null, diffModeButtonGroup, null, null);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IDiffModeListener mDiffModeListener;
        readonly ButtonGroup mDiffModeButtonGroup;

        /// <summary>
        /// These values are the segment indices returned by SelectedSegment, and they must follow
        /// the label order given to AddSegments.
        /// </summary>
        internal const int DIFF_ENTIRE_BRANCH = 0;
        internal const int DIFF_CHANGESET_BY_CHANGESET = 1;

        const double BUTTON_MIN_HEIGHT = 26;

        internal interface IDiffModeListener
        {
            void SelectedSegmentChanged();
        }
    }
}
