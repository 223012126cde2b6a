/*
 * Hosts the repositories-with-workspaces list and swaps the border's single child between that
 * list, a sign-in panel and an error panel. SetData flattens each repository, followed by its
 * workspaces, into item models, links them as siblings and parents, binds them and restores a
 * selection. ApplyFilter rebinds a subset of those same models. Container events restyle reused
 * item panels and detach their events, selection changes reach IShowDetails through a delayed
 * runner, and double-taps open the chosen workspace or repository. Dispose detaches the handlers
 * attached in BuildComponents.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal class RepositoriesWithWorkspacesListPanel : Border
    {
        internal ListBox List { get { return mList; } }
        internal List<ListBoxItemModel> CurrentItems { get { return mCurrentItems; } }

        internal RepositoriesWithWorkspacesListPanel(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            IShowDetails showDetails,
            bool bIsGluon)
        {
            mWorkspaceMenuOperations = workspaceMenuOperations;
            mRepositoryMenuOperations = repositoryMenuOperations;
            mShowDetails = showDetails;
            mbIsGluon = bIsGluon;

            BuildComponents(
                workspaceMenuOperations,
                workspacesViewMenu,
                repositoryMenuOperations,
                repositoriesViewMenu);

            // Each selection change only calls Run; DelayedSelectionChanged is the callback, and
            // it reads the selection when it runs rather than when the event fired.
            mDelayedActionRunner = new DelayedActionRunner(
                250,
                DelayedSelectionChanged);
        }

        internal void Dispose()
        {
            // The two side panels are built lazily, so either may still be null here.
            mSignIntoServerPanel?.Dispose();
            mErrorMessagePanel?.Dispose();
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mList, ItemContainerGenerator_ContainerPrepared);
            mEventExceptionsCatcher.UnsetContainerClearingEvent(mList, ItemContainerGenerator_ContainerClearing);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mList, ListBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mList, ListBox_DoubleTapped);
        }

        internal void ShowRepositoriesList()
        {
            Child = mList;
        }

        internal void ShowLogIntoServerPanel(Action loginAction)
        {
            // The sign-in panel is created once and reused; each call only swaps its action, so a
            // click runs the latest loginAction.
            if (mSignIntoServerPanel == null)
                mSignIntoServerPanel = BuildLogIntoServerPanel();

            mSignIntoServerPanel.SetSignInAction(loginAction);
            mSignIntoServerPanel.IsVisible = true;
            // Setting Child takes the list out of view until ShowRepositoriesList puts it back.
            Child = mSignIntoServerPanel;
        }

        internal void ShowError(Exception exception, Action tryAgainAction)
        {
            if (mErrorMessagePanel == null)
                mErrorMessagePanel = BuildErrorMessagePanel();

            // Only the exception's Message is shown, and the retry button runs tryAgainAction.
            mErrorMessagePanel.SetData(exception.Message, tryAgainAction);
            mErrorMessagePanel.IsVisible = true;
            Child = mErrorMessagePanel;
        }

        internal void SetData(
            List<RepositoryWithWorkspaces> repositories,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect,
            WorkspaceInfo currentWorkspace,
            string selectedProject)
        {
            mData = repositories;
            mSelectedProject = selectedProject;
            mCurrentItems = new List<ListBoxItemModel>();

            // The selection is captured before ItemsSource changes. It belongs to the old models,
            // so UpdateSelection matches it by equivalence and can fall back on its old sibling
            // and parent links.
            var previousSelectedItem = (ListBoxItemModel)mList.SelectedItem;

            foreach (RepositoryWithWorkspaces repWkValue in repositories)
            {
                var repItem = new RepositoryListBoxItemModel(repWkValue);

                // An explicit repository or workspace to select overrides the old selection, and
                // the last match in list order wins. For example, with repositoryToSelect R1 and
                // workspaceToSelect W1 under R1, W1 is selected.
                if (repWkValue.RepInfo.Equals(repositoryToSelect))
                    previousSelectedItem = repItem;

                mCurrentItems.Add(repItem);

                // A repository whose workspace list is null still gets a row, just with no
                // workspace rows under it.
                if (repWkValue.Workspaces == null)
                    continue;

                foreach (WorkspaceGuiEntry workspaceEntry in repWkValue.Workspaces)
                {
                    // Only the entry equal to currentWorkspace is flagged, and the flag reaches
                    // its WorkspacePanel.
                    bool isCurrentWorkspace = workspaceEntry.Info.Equals(currentWorkspace);

                    var wkItem = new WorkspaceListBoxItemModel(workspaceEntry, repWkValue, isCurrentWorkspace);
                    if (workspaceEntry.Info.Equals(workspaceToSelect))
                        previousSelectedItem = wkItem;

                    mCurrentItems.Add(wkItem);
                }
            }

            // Linking happens before binding, so every model has its siblings and parent set by
            // the time it can be selected.
            UpdateItemsOrder(mCurrentItems);

            mList.ItemsSource = mCurrentItems;

            UpdateSelection(mList, mCurrentItems, previousSelectedItem);
            FocusSelectedItem();
        }

        internal void ApplyFilter(string filter)
        {
            // There is nothing to filter until SetData has run.
            if (mCurrentItems == null)
                return;

            // A null or empty filter rebinds the full list. Otherwise FindAll keeps list order and
            // tests each row on its own, so a workspace can stay while its repository is dropped.
            var items = string.IsNullOrEmpty(filter) ? mCurrentItems : mCurrentItems.FindAll(item => item.MatchesFilter(filter));

            // Relinking rewrites the links among the rows that remain; a workspace whose
            // repository was filtered out gets a null ParentItem.
            UpdateItemsOrder(items);
            mList.ItemsSource = items;
        }

        internal void FocusSelectedItem()
        {
            // Only containers the list has already realized are searched, so an off-screen
            // selected item gets no focus.
            Control container = mList.GetRealizedContainers().
                FirstOrDefault(x => x.DataContext == mList.SelectedItem);

            container?.Focus();
        }

        internal void CleanData()
        {
            // Only the source data is dropped; mCurrentItems and the bound list stay, so filtering
            // still works on the last items.
            mData = null;
        }

        void ListBox_DoubleTapped(object sender, RoutedEventArgs e)
        {
            // At most one branch applies because a model is of one type; opening a repository may
            // still be skipped inside OpenRepository.
            if (mList.SelectedItem is WorkspaceListBoxItemModel workspaceModel)
            {
                OpenWorkspace(workspaceModel);
            }

            if (mList.SelectedItem is RepositoryListBoxItemModel repositoryModel)
            {
                OpenRepository(repositoryModel);
            }
        }

        void ItemContainerGenerator_ContainerPrepared(object sender, ContainerPreparedEventArgs e)
        {
            // Containers that aren't ListBoxItems, or whose DataContext isn't a list model, are
            // ignored.
            var listBoxContainer = e.Container as ListBoxItem;
            if (listBoxContainer == null)
                return;

            if (!(e.Container.DataContext is ListBoxItemModel itemModel))
                return;

            BuildListBoxItemPanel.SetupContainer(listBoxContainer, itemModel);
        }

        void ItemContainerGenerator_ContainerClearing(
            object sender, ContainerClearingEventArgs e) 
        {
            var listBoxContainer = e.Container as ListBoxItem;
            if (listBoxContainer == null)
                return;

            if (!(e.Container.DataContext is ListBoxItemModel itemModel))
                return;

            // Panel events are detached when the container is cleared, before the container and
            // its panel may be reused for another item.
            if (itemModel is RepositoryListBoxItemModel repositoryItem)
            {
                RepositoryPanel repositoryPanel = listBoxContainer.FindDescendantOfType<RepositoryPanel>();
                repositoryPanel?.UnsetEvents();
            }
            else if (itemModel is WorkspaceListBoxItemModel workspaceItem)
            {
                WorkspacePanel workspacePanel = listBoxContainer.FindDescendantOfType<WorkspacePanel>();
                workspacePanel?.UnsetEvents();
            }
        }

        void ListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            mDelayedActionRunner.Run();
        }

        void DelayedSelectionChanged()
        {
            // Only the first matching branch shows details, and a null selection shows nothing.
            // Any exception from the details view goes to ExceptionsHandler instead of escaping
            // this callback.
            try
            {
                if (mList.SelectedItem is RepositoryListBoxItemModel repositoryModel)
                {
                    mShowDetails.ShowRepositoryDetails(repositoryModel.RepInfo);
                    return;
                }

                if (mList.SelectedItem is WorkspaceListBoxItemModel workspaceModel)
                {
                    mShowDetails.ShowWorkspaceDetails(workspaceModel.WkGuiEntry);
                    return;
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void OpenWorkspace(WorkspaceListBoxItemModel workspaceModel)
        {
            // The menu operations act on their selected set, so this workspace is made the only
            // selection before opening.
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { workspaceModel.WkGuiEntry.Info });
            mWorkspaceMenuOperations.OpenWorkspace();
        }

        void OpenRepository(RepositoryListBoxItemModel repositoryModel)
        {
            // In Gluon mode, double-tapping a repository does nothing.
            if (mbIsGluon)
                return;

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { repositoryModel.RepInfo });
            mRepositoryMenuOperations.OpenRepository();
        }

        void BuildComponents(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu)
        {
            mList = new ListBox();
            mList.BorderThickness = new Thickness(0);
            mList.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Medium);
            mList.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundLayer1);
            mList.Padding = new Thickness(0, 10);
            // This keeps the selection that UpdateSelection restores scrolled into view.
            mList.AutoScrollToSelectedItem = true;
            mEventExceptionsCatcher.SetSelectionChangedEvent(mList, ListBox_SelectionChanged);
            mEventExceptionsCatcher.SetDoubleTappedEvent(mList, ListBox_DoubleTapped);
            mEventExceptionsCatcher.SetContainerPreparedEvent(
                mList, ItemContainerGenerator_ContainerPrepared);
            mEventExceptionsCatcher.SetContainerClearingEvent(
                mList, ItemContainerGenerator_ContainerClearing);

            // The true argument lets the list reuse panels, which is why BuildListBoxItemPanel
            // refreshes classes and flags each time a container is prepared. mSelectedProject is
            // read when each panel is built, not when it is reused.
            mList.DataTemplates.Add(new FuncDataTemplate<RepositoryListBoxItemModel>(
                (RepositoryListBoxItemModel _, INameScope _) =>
                    new RepositoryPanel(repositoryMenuOperations, repositoriesViewMenu, mbIsGluon, mSelectedProject),
                true));

            // The IsCurrentWorkspace and IsDynamic values passed here cover only the first item a
            // panel shows; later items get theirs through SetWorkspaceProperties.
            mList.DataTemplates.Add(new FuncDataTemplate<WorkspaceListBoxItemModel>(
                (WorkspaceListBoxItemModel wk, INameScope _) =>
                    new WorkspacePanel(
                        workspacesViewMenu, 
                        workspaceMenuOperations, 
                        wk.IsCurrentWorkspace, 
                        wk.WkGuiEntry.Info.IsDynamic),
                true));

            Child = mList;
        }

        SignIntoServerPanel BuildLogIntoServerPanel()
        {
            var panel = new SignIntoServerPanel();
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            return panel;
        }

        TryAgainPanel BuildErrorMessagePanel()
        {
            var panel = new TryAgainPanel();
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            return panel;
        }

        /// <summary>
        /// Links repositories to each other, and workspaces to the workspaces next to them under
        /// the same repository, in list order. For example, [R1, W1, W2, R2, W3] links R1 with R2,
        /// and W1 with W2 under parent R1. W3 gets parent R2 and no siblings, because reaching R2
        /// resets workspaceToLinkTo.
        /// </summary>
        static void UpdateItemsOrder(List<ListBoxItemModel> items)
        {
            RepositoryListBoxItemModel repositoryToLinkTo = null;
            WorkspaceListBoxItemModel workspaceToLinkTo = null;

            foreach (ListBoxItemModel item in items)
            {
                if (item is RepositoryListBoxItemModel repositoryItem)
                {
                    if (repositoryToLinkTo != null)
                    {
                        repositoryToLinkTo.NextItem = repositoryItem;
                        repositoryItem.PreviousItem = repositoryToLinkTo;
                    }
                    repositoryToLinkTo = repositoryItem;
                    workspaceToLinkTo = null;
                }
                else if (item is WorkspaceListBoxItemModel workspaceItem)
                {
                    // A workspace that comes before any repository gets a null parent.
                    workspaceItem.ParentItem = repositoryToLinkTo;
                    if (workspaceToLinkTo != null)
                    {
                        workspaceToLinkTo.NextItem = workspaceItem;
                        workspaceItem.PreviousItem = workspaceToLinkTo;
                    }
                    workspaceToLinkTo = workspaceItem;
                }
            }
        }

        static void UpdateSelection(
            ListBox listBox,
            List<ListBoxItemModel> items,
            ListBoxItemModel previousSelection)
        {
            // With no previous selection, or an empty list, index 0 is requested.
            if (previousSelection == null || items.Count == 0)
            {
                listBox.SelectedIndex = 0;
                return;
            }

            // IsEquivalentTo compares repository or workspace info, so a model from the old list
            // matches its rebuilt counterpart.
            ListBoxItemModel itemToSelect = items
                .FirstOrDefault(previousSelection.IsEquivalentTo);

            // Item to test doesn't exist (filtered) -> Return previous/next item
            if (itemToSelect == null)
                itemToSelect = items.FirstOrDefault(x => previousSelection.GetItemToSelect()?.IsEquivalentTo(x) == true);

            // No previous/next item -> Select first item
            if (itemToSelect == null)
                itemToSelect = items.First();

            listBox.SelectedItem = itemToSelect;
        }

        /// <summary>
        /// Receives the selected row's details; the repository and workspace calls come from
        /// DelayedSelectionChanged.
        /// </summary>
        internal interface IShowDetails
        {
            void CleanDetails();
            void ShowRepositoryDetails(RepositoryInfo repositoryInfo);
            void ShowWorkspaceDetails(WorkspaceGuiEntry workspaceGuiEntry);
        }

        ListBox mList;
        TryAgainPanel mErrorMessagePanel;
        SignIntoServerPanel mSignIntoServerPanel;

        List<RepositoryWithWorkspaces> mData;
        /// <summary>
        /// The full, unfiltered list from the last SetData; ApplyFilter always starts from it.
        /// </summary>
        List<ListBoxItemModel> mCurrentItems;
        /// <summary>
        /// The project handed to each newly built RepositoryPanel.
        /// </summary>
        string mSelectedProject;

        readonly IShowDetails mShowDetails;
        readonly DelayedActionRunner mDelayedActionRunner;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly WorkspaceMenuOperations mWorkspaceMenuOperations;
        readonly RepositoryMenuOperations mRepositoryMenuOperations;
        readonly bool mbIsGluon;
    }
}
