// Stand-in for PlasticGui's diff metadata: the repository object whose diffs a view shows, and the panels it fills.
using Codice.CM.Common;

using PlasticGui.Diff;

namespace PlasticGui.Diff
{
    public class DiffViewObjectMetadata
    {
        public DiffViewObjectMetadata(RepObjectInfo repObject)
        {
            RepObject = repObject;
        }

        public RepObjectInfo RepObject { get; }
    }
}

namespace PlasticGui.WorkspaceWindow.Diff.Type.CalculateChangesetMetadata
{
    public interface IPanel
    {
        void Fill(DiffViewObjectMetadata metadata);
    }
}
