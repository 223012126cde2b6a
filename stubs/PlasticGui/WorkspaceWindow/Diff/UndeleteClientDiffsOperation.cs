// Stand-in for PlasticGui's diff view operations: restores the deleted items of a diff, their last revision's content
// written at their workspace path, or at the path the user chooses when asked or when that one is taken.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class UndeleteClientDiffsOperation
    {
        public interface IGetRestorePathDialog
        {
            GetRestorePathData GetRestorePath(
                string wkPath, string restorePath, string explanation, bool isDirectory, bool showSkipButton);
        }

        public static void Undelete(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IRefreshView refreshView,
            IProgressControls progressControls,
            IGetRestorePathDialog getRestorePathDialog,
            GuiMessage.IGuiMessage guiMessage,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action afterUndeleteAction)
        {
            if (!Restore(wkInfo, diffs, false, getRestorePathDialog))
                return;

            AfterRestore(refreshView, progressControls, pendingChangesUpdater, incomingChangesUpdater, afterUndeleteAction);
        }

        public static void UndeleteToSpecifiedPaths(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            IRefreshView refreshView,
            IProgressControls progressControls,
            IGetRestorePathDialog getRestorePathDialog,
            GuiMessage.IGuiMessage guiMessage,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action afterUndeleteAction)
        {
            if (!Restore(wkInfo, diffs, true, getRestorePathDialog))
                return;

            AfterRestore(refreshView, progressControls, pendingChangesUpdater, incomingChangesUpdater, afterUndeleteAction);
        }

        static bool Restore(
            WorkspaceInfo wkInfo,
            List<ClientDiffInfo> diffs,
            bool bAskForPath,
            IGetRestorePathDialog getRestorePathDialog)
        {
            foreach (ClientDiffInfo diff in diffs)
            {
                string restorePath = Path.Combine(wkInfo.ClientPath, diff.PathString.TrimStart('/'));

                if (bAskForPath || File.Exists(restorePath))
                {
                    GetRestorePathData data = getRestorePathDialog.GetRestorePath(
                        wkInfo.ClientPath,
                        restorePath,
                        string.Format("Choose where to restore {0}.", diff.PathString),
                        diff.DiffWithMount.Difference.IsDirectory,
                        diffs.Count > 1);

                    if (data.Result == GetRestorePathData.ResultType.Cancelled)
                        return false;

                    if (data.Result == GetRestorePathData.ResultType.Skipped)
                        continue;

                    restorePath = Path.GetFullPath(data.Path, wkInfo.ClientPath);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(restorePath));
                File.WriteAllBytes(restorePath, OpenRevisionOperation.GetRevisionContent(diff.DiffWithMount));
            }

            return true;
        }

        static void AfterRestore(
            IRefreshView refreshView,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action afterUndeleteAction)
        {
            refreshView?.RefreshView(ViewType.WorkspaceExplorerView);
            refreshView?.RefreshView(ViewType.PendingChangesView);
            pendingChangesUpdater?.Update(DateTime.Now);
            incomingChangesUpdater?.Update(DateTime.Now);
            afterUndeleteAction?.Invoke();

            progressControls?.ShowSuccess(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteNotificationSuccess));
        }
    }
}
