/*
 * Hosts the workspaces view: a bordered frame holding a header with a title, a split create button
 * and a filter box, then a separator, then a content area that switches between the workspace list
 * and a lazily built empty-state panel. LoadWorkspaces disables the panel and shows a thin
 * progress bar while a thread waiter reads the current workspace and all workspaces. It then picks
 * which panel to show, feeds the data to WorkspacesListPanel and reapplies the filter text. Typing
 * in the filter is passed to a DelayedActionRunner before the list is filtered. The create entries
 * open the creation dialog, while the add-existing entry picks a directory, registers it and
 * reloads with it selected.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;
using PlasticAvalonia.Home.Repositories;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia.Home.Workspaces
{
    internal class WorkspacesListContainerPanel : Avalonia.Controls.Panel
    {
        internal Avalonia.Controls.SplitButton CreateWorkspaceButton { get { return mCreateWorkspaceButton; } }
        internal Avalonia.Controls.Panel Content { get { return mContent; } }
        internal WorkspacesListPanel WorkspacesListPanel { get { return mWorkspacesListPanel; } }

        internal WorkspacesListContainerPanel(
            Avalonia.Controls.Window window,
            IPlasticWebRestApi restApi,
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            IProgressControls progressControls,
            IOpenWorkspace openWorkspace,
            WorkspacesListPanel.IShowDetails showDetails,
            bool bIsGluon)
        {
            mWindow = window;
            mRestApi = restApi;
            mProgressControls = progressControls;
            mOpenWorkspace = openWorkspace;
            // The runner is created before BuildComponents wires the filter box to
            // FilterTextBox_TextChanged, because that handler calls Run on it and so the runner
            // must already exist.
            mFilterRunner = new DelayedActionRunner(
                FILTER_INPUT_DELAY, OnDelayedFilterChanged);
            mShowDetails = showDetails;
            mbIsGluon = bIsGluon;

            // The out arguments alias the readonly fields, and they are passed on as out again.
            // This lets BuildComponents and CreateHeaderPanel read mFilterTextBox and
            // mCreateWorkspaceButton as soon as the matching out parameter has been assigned.
            BuildComponents(workspaceMenuOperations, workspacesViewMenu, showDetails,
                out mProgressBar, out mContent,
                out mFilterTextBox, out mCreateWorkspaceButton, out mWorkspacesListPanel,
                out mCreateWorkspaceMenuItem, out mAddExistingWorkspaceMenuItem);

            // The first load runs right away, with no workspace to select.
            LoadWorkspaces(null);
        }

        /// <summary>
        /// wkInfoToSelect is forwarded to SetData, and AddExistingWorkspaceMenuItem_Click passes
        /// the workspace it just added so that the reloaded list can select it.
        /// </summary>
        internal void LoadWorkspaces(WorkspaceInfo wkInfoToSelect = null)
        {
            // The first delegate writes both locals and the second reads them, which is how
            // results pass between the two stages.
            List<WorkspaceGuiEntry> workspaces = null;
            WorkspaceInfo currentWorkspace = null;

            // The whole panel stays disabled until the second delegate calls HideProgress, which
            // it does first on both the failure path and the success path.
            ShowProgress();

            IThreadWaiter waiter = Codice.Client.Common.Threading.ThreadWaiter.GetWaiter(50);
            waiter.Execute(
                delegate
                {
                    currentWorkspace = GetCurrentWorkspace();
                    workspaces = Plastic.API.GetAllWorkspaces();
                },
                delegate
                {
                    HideProgress();

                    if (waiter.Exception != null)
                    {
                        // On failure the list panel is shown but SetData and the filter are
                        // skipped, so the list keeps whatever data it held before.
                        ShowWorkspacesPanel();
                        return;
                    }

                    // A null list makes the lifted comparison false, just as an empty list does,
                    // so both select the empty-state panel. SetData below is still called with
                    // that null or empty value.
                    if (workspaces?.Count > 0)
                        ShowWorkspacesPanel();
                    else
                        ShowNoWorkspacesPanel();

                    mWorkspacesListPanel.SetData(
                        workspaces, currentWorkspace, wkInfoToSelect);

                    // Because we changed the Content Control with an empty panel or one with workspaces, we had 
                    // to re-set the filter on the TextBox. The problem is that the TextBox.TextChanged won't be 
                    // activated because the new text is the same as the previous text that got erased when we changed 
                    // the Content Control control.
                    mWorkspacesListPanel.ApplyFilter(mFilterTextBox.Text);
                });
        }

        internal void FocusSelectedItem()
        {
            mWorkspacesListPanel.FocusSelectedItem();
        }

        /// <summary>
        /// Removes the four handler registrations that CreateHeaderPanel and
        /// CreateWorkspaceButtonMenu made through mEventExceptionsCatcher.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mFilterTextBox, FilterTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateWorkspaceButton, CreateWorkspaceButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateWorkspaceMenuItem, CreateWorkspaceMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddExistingWorkspaceMenuItem, AddExistingWorkspaceMenuItem_Click);
        }

        /// <summary>
        /// Disabling this panel blocks input to its header and content while a load is running.
        /// </summary>
        void ShowProgress()
        {
            IsEnabled = false;

            mProgressBar.IsIndeterminate = true;
            mProgressBar.IsVisible = true;
        }

        void HideProgress()
        {
            IsEnabled = true;

            mProgressBar.IsIndeterminate = false;
            mProgressBar.IsVisible = false;
        }

        void ShowWorkspacesPanel()
        {
            mCreateWorkspaceButton.IsVisible = true;
            ShowPanel(mWorkspacesListPanel);
        }

        /// <summary>
        /// The empty-state panel is built on first use and kept in mNoWorkspacesPanel, so later
        /// empty loads reuse the same instance instead of creating another theme listener.
        /// </summary>
        void ShowNoWorkspacesPanel()
        {
            if (mNoWorkspacesPanel == null)
                mNoWorkspacesPanel = BuildNoRepositoriesPanel();

            mCreateWorkspaceButton.IsVisible = true;

            ShowPanel(mNoWorkspacesPanel);

            mShowDetails.CleanDetails();
        }

        /// <summary>
        /// Returns early when the control is already shown, so repeated loads with the same outcome
        /// don't clear and re-add it. Otherwise the previous child is replaced by the new one.
        /// </summary>
        void ShowPanel(Avalonia.Controls.Control control)
        {
            if (mContent.Children.Contains(control))
                return;

            mContent.Children.Clear();
            mContent.Children.Add(control);
        }

        /// <summary>
        /// The text argument is not used: OnDelayedFilterChanged reads mFilterTextBox.Text when the
        /// runner fires, so the filter uses the latest text.
        /// </summary>
        void FilterTextBox_TextChanged(string text)
        {
            // TextChange is launched even when the user deletes the chars
            mFilterRunner.Run();
        }

        /// <summary>
        /// Clicking the main part of the split button and choosing the create item in its flyout
        /// both lead to DoCreateWorkspace.
        /// </summary>
        void CreateWorkspaceButton_Click(
        object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            DoCreateWorkspace();
        }

        void CreateWorkspaceMenuItem_Click(
            object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            DoCreateWorkspace();
        }

        async void AddExistingWorkspaceMenuItem_Click(
            object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                string wkPath = await FileSystemOperation.GetDirectory(mWindow, string.Empty);
                // A null or empty path from the directory picker is treated as no selection, and
                // the method returns without changes.
                if (string.IsNullOrEmpty(wkPath))
                    return;

                WorkspaceInfo wkInfo = Plastic.API.AddExistingWorkspace(wkPath);

                // A null result means no workspace was found at that directory, so a warning is
                // shown and the list is left untouched.
                if (wkInfo == null)
                {
                    MessageBox.ShowStandardMessage(mWindow,
                        PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspaceFoundTitle),
                        PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspaceFoundDescription),
                        MessageBoxButtons.OK, MessageBoxIcon.Warn, AppUiFramework.DialogResult.OK);
                    return;
                }

                // Reloads the whole list and asks it to select the workspace that was just added.
                LoadWorkspaces(wkInfo);
            }
            catch (Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Both create entry points share this method. As an async void method it has a catch-all,
        /// so dialog or creation errors reach ExceptionsHandler instead of escaping unobserved.
        /// </summary>
        async void DoCreateWorkspace()
        {
            try
            {
                WorkspaceCreationData wkCreationData =
                    await PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.
                        Dialogs.CreateWorkspaceDialog.CreateWorkspaceForWorkspacesViewAsync(
                            mRestApi, mWindow, mbIsGluon);

                CreateWorkspace.ForHomeView(
                    wkCreationData,
                    mProgressControls,
                    delegate (WorkspaceInfo wkInfo)
                    {
                        mOpenWorkspace.OpenWorkspaceAndUpdate(wkInfo);
                    });
            }
            catch (Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
            }
        }

        void OnDelayedFilterChanged()
        {
            mWorkspacesListPanel.ApplyFilter(mFilterTextBox.Text);
        }

        void BuildComponents(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            WorkspacesListPanel.IShowDetails showDetails,
            out Avalonia.Controls.ProgressBar progressBar,
            out Avalonia.Controls.Panel content,
            out Avalonia.Controls.TextBox filterTextBox,
            out Avalonia.Controls.SplitButton createWorkspaceButton,
            out WorkspacesListPanel workspacesListPanel,
            out Avalonia.Controls.MenuItem createWorkspaceMenuItem,
            out Avalonia.Controls.MenuItem addExistingWorkspaceMenuItem)
        {
            var centralPanel = new Avalonia.Controls.DockPanel();

            // The progress bar is 1 pixel high, shifted up one pixel by the TranslateTransform,
            // and added to the same Panel after content. It is therefore drawn over the top edge
            // of the content area and takes no layout space of its own.
            progressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            progressBar.IsIndeterminate = true;
            progressBar.MinHeight = 1;
            progressBar.Height = 1;
            progressBar.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            progressBar.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            progressBar.RenderTransform = new Avalonia.Media.TranslateTransform(0, -1);

            // A single list panel is created here and kept for the lifetime of this container, and
            // ShowPanel swaps it in and out of content.
            workspacesListPanel = new WorkspacesListPanel(
                workspaceMenuOperations, workspacesViewMenu, showDetails);

            content = new Avalonia.Controls.Panel()
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch
            };

            var contentPanel = new Avalonia.Controls.Panel();
            contentPanel.Children.Add(content);
            contentPanel.Children.Add(progressBar);

            var header = CreateHeaderPanel(
                out filterTextBox, out createWorkspaceButton,
                out createWorkspaceMenuItem, out addExistingWorkspaceMenuItem);

            Avalonia.Controls.DockPanelExtensions.AddChildren(
                centralPanel,
                new Avalonia.Controls.Control[] {
                    header,
                    ControlBuilder.Separators.CreateHorizontalSeparator() },
                null,
                contentPanel,
                null, null,
                Avalonia.Controls.DockPanelChildrenOrder.Normal);

            // The whole frame gets a 1-pixel border and the theme's normal corner radius, and this
            // border is the only child this panel adds.
            var borderPanel = ControlBuilder.Borders.CreateBorder(
                centralPanel, new Avalonia.Thickness(1));
            borderPanel.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Normal);
            Children.Add(borderPanel);
        }

        /// <summary>
        /// Builds the empty-state panel with this panel's own window, API, progress and
        /// open-workspace dependencies, centered within the content area.
        /// </summary>
        NoWorkspacesPanel BuildNoRepositoriesPanel()
        {
            var result = new NoWorkspacesPanel(
                 mWindow, mRestApi, mProgressControls, mOpenWorkspace, mbIsGluon);

            result.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            result.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            return result;
        }

        Avalonia.Controls.Panel CreateHeaderPanel(
                out Avalonia.Controls.TextBox filterTextBox,
                out Avalonia.Controls.SplitButton createWorkspaceButton,
                out Avalonia.Controls.MenuItem createWorkspaceMenuItem,
                out Avalonia.Controls.MenuItem addExistingWorkspaceMenuItem)
        {
            var headerPanel = new Avalonia.Controls.DockPanel()
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll,
            };

            var titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspacesLabel));
            ControlBuilder.TextBlocks.AddH2Class(titleLabel);
            titleLabel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            titleLabel.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            titleLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            filterTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateSearchTextBox();

            // filterTextBox aliases mFilterTextBox through the chain of out parameters that starts
            // in the constructor, so the field already holds the new text box here.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mFilterTextBox, FilterTextBox_TextChanged);

            mFilterTextBox.Margin = new Avalonia.Thickness(0);
            mFilterTextBox.Width = SEARCH_BOX_WIDTH;
            mFilterTextBox.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.WorkspacesFilterPlaceHolder);

            createWorkspaceButton = ControlBuilder.Buttons.CreateSplitFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionAddSign),
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceButton));

            // Attaching the flyout makes the split button's arrow part open the create and
            // add-existing items, while its main part raises Click.
            mCreateWorkspaceButton.Flyout = CreateWorkspaceButtonMenu(
                out createWorkspaceMenuItem, out addExistingWorkspaceMenuItem);

            mCreateWorkspaceButton.Margin =
                AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

            mEventExceptionsCatcher.SetClickEvent(
                createWorkspaceButton, CreateWorkspaceButton_Click);

            Avalonia.Controls.DockPanelExtensions.AddChildren(
                headerPanel,
                null,
                new Avalonia.Controls.Control[] { titleLabel, mCreateWorkspaceButton },
                null,
                new Avalonia.Controls.Control[] { mFilterTextBox },
                null,
                Avalonia.Controls.DockPanelChildrenOrder.Normal);

            return headerPanel;
        }

        /// <summary>
        /// Both items are hooked through the shared catcher so that Dispose can unhook them, and
        /// the flyout lists them in create-then-add order.
        /// </summary>
        Avalonia.Controls.MenuFlyout CreateWorkspaceButtonMenu(
            out Avalonia.Controls.MenuItem createWorkspaceMenuItem,
            out Avalonia.Controls.MenuItem addExistingWorkspaceMenuItem)
        {
            createWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceButton));

            mEventExceptionsCatcher.SetClickEvent(
                createWorkspaceMenuItem, CreateWorkspaceMenuItem_Click);

            addExistingWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddExistingWorkspaceButton));

            mEventExceptionsCatcher.SetClickEvent(
                addExistingWorkspaceMenuItem, AddExistingWorkspaceMenuItem_Click);

            return MenuBuilder.BuildMenuFlyout(new Avalonia.Controls.Control[] {
                createWorkspaceMenuItem, addExistingWorkspaceMenuItem });
        }

        /// <summary>
        /// Resolves the workspace path stored in configuration into a WorkspaceInfo. It is called
        /// inside the first delegate of LoadWorkspaces.
        /// </summary>
        static WorkspaceInfo GetCurrentWorkspace()
        {
            return Plastic.API.GetWorkspaceFromPath(PlasticGui.Configuration.GetCurrentWorkspace.PathFromConfig());
        }

        /// <summary>
        /// The field is not readonly because ShowNoWorkspacesPanel creates this panel lazily.
        /// </summary>
        NoWorkspacesPanel mNoWorkspacesPanel;

        readonly Avalonia.Controls.ProgressBar mProgressBar;
        readonly Avalonia.Controls.Panel mContent;
        readonly WorkspacesListPanel mWorkspacesListPanel;
        readonly Avalonia.Controls.TextBox mFilterTextBox;
        readonly Avalonia.Controls.SplitButton mCreateWorkspaceButton;
        readonly Avalonia.Controls.MenuItem mCreateWorkspaceMenuItem;
        readonly Avalonia.Controls.MenuItem mAddExistingWorkspaceMenuItem;

        const int SEARCH_BOX_WIDTH = 200;
        /// <summary>
        /// The delay value given to the DelayedActionRunner for filter input.
        /// </summary>
        const int FILTER_INPUT_DELAY = 250;

        /// <summary>
        /// Records each handler registration so that Dispose can remove exactly those handlers.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Avalonia.Controls.Window mWindow;
        readonly IPlasticWebRestApi mRestApi;
        readonly IProgressControls mProgressControls;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly DelayedActionRunner mFilterRunner;
        readonly WorkspacesListPanel.IShowDetails mShowDetails;
        readonly bool mbIsGluon;
    }
}
