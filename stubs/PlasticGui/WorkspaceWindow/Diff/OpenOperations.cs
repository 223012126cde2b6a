// Stand-in for PlasticGui's open operations: the open menu's operations a selection allows, the user's "open with"
// programs (the OpenWith section of guiclient.conf), and opening a diff's revisions, saved to temp files, with the
// system's handler, a chosen program or an external tool.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;

namespace PlasticGui.WorkspaceWindow.Open
{
    [System.Flags]
    public enum OpenMenuOperations
    {
        None = 0,
        Open = 1 << 0,
        OpenWith = 1 << 1,
        OpenWithCustom = 1 << 2,
        OpenInExplorer = 1 << 3
    }

    public interface IOpenMenuOperations
    {
        void Open();
        void OpenWith();
        void OpenWithCustom(string exePath, string args);
        void OpenInExplorer();
    }

    public class OpenWithProgram
    {
        public string Header { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string Shortcut { get; set; }
    }

    public static class OpenWithDataStore
    {
        public static IList<OpenWithProgram> GetOpenWithOptions()
        {
            return PlasticGuiConfig.ReadSection(SECTION)?.Deserialize<List<OpenWithProgram>>() ??
                new List<OpenWithProgram>();
        }

        const string SECTION = "OpenWith";
    }

    public static class GetOpenMenuOperations
    {
        public static OpenMenuOperations ForDiffView(SelectedDiffsGroupInfo info)
        {
            if (info.SelectedItemsCount == 0 || info.IsAnyDirectorySelected)
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith | OpenMenuOperations.OpenWithCustom;
        }
    }
}

namespace PlasticGui
{
    public static class OpenRevisionOperation
    {
        public static void Open(List<RepositorySpec> repSpecs, List<ClientDiffInfo> diffs)
        {
            foreach (ClientDiffInfo diff in diffs)
                Process.Start(new ProcessStartInfo(SaveToTempFile(diff)) { UseShellExecute = true });
        }

        public static void OpenWith(List<RepositorySpec> repSpecs, string exePath, List<ClientDiffInfo> diffs)
        {
            foreach (ClientDiffInfo diff in diffs)
                Process.Start(exePath, SaveToTempFile(diff));
        }

        public static void LaunchExternalToolOnRevisions(
            List<RepositorySpec> repSpecs, string wkPath, List<ClientDiffInfo> diffs, ExternalTool tool)
        {
            foreach (ClientDiffInfo diff in diffs)
                tool.Launch(SaveToTempFile(diff), wkPath);
        }

        internal static byte[] GetRevisionContent(DiffWithMount diffWithMount)
        {
            Difference diff = diffWithMount.Difference;
            bool bIsDeleted = diff.DiffType == DifferenceType.Deleted;

            return Store.Open().GetContent(
                diffWithMount.Mount.RepSpec,
                bIsDeleted ? diff.Base.Changeset : diff.RevInfo.Changeset,
                diff.Path);
        }

        static string SaveToTempFile(ClientDiffInfo diff)
        {
            string result = Path.Combine(
                Path.GetTempPath(), "gluon-revisions", diff.DiffWithMount.Difference.RevInfo.GUID.ToString(),
                Path.GetFileName(diff.DiffWithMount.Difference.Path));

            Directory.CreateDirectory(Path.GetDirectoryName(result));
            File.WriteAllBytes(result, GetRevisionContent(diff.DiffWithMount));
            return result;
        }
    }
}
