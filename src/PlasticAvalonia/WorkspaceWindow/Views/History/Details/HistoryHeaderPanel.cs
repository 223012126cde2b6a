/*
 * Header of the history details: an object's properties, its comment, and a two-segment
 * Diff/Annotate selector. The owner passes the current object to one of three Set methods. Each of
 * them fills the properties and comment through SetData, makes the header visible, and decides
 * whether the selector shows; only text-file revisions get it. A selector change is wired through
 * an EventExceptionsCatcher to the listener's OnModeChanged, after which the owner reads
 * SelectedSegment back. Dispose releases the child panels and removes that handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common;

using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class HistoryHeaderPanel : DockPanel
    {
        /// <summary>
        /// An index into the segments added in CreateSelectorButtonsPanel, matching DIFF_SEGMENT
        /// (0) and ANNOTATE_SEGMENT (1) in the order of the two labels.
        /// </summary>
        internal int SelectedSegment
        {
            get { return mButtonGroup.SelectedSegment; }
            set { mButtonGroup.SelectedSegment = value; }
        }

        internal PropertiesHeaderPanel PropertiesPanel
        {
            get { return mPropertiesPanel; }
        }

        internal HistoryHeaderPanel(
            RepositorySpec repSpec,
            IModeChangeListener listener,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs)
        {
            mListener = listener;
            // The readonly fields are passed as out arguments; this is allowed here because the
            // call is made from the constructor.
            BuildComponents(repSpec, launchDiffs, out mPropertiesPanel, out mCommentsPanel, out mButtonGroup);
        }

        internal void Dispose()
        {
            mPropertiesPanel.Dispose();
            mCommentsPanel.Dispose();
            mButtonGroup.Dispose();
            // Removes the handler that CreateSelectorButtonsPanel registered, using the same
            // catcher instance.
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged);
        }

        internal void SetHistoryRevision(HistoryRevision historyRevision)
        {
            SetData(historyRevision);

            // The selector is shown only for text-file revisions. For any other revision type the
            // Diff/Annotate toggle stays hidden.
            mButtonGroup.IsVisible = historyRevision.Type == EnumRevisionType.enTextFile;
        }

        internal void SetMoveRealizationInfo(MoveRealizationInfo moveRealizationInfo)
        {
            SetData(moveRealizationInfo);

            mButtonGroup.IsVisible = false;
        }

        internal void SetRemovedRealizationInfo(RemovedRealizationInfo removedRealizationInfo)
        {
            SetData(removedRealizationInfo);

            mButtonGroup.IsVisible = false;
        }

        /// <summary>
        /// Hides only the header itself. Any later Set call makes it visible again through SetData.
        /// </summary>
        internal void Hide()
        {
            IsVisible = false;
        }

        void SetData(RepObjectInfo repObjectInfo)
        {
            mPropertiesPanel.UpdateSelectedObject(repObjectInfo, null);
            mCommentsPanel.SetComment(repObjectInfo.Comment, false);

            // Making the header visible here lets every Set method undo an earlier Hide.
            IsVisible = true;
        }

        void ButtonGroup_SelectedSegmentChanged(
            object sender, EventArgs e)
        {
            mListener.OnModeChanged();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            out PropertiesHeaderPanel propertiesPanel,
            out HistoryCommentsPanel commentsPanel,
            out ButtonGroup buttonGroup)
        {
            propertiesPanel = new PropertiesHeaderPanel(
                repSpec, launchDiffs,
                42, true, true, true);

            commentsPanel = new HistoryCommentsPanel();

            commentsPanel.Margin = new Thickness(0, 10, 0, 0);

            DockPanel historyHeaderPanel = new DockPanel();

            historyHeaderPanel.Margin = new Thickness(10);

            // An inner panel with a 10-unit margin holds the properties, the comments and the
            // selector. The outer panel then adds it with a horizontal separator.
            historyHeaderPanel.AddChildren(propertiesPanel, null, commentsPanel, null, CreateSelectorButtonsPanel(out buttonGroup));

            this.AddChildren(null, null, historyHeaderPanel, null, Separators.CreateHorizontalSeparator());
        }

        Panel CreateSelectorButtonsPanel(out ButtonGroup buttonGroup)
        {
            StackPanel panel = new StackPanel();

            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            buttonGroup = ButtonGroups.CreateButtonGroup();

            buttonGroup.AddSegments(new string[]
            {
                PlasticLocalization.GetString(PlasticLocalization.Name.Diff),
                PlasticLocalization.GetString(PlasticLocalization.Name.Annotate)
            });

            // Set before the handler is attached below, so this initial value never notifies the
            // listener.
            buttonGroup.SelectedSegment = HistoryHeaderPanel.DIFF_SEGMENT;
            // Stays hidden until SetHistoryRevision receives a text-file revision.
            buttonGroup.IsVisible = false;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                buttonGroup, ButtonGroup_SelectedSegmentChanged);

            panel.Children.Add(buttonGroup);

            return panel;
        }

        readonly PropertiesHeaderPanel mPropertiesPanel;
        readonly HistoryCommentsPanel mCommentsPanel;
        readonly ButtonGroup mButtonGroup;
        readonly IModeChangeListener mListener;

        /// <summary>
        /// A single instance is used both to attach the segment-changed handler and to detach it in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal interface IModeChangeListener
        {
            void OnModeChanged();
        }

        internal const int DIFF_SEGMENT = 0;
        internal const int ANNOTATE_SEGMENT = 1;
    }
}
