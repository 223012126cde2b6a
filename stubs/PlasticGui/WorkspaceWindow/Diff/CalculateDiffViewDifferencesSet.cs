// Stand-in for PlasticGui's diff view sets: the differences a diff view shows (all, those of the refactors when they
// are toggled on, none coming only from merge tracking when it is skipped), the branch resolver of a diff, whether a
// diff holds merges, and the changes of a branch pending to be integrated into its parent (the local store keeps no
// merges, so all the changes the branch made).
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Diff.Semantic;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class CalculateDiffViewDifferencesSet
    {
        public CalculateDiffViewDifferencesSet(WorkspaceInfo wkInfo, BranchResolver brResolver)
        {
        }

        public void ForClientDiffs(
            List<ClientDiff> diffs,
            List<RefactorGroup> refactorGroups,
            bool bSkipMergeTracking,
            bool bBuildRefactorGroups,
            Action<List<ClientDiff>, DiffViewDifferencesSet, bool> updateData,
            Action afterUpdateDiffs)
        {
            IEnumerable<ClientDiff> shown = refactorGroups == null ?
                diffs : diffs.Where(diff => refactorGroups.Any(group => group.Diffs.Contains(diff)));

            if (bSkipMergeTracking)
                shown = shown.Where(diff => !ClientDiffList.IsMerge(diff));

            updateData(diffs, new DiffViewDifferencesSet(shown), bBuildRefactorGroups);
            afterUpdateDiffs?.Invoke();
        }
    }

    public static class BuildBranchResolver
    {
        public static BranchResolver ForDiffs(List<ClientDiff> diffs)
        {
            return new BranchResolver();
        }
    }
}

namespace Codice.Client.Commands
{
    public static class ClientDiffList
    {
        public static bool HasMerges(List<ClientDiff> diffs)
        {
            return diffs != null && diffs.Any(IsMerge);
        }

        internal static bool IsMerge(ClientDiff diff)
        {
            return (diff.Left?.IsMergeType ?? false) || (diff.Right?.IsMergeType ?? false);
        }
    }
}

namespace PlasticGui.Diff
{
    public static class BranchDiffsToIntegrate
    {
        public class Data
        {
            public RepositorySpec RepSpec { get; set; }
            public BranchInfo Branch { get; set; }
        }

        public static Data CalculateData(RepositorySpec repSpec, BranchInfo branch)
        {
            if (branch.IsMainBranch() || Store.Open().GetBranchChangesets(repSpec, branch.Id).Count == 0)
                return null;

            return new Data { RepSpec = repSpec, Branch = branch };
        }

        public static void CalculateDifferences(
            Data data,
            IProgressControls progressControls,
            string featureName,
            Action<List<ClientDiff>> finishHandler,
            Action cancelHandler)
        {
            List<ClientDiff> diffs = null;
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.PlasticGui_Dialogs_Progress_LoadingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { diffs = new GetDifferences().ForBranch(data.RepSpec, data.Branch); },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        cancelHandler();
                        return;
                    }

                    finishHandler(diffs);
                });
        }
    }
}
