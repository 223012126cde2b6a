/*
 * Chooses the check-in view's context menu from the current selection. If every selected node is a
 * ChangelistNode, it uses the changelist menu; if every node is a PendingChangeInfo, it uses the
 * pending-change menu. A mixed selection opens nothing, and its key events report not handled.
 * Each menu is created on first use and reused afterwards, and Dispose releases only the ones that
 * were created.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;

using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;

using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using GluonGui.WorkspaceWindow.Views.Checkin;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    internal class CheckinViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// The selection is fetched fresh through this callback on every popup and key event, so
        /// the menu never works from a stale selection.
        /// </summary>
        internal interface IGetSelectedNodes
        {
            List<IPlasticTreeNode> GetSelectedNodes();
        }

        internal CheckinViewMenu(
            WorkspaceInfo wkInfo,
            ICheckinViewMenuOperations checkinViewOperations,
            IChangelistMenuOperations changelistMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations,
            IGetSelectedNodes getSelectedNodes)
        {
            mWkInfo = wkInfo;
            mCheckinViewOperations = checkinViewOperations;
            mChangelistMenuOperations = changelistMenuOperations;
            mFilterMenuOperations = filterMenuOperations;
            mExternalToolsMenuOperations = externalToolsMenuOperations;
            mOpenMenuOperations = openMenuOperations;
            mGetSelectedNodes = getSelectedNodes;
        }

        /// <summary>
        /// The pending-change menu is created lazily, so this property reads a null field until a
        /// popup or key event has picked that menu at least once.
        /// </summary>
        internal Avalonia.Controls.ContextMenu Menu { get { return mPendingChangeMenu.Menu; } }

        void IPlasticContextMenu.Popup(Avalonia.Controls.Control control, Avalonia.Point position)
        {
            List<IPlasticTreeNode> selectedNodes = mGetSelectedNodes.GetSelectedNodes();

            // The changelist test runs first, and both tests pass for an empty list. An empty
            // selection therefore gets the changelist menu.
            if (AreAllChangelists(selectedNodes))
            {
                GetChangelistMenu().PlasticMenu.Popup(control, position);
                return;
            }

            // Reached only when at least one node is not a ChangelistNode. Every node must then be
            // a pending change.
            if (AreAllPendingChanges(selectedNodes))
            {
                GetPendingChangeMenu().PlasticMenu.Popup(control, position);
                return;
            }
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            List<IPlasticTreeNode> selectedNodes = mGetSelectedNodes.GetSelectedNodes();

            if (AreAllChangelists(selectedNodes))
                return GetChangelistMenu().ProcessKeyEvent(keyEvent);

            if (AreAllPendingChanges(selectedNodes))
                return GetPendingChangeMenu().ProcessKeyEvent(keyEvent);

            // For example, one changelist plus one pending change fails both tests. The key is
            // left unhandled so the caller can process it.
            return false;
        }

        /// <summary>
        /// Either menu may never have been built if its kind of selection never occurred, hence the
        /// null checks.
        /// </summary>
        internal void Dispose()
        {
            if (mPendingChangeMenu != null)
                mPendingChangeMenu.Dispose();

            if (mChangelistMenu != null)
                mChangelistMenu.Dispose();
        }

        /// <summary>
        /// Built once with the Gluon flavor and the shared changelist operations, then cached in
        /// mChangelistMenu.
        /// </summary>
        PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists.ChangelistMenu GetChangelistMenu()
        {
            if (mChangelistMenu == null)
                mChangelistMenu = new PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists.ChangelistMenu(
                    mChangelistMenuOperations, PlasticFlavor.Gluon);

            return mChangelistMenu;
        }

        /// <summary>
        /// Built once and cached. It receives all the operation interfaces except the selection
        /// callback, because choosing a menu is done here.
        /// </summary>
        CheckinViewPendingChangeMenu GetPendingChangeMenu()
        {
            if (mPendingChangeMenu == null)
            {
                mPendingChangeMenu = new CheckinViewPendingChangeMenu(
                    mWkInfo,
                    mCheckinViewOperations,
                    mChangelistMenuOperations,
                    mFilterMenuOperations,
                    mExternalToolsMenuOperations,
                    mOpenMenuOperations);
            }

            return mPendingChangeMenu;
        }

        /// <summary>
        /// Returns false at the first non-changelist node and true when the loop finishes, which
        /// includes an empty list.
        /// </summary>
        static bool AreAllChangelists(List<IPlasticTreeNode> selectedNodes)
        {
            foreach (IPlasticTreeNode node in selectedNodes)
            {
                if (!(node is ChangelistNode))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same shape as AreAllChangelists, but tests for PendingChangeInfo. An empty list also
        /// yields true.
        /// </summary>
        static bool AreAllPendingChanges(List<IPlasticTreeNode> selectedNodes)
        {
            foreach (IPlasticTreeNode node in selectedNodes)
            {
                if (!(node is PendingChangeInfo))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Null until first needed and assigned only by the lazy getters.
        /// </summary>
        CheckinViewPendingChangeMenu mPendingChangeMenu;
        PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists.ChangelistMenu mChangelistMenu;

        readonly WorkspaceInfo mWkInfo;
        readonly IFilesFilterPatternsMenuOperations mFilterMenuOperations;
        readonly ICheckinViewMenuOperations mCheckinViewOperations;
        readonly IExternalToolsMenuOperations mExternalToolsMenuOperations;
        readonly IOpenMenuOperations mOpenMenuOperations;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly IGetSelectedNodes mGetSelectedNodes;
    }
}
