// Stand-in for PlasticGui's diff operations: whether a pending change has a loaded revision to diff its workspace
// content with; the diff of a history revision with its previous one, or of two revisions, in the diff tool (the
// image diff for images).
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static partial class DiffOperation
    {
        public static bool IsApplicableDiffWorkspaceContent(ChangeInfo changeInfo)
        {
            return !changeInfo.IsDirectory &&
                (changeInfo.Type == ChangeType.Changed || changeInfo.Type == ChangeType.Moved);
        }

        public static void DiffWithPrevious(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string name,
            string symbolicName,
            long revisionId,
            long itemId,
            long changeset,
            IProgressControls progressControls,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            List<HistoryRevision> ancestry = Store.Open().GetRevisionAncestry(repSpec, itemId, revisionId);
            HistoryRevision previous = ancestry.Count > 1 ? ancestry[ancestry.Count - 2] : null;

            DiffRevisions(
                wkInfo, repSpec, name, symbolicName, itemId, previous, ancestry.Last(),
                progressControls, diffLauncher, imageDiffLauncher);
        }

        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string name,
            string symbolicName,
            long itemId,
            HistoryRevision left,
            HistoryRevision right,
            IProgressControls progressControls,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            string arguments = string.Format("\"-s={0}\" \"-sn={1}\" \"-d={2}\" \"-dn={3}\"",
                GetFile(repSpec, name, left), GetSymbolicName(name, left),
                GetFile(repSpec, name, right), GetSymbolicName(name, right));

            IToolLauncher launcher = ShowDiffViewerData.IsImage(name) ? imageDiffLauncher : diffLauncher;
            launcher.Launch(string.Empty, arguments, System.IO.Path.GetExtension(name));
        }

        static string GetFile(RepositorySpec repSpec, string name, HistoryRevision revision)
        {
            if (revision != null)
                return OpenRevisionOperation.SaveToTempFile(repSpec, name, revision);

            return System.IO.Path.GetTempFileName();
        }

        static string GetSymbolicName(string name, HistoryRevision revision)
        {
            return revision == null ? name : string.Format("{0}#cs:{1}", name, revision.ChangeSet);
        }
    }
}
