// Stand-in for PlasticGui: what learns that the shelves of a workspace changed.
using System;

namespace PlasticGui.WorkspaceWindow
{
    public interface IShelvedChangesUpdater
    {
        void Update(DateTime time);
    }
}
