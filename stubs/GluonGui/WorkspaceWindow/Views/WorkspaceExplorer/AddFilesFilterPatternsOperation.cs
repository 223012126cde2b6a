// Stand-in for GluonGui's add filter patterns operation: the rules made from the selected paths (name, extension or
// full path), confirmed in a dialog and added to or removed from the workspace's ignore.conf, cloaked.conf or
// hidden_changes.conf.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class AddFilesFilterPatternsOperation
    {
        public interface IConfirmFilterDialog
        {
            bool Confirm(string[] rules);
            string[] GetRules();
        }

        public static void Run(
            IRefreshView viewHost,
            List<string> paths,
            FilterTypes type,
            FilterActions action,
            FilterOperationType operation,
            WorkspaceInfo wkInfo,
            IConfirmFilterDialog confirmDialog,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            string[] rules = paths.Select(path => BuildRule(wkInfo, path, action)).Distinct().ToArray();

            if (!confirmDialog.Confirm(rules))
                return;

            UpdateFile(GetFilterFile(wkInfo, type), confirmDialog.GetRules() ?? rules, operation);
            ExplorerOperationsRefresh.Run(viewHost, pendingChangesUpdater, null, null);
        }

        static string BuildRule(WorkspaceInfo wkInfo, string path, FilterActions action)
        {
            switch (action)
            {
                case FilterActions.Name:
                    return Path.GetFileName(path);
                case FilterActions.Extension:
                    return "*" + Path.GetExtension(path);
                default:
                    return ServerPaths.FromFullPath(wkInfo, path);
            }
        }

        static string GetFilterFile(WorkspaceInfo wkInfo, FilterTypes type)
        {
            return Path.Combine(wkInfo.ClientPath, type == FilterTypes.Cloaked ? "cloaked.conf" :
                type == FilterTypes.NotUnmergedChanged ? GetStatus.HIDDEN_CHANGES_FILE : GetStatus.IGNORE_FILE);
        }

        static void UpdateFile(string file, string[] rules, FilterOperationType operation)
        {
            List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();

            if (operation == FilterOperationType.Add)
                lines.AddRange(rules.Where(rule => !lines.Contains(rule)));
            else
                lines.RemoveAll(rules.Contains);

            File.WriteAllLines(file, lines);
        }
    }
}
