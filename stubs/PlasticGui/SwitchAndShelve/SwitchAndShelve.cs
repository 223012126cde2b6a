// Stand-in for the GUI logic library's switch and shelve: before a switch, the workspace's pending changes are shelved
// (kept for the branch they were made on and applied back when the workspace returns to it) or brought along; its
// private files stay. A shelve whose files changed on both sides asks before it is applied. Whether the feature is on
// is kept in guiclient.conf, asked once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.SwitchAndShelve
{
    public interface IEnableSwitchAndShelveFeatureDialog
    {
        bool Show();
    }

    public static class SwitchAndShelveSetting
    {
        public static bool? IsEnabled()
        {
            return PlasticGuiConfig.ReadSection(SECTION)?.GetValue<bool>();
        }

        public static void Save(bool isEnabled)
        {
            PlasticGuiConfig.WriteSection(SECTION, JsonValue.Create(isEnabled));
        }

        const string SECTION = "SwitchAndShelveEnabled";
    }

    public static class SwitchAndShelveOperation
    {
        public static bool SwitchToBranch(
            WorkspaceInfo wkInfo,
            string branchName,
            IShelvePendingChangesQuestionerBuilder shelveQuestioner,
            IApplyShelveWithConflictsQuestionerBuilder applyQuestioner,
            IEnableSwitchAndShelveFeatureDialog enableFeatureDialog)
        {
            return Switch(
                wkInfo, branchName, store => store.SwitchToBranch(wkInfo, branchName),
                shelveQuestioner, applyQuestioner, enableFeatureDialog);
        }

        public static bool SwitchToChangeset(
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            IShelvePendingChangesQuestionerBuilder shelveQuestioner,
            IApplyShelveWithConflictsQuestionerBuilder applyQuestioner,
            IEnableSwitchAndShelveFeatureDialog enableFeatureDialog)
        {
            return Switch(
                wkInfo, branchName, store => store.SwitchToChangeset(wkInfo, changesetId),
                shelveQuestioner, applyQuestioner, enableFeatureDialog);
        }

        static bool Switch(
            WorkspaceInfo wkInfo,
            string branchName,
            Action<Store> doSwitch,
            IShelvePendingChangesQuestionerBuilder shelveQuestioner,
            IApplyShelveWithConflictsQuestionerBuilder applyQuestioner,
            IEnableSwitchAndShelveFeatureDialog enableFeatureDialog)
        {
            Store store = Store.Open();
            string srcBranch = store.GetWorkingBranch(wkInfo).Name;
            List<string> paths = GetPendingPaths(wkInfo);

            if (paths.Count == 0)
            {
                doSwitch(store);
                ApplyKeptShelve(store, wkInfo, branchName, applyQuestioner);
                return true;
            }

            ShelvePendingChangesAction action = AskAction(
                store, wkInfo, srcBranch, branchName, shelveQuestioner, enableFeatureDialog);

            if (action == ShelvePendingChangesAction.Cancel)
                return false;

            if (action == ShelvePendingChangesAction.ShelveAndSwitch)
                DeleteKeptShelve(store, wkInfo, srcBranch);

            ChangesetInfo shelve = store.CreateShelve(
                wkInfo, Plastic.API.GetCurrentUser(store.GetRepositorySpec(wkInfo).Server).Name,
                paths, KeptShelveComment(srcBranch));

            UndoChanges(store, wkInfo, paths);

            doSwitch(store);

            if (action == ShelvePendingChangesAction.DoNotShelve)
                return ApplyShelve(store, wkInfo, shelve.ChangesetId, branchName, applyQuestioner);

            ApplyKeptShelve(store, wkInfo, branchName, applyQuestioner);
            return true;
        }

        static ShelvePendingChangesAction AskAction(
            Store store, WorkspaceInfo wkInfo, string srcBranch, string dstBranch,
            IShelvePendingChangesQuestionerBuilder shelveQuestioner,
            IEnableSwitchAndShelveFeatureDialog enableFeatureDialog)
        {
            if (SwitchAndShelveSetting.IsEnabled() == null)
                SwitchAndShelveSetting.Save(enableFeatureDialog.Show());

            if (SwitchAndShelveSetting.IsEnabled() == false)
                return ShelvePendingChangesAction.DoNotShelve;

            return shelveQuestioner.Get().ShelvePendingChanges(
                srcBranch, dstBranch, true, FindKeptShelve(store, wkInfo, srcBranch) != null);
        }

        static void ApplyKeptShelve(
            Store store, WorkspaceInfo wkInfo, string branchName,
            IApplyShelveWithConflictsQuestionerBuilder applyQuestioner)
        {
            ChangesetInfo kept = FindKeptShelve(store, wkInfo, branchName);

            if (kept != null)
                ApplyShelve(store, wkInfo, kept.ChangesetId, branchName, applyQuestioner);
        }

        static bool ApplyShelve(
            Store store, WorkspaceInfo wkInfo, long shelveId, string dstBranch,
            IApplyShelveWithConflictsQuestionerBuilder applyQuestioner)
        {
            if (store.GetShelveConflicts(wkInfo, shelveId).Count > 0 &&
                applyQuestioner.Get().ApplyShelveWithConflicts(dstBranch, shelveId) ==
                    ApplyShelveWithConflictsAction.Cancel)
                return false;

            store.ApplyShelve(wkInfo, shelveId);
            store.DeleteShelve(store.GetRepositorySpec(wkInfo), shelveId);
            return true;
        }

        static void DeleteKeptShelve(Store store, WorkspaceInfo wkInfo, string branchName)
        {
            ChangesetInfo kept = FindKeptShelve(store, wkInfo, branchName);

            if (kept != null)
                store.DeleteShelve(store.GetRepositorySpec(wkInfo), kept.ChangesetId);
        }

        public static ChangesetInfo FindKeptShelve(Store store, WorkspaceInfo wkInfo, string branchName)
        {
            return store.GetShelves(store.GetRepositorySpec(wkInfo))
                .FirstOrDefault(shelve => shelve.Comment == KeptShelveComment(branchName));
        }

        static void UndoChanges(Store store, WorkspaceInfo wkInfo, List<string> paths)
        {
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            long changesetId = store.GetWorkspaceChangeset(wkInfo).ChangesetId;
            Dictionary<string, RevisionInfo> revisions = store.GetRevisions(repSpec, changesetId);

            foreach (string path in paths)
            {
                string serverPath = "/" + Path.GetRelativePath(wkInfo.ClientPath, path).Replace('\\', '/');

                if (revisions.ContainsKey(serverPath))
                    File.WriteAllBytes(path, store.GetContent(repSpec, changesetId, serverPath));
                else
                    File.Delete(path);
            }
        }

        static List<string> GetPendingPaths(WorkspaceInfo wkInfo)
        {
            return GetStatus.ForWorkspace(
                    wkInfo,
                    WorkspaceStatusOptions.Changed,
                    new MovedMatchingOptions())
                .Changes.Where(change => !change.IsDirectory).Select(change => change.Path).ToList();
        }

        static string KeptShelveComment(string branchName)
        {
            return string.Format("Pending changes of branch {0} shelved before a switch", branchName);
        }
    }
}
