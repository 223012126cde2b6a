// Stand-in for Gluon's workspace configuration: how a directory is loaded, with all its items or with some of them.
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public enum DirectoryUpdateMode
    {
        Partial,
        All
    }
}
