/*
 * Builds the "Open" submenu for a workspace view and keeps its items in step with which open
 * operations are currently allowed. A build method creates the submenu, with fixed Open, Open with
 * and Open in Explorer (Finder on Mac) items plus one item per configured custom program. It wires
 * every click through the EventExceptionsCatcher to the matching IOpenMenuOperations call.
 * UpdateMenuItems and Dispose work on the items that a build stores in fields, so one of the two
 * build methods has to run first.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.LogWrapper;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class OpenMenu
    {
        /// <summary>
        /// Only stores the collaborators; no menu items exist until BuildComponents or
        /// BuildComponentsWithoutOpenInExplorerOption runs.
        /// </summary>
        internal OpenMenu(
            IOpenMenuOperations openMenuOperations,
            EventExceptionsCatcher eventExceptionsCatcher)
        {
            mOpenMenuOperations = openMenuOperations;
            mEventExceptionsCatcher = eventExceptionsCatcher;
        }

        /// <summary>
        /// Detaches the click handlers attached in BuildOpenSubmenu; the custom-item list is
        /// created only by a build, so the loop is skipped while it is null.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenMenuItem, Open_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenWithMenuItem, OpenWith_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenInExplorerMenuItem, OpenInExplorer_Click);

            if (mOpenWithCustomMenuItems == null)
                return;

            foreach (MenuItem customItem in mOpenWithCustomMenuItems)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    customItem, OpenWithCustom_Click);
            }
        }

        /// <summary>
        /// Each fixed item is enabled when its own flag is set in operations; for example, Open |
        /// OpenInExplorer enables Open and Open in Explorer, disables Open with, and enables the
        /// submenu.
        /// </summary>
        internal void UpdateMenuItems(
            OpenMenuOperations operations,
            ExternalToolsMenu externalToolsMenu)
        {
            mOpenMenuItem.IsEnabled =
                operations.HasFlag(OpenMenuOperations.Open);

            mOpenWithMenuItem.IsEnabled =
                operations.HasFlag(OpenMenuOperations.OpenWith);

            mOpenInExplorerMenuItem.IsEnabled =
                operations.HasFlag(OpenMenuOperations.OpenInExplorer);

            // Only the three fixed items decide this, so with just the OpenWithCustom flag set the
            // submenu is disabled even though its custom items are enabled.
            mOpenSubmenuItem.IsEnabled =
                mOpenWithMenuItem.IsEnabled ||
                mOpenMenuItem.IsEnabled ||
                mOpenInExplorerMenuItem.IsEnabled;

            // All custom program items share the single OpenWithCustom flag, so they are enabled
            // or disabled together.
            foreach (MenuItem item in mOpenWithCustomMenuItems)
            {
                item.IsEnabled =
                    operations.HasFlag(OpenMenuOperations.OpenWithCustom);
            }

            // Runs after the submenu's own items have their state, passing the same submenu to the
            // external tools menu.
            externalToolsMenu.UpdateMenuItemsInMenu(mOpenSubmenuItem);
        }

        void Open_Click(object sender, EventArgs args)
        {
            mOpenMenuOperations.Open();
        }

        void OpenWith_Click(object sender, EventArgs args)
        {
            mOpenMenuOperations.OpenWith();
        }

        /// <summary>
        /// The Tag was set to the OpenWithProgram by AddOpenWithCustomMenuItem, so the clicked item
        /// itself supplies the program path and arguments.
        /// </summary>
        void OpenWithCustom_Click(object sender, EventArgs args)
        {
            MenuItem customItem = sender as MenuItem;

            if (customItem == null)
                return;

            OpenWithProgram program = (OpenWithProgram)customItem.Tag;
            mOpenMenuOperations.OpenWithCustom(program.Path, program.Arguments);
        }

        void OpenInExplorer_Click(object sender, EventArgs args)
        {
            mOpenMenuOperations.OpenInExplorer();
        }

        /// <summary>
        /// Replaces any previously stored submenu; the caller adds the returned item to its own
        /// menu.
        /// </summary>
        internal MenuItem BuildComponents()
        {
            mOpenSubmenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MenuOpen));

            BuildOpenSubmenu(mOpenSubmenuItem.Items, true);

            return mOpenSubmenuItem;
        }

        /// <summary>
        /// The Open in Explorer item is still built, wired and updated by UpdateMenuItems, but it
        /// is hidden.
        /// </summary>
        internal MenuItem BuildComponentsWithoutOpenInExplorerOption()
        {
            mOpenSubmenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MenuOpen));

            BuildOpenSubmenu(mOpenSubmenuItem.Items, false);

            return mOpenSubmenuItem;
        }

        /// <summary>
        /// Item order is Open, Open with, Open in Explorer, then a separator and the custom
        /// programs only when at least one program is configured.
        /// </summary>
        void BuildOpenSubmenu(
            ItemCollection openSubmenuItems,
            bool isOpenInExplorerMenuItemVisible)
        {
            mOpenMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MenuOpen));
            mEventExceptionsCatcher.SetClickEvent(mOpenMenuItem, Open_Click);
            mOpenMenuItem.InputGesture = GetPlasticShortcut.ForOpen();

            mOpenWithMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.MenuOpenWith));
            mEventExceptionsCatcher.SetClickEvent(mOpenWithMenuItem, OpenWith_Click);

            mOpenInExplorerMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                Codice.Utils.PlatformIdentifier.IsMac() ?
                    PlasticLocalization.Name.MenuOpenInFinder :
                    PlasticLocalization.Name.MenuOpenInExplorer));

            mEventExceptionsCatcher.SetClickEvent(
                mOpenInExplorerMenuItem, OpenInExplorer_Click);
            mOpenInExplorerMenuItem.IsVisible = isOpenInExplorerMenuItemVisible;
            mOpenInExplorerMenuItem.InputGesture = GetPlasticShortcut.ForOpenInExplorer();

            openSubmenuItems.Add(mOpenMenuItem);
            openSubmenuItems.Add(mOpenWithMenuItem);
            openSubmenuItems.Add(mOpenInExplorerMenuItem);

            // The program list is read from the store on every build, so a rebuild picks up
            // changed options.
            IList<OpenWithProgram> openWithPrograms = OpenWithDataStore.GetOpenWithOptions();
            CreateOpenWithCustomMenuItems(openWithPrograms);

            // With no configured programs, no separator is added, which avoids a trailing divider.
            if (mOpenWithCustomMenuItems.Count == 0)
                return;

            openSubmenuItems.Add(new Separator());

            foreach (MenuItem item in mOpenWithCustomMenuItems)
                openSubmenuItems.Add(item);
        }

        void CreateOpenWithCustomMenuItems(IList<OpenWithProgram> programs)
        {
            mOpenWithCustomMenuItems = new List<MenuItem>();

            foreach (OpenWithProgram program in programs)
            {
                AddOpenWithCustomMenuItem(
                    program, mOpenWithCustomMenuItems);
            }
        }

        /// <summary>
        /// The header is the localized template filled with the program's header. The program is
        /// kept in Tag for the click handler, and a key gesture is attempted only for a non-empty
        /// shortcut string.
        /// </summary>
        void AddOpenWithCustomMenuItem(
            OpenWithProgram program, List<MenuItem> openSubmenu)
        {
            string header = PlasticLocalization.GetString(
                PlasticLocalization.Name.MenuOpenWithCustom, program.Header);

            MenuItem customMenuItem = MenuBuilder.BuildMenuItem(header);
            customMenuItem.Tag = program;

            if (!string.IsNullOrEmpty(program.Shortcut))
            {
                customMenuItem.InputGesture =
                    GetPlasticShortcut.TryBuildKeyGesture(program.Shortcut);
            }

            mEventExceptionsCatcher.SetClickEvent(customMenuItem, OpenWithCustom_Click);

            openSubmenu.Add(customMenuItem);
        }

        IList<OpenWithProgram> GetOpenWithPrograms()
        {
            if (mOpenWithPrograms == null)
                mOpenWithPrograms = OpenWithDataStore.GetOpenWithOptions();

            return mOpenWithPrograms;
        }

        MenuItem mOpenSubmenuItem;
        MenuItem mOpenMenuItem;
        MenuItem mOpenWithMenuItem;
        MenuItem mOpenInExplorerMenuItem;

        /// <summary>
        /// Recreated on every build and used afterwards by UpdateMenuItems and Dispose.
        /// </summary>
        List<MenuItem> mOpenWithCustomMenuItems;

        IOpenMenuOperations mOpenMenuOperations;
        EventExceptionsCatcher mEventExceptionsCatcher;
        IList<OpenWithProgram> mOpenWithPrograms;

        static readonly ILog mLog = LogManager.GetLogger("OpenMenu");
    }
}
