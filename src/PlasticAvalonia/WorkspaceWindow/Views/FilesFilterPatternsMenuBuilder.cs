/*
 * Builds three submenus (ignored, cloaked and hidden changes), each with a "by name", "by
 * extension" and "by full path" entry, and sends each click to the operations object given at
 * construction. The caller first requests whichever submenus it wants with the Get methods. It
 * then calls SetApplicableMenuItems, or SetFilterMenuItemsLabels, for the current selection to
 * enable the submenus, show or hide the extension entries and set every header. A click compares
 * the submenu's current header with its default localized title to decide between adding and
 * removing a pattern. Dispose unhooks the click handlers registered while building.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// Holds the nine leaf items and three parent items between the calls that build, label and
    /// tear them down, so the click handlers can read the parent headers later.
    /// </summary>
    internal class FilesFilterPatternsMenuBuilder
    {
        /// <summary>
        /// Every click handler forwards to this object, so it must be set before any submenu can be
        /// clicked.
        /// </summary>
        internal FilesFilterPatternsMenuBuilder(
            IFilesFilterPatternsMenuOperations operations)
        {
            mOperations = operations;
        }

        /// <summary>
        /// Unregisters the nine click handlers through the same catcher that registered them. It
        /// refers to the items from all three Get methods, so it expects each submenu to have been
        /// built.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoredByNameMenuItem, IgnoredByName_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoredByExtensionMenuItem, IgnoredByExtension_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoredByFullPathMenuItem, IgnoredByFullPath_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCloakedByNameMenuItem, CloakedByName_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloakedByExtensionMenuItem, CloakedByExtension_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloakedByFullPathMenuItem, CloakedByFullPath_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mHiddenChangesByNameMenuItem, HiddenChangesByName_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHiddenChangesByExtensionMenuItem, HiddenChangesByExtension_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHiddenChangesByFullPathMenuItem, HiddenChangesByFullPath_Click);
        }

        /// <summary>
        /// Builds the leaf items first, wires their clicks through the exception catcher, then
        /// wraps them in the parent item that is returned and kept for later labelling and
        /// enabling.
        /// </summary>
        internal MenuItem GetIgnoredSubmenuItem()
        {
            // Leaf headers start empty; SetFilterMenuItemsLabels fills them once the selection is
            // known.
            mIgnoredByNameMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoredByNameMenuItem, IgnoredByName_Click);

            mIgnoredByExtensionMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoredByExtensionMenuItem, IgnoredByExtension_Click);

            mIgnoredByFullPathMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoredByFullPathMenuItem, IgnoredByFullPath_Click);

            // This default title is also the value GetIgnoredFilterOperationType compares against
            // to choose Add rather than Remove.
            mIgnoredSubmenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.IgnoredFilesButton));

            // The order of this list sets the display order: name, extension, full path.
            mIgnoredSubmenuItem.ItemsSource =
                new List<MenuItem>()
                {
                    mIgnoredByNameMenuItem,
                    mIgnoredByExtensionMenuItem,
                    mIgnoredByFullPathMenuItem
                };

            return mIgnoredSubmenuItem;
        }

        /// <summary>
        /// Same construction as the ignored submenu. Its default title is the one
        /// GetCloakedFilterOperationType tests for Add.
        /// </summary>
        internal MenuItem GetCloakedSubmenuItem()
        {
            mCloakedByNameMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mCloakedByNameMenuItem, CloakedByName_Click);

            mCloakedByExtensionMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mCloakedByExtensionMenuItem, CloakedByExtension_Click);

            mCloakedByFullPathMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mCloakedByFullPathMenuItem, CloakedByFullPath_Click);

            mCloakedSubmenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloakedFilesButton));

            mCloakedSubmenuItem.ItemsSource =
                new List<MenuItem>()
                {
                    mCloakedByNameMenuItem,
                    mCloakedByExtensionMenuItem,
                    mCloakedByFullPathMenuItem
                };

            return mCloakedSubmenuItem;
        }

        /// <summary>
        /// Same construction again. Its default title is the one
        /// GetHiddenChangesFilterOperationType tests for Add.
        /// </summary>
        internal MenuItem GetHiddenChangesSubmenuItem()
        {
            mHiddenChangesByNameMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mHiddenChangesByNameMenuItem, HiddenChangesByName_Click);

            mHiddenChangesByExtensionMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mHiddenChangesByExtensionMenuItem, HiddenChangesByExtension_Click);

            mHiddenChangesByFullPathMenuItem = MenuBuilder.BuildMenuItem(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mHiddenChangesByFullPathMenuItem, HiddenChangesByFullPath_Click);

            mHiddenChangesSubmenuItem = MenuBuilder.BuildMenuItem(
               PlasticLocalization.GetString(PlasticLocalization.Name.HiddenChangesButton));

            mHiddenChangesSubmenuItem.ItemsSource =
                new List<MenuItem>()
                {
                    mHiddenChangesByNameMenuItem,
                    mHiddenChangesByExtensionMenuItem,
                    mHiddenChangesByFullPathMenuItem
                };

            return mHiddenChangesSubmenuItem;
        }

        /// <summary>
        /// Applies one selection's flags to every submenu that has been built. Each parent is
        /// enabled by its own flag, and only the extension entry is hidden or shown; the name and
        /// full path entries stay visible. Headers are refreshed at the end.
        /// </summary>
        internal void SetApplicableMenuItems(
            FilterMenuActions actions)
        {
            // The parent is null when its Get method was never called, and its children are
            // assigned in that same method, so this one check also covers them.
            if (mIgnoredSubmenuItem != null)
            {
                mIgnoredSubmenuItem.IsEnabled = actions.Operations.HasFlag(
                    FilterMenuOperations.Ignore);

                mIgnoredByExtensionMenuItem.IsVisible = actions.Operations.HasFlag(
                    FilterMenuOperations.IgnoreExtension);
            }

            if (mCloakedSubmenuItem != null)
            {
                mCloakedSubmenuItem.IsEnabled = actions.Operations.HasFlag(
                    FilterMenuOperations.Cloak);

                mCloakedByExtensionMenuItem.IsVisible = actions.Operations.HasFlag(
                    FilterMenuOperations.CloakExtension);
            }

            if (mHiddenChangesSubmenuItem != null)
            {
                mHiddenChangesSubmenuItem.IsEnabled = actions.Operations.HasFlag(
                    FilterMenuOperations.HiddenChanges);

                mHiddenChangesByExtensionMenuItem.IsVisible = actions.Operations.HasFlag(
                    FilterMenuOperations.HiddenChangesExtension);
            }

            // Relabelling here keeps the headers in step with the flags just applied, since the
            // click handlers decide Add or Remove from the headers.
            SetFilterMenuItemsLabels(actions);
        }

        /// <summary>
        /// Example: if the cloaked title from the actions equals the localized CloakedFilesButton
        /// text, a click adds a cloak pattern; any other title, such as a removal wording, makes it
        /// Remove. The cast assumes the header holds a string.
        /// </summary>
        FilterOperationType GetCloakedFilterOperationType()
        {
            if ((string)mCloakedSubmenuItem.Header ==
                PlasticLocalization.GetString(PlasticLocalization.Name.CloakedFilesButton))
                return FilterOperationType.Add;

            return FilterOperationType.Remove;
        }

        FilterOperationType GetHiddenChangesFilterOperationType()
        {
            if ((string)mHiddenChangesSubmenuItem.Header ==
                PlasticLocalization.GetString(PlasticLocalization.Name.HiddenChangesButton))
                return FilterOperationType.Add;

            return FilterOperationType.Remove;
        }

        /// <summary>
        /// Each of the nine handlers passes a fixed filter type and match kind together with the
        /// Add or Remove choice read from its parent's header at click time, not when the menu was
        /// built.
        /// </summary>
        void IgnoredByName_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Ignore, FilterActions.Name, GetIgnoredFilterOperationType());
        }

        void IgnoredByExtension_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Ignore, FilterActions.Extension, GetIgnoredFilterOperationType());
        }

        void IgnoredByFullPath_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Ignore, FilterActions.FullPath, GetIgnoredFilterOperationType());
        }

        void CloakedByName_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Cloaked, FilterActions.Name, GetCloakedFilterOperationType());
        }

        void CloakedByExtension_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Cloaked, FilterActions.Extension, GetCloakedFilterOperationType());
        }

        void CloakedByFullPath_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.Cloaked, FilterActions.FullPath, GetCloakedFilterOperationType());
        }

        void HiddenChangesByName_Click(
            object sender,
            System.EventArgs args)
        {
            // The hidden changes submenu maps to the NotUnmergedChanged filter type.
            mOperations.AddFilesFilterPatterns(
                FilterTypes.NotUnmergedChanged, FilterActions.Name, GetHiddenChangesFilterOperationType());
        }

        void HiddenChangesByExtension_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.NotUnmergedChanged, FilterActions.Extension, GetHiddenChangesFilterOperationType());
        }

        void HiddenChangesByFullPath_Click(
            object sender,
            System.EventArgs args)
        {
            mOperations.AddFilesFilterPatterns(
                FilterTypes.NotUnmergedChanged, FilterActions.FullPath, GetHiddenChangesFilterOperationType());
        }

        /// <summary>
        /// Add only while the ignored submenu shows its default IgnoredFilesButton title; any other
        /// header text gives Remove.
        /// </summary>
        FilterOperationType GetIgnoredFilterOperationType()
        {
            if ((string)mIgnoredSubmenuItem.Header ==
                PlasticLocalization.GetString(PlasticLocalization.Name.IgnoredFilesButton))
                return FilterOperationType.Add;

            return FilterOperationType.Remove;
        }

        /// <summary>
        /// Sets each built parent's header to its title from the actions and gives all three
        /// submenus the same three leaf labels. Submenus that were never built are skipped.
        /// </summary>
        internal void SetFilterMenuItemsLabels(FilterMenuActions actions)
        {
            if (mIgnoredSubmenuItem != null)
            {
                mIgnoredSubmenuItem.Header = actions.IgnoredTitle;
                mIgnoredByNameMenuItem.Header = actions.FilterByName;
                mIgnoredByExtensionMenuItem.Header = actions.FilterByExtension;
                mIgnoredByFullPathMenuItem.Header = actions.FilterByFullPath;
            }

            if (mCloakedSubmenuItem != null)
            {
                mCloakedSubmenuItem.Header = actions.CloakedTitle;
                mCloakedByNameMenuItem.Header = actions.FilterByName;
                mCloakedByExtensionMenuItem.Header = actions.FilterByExtension;
                mCloakedByFullPathMenuItem.Header = actions.FilterByFullPath;
            }

            if (mHiddenChangesSubmenuItem != null)
            {
                mHiddenChangesSubmenuItem.Header = actions.HiddenChangesTitle;
                mHiddenChangesByNameMenuItem.Header = actions.FilterByName;
                mHiddenChangesByExtensionMenuItem.Header = actions.FilterByExtension;
                mHiddenChangesByFullPathMenuItem.Header = actions.FilterByFullPath;
            }
        }

        /// <summary>
        /// Set by the Get methods and null until then. The null checks in SetApplicableMenuItems
        /// and SetFilterMenuItemsLabels rely on this.
        /// </summary>
        MenuItem mIgnoredSubmenuItem;
        MenuItem mCloakedSubmenuItem;
        MenuItem mHiddenChangesSubmenuItem;

        MenuItem mIgnoredByNameMenuItem;
        MenuItem mIgnoredByExtensionMenuItem;
        MenuItem mIgnoredByFullPathMenuItem;

        MenuItem mCloakedByNameMenuItem;
        MenuItem mCloakedByExtensionMenuItem;
        MenuItem mCloakedByFullPathMenuItem;

        MenuItem mHiddenChangesByNameMenuItem;
        MenuItem mHiddenChangesByExtensionMenuItem;
        MenuItem mHiddenChangesByFullPathMenuItem;

        IFilesFilterPatternsMenuOperations mOperations;
        /// <summary>
        /// Shared by every Set and Unset call so Dispose removes the handlers registered through
        /// it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
