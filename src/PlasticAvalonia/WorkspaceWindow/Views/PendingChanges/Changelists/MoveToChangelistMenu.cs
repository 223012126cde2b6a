/*
 * Fills the "move to changelist" submenu with a "new changelist" item followed by one item per
 * target changelist. The new item is built once and reused; the per-changelist items are rebuilt
 * on every UpdateMenuItems call. Their click handlers are recorded in a dictionary so they can be
 * unhooked before each rebuild and on Dispose. The changes to move travel in each item's Tag, so a
 * click acts on the selection given at the last update.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    internal class MoveToChangelistMenu
    {
        internal MoveToChangelistMenu(
            WorkspaceInfo wkInfo,
            IChangelistMenuOperations changelistMenuOperations)
        {
            mWkInfo = wkInfo;
            mChangelistMenuOperations = changelistMenuOperations;
        }

        internal void Dispose()
        {
            // The new item is null if UpdateMenuItems was never called.
            if (mNewMenuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mNewMenuItem, NewChangelist_Click);
            }

            DisposeEventHandlers();
        }

        internal void UpdateMenuItems(
            MenuItem parentMenuItem,
            List<ChangeInfo> changes,
            List<ChangeListInfo> involvedChangelists)
        {
            if (mNewMenuItem == null)
            {
                mNewMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewChangeList));
                mEventExceptionsCatcher.SetClickEvent(mNewMenuItem, NewChangelist_Click);
            }

            // Tag is overwritten on each update, so a click on the reused item moves the changes
            // from the latest call.
            mNewMenuItem.Tag = changes;

            // Handlers of the previous per-changelist items are removed before new items replace
            // them in ItemsSource.
            DisposeEventHandlers();

            List<Avalonia.Controls.Control> menuItems =
                new List<Avalonia.Controls.Control>();

            menuItems.Add(mNewMenuItem);

            List<string> targetChangelists =
                GetTargetChangelists.ForInvolvedChangelists(
                    mWkInfo, involvedChangelists);

            // With no target changelists the submenu holds only the new item, with no trailing
            // separator.
            if (targetChangelists.Count > 0)
                menuItems.Add(new Separator());

            foreach (string changelistName in targetChangelists)
            {
                MenuItem menuItem = MenuBuilder.BuildMenuItem(
                    changelistName, changes);
                AddEventHandler(menuItem);
                menuItems.Add(menuItem);
            }

            // Assigning a new array replaces every child built by the previous update.
            parentMenuItem.ItemsSource = menuItems.ToArray();
        }

        void NewChangelist_Click(object sender, EventArgs args)
        {
            mChangelistMenuOperations.MoveToNewChangelist(
                (List<ChangeInfo>)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// Relies on items built in UpdateMenuItems carrying the changes as Tag and the changelist
        /// name as Header.
        /// </summary>
        void Changelist_Click(object sender, EventArgs args)
        {
            MenuItem menuItem = (MenuItem)sender;
            mChangelistMenuOperations.MoveToChangelist(
                (List<ChangeInfo>)menuItem.Tag, (string)menuItem.Header);
        }

        /// <summary>
        /// Recording the handler instance keeps the exact delegate that must be passed to
        /// UnsetClickEvent later.
        /// </summary>
        void AddEventHandler(MenuItem menuItem)
        {
            EventHandler<RoutedEventArgs> clickHandler = Changelist_Click;
            mEventExceptionsCatcher.SetClickEvent(menuItem, clickHandler);

            mEventHandlers.Add(menuItem, clickHandler);
        }

        void DisposeEventHandlers()
        {
            foreach (MenuItem menuItem in mEventHandlers.Keys)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    menuItem, mEventHandlers[menuItem]);
            }

            mEventHandlers.Clear();
        }

        MenuItem mNewMenuItem;

        readonly WorkspaceInfo mWkInfo;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly Dictionary<MenuItem, EventHandler<RoutedEventArgs>> mEventHandlers =
            new Dictionary<MenuItem, EventHandler<RoutedEventArgs>>();

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
