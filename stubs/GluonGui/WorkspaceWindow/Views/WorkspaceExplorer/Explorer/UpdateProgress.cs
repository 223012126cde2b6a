// Stand-in for GluonGui's workspace explorer: a running update of the workspace that the user may cancel.
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class UpdateProgress
    {
        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            IsCancelled = true;
        }
    }
}
