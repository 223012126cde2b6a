// Stand-in for PlasticGui's find in files: the entries of a diff view that a search can run on.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.FindInFiles.GetFiles
{
    public interface IGetDiffViewEntries
    {
        List<DiffViewEntry> GetAllEntries();
        List<DiffViewEntry> GetVisibleEntries();
        DiffViewEntry GetCurrentEntry();
    }
}
