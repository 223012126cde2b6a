// Stand-in for PlasticGui's diff operations: whether a pending change has a loaded revision to diff its workspace
// content with.
using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffOperation
    {
        public static bool IsApplicableDiffWorkspaceContent(ChangeInfo changeInfo)
        {
            return !changeInfo.IsDirectory &&
                (changeInfo.Type == ChangeType.Changed || changeInfo.Type == ChangeType.Moved);
        }
    }
}
