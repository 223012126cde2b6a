/*
 * Operations for collapsing every panel or moving a given permission panel up or down.
 */
namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal interface IPermissionsPanel
    {
        void CollapseAllPanels();
        void MoveToPrevious(PermissionPanel permissionPanel);
        void MoveToNext(PermissionPanel permissionPanel);
    }
}
