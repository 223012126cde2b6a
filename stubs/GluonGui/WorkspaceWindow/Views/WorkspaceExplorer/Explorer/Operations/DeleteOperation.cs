// Stand-in for GluonGui's workspace explorer operations: deletes files and folders from the workspace folder, with
// their meta files; a controlled file deleted shows as a deleted pending change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class DeleteOperation
    {
        public static void Delete(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            List<string> paths,
            List<string> metaPaths,
            List<string> alternativePaths,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            try
            {
                foreach (string path in paths.Concat(metaPaths ?? new List<string>())
                    .Concat(alternativePaths ?? new List<string>()))
                    DeletePath(path);
            }
            catch (Exception e)
            {
                progressControls.ShowError(e.Message);
            }

            ExplorerOperationsRefresh.Run(viewHost, pendingChangesUpdater, incomingChangesUpdater, null);
        }

        static void DeletePath(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
                return;
            }

            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
