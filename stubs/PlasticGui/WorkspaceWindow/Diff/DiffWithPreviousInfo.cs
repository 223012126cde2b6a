// Stand-in for PlasticGui's diff operations: a loaded file's revision to diff with its previous one.
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffWithPreviousInfo
    {
        public WorkspaceInfo WkInfo { get; }
        public RepositorySpec RepSpec { get; }
        public string Path { get; }
        public RevisionInfo Revision { get; }

        public DiffWithPreviousInfo(WorkspaceInfo wkInfo, RepositorySpec repSpec, string path, RevisionInfo revision)
        {
            WkInfo = wkInfo;
            RepSpec = repSpec;
            Path = path;
            Revision = revision;
        }
    }

    public static partial class DiffOperation
    {
        public static void DiffWithPrevious(
            DiffWithPreviousInfo info, IToolLauncher diffLauncher, IToolLauncher imageDiffLauncher)
        {
            DiffWithPrevious(
                info.WkInfo, info.RepSpec, info.Path, System.IO.Path.GetFileName(info.Path),
                info.Revision.Id, info.Revision.ItemId, info.Revision.Changeset,
                null, diffLauncher, imageDiffLauncher);
        }
    }
}
