// Stand-in for PlasticGui's diff operations of Gluon's incoming changes: the workspace file against the incoming
// revision, and the base revision against the incoming one, their contents taken from the local store.
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static partial class DiffOperation
    {
        public static void DiffYoursWithIncoming(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            RevisionInfo incomingRevision,
            string path,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            string yours = Path.Combine(wkInfo.ClientPath, path.TrimStart('/'));

            LaunchDiff(yours, path, SaveRevision(mount.RepSpec, path, incomingRevision),
                RevisionName(path, incomingRevision), path, diffLauncher, imageDiffLauncher);
        }

        public static void DiffRevisions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo left,
            RevisionInfo right,
            string leftPath,
            string rightPath,
            bool bIsIncoming,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            LaunchDiff(SaveRevision(repSpec, leftPath, left), RevisionName(leftPath, left),
                SaveRevision(repSpec, rightPath, right), RevisionName(rightPath, right),
                rightPath, diffLauncher, imageDiffLauncher);
        }

        public static void DiffWorkspaceContent(
            WorkspaceInfo wkInfo,
            ChangeInfo change,
            ChangeInfo changedForMoved,
            IProgressControls progressControls,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            Store store = Store.Open();
            string loadedPath = change.OldPath ?? change.Path;
            string serverPath = "/" + Path.GetRelativePath(wkInfo.ClientPath, loadedPath).Replace('\\', '/');
            string loaded = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(loadedPath));

            RevisionInfo revision = store.GetWorkspaceRevisions(wkInfo)[serverPath];

            File.WriteAllBytes(loaded, store.GetRevisionContent(store.GetRepositorySpec(wkInfo), revision.Id));

            LaunchDiff(loaded, RevisionName(serverPath, revision), change.Path, change.Path, change.Path,
                diffLauncher, imageDiffLauncher);
        }

        static void LaunchDiff(
            string source, string sourceName, string destination, string destinationName,
            string path, IToolLauncher diffLauncher, IToolLauncher imageDiffLauncher)
        {
            string arguments = string.Format("\"-s={0}\" \"-sn={1}\" \"-d={2}\" \"-dn={3}\"",
                source, sourceName, destination, destinationName);

            IToolLauncher launcher = ShowDiffViewerData.IsImage(path) && imageDiffLauncher != null ?
                imageDiffLauncher : diffLauncher;
            launcher.Launch(string.Empty, arguments, Path.GetExtension(path));
        }

        static string SaveRevision(RepositorySpec repSpec, string path, RevisionInfo revision)
        {
            string result = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(path));
            byte[] content = revision == null ?
                new byte[0] : Store.Open().GetContent(repSpec, revision.Changeset, path);
            File.WriteAllBytes(result, content);
            return result;
        }

        static string RevisionName(string path, RevisionInfo revision)
        {
            return revision == null ? path : string.Format("{0}#cs:{1}", path, revision.Changeset);
        }
    }
}
