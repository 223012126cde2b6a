// Stand-in for GluonGui's shelve operations: applies a shelve's files to the partial workspace off the UI thread,
// showing the update progress, a file changed on both sides merged by the merge tool (its shelve's base, the shelve and
// the workspace file), then tells the check-in view (the files not merged, left as they are, are its errors) and
// refreshes the views.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.Shelves
{
    public static class ShelveOperations
    {
        public interface ICheckinView
        {
            void OnShelvesetApplied(List<ErrorMessage> errorMessages);
        }

        public static void ApplyPartialShelveset(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelve,
            IRefreshView refreshView,
            IToolLauncher xMergeLauncher,
            IRefreshableView refreshableView,
            IProgressControls progressControls,
            ICheckinView checkinView,
            IUpdateProgress updateProgress,
            IProgressOperationHandler progressOperationHandler,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action successOperationDelegate,
            Action<Exception> errorOperationDelegate)
        {
            if (progressOperationHandler.CheckOperationInProgress())
                return;

            List<string> paths = null;
            List<string> conflicts = null;
            updateProgress.ShowNoCancelableProgress();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    conflicts = Store.Open().GetShelveConflicts(wkInfo, shelve.ChangesetId);
                    paths = Store.Open().ApplyShelve(wkInfo, shelve.ChangesetId, conflicts);
                    paths.AddRange(conflicts.FindAll(path => Merge(wkInfo, shelve, path, xMergeLauncher)));
                    conflicts.RemoveAll(paths.Contains);
                },
                delegate
                {
                    updateProgress.EndProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        errorOperationDelegate?.Invoke(waiter.Exception);
                        return;
                    }

                    progressControls.ShowSuccess(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveAppliedSuccessfully, paths.Count));
                    checkinView.OnShelvesetApplied(
                        conflicts.ConvertAll(path => new ErrorMessage(path, CHANGED_ON_BOTH_SIDES)));
                    refreshableView.Refresh();
                    refreshView.RefreshView(ViewType.PendingChangesView);
                    shelvedChangesUpdater?.Update(DateTime.Now);
                    successOperationDelegate?.Invoke();
                });
        }

        static bool Merge(WorkspaceInfo wkInfo, ChangesetInfo shelve, string path, IToolLauncher xMergeLauncher)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            string wkPath = Path.Combine(wkInfo.ClientPath, path.TrimStart('/'));
            byte[] shelved = store.GetContent(repSpec, shelve.ChangesetId, path);

            if (xMergeLauncher == null || shelved == null || !File.Exists(wkPath))
                return false;

            string tempDir = Directory.CreateTempSubdirectory("gluon-shelve-").FullName;
            string result = Path.Combine(tempDir, Path.GetFileName(path));

            try
            {
                string arguments = string.Format(
                    "\"-b={0}\" \"-bn={1}#cs:{2}\" \"-s={3}\" \"-sn={1}#sh:{4}\" \"-d={5}\" \"-dn={1}\" \"-r={6}\"",
                    Save(tempDir, "base", path, store.GetContent(repSpec, shelve.ParentId, path)), path,
                    shelve.ParentId, Save(tempDir, "shelve", path, shelved), -shelve.ChangesetId, wkPath, result);

                if (!xMergeLauncher.Launch(string.Empty, arguments, string.Empty) || !File.Exists(result))
                    return false;

                File.Copy(result, wkPath, true);
                return true;
            }
            finally
            {
                Directory.Delete(tempDir, true);
            }
        }

        static string Save(string tempDir, string contributor, string path, byte[] content)
        {
            string result = Path.Combine(tempDir, contributor, Path.GetFileName(path));
            Directory.CreateDirectory(Path.GetDirectoryName(result));
            File.WriteAllBytes(result, content ?? Array.Empty<byte>());
            return result;
        }

        const string CHANGED_ON_BOTH_SIDES =
            "Changed in the workspace too since the shelve was made: kept as it is; merge the shelve's change by hand.";
    }
}
