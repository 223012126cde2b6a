// Stand-in for PlasticGui's file path lists: the paths of the selected differences, one a line, relative to the
// workspace or full, to copy to the clipboard; and whether a difference's revision can be annotated.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.WorkspaceWindow
{
    public static class GetFilePathList
    {
        public static string FromSelectedPaths(List<string> paths, bool bRelativePaths, string wkPath)
        {
            return string.Join("\n", paths.Select(path => bRelativePaths ?
                Path.GetRelativePath(wkPath, path) : path));
        }

        public static string FromIncomingChangeInfos(
            List<Gluon.WorkspaceWindow.Views.IncomingChanges.IncomingChangeInfo> changes, bool bRelativePaths, string wkPath)
        {
            return string.Join("\n", changes.Select(change => bRelativePaths ?
                change.GetPath().TrimStart('/') :
                Path.Combine(wkPath, change.GetPath().TrimStart('/'))));
        }

        public static string FromClientDiffInfos(List<ClientDiffInfo> diffs, bool bRelativePaths, string wkPath)
        {
            return string.Join("\n", diffs.Select(diff => bRelativePaths ?
                diff.PathString.TrimStart('/') :
                Path.Combine(wkPath, diff.PathString.TrimStart('/'))));
        }
    }

    public static class AnnotateItemCheck
    {
        public static bool CanBeAnnotated(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string path,
            string name,
            string extension,
            RevisionInfo revInfo)
        {
            return revInfo != null && revInfo.Type == EnumRevisionType.enTextFile;
        }

        public static void ShowCantAnnotateAlert()
        {
            GuiMessage.ShowInformation(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgramName),
                PlasticLocalization.GetString(PlasticLocalization.Name.CantAnnotateItem));
        }
    }
}
