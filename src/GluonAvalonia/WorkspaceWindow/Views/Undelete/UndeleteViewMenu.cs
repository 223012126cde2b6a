/*
 * Builds a two-item Avalonia context menu for restoring deleted items and forwards each item's
 * click to the injected operations object. Before each popup, it asks that object for the current
 * selection info and enables each item only when the returned operation flags include that item's
 * operation. Click handlers are attached through mEventExceptionsCatcher when the menu is built,
 * and Dispose detaches them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.Gluon.Undelete;

namespace GluonAvalonia.WorkspaceWindow.Views.Undelete
{
    internal class UndeleteViewMenu : ProcessDataGridEvent.IPlasticContextMenu
    {
        internal UndeleteViewMenu(UndeleteMenu.IOperations undeleteViewMenuOperations)
        {
            mUndeleteViewMenuOperations = undeleteViewMenuOperations;

            BuildComponents();
        }

        internal ContextMenu Menu {  get { return mMenu; } }

        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Enabled states are recomputed on every popup, so they reflect the selection when the
            // menu opens rather than when it was built.
            UpdateMenuItems();

            // A 1x1 placement rectangle at the given position anchors the menu at that point
            // within the control.
            mMenu.PlacementRect = new Rect(position, new Size(1,1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Detaches only the two click handlers registered in BuildComponents; the menu and its
        /// items stay built.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeleteMenuItem, Undelete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeleteToThisPathMenuItem, UndeleteToThisPath_Click);
        }

        void UpdateMenuItems()
        {
            UndeleteMenu.SelectedGroupInfo info = mUndeleteViewMenuOperations.GetSelectedGroupInfo();

            UndeleteMenu.Operations ops = UndeleteMenu.GetAvailableOperations(info);

            // Each flag is tested separately, so one Operations value can enable either item, both
            // or neither; with no flags set the menu still opens with both items disabled.
            mUndeleteMenuItem.IsEnabled = ops.HasFlag(UndeleteMenu.Operations.Undelete);
            mUndeleteToThisPathMenuItem.IsEnabled = ops.HasFlag(UndeleteMenu.Operations.UndeleteToThisPath);
        }

        void Undelete_Click(object sender, EventArgs args)
        {
            mUndeleteViewMenuOperations.Undelete();
        }

        void UndeleteToThisPath_Click(object sender, EventArgs args)
        {
            mUndeleteViewMenuOperations.UndeleteToThisPath();
        }

        void BuildComponents()
        {
            mUndeleteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndeleteDialog));
            mEventExceptionsCatcher.SetClickEvent(
                mUndeleteMenuItem, Undelete_Click);

            mUndeleteToThisPathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndeleteToDifferentPath));
            mEventExceptionsCatcher.SetClickEvent(
                mUndeleteToThisPathMenuItem, UndeleteToThisPath_Click);

            // The array order is the order the items appear in the menu.
            mMenu = MenuBuilder.BuildMenu(new MenuItem[]
                   {
                       mUndeleteMenuItem,
                       mUndeleteToThisPathMenuItem
                   }
               );
        }

        /// <summary>
        /// Initialized at declaration so it already exists when the constructor calls
        /// BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        ContextMenu mMenu;
        MenuItem mUndeleteMenuItem;
        MenuItem mUndeleteToThisPathMenuItem;

        readonly UndeleteMenu.IOperations mUndeleteViewMenuOperations;
    }

}
