// Stand-in for PlasticGui's changeset-by-changeset review of a branch diff: the branch's changesets from the local
// store (filtered by number, owner or comment), the differences of the one selected, and which ones were explored.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff.Type
{
    public interface IBeforeShowDiffs
    {
        bool IsCanceledByUnsavedChanges();
    }

    public interface IShowDiffs
    {
        void ShowWaitingAnimation();
        void HideWaitingAnimation();
        void For(ShowDiffsData showDiffsData, DiffViewEntryDescriptor selectedItem, bool selectItem, Action afterUpdateDiffs);
    }

    public class ShowDiffsData
    {
        public List<ClientDiff> Diffs { get; }

        public ShowDiffsData(List<ClientDiff> diffs)
        {
            Diffs = diffs;
        }
    }

    public static class ShowChangesetDiffsDataCalculator
    {
        public static ExploreChangesets.IShowDiffsDataCalculator BuildForUnix(IGetDifferences getDifferences)
        {
            return new Calculator(getDifferences);
        }

        class Calculator : ExploreChangesets.IShowDiffsDataCalculator
        {
            internal Calculator(IGetDifferences getDifferences)
            {
                mGetDifferences = getDifferences;
            }

            ShowDiffsData ExploreChangesets.IShowDiffsDataCalculator.Calculate(
                RepositorySpec repSpec, ChangesetInfo changeset)
            {
                return new ShowDiffsData(mGetDifferences.ForChangesets(repSpec, changeset, null));
            }

            readonly IGetDifferences mGetDifferences;
        }
    }

    public class ExploredChangesets
    {
        public void Add(ChangesetInfo changeset)
        {
            mExplored.Add(changeset.ChangesetId);
        }

        public bool Contains(ChangesetInfo changeset)
        {
            return mExplored.Contains(changeset.ChangesetId);
        }

        readonly HashSet<long> mExplored = new HashSet<long>();
    }

    public class ExploreChangesets
    {
        public interface IChangesetsPanel
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText);
            void ShowWaitingAnimation();
            void HideWaitingAnimation();
            void SetChangesetList(
                List<ChangesetInfo> changesets, ChangesetInfo csetInfoToSelect, Dictionary<SEID, string> resolvedUsers);
            string GetFilterText();
        }

        public interface IShowDiffsDataCalculator
        {
            ShowDiffsData Calculate(RepositorySpec repSpec, ChangesetInfo changeset);
        }

        public ExploreChangesets(IShowDiffs showDiffs, IChangesetsPanel changesetsPanel)
        {
            mShowDiffs = showDiffs;
            mChangesetsPanel = changesetsPanel;
        }

        public void SetBranchInfo(BranchInfo branch, RepositorySpec repSpec)
        {
            mBranch = branch;
            mRepSpec = repSpec;
        }

        public void LoadChangesets(string filter)
        {
            List<ChangesetInfo> changesets = null;
            mChangesetsPanel.ShowWaitingAnimation();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { changesets = Filter(Store.Open().GetBranchChangesets(mRepSpec, mBranch.Id), filter); },
                delegate
                {
                    mChangesetsPanel.HideWaitingAnimation();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    ShowContentOrEmptyState(changesets);
                    mChangesetsPanel.SetChangesetList(changesets, mSelected, new Dictionary<SEID, string>());
                });
        }

        public void LoadChangesetDiffs(
            ChangesetInfo changeset, IShowDiffsDataCalculator calculator, CancelToken cancelToken)
        {
            LoadChangesetDiffsSelectingItem(changeset, calculator, null, cancelToken);
        }

        public void LoadChangesetDiffsSelectingItem(
            ChangesetInfo changeset, IShowDiffsDataCalculator calculator,
            DiffViewEntryDescriptor selectedItem, CancelToken cancelToken)
        {
            mSelected = changeset;
            ShowDiffsData data = null;
            mShowDiffs.ShowWaitingAnimation();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { data = calculator.Calculate(mRepSpec, changeset); },
                delegate
                {
                    mShowDiffs.HideWaitingAnimation();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (cancelToken.IsCancelled || mSelected != changeset)
                        return;

                    mShowDiffs.For(data, selectedItem, selectedItem != null, null);
                });
        }

        public void CleanSelectedChangeset()
        {
            mSelected = null;
        }

        public void ShowContentOrEmptyState(IEnumerable<ChangesetInfo> changesets)
        {
            if (changesets.Any())
            {
                mChangesetsPanel.ShowContentPanel();
                return;
            }

            mChangesetsPanel.ShowEmptyStatePanel(PlasticLocalization.GetString(
                PlasticLocalization.Name.NoResultsMatchFilterText));
        }

        static List<ChangesetInfo> Filter(List<ChangesetInfo> changesets, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return changesets;

            return changesets.Where(cset =>
                cset.ChangesetId.ToString().Contains(filter) ||
                (cset.Owner ?? string.Empty).Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                (cset.Comment ?? string.Empty).Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        BranchInfo mBranch;
        RepositorySpec mRepSpec;
        ChangesetInfo mSelected;

        readonly IShowDiffs mShowDiffs;
        readonly IChangesetsPanel mChangesetsPanel;
    }
}
