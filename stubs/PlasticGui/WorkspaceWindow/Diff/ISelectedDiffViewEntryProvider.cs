// Stand-in for PlasticGui's diff view logic: gives the entry selected in a list of differences.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public interface ISelectedDiffViewEntryProvider
    {
        DiffViewEntry GetSelectedDiffViewEntry();
    }
}
