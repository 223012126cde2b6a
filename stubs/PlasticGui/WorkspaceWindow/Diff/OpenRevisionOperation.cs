// Stand-in for PlasticGui's open operations: opens the revisions of a diff, their content saved to temp files, with
// the system's handler, a chosen program (with its arguments, if any, before the file) or an external tool; the same
// for revisions of an item's history.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;

namespace PlasticGui
{
    public static class OpenRevisionOperation
    {
        public static void Open(List<RepositorySpec> repSpecs, List<ClientDiffInfo> diffs)
        {
            foreach (ClientDiffInfo diff in diffs)
                Process.Start(new ProcessStartInfo(SaveToTempFile(diff)) { UseShellExecute = true });
        }

        public static void OpenWith(
            List<RepositorySpec> repSpecs, string exePath, List<ClientDiffInfo> diffs, string args = null)
        {
            foreach (ClientDiffInfo diff in diffs)
                StartProgram(exePath, args, SaveToTempFile(diff));
        }

        public static void LaunchExternalToolOnRevisions(
            List<RepositorySpec> repSpecs, string wkPath, List<ClientDiffInfo> diffs, ExternalTool tool)
        {
            foreach (ClientDiffInfo diff in diffs)
                tool.Launch(SaveToTempFile(diff), wkPath);
        }

        public static void Open(RepositorySpec repSpec, string name, List<HistoryRevision> revisions)
        {
            foreach (HistoryRevision revision in revisions)
                Process.Start(new ProcessStartInfo(SaveToTempFile(repSpec, name, revision)) { UseShellExecute = true });
        }

        public static void OpenWith(
            RepositorySpec repSpec, string exePath, string name, List<HistoryRevision> revisions, string args = null)
        {
            foreach (HistoryRevision revision in revisions)
                StartProgram(exePath, args, SaveToTempFile(repSpec, name, revision));
        }

        internal static void StartProgram(string exePath, string args, string path)
        {
            Process.Start(new ProcessStartInfo(exePath, (args + " \"" + path + "\"").TrimStart()) { UseShellExecute = false });
        }

        public static void LaunchExternalToolOnRevisions(
            RepositorySpec repSpec, string wkPath, string name, List<HistoryRevision> revisions, ExternalTool tool)
        {
            foreach (HistoryRevision revision in revisions)
                tool.Launch(SaveToTempFile(repSpec, name, revision), wkPath);
        }

        internal static string SaveToTempFile(RepositorySpec repSpec, string name, HistoryRevision revision)
        {
            string result = Path.Combine(
                Path.GetTempPath(), "gluon-revisions", revision.GUID.ToString(), Path.GetFileName(name));

            Directory.CreateDirectory(Path.GetDirectoryName(result));
            File.WriteAllBytes(result, Store.Open().GetRevisionContent(repSpec, revision.Id));
            return result;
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

        public static void OpenRevision(RepositorySpec repSpec, Codice.CM.Common.Tree.TreeNode node)
        {
            string path = Path.Combine(
                Path.GetTempPath(), "gluon-revisions", node.RevInfo.GUID.ToString(), node.Name);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Codice.LocalStore.Store.Open().GetRevisionContent(repSpec, node.RevInfo.Id));
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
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
