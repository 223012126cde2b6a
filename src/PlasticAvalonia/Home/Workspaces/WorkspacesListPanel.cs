/*
 * Shows the workspace list in a bordered list box and keeps item models, selection and the details
 * view in step. SetData builds one item model per entry, links neighbours through
 * PreviousItem/NextItem, sets them as the source and restores a selection; ApplyFilter swaps in a
 * filtered subset of the same models and relinks it. Selection changes go through a delayed action
 * runner that asks the IShowDetails owner to show the selected workspace, and a double tap opens
 * it through the menu operations. Container prepare and clear events keep recycled WorkspacePanel
 * views in sync, and Dispose detaches the handlers attached at build time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.Home.Workspaces
{
    internal class WorkspacesListPanel : Border
    {
        /// <summary>
        /// Implemented by the owner that hosts the details area; within this class only
        /// ShowWorkspaceDetails is called.
        /// </summary>
        internal interface IShowDetails
        {
            void CleanDetails();
            void ShowWorkspaceDetails(WorkspaceGuiEntry workspace);
        }

        internal WorkspacesListPanel(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            IShowDetails showDetails)
        {
            mWorkspaceMenuOperations = workspaceMenuOperations;
            mShowDetails = showDetails;

            BuildComponents(
                workspaceMenuOperations,
                workspacesViewMenu,
                out mList);

            // Each selection change calls Run on this runner instead of showing details directly;
            // it is built with 250 and DelayedSelectionChanged as the action it performs.
            mDelayedActionRunner = new DelayedActionRunner(
                250, DelayedSelectionChanged);
        }

        /// <summary>
        /// Removes the same four handlers BuildComponents attaches through mEventExceptionsCatcher;
        /// any handler added there needs a matching Unset here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(
                mList, ItemContainerGenerator_ContainerPrepared);

            mEventExceptionsCatcher.UnsetContainerClearingEvent(
                mList, ItemContainerGenerator_ContainerClearing);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mList, ListBox_SelectionChanged);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mList, ListBox_DoubleTapped);
        }

        internal void SetData(
            List<WorkspaceGuiEntry> workspaces,
            WorkspaceInfo currentWorkspace,
            WorkspaceInfo wkInfoToSelect)
        {
            mCurrentItems = new List<WorkspaceListBoxItemModel>();

            // Captured before ItemsSource is replaced, because it is a model from the previous
            // list and is only matched to a new model later, by equivalence, in UpdateSelection.
            WorkspaceListBoxItemModel currentSelectedItem =
                mList.SelectedItem as WorkspaceListBoxItemModel;

            if (workspaces != null)
            {
                foreach (WorkspaceGuiEntry workspaceEntry in workspaces)
                {
                    bool isCurrentWorkspace = workspaceEntry.Info.Equals(
                        currentWorkspace);

                    WorkspaceListBoxItemModel workspaceListBoxItemModel =
                        new WorkspaceListBoxItemModel(
                            workspaceEntry, null, isCurrentWorkspace);

                    // Example: with wkInfoToSelect null and nothing selected before, the entry for
                    // currentWorkspace is chosen. With wkInfoToSelect set, the entry whose Info
                    // equals it replaces any earlier choice, and if none matches the old selection
                    // is kept.
                    if (wkInfoToSelect == null && currentSelectedItem == null
                        && isCurrentWorkspace)
                    {
                        currentSelectedItem = workspaceListBoxItemModel;
                    }
                    else if (workspaceEntry.Info.Equals(wkInfoToSelect))
                    {
                        currentSelectedItem = workspaceListBoxItemModel;
                    }

                    mCurrentItems.Add(workspaceListBoxItemModel);
                }
            }

            UpdateItemsOrder(mCurrentItems);

            // The new models become the source before UpdateSelection, since selection must refer
            // to items in the current source.
            mList.ItemsSource = mCurrentItems;

            UpdateSelection(mList, mCurrentItems, currentSelectedItem);

            // Moves keyboard focus to the selected item's container each time data is set.
            FocusSelectedItem();
        }

        internal void FocusSelectedItem()
        {
            // Only realized containers are searched, so if the selected item has no container yet
            // nothing gets focus.
            Control repositoryListBoxItemControl = mList.GetRealizedContainers().
                FirstOrDefault(x => x.DataContext == mList.SelectedItem);

            repositoryListBoxItemControl?.Focus();
        }

        /// <summary>
        /// Works only on the models built by the last SetData and does nothing before the first
        /// one. A null or empty filter restores the full list; selection is not reset here.
        /// </summary>
        internal void ApplyFilter(string filter)
        {
            if (mCurrentItems == null)
                return;

            var filteredList = string.IsNullOrEmpty(filter) ?
                mCurrentItems :
                mCurrentItems.FindAll(
                    item => item.MatchesFilter(filter));

            // Relinks neighbours within the shown subset so PreviousItem/NextItem follow what is
            // visible; clearing the filter relinks the full list the same way.
            UpdateItemsOrder(filteredList);

            mList.ItemsSource = filteredList;
        }

        /// <summary>
        /// Walks the list once, linking each model to the one before it; for A, B, C it sets A.Next
        /// = B, B.Prev = A, B.Next = C and C.Prev = B.
        /// </summary>
        static void UpdateItemsOrder(
            List<WorkspaceListBoxItemModel> items)
        {
            WorkspaceListBoxItemModel previousWorkspaceModel = null;

            foreach (WorkspaceListBoxItemModel workspaceModel in items)
            {
                WorkspaceListBoxItemModel item = workspaceModel;

                if (previousWorkspaceModel != null)
                {
                    previousWorkspaceModel.NextItem = item;
                    item.PreviousItem = previousWorkspaceModel;
                }

                previousWorkspaceModel = item;
            }
        }

        void ListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Runs as the delayed runner's action, so exceptions are caught here and handed to
        /// ExceptionsHandler. With no selection it returns and leaves the current details as they
        /// are.
        /// </summary>
        void DelayedSelectionChanged()
        {
            try
            {
                WorkspaceListBoxItemModel selectedItem =
                    mList.SelectedItem as WorkspaceListBoxItemModel;

                if (selectedItem == null)
                    return;

                mShowDetails.ShowWorkspaceDetails(
                    selectedItem.WkGuiEntry);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Acts on the list's selected item rather than on the tapped element; with no selection
        /// nothing happens.
        /// </summary>
        void ListBox_DoubleTapped(object sender, RoutedEventArgs e)
        {
            WorkspaceListBoxItemModel selectedItem =
                mList.SelectedItem as WorkspaceListBoxItemModel;

            if (selectedItem == null)
                return;

            OpenWorkspace(selectedItem);
        }

        /// <summary>
        /// The menu operations act on their own selected set, so this workspace is made the only
        /// selection before OpenWorkspace is called.
        /// </summary>
        void OpenWorkspace(WorkspaceListBoxItemModel workspaceModel)
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(
                new[] { workspaceModel.WkGuiEntry.Info });

            mWorkspaceMenuOperations.OpenWorkspace();
        }

        /// <summary>
        /// Because the data template is built with recycling on, a container may keep a
        /// WorkspacePanel built for another item. Its current-workspace and dynamic flags are
        /// therefore refreshed here from the model being shown.
        /// </summary>
        void ItemContainerGenerator_ContainerPrepared(
            object sender,
            ContainerPreparedEventArgs e)
        {
            ListBoxItem item = e.Container as ListBoxItem;

            if (item == null)
                return;

            ListBoxItemModel listBoxItemModel = e.Container.DataContext as ListBoxItemModel;

            if (listBoxItemModel == null)
                return;

            WorkspaceListBoxItemModel workspaceModel = (WorkspaceListBoxItemModel)listBoxItemModel;

            // Drops any style classes the container had and leaves only "repository".
            item.Classes.Replace(
                new List<string> { "repository" });

            WorkspacePanel workspacePanel = item.FindDescendantOfType<WorkspacePanel>();

            workspacePanel?.SetWorkspaceProperties(
                workspaceModel.IsCurrentWorkspace,
                workspaceModel.WkGuiEntry.Info.IsDynamic);
        }

        /// <summary>
        /// When a container is cleared, the WorkspacePanel inside it has its events unset;
        /// containers whose item is not a workspace model are skipped.
        /// </summary>
        void ItemContainerGenerator_ContainerClearing(object sender, ContainerClearingEventArgs e)
        {
            ListBoxItem item = e.Container as ListBoxItem;

            if (item == null)
                return;

            ListBoxItemModel itemModel = e.Container.DataContext as ListBoxItemModel;

            if (itemModel == null)
                return;

            if (itemModel is WorkspaceListBoxItemModel)
            {
                WorkspacePanel workspacePanel = item.FindDescendantOfType<WorkspacePanel>();

                workspacePanel?.UnsetEvents();
            }
        }

        /// <summary>
        /// Picks, in order, the item equivalent to the previous selection, then the item equivalent
        /// to previousSelection.GetItemToSelect(), then the first item. With no previous selection
        /// or an empty list it just sets index 0.
        /// </summary>
        static void UpdateSelection(
            ListBox listBox,
            List<WorkspaceListBoxItemModel> items,
            WorkspaceListBoxItemModel previousSelection)
        {
            if (previousSelection == null || items == null || items.Count == 0)
            {
                listBox.SelectedIndex = 0;
                return;
            }

            WorkspaceListBoxItemModel itemToSelect = items.FirstOrDefault(
                previousSelection.IsEquivalentTo);

            if (itemToSelect == null)
                itemToSelect = items.FirstOrDefault(
                    x => previousSelection.GetItemToSelect()
                        ?.IsEquivalentTo(x) ?? false);

            if (itemToSelect == null)
                itemToSelect = items.First();

            listBox.SelectedItem = itemToSelect;
        }

        void BuildComponents(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            out ListBox list)
        {
            list = new ListBox();

            list.BorderThickness = new Avalonia.Thickness(0);
            list.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Medium);
            list.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.RepositoriesList);
            list.Padding = new Avalonia.Thickness(0, 10);
            // Keeps the selected item scrolled into view when selection is set from code, as
            // SetData does.
            list.AutoScrollToSelectedItem = true;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                list, ListBox_SelectionChanged);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                list, ListBox_DoubleTapped);

            mEventExceptionsCatcher.SetContainerPreparedEvent(
                list, ItemContainerGenerator_ContainerPrepared);

            mEventExceptionsCatcher.SetContainerClearingEvent(
                list, ItemContainerGenerator_ContainerClearing);

            // The second argument, true, turns on container recycling for this template, which is
            // why ContainerPrepared updates the panel's flags.
            list.DataTemplates.Add(
                new FuncDataTemplate<WorkspaceListBoxItemModel>(
                    (wk, _) => new WorkspacePanel(
                        workspacesViewMenu,
                        workspaceMenuOperations,
                        wk.IsCurrentWorkspace,
                        wk.WkGuiEntry.Info.IsDynamic),
                    true));

            Child = list;
        }

        /// <summary>
        /// Full unfiltered set from the last SetData; it is null until then, and ApplyFilter uses
        /// that as its guard.
        /// </summary>
        List<WorkspaceListBoxItemModel> mCurrentItems;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Assigned through the out parameter of BuildComponents in the constructor.
        /// </summary>
        readonly ListBox mList;
        readonly IShowDetails mShowDetails;

        readonly DelayedActionRunner mDelayedActionRunner;

        readonly WorkspaceMenuOperations mWorkspaceMenuOperations;
    }
}
