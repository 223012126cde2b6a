/*
 * Pairs a header with revision details and a content panel with the diff, and reacts to selection
 * changes in the method history through IShowDetails. An empty selection hides the header and puts
 * the diff back into its empty state. A selection of exactly two revisions shows the diff between
 * them, ordered by revision id. Any other count shows the last selected revision against its
 * parent, using the header's full-file toggle. Both children start hidden, become visible on the
 * first non-empty selection, and are disposed together by Dispose.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details
{
    internal class MethodHistoryDetailsPanel : DockPanel, MethodHistoryDetailsPanel.IShowDetails
    {
        /// <summary>
        /// Gives the owner access to the header, for example to its segment control.
        /// </summary>
        internal MethodHistoryHeaderPanel HeaderPanel
        {
            get { return mHeaderPanel; }
        }

        internal MethodHistoryDetailsPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            MethodHistoryHeaderPanel.ILaunchDiffs launchDiffs,
            string methodName,
            string localPath,
            MethodHistoryController controller)
        {
            BuildComponents(
                wkInfo,
                repSpec,
                parentWindow,
                cmPath,
                itemId,
                launchDiffs,
                methodName,
                localPath,
                controller);
        }

        internal void Dispose()
        {
            mHeaderPanel.Dispose();
            mContentPanel.Dispose();
        }

        /// <summary>
        /// selection must not be null, since its Count is read right away.
        /// </summary>
        void IShowDetails.ShowDetails(List<MethodHistoryRevision> selection)
        {
            mSelection = selection;

            if (mSelection.Count == 0)
            {
                ShowEmptySelection();
                return;
            }


            if (mSelection.Count == 2)
            {
                // Orders the pair so the lower revision id goes first: ids 9 and 4 give
                // invertedSelection true, so 4 is the first revision and 9 the second.
                bool invertedSelection = mSelection[0].Revision.Id > mSelection[1].Revision.Id;

                ShowMultiSelectionHistoryRevisionDetails(
                    invertedSelection ? mSelection[1] : mSelection[0],
                    invertedSelection ? mSelection[0] : mSelection[1]);

                return;
            }

            // A single item, or three or more, ends up here; only the last item in the list is
            // shown.
            ShowMethodHistoryRevisionDetails(mSelection[mSelection.Count - 1]);
        }

        void Show()
        {
            mHeaderPanel.IsVisible = true;
            mContentPanel.IsVisible = true;
        }

        void ShowEmptySelection()
        {
            // Only the header is hidden; the content panel keeps its visibility and just switches
            // back to its no-items view.
            mHeaderPanel.Hide();
            mContentPanel.ShowEmptyState();
        }

        void ShowMethodHistoryRevisionDetails(MethodHistoryRevision methodHistoryRevision)
        {
            Show();

            mHeaderPanel.SetMethodHistoryRevision(methodHistoryRevision);
            // The full-file flag is read from the header on each call, so the diff follows the
            // segment currently selected there.
            mContentPanel.LaunchDifferences(methodHistoryRevision, mHeaderPanel.IsFullDiffsToggleButtonChecked());
        }

        void ShowMultiSelectionHistoryRevisionDetails(
            MethodHistoryRevision firstRevision,
            MethodHistoryRevision secondRevision)
        {
            Show();

            // The header describes the higher-id revision of the pair, which is the second
            // argument.
            mHeaderPanel.SetMethodHistoryRevision(secondRevision);
            mContentPanel.ShowDifferences(firstRevision, secondRevision);
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            MethodHistoryHeaderPanel.ILaunchDiffs launchDiffs,
            string methodName,
            string localPath,
            MethodHistoryController controller)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.HistoryDetailsPanelBackground);

            mContentPanel = new MethodHistoryContentPanel(
                wkInfo,
                repSpec,
                parentWindow,
                cmPath,
                itemId,
                methodName,
                localPath,
                controller);

            mHeaderPanel = new MethodHistoryHeaderPanel(
                repSpec,
                launchDiffs);

            // Both stay hidden until the first selection with at least one revision calls Show.
            mHeaderPanel.IsVisible = false;
            mContentPanel.IsVisible = false;

            this.AddChildren(mHeaderPanel, null, mContentPanel);
        }

        internal interface IShowDetails
        {
            void ShowDetails(List<MethodHistoryRevision> selection);
        }

        /// <summary>
        /// Holds the list passed to ShowDetails, not a copy of it.
        /// </summary>
        List<MethodHistoryRevision> mSelection = new List<MethodHistoryRevision>();

        MethodHistoryHeaderPanel mHeaderPanel;
        MethodHistoryContentPanel mContentPanel;
    }
}
