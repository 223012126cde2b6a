/*
 * Connects a shelved-changes notification panel to the tabbar through one adapter, which the panel
 * receives as both its view switcher and its merge launcher, so either callback leads to the
 * tabbar's shelves view.
 */
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using PlasticAvalonia.WorkspaceWindow.Topbar;

namespace GluonAvalonia.WorkspaceWindow
{
    internal static class TabbarShelvedChanges
    {
        internal static void Initialize(
            this ShelvedChangesNotificationPanel panel,
            Tabbar tabbar,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView)
        {
            ShelvesViewLauncher launcher = new ShelvesViewLauncher(tabbar);
            // The same launcher instance is passed twice, once for each of the two interfaces it
            // implements.
            panel.Initialize(launcher, launcher, shelvedChangesUpdater, refreshView);
        }

        class ShelvesViewLauncher : IViewSwitcher, IMergeViewLauncher
        {
            internal ShelvesViewLauncher(Tabbar tabbar)
            {
                mTabbar = tabbar;
            }

            void IViewSwitcher.ShowSyncView(string syncViewName)
            {
                // The requested view name is not used; every sync-view request opens the shelves
                // view.
                mTabbar.SwitchView(ViewType.ShelvesView);
            }

            void IMergeViewLauncher.MergeFrom(
                RepositorySpec repSpec, ChangesetInfo objectInfo, EnumMergeType mergeType, bool bShowDiscardChangesButton)
            {
                // Only the changeset info is forwarded; the repository, merge type and
                // discard-button flag are dropped.
                mTabbar.ShowShelvesView(objectInfo);
            }

            readonly Tabbar mTabbar;
        }
    }
}
