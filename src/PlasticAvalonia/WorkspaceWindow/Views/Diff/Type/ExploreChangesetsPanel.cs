/*
 * Lists changesets in a table for the ExploreChangesets logic, which calls back through
 * IChangesetsPanel to fill the list, switch between the table and an empty-state panel, and show
 * progress. A user's selection change is not acted on directly; it goes through a
 * DelayedActionRunner with a delay of 150. After that delay the single selected changeset is
 * recorded as explored, and the owning IChangesetByChangesetPanel is asked to show its diffs. The
 * explored set is shared with the cell styling pass, which draws changesets not yet explored in
 * semibold. While code is filling the table, a flag mutes the selection handler so the fill does
 * not start the delayed diff load.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    internal partial class ExploreChangesetsPanel :
        DockPanel,
        ExploreChangesets.IChangesetsPanel,
        IDelayedSelectionDidChangeListener
    {
        internal interface IChangesetByChangesetPanel
        {
            void ShowSelectedChangesetDiffs();
            void ShowContentOrEmptyState(IEnumerable<ChangesetInfo> changesets);
        }

        internal Border ContentPanel { get { return mContentPanel; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal TreeDataGrid Table { get { return mChangesetsTable.Table; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        internal ExploreChangesetsPanel(
            IChangesetByChangesetPanel changesetByChangesetPanel,
            IBeforeShowDiffs beforeShowDiffs,
            IProgressControls progressControls)
        {
            mChangesetByChangesetPanel = changesetByChangesetPanel;
            mBeforeShowDiffs = beforeShowDiffs;
            mProgressControls = progressControls;

            // Selection events only schedule work here; DelayedSelectionDidChange is what the
            // runner invokes once the delay of 150 has passed.
            mRunner = new DelayedActionRunner(
                150,
                DelayedSelectionDidChange);

            mExploredChangesets = new ExploredChangesets();

            BuildComponents(
                out mFilterEntry,
                out mChangesetsTable,
                out mContentPanel);
        }

        /// <summary>
        /// Handlers are unhooked before the table is disposed, so no selection or layout callback
        /// reaches this panel through a table that is being torn down.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mChangesetsTable.Table.RowSelection,
                SelectionDidChange);
            mEventExceptionsCatcher.UnsetLayoutUpdatedEvent(
                mChangesetsTable.Table,
                UpdateCellsStyle);

            mChangesetsTable.Dispose();
        }

        /// <summary>
        /// Returns null both when nothing is selected and when several rows are selected, so
        /// callers only act when exactly one changeset is selected.
        /// </summary>
        internal ChangesetInfo GetSelectedChangeset()
        {
            if (mChangesetsTable.GetSelectedRowsCount() != 1)
                return null;

            return mChangesetsTable.GetSelectedRow();
        }

        /// <summary>
        /// Searches the last non-empty list passed to SetChangesetList. It returns null without
        /// changing the selection if no list has arrived yet or if the id is not in that list.
        /// </summary>
        internal ChangesetInfo SelectChangeset(long changesetId)
        {
            if (mChangesets == null)
                return null;

            ChangesetInfo changesetInfo = mChangesets.Find(
                changeset => changeset.ChangesetId == changesetId);
            if (changesetInfo == null)
                return null;

            mChangesetsTable.SetSelectedRows(new List<ChangesetInfo>() { changesetInfo });
            return changesetInfo;
        }

        void ExploreChangesets.IChangesetsPanel.ShowContentPanel()
        {
            ReplaceContent(mChangesetsTable.Table);
        }

        /// <summary>
        /// The empty-state panel is created on first use and then reused; later calls only change
        /// its text.
        /// </summary>
        void ExploreChangesets.IChangesetsPanel.ShowEmptyStatePanel(string explanationText)
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = new EmptyStatePanel();
            mEmptyStatePanel.SetExplanationText(explanationText);

            ReplaceContent(mEmptyStatePanel);
        }

        void ExploreChangesets.IChangesetsPanel.ShowWaitingAnimation()
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingChangesets));
        }

        void ExploreChangesets.IChangesetsPanel.HideWaitingAnimation()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// The resolved-user map is replaced even for an empty list. An empty list then returns
        /// before the table, mChangesets or the explored set change, so the previous rows stay
        /// shown.
        /// </summary>
        void ExploreChangesets.IChangesetsPanel.SetChangesetList(
            List<ChangesetInfo> changesets,
            ChangesetInfo csetInfoToSelect,
            Dictionary<SEID, string> resolvedUsers)
        {
            mResolvedUsers = resolvedUsers;

            if (changesets.Count == 0)
                return;

            mChangesets = changesets;

            // Set around the fill so SelectionDidChange ignores the selection the fill makes
            // itself. The finally clears it even if filling throws; if it stayed set, every later
            // user selection would be ignored.
            mbIsUpdatingChangesetsTable = true;

            try
            {
                ((IPlasticTable<ChangesetInfo>)mChangesetsTable).FillEntriesAndSelectRows(
                    changesets,
                    new List<ChangesetInfo>() { csetInfoToSelect ?? changesets[0] },
                    mFilterEntry.GetText());
            }
            finally
            {
                mbIsUpdatingChangesetsTable = false;
            }

            // The changeset selected by the fill is marked explored here, because the muted
            // selection handler does not run for it.
            mExploredChangesets.Add(csetInfoToSelect ?? changesets[0]);

            // Diffs load from here only when the first row was picked by default; when
            // csetInfoToSelect is given, no diff load starts from this method.
            if (csetInfoToSelect == null)
                mChangesetByChangesetPanel.ShowSelectedChangesetDiffs();
        }

        string ExploreChangesets.IChangesetsPanel.GetFilterText()
        {
            return mFilterEntry.GetText();
        }

        /// <summary>
        /// Runs after the delay. If by then the selection is not exactly one row (cleared or
        /// multi-selected), nothing is recorded and nothing loads.
        /// </summary>
        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            if (mChangesetsTable.GetSelectedRowsCount() != 1)
                return;

            mExploredChangesets.Add(mChangesetsTable.GetSelectedRow());

            mChangesetByChangesetPanel.ShowSelectedChangesetDiffs();
        }

        /// <summary>
        /// Skipping an identical assignment avoids detaching and reattaching the same control when
        /// the same view is requested repeatedly.
        /// </summary>
        void ReplaceContent(Control panelToAdd)
        {
            if (mContentPanel.Child == panelToAdd)
                return;

            mContentPanel.Child = panelToAdd;
        }

        void SelectionDidChange(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            if (mbIsUpdatingChangesetsTable)
                return;

            // Keep selection in table if they have cancelled the changes dialog
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
                return;

            // Exceptions from scheduling go to ExceptionsHandler instead of escaping the selection
            // event.
            try
            {
                mRunner.Run();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void DelayedSelectionDidChange()
        {
            ((IDelayedSelectionDidChangeListener)this).OnDelayedSelectionDidChange();
        }

        /// <summary>
        /// Restyles the first-column cell of each table row on layout. Rows whose cell control, row
        /// model or inner TextBlock is unavailable are skipped.
        /// </summary>
        void UpdateCellsStyle(object o, EventArgs args)
        {
            // Guards against re-entry if LayoutUpdated is raised again while this loop is still
            // changing font weights.
            if (mbIsUpdatingCellsStyle)
                return;

            mbIsUpdatingCellsStyle = true;
            try
            {
                for (int i = 0; i < mChangesetsTable.Table.Rows.Count; i++)
                {
                    Control cellControl = mChangesetsTable.Table.TryGetCell(0, i);

                    if (cellControl == null)
                        continue;

                    if (mChangesetsTable.Table.Rows[i] is not IRow<ChangesetInfo> row)
                        continue;

                    ChangesetInfo changeset = row.Model;

                    if (changeset == null)
                        continue;

                    TextBlock textBlock = cellControl.FindDescendantOfType<TextBlock>();

                    if (textBlock == null)
                        continue;

                    // Explored changesets get normal weight and the rest get semibold, so a row
                    // turns normal on the first layout pass after its selection is recorded.
                    textBlock.FontWeight = mExploredChangesets.Contains(changeset) ?
                        FontWeight.Normal : FontWeight.SemiBold;
                }
            }
            finally
            {
                mbIsUpdatingCellsStyle = false;
            }
        }

        /// <summary>
        /// Starts from the SEID's own Data. When a resolved-user map has been supplied, the
        /// TryGetValue output for that SEID replaces it.
        /// </summary>
        string ResolveUserName(SEID seid)
        {
            string result = seid.Data;

            mResolvedUsers?.TryGetValue(seid, out result);

            return result;
        }

        bool mbIsUpdatingCellsStyle;
        bool mbIsUpdatingChangesetsTable;

        /// <summary>
        /// The last non-empty changeset list. It stays null until the first list arrives, which
        /// SelectChangeset checks for.
        /// </summary>
        List<ChangesetInfo> mChangesets;
        Dictionary<SEID, string> mResolvedUsers;
        EmptyStatePanel mEmptyStatePanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Border mContentPanel;
        readonly FilterEntry mFilterEntry;
        readonly PlasticTable<ChangesetInfo> mChangesetsTable;
        readonly IChangesetByChangesetPanel mChangesetByChangesetPanel;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly IProgressControls mProgressControls;
        readonly DelayedActionRunner mRunner;

        /// <summary>
        /// Changesets already viewed. SetChangesetList and the delayed selection handler add to it,
        /// and UpdateCellsStyle reads it.
        /// </summary>
        readonly ExploredChangesets mExploredChangesets;

    }
}
