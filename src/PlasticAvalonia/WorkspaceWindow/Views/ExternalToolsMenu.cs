/*
 * Fills a submenu with one entry for each configured external tool and launches the chosen tool
 * through the operations object. UpdateMenuItemsInMenu rebuilds the entries on each call. It
 * removes and unhooks the previous entries, then asks LoadExternalTools for the tools that apply
 * to the current workspace and target. When none are found it hides the submenu and separator;
 * otherwise it adds one MenuItem per tool and shows them. A dictionary from menu item to tool is
 * the state shared by the click handler, Clear and BuildMenuItems.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands.Config;

using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class ExternalToolsMenu
    {
        internal ExternalToolsMenu(
            IGlobalConfig globalConfig,
            IExternalToolsMenuOperations operations)
        {
            mGlobalConfig = globalConfig;
            mOperations = operations;

            BuildComponents();
        }

        internal void Dispose()
        {
            Clear();
        }

        public Separator GetSeparator()
        {
            return mSeparator;
        }

        internal MenuItem GetExternalToolsSubmenuItem()
        {
            // The submenu item is created on first request and starts hidden and disabled; it is
            // enabled only when an update finds at least one tool.
            if (mMenuItem == null)
            {
                mMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.ExternalToolsLabelMenu));
                mMenuItem.IsVisible = false;
                mMenuItem.IsEnabled = false;
            }

            return mMenuItem;
        }

        internal void UpdateMenuItems()
        {
            UpdateMenuItemsInMenu(GetExternalToolsSubmenuItem());
        }

        internal void UpdateMenuItemsInMenu(MenuItem subMenuItem)
        {
            // Clearing first keeps mExternalToolActions limited to the entries of this update,
            // which BuildMenuItems relies on.
            Clear();

            var tools = LoadExternalTools.GetAllConfiguredExternalTools(
                mGlobalConfig,
                mOperations.GetWorkspaceInfo(),
                mOperations.GetExternalToolTarget(),
                false);

            if (tools.Count == 0)
            {
                // With no tools the old items are already gone, so only the separator and submenu
                // still need hiding.
                DisableItems();
                return;
            }

            AddExternalToolItems(subMenuItem.Items, BuildMenuItems(tools));

            EnableItems();
        }

        void ExternalToolMenuItem_Click(
            object sender,
            EventArgs args)
        {
            // A click is mapped back to its tool through the dictionary; an item that is not a
            // key, such as one removed by a later update, is ignored.
            if (!(sender is MenuItem))
                return;

            MenuItem menuItem = (MenuItem)sender;

            ExternalTool tool;
            if (!mExternalToolActions.TryGetValue(menuItem, out tool))
                return;

            mOperations.LaunchExternalTool(tool);
        }

        void Clear()
        {
            if (mExternalToolActions.Count == 0)
                return;

            // Each item is removed from the menu item it was added to, which is cast to MenuItem,
            // and its click handler is detached.
            foreach (MenuItem menuItem in mExternalToolActions.Keys)
            {
                ((MenuItem)menuItem.Parent).Items.Remove(menuItem);
                mEventExceptionsCatcher.UnsetClickEvent(menuItem, ExternalToolMenuItem_Click);
            }

            mExternalToolActions.Clear();
        }

        void EnableItems()
        {
            mSeparator.IsVisible = true;

            // The separator is updated even when GetExternalToolsSubmenuItem was never called, and
            // in that case the submenu item is skipped.
            if (mMenuItem == null)
                return;

            mMenuItem.IsVisible = true;
            mMenuItem.IsEnabled = true;
        }

        void DisableItems()
        {
            mSeparator.IsVisible = false;

            if (mMenuItem == null)
                return;

            mMenuItem.IsVisible = false;
            mMenuItem.IsEnabled = false;
        }

        static void AddExternalToolItems(
            ItemCollection existingItems,
            List<MenuItem> externalToolItems)
        {
            foreach (MenuItem item in externalToolItems)
                existingItems.Add(item);
        }

        List<MenuItem> BuildMenuItems(List<ExternalTool> tools)
        {
            foreach (ExternalTool tool in tools)
            {
                MenuItem menuItem = MenuBuilder.BuildMenuItem(tool.Name);

                mEventExceptionsCatcher.SetClickEvent(menuItem, ExternalToolMenuItem_Click);

                mExternalToolActions.Add(menuItem, tool);
            }

            // Returns all keys of the dictionary, which after Clear are just the items built in
            // this loop. Example: three tools yield three new items, and none of the previous
            // items remain as keys.
            return new List<MenuItem>(mExternalToolActions.Keys);
        }

        void BuildComponents()
        {
            mSeparator = new Separator();
            mSeparator.IsVisible = false;
        }

        Separator mSeparator;
        MenuItem mMenuItem;
        Dictionary<MenuItem, ExternalTool> mExternalToolActions = new Dictionary<MenuItem, ExternalTool>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IGlobalConfig mGlobalConfig;
        readonly IExternalToolsMenuOperations mOperations;
    }
}
