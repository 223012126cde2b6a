// Stand-in for the GUI logic library's update report: the paths an update couldn't write with their errors, the
// columns' text, and the update of a workspace's paths from its changeset again (forced over read-only files).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Update
{
    public interface IUpdateReport
    {
        void Show(WorkspaceInfo wkInfo, IList reportLines);
    }

    public interface IUpdateReportDialog
    {
        void Reload();
    }

    public static class ReportLineInfoView
    {
        public static string GetColumnText(WorkspaceInfo wkInfo, ReportLine reportLine, string columnName)
        {
            return Path.GetRelativePath(wkInfo.ClientPath, reportLine.ItemPath);
        }
    }

    public static class WorkspaceUpdate
    {
        public static List<ReportLine> UpdatePaths(WorkspaceInfo wkInfo, IEnumerable<string> paths, UpdateFlags flags)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            long changesetId = store.GetWorkspaceChangeset(wkInfo).ChangesetId;
            List<ReportLine> result = new List<ReportLine>();

            foreach (string path in paths)
            {
                string error = UpdatePath(store, repSpec, changesetId, wkInfo.ClientPath, path, flags);

                if (error != null)
                    result.Add(new ReportLine(path, "Error", error));
            }

            return result;
        }

        static string UpdatePath(
            Store store, RepositorySpec repSpec, long changesetId, string clientPath, string path, UpdateFlags flags)
        {
            try
            {
                if (File.Exists(path) && File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly))
                {
                    if (flags != UpdateFlags.Forced)
                        return string.Format("The file {0} is read-only and can't be overwritten", path);

                    File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
                }

                string serverPath = "/" + Path.GetRelativePath(clientPath, path).Replace('\\', '/');
                File.WriteAllBytes(path, store.GetContent(repSpec, changesetId, serverPath));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    public static class SelectiveUpdateOperation
    {
        public static void SelectiveUpdate(
            WorkspaceInfo wkInfo,
            ObservableCollection<ReportLine> reportLines,
            IList<ReportLine> checkedLines,
            UpdateFlags flags,
            IUpdateReportDialog dialog,
            IProgressControls progressControls)
        {
            List<ReportLine> toUpdate = checkedLines.Count > 0 ? checkedLines.ToList() : reportLines.ToList();

            List<ReportLine> failed = WorkspaceUpdate.UpdatePaths(
                wkInfo, toUpdate.Select(line => line.ItemPath), flags);

            foreach (ReportLine line in toUpdate)
                reportLines.Remove(line);

            foreach (ReportLine line in failed)
                reportLines.Add(line);

            if (failed.Count > 0)
                progressControls.ShowError(failed[0].Message);
            else
                progressControls.HideProgress();

            dialog.Reload();
        }
    }
}
