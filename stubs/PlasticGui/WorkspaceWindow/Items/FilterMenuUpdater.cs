// Stand-in for the GUI logic library's "filter" menu: which rules apply to the selected changes (ignore for private
// files, cloak and hidden changes for controlled ones, by extension when one file with an extension is selected) and
// the patterns the menu offers (the name, *.extension and the workspace path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.Items
{
    [Flags]
    public enum FilterMenuOperations
    {
        None = 0,
        Ignore = 1,
        IgnoreExtension = 2,
        Cloak = 4,
        CloakExtension = 8,
        HiddenChanges = 16,
        HiddenChangesExtension = 32
    }

    public class FilterMenuActions
    {
        public FilterMenuOperations Operations { get; set; }
        public string IgnoredTitle { get; set; }
        public string CloakedTitle { get; set; }
        public string HiddenChangesTitle { get; set; }
        public string FilterByName { get; set; }
        public string FilterByExtension { get; set; }
        public string FilterByFullPath { get; set; }
    }

    public static class FilterMenuUpdater
    {
        public static FilterMenuActions GetMenuActions(SelectedChangesGroupInfo info)
        {
            List<ChangeInfo> changes = info.SelectedChanges;
            FilterMenuActions result = new FilterMenuActions();
            result.IgnoredTitle = PlasticLocalization.GetString(PlasticLocalization.Name.IgnoredFilesButton);
            result.CloakedTitle = PlasticLocalization.GetString(PlasticLocalization.Name.CloakedFilesButton);
            result.HiddenChangesTitle = PlasticLocalization.GetString(PlasticLocalization.Name.HiddenChangesButton);

            if (changes.Count == 0)
                return result;

            bool allPrivate = changes.All(change => change.Type == ChangeType.Private);
            bool oneWithExtension = changes.Count == 1 && Path.HasExtension(changes[0].Path);

            result.Operations = allPrivate ?
                Flag(FilterMenuOperations.Ignore, FilterMenuOperations.IgnoreExtension, oneWithExtension) :
                Flag(FilterMenuOperations.Cloak, FilterMenuOperations.CloakExtension, oneWithExtension) |
                Flag(FilterMenuOperations.HiddenChanges, FilterMenuOperations.HiddenChangesExtension, oneWithExtension);

            SetPatterns(result, info.WorkspacePath, changes);
            return result;
        }

        public static FilterMenuActions GetMenuActions(SelectedPathsGroupInfo info)
        {
            return GetMenuActions(SelectedChangesGroupInfo.BuildFromChangeInfos(
                info.WorkspacePath,
                info.SelectedPaths.Select(path => new ChangeInfo(path.Path, null, path.IsDirectory,
                    path.IsPrivate ? ChangeType.Private : ChangeType.Changed)).ToList(),
                new List<Codice.Client.Commands.ChangeListInfo>()));
        }

        static FilterMenuOperations Flag(
            FilterMenuOperations operation, FilterMenuOperations byExtension, bool oneWithExtension)
        {
            return oneWithExtension ? operation | byExtension : operation;
        }

        static void SetPatterns(FilterMenuActions actions, string wkPath, List<ChangeInfo> changes)
        {
            if (changes.Count > 1)
            {
                actions.FilterByName = string.Join(", ", changes.Select(change => Path.GetFileName(change.Path)));
                actions.FilterByFullPath = string.Join(", ", changes.Select(change => WorkspacePath(wkPath, change)));
                return;
            }

            actions.FilterByName = Path.GetFileName(changes[0].Path);
            actions.FilterByExtension = "*" + Path.GetExtension(changes[0].Path);
            actions.FilterByFullPath = WorkspacePath(wkPath, changes[0]);
        }

        static string WorkspacePath(string wkPath, ChangeInfo change)
        {
            return "/" + Path.GetRelativePath(wkPath, change.Path).Replace('\\', '/');
        }
    }
}
