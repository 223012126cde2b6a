// Stand-in for PlasticGui's diff operations on a changeset difference: whether it has two sides to compare, and its
// two revisions written from the local store and shown in the diff tool (the image diff for images).
using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static partial class DiffOperation
    {
        public static bool IsApplicableDiffClientDiff(Difference diff)
        {
            return !diff.IsDirectory &&
                (diff.DiffType == DifferenceType.Changed || diff.DiffType == DifferenceType.Moved);
        }

        public static void DiffClientDiff(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            Difference diff,
            IToolLauncher diffLauncher,
            IToolLauncher imageDiffLauncher)
        {
            DiffViewerData data = ((IDiffViewerDataProvider)new DiffViewerDataProvider(wkInfo))
                .GetDiffViewerInfo(mount, diff);

            string arguments = string.Format("\"-s={0}\" \"-sn={1}\" \"-d={2}\" \"-dn={3}\"",
                data.Left.File, data.Left.SymbolicName, data.Right.File, data.Right.SymbolicName);

            IToolLauncher launcher = ShowDiffViewerData.IsImage(diff.Path) ? imageDiffLauncher : diffLauncher;
            launcher.Launch(string.Empty, arguments, System.IO.Path.GetExtension(diff.Path));
        }
    }
}
