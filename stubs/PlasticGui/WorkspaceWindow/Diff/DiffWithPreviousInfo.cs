// Stand-in for PlasticGui's diff operations: a loaded file's revision to diff with its previous one, or with the
// workspace file when it is changed on disk.
using System.IO;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffWithPreviousInfo
    {
        public WorkspaceInfo WkInfo { get; }
        public RepositorySpec RepSpec { get; }
        public string Path { get; }
        public RevisionInfo Revision { get; }
        public bool IsChanged { get; }

        public DiffWithPreviousInfo(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, string path, RevisionInfo revision, bool bIsChanged)
        {
            WkInfo = wkInfo;
            RepSpec = repSpec;
            Path = path;
            Revision = revision;
            IsChanged = bIsChanged;
        }
    }

    public static partial class DiffOperation
    {
        public static void DiffWithPrevious(
            DiffWithPreviousInfo info, IToolLauncher diffLauncher, IToolLauncher imageDiffLauncher)
        {
            if (info.IsChanged)
            {
                string loaded = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(info.Path));
                File.WriteAllBytes(loaded, Store.Open().GetRevisionContent(info.RepSpec, info.Revision.Id));
                LaunchDiff(loaded, RevisionName(info.Path, info.Revision), info.Path, info.Path, info.Path,
                    diffLauncher, imageDiffLauncher);
                return;
            }

            DiffWithPrevious(
                info.WkInfo, info.RepSpec, info.Path, System.IO.Path.GetFileName(info.Path),
                info.Revision.Id, info.Revision.ItemId, info.Revision.Changeset,
                null, diffLauncher, imageDiffLauncher);
        }
    }
}
