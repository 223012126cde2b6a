/*
 * Shows the repositories-with-workspaces view: a header holds the title, an add-repository button,
 * a search box and an options flyout with a show-deleted toggle, and below it a content area shows
 * one panel at a time, with a one-pixel progress bar drawn over it. LoadRepositories fetches
 * projects and the current workspace on a background waiter, then hands them to ILoadFinished, and
 * SetRepositories later receives the final list and picks the list panel or the empty panel.
 * mCurrentServer and mCurrentProject are shared by the add button, the empty panel, the toggle
 * reload and the check that drops results of an older load. Search typing goes through a 250 ms
 * DelayedActionRunner before the list is filtered, and Dispose removes the handlers that
 * construction attached.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common.Connection;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticAvalonia.Home.Repositories.Accounts;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.Home.Repositories.Organizations;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.Configuration;


namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    internal class RepositoriesWithWorkspacesPanel: Panel
    {
        internal ToggleSwitch ShowDeletedRepositoriesToggle {
            get { return mShowDeletedRepositoriesToggle; }
        }

        internal Button AddRepositoryButton {
            get { return mAddRepositoryButton; }
        }

        internal Panel Content {
            get { return mContent; }
        }

        internal RepositoriesWithWorkspacesListPanel RepositoriesWithWorkspacesListPanel {
            get { return mRepositoriesWithWorkspacesListPanel; }
        }

        internal RepositoriesWithWorkspacesPanel(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            RepositoriesWithWorkspacesListPanel.IShowDetails showDetails,
            ILoadStarted loadStarted,
            ILoadFinished loadFinished,
            AccountsPopupPanel.IAccountCreateListener accountCreateListener,
            IPlasticWebRestApi restApi,
            Window window,
            bool bIsGluon)
        {
            mRepositoryMenuOperations = repositoryMenuOperations;
            mShowDetails = showDetails;
            // Text changes only call Run on this runner, so the filter is applied by
            // OnDelayedSearchChanged after the 250 ms delay rather than directly in the
            // text-changed handler.
            mSearchRunner = new DelayedActionRunner(
                250,
                OnDelayedSearchChanged);
            mLoadStarted = loadStarted;
            mLoadFinished = loadFinished;
            mAccountCreateListener = accountCreateListener;
            mRestApi = restApi;
            mWindow = window;

            BuildComponents(
                workspaceMenuOperations,
                workspacesViewMenu,
                repositoryMenuOperations,
                repositoriesViewMenu,
                showDetails,
                bIsGluon);
        }

        /// <summary>
        /// Removes the handlers attached in CreateHeaderPanel and CreateOptionsPopupPanel through
        /// the same catcher. The sign-in and no-organization panels are built only on demand, so
        /// they may still be null here.
        /// </summary>
        internal void Dispose()
        {
            mRepositoriesWithWorkspacesListPanel.Dispose();

            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mSearchTextBox,
                SearchTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddRepositoryButton,
                AddRepositoryButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowDeletedRepositoriesToggle,
                ShowDeletedRepositoriesToggle_Click);

            mNoOrganizationPanel?.Dispose();
            mSignIntoPlasticSCMPanel?.Dispose();
        }

        /// <summary>
        /// Only records the project for later add-repository calls and the empty panel; it does not
        /// reload anything.
        /// </summary>
        internal void ProjectChanged(string project)
        {
            mCurrentProject = project;
        }

        /// <summary>
        /// Clears the list, notifies the listener, disables the panel and then fetches in the
        /// background. The selection targets are stored so a later show-deleted toggle can reload
        /// with the same selection. When askForCredentials is true, the fetch is allowed to prompt
        /// for credentials.
        /// </summary>
        internal void LoadRepositories(
            string server,
            string project,
            RepositoryInfo repositoryToSelect = null,
            WorkspaceInfo workspaceToSelect = null,
            bool askForCredentials = false)
        {
            mRepositoryToSelect = repositoryToSelect;
            mWorkspaceToSelect = workspaceToSelect;
            mCurrentServer = server;
            mCurrentProject = project;

            List<ProjectInfo> projects = null;
            WorkspaceInfo currentWorkspace = null;

            mRepositoriesWithWorkspacesListPanel.CleanData();
            mLoadStarted.LoadStarted();
            ShowProgress();

            // IsChecked is a nullable bool, so both unchecked and null mean deleted repositories
            // are filtered out.
            bool filterDeleted =
                mShowDeletedRepositoriesToggle.IsChecked != true;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    currentWorkspace = GetCurrentWorkspace();
                    projects = GetProjectsAndRepositories.ForServer(
                        server,
                        askForCredentials,
                        filterDeleted);
                },
                () =>
                {
                    // Discards results from a load that was overtaken. For example, if a load for
                    // server A is still running when a load for B starts, mCurrentServer becomes B
                    // and A's completion returns here. HideProgress is skipped too, which leaves
                    // the newer load to hide the bar. ShowNoOrganizationsPanel sets mCurrentServer
                    // to null, so any pending load is dropped after it.
                    if (mCurrentServer != server)
                        return;

                    // Runs before the exception check, so on failure the listener receives
                    // whatever projects was left as, possibly null.
                    mLoadFinished.LoadFinished(
                        projects,
                        repositoryToSelect,
                        workspaceToSelect,
                        currentWorkspace);

                    HideProgress();

                    if (waiter.Exception == null)
                        return;

                    // The error and login views are hosted inside the list panel, so that panel
                    // must be the one shown before they are displayed.
                    ShowRepositoriesPanel();
                    HandleLoadRepositoriesException(waiter.Exception, server);
                });
        }

        /// <summary>
        /// Even with an empty list the data is still passed to the list panel, so its contents stay
        /// in step with the latest load. A null list throws on Count.
        /// </summary>
        public void SetRepositories(
            List<RepositoryWithWorkspaces> repositories,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect,
            WorkspaceInfo currentWorkspace,
            string projectRepositoryName)
        {
            if (repositories.Count == 0)
                ShowNoRepositoriesPanel();
            else
                ShowRepositoriesPanel();

            mRepositoriesWithWorkspacesListPanel.SetData(
                repositories,
                repositoryToSelect,
                workspaceToSelect,
                currentWorkspace,
                projectRepositoryName);
        }

        internal void FocusSelectedItem()
        {
            mRepositoriesWithWorkspacesListPanel.FocusSelectedItem();
        }

        /// <summary>
        /// Disables the whole panel, header included, so no search, add or toggle action can start
        /// while a load runs.
        /// </summary>
        internal void ShowProgress()
        {
            IsEnabled = false;

            mProgressBar.IsIndeterminate = true;
            mProgressBar.IsVisible = true;
        }

        internal void HideProgress()
        {
            IsEnabled = true;

            mProgressBar.IsIndeterminate = false;
            mProgressBar.IsVisible = false;
        }

        /// <summary>
        /// Builds the sign-in panel on first use and reuses it afterwards. The user name is set
        /// after showing it, because the panel only stores it until its button is clicked.
        /// </summary>
        internal void ShowLogInIntoPlasticSCMPanel(string userName)
        {
            if (mSignIntoPlasticSCMPanel == null)
            {
                mSignIntoPlasticSCMPanel = BuildLogIntoPlasticSCMPanel(
                    mRestApi,
                    mAccountCreateListener,
                    mWindow);
            }

            mAddRepositoryButton.IsVisible = true;

            ShowPanel(mSignIntoPlasticSCMPanel);

            mSignIntoPlasticSCMPanel.SetSelectedUserName(userName);
        }

        internal void ShowRepositoriesPanel()
        {
            mAddRepositoryButton.IsVisible = true;

            mRepositoriesWithWorkspacesListPanel.ShowRepositoriesList();

            ShowPanel(mRepositoriesWithWorkspacesListPanel);
        }

        public void ApplyFilter()
        {
            mRepositoriesWithWorkspacesListPanel.ApplyFilter(mSearchTextBox.Text);
        }

        /// <summary>
        /// Clearing server and project hides the add button, makes add clicks and toggle clicks do
        /// nothing, and causes any pending load to be discarded at its completion check.
        /// </summary>
        internal void ShowNoOrganizationsPanel()
        {
            mCurrentServer = null;
            mCurrentProject = null;

            if (mNoOrganizationPanel == null)
                mNoOrganizationPanel = BuildNoOrganizationPanel();

            mAddRepositoryButton.IsVisible = false;

            ShowPanel(mNoOrganizationPanel);

            mShowDetails.CleanDetails();
        }

        void ShowNoRepositoriesPanel()
        {
            if (mNoRepositoriesPanel == null)
                mNoRepositoriesPanel = BuildNoRepositoriesPanel();

            mAddRepositoryButton.IsVisible = true;

            ShowPanel(mNoRepositoriesPanel);

            mShowDetails.CleanDetails();
        }

        /// <summary>
        /// Keeps at most one child in mContent. If the requested control is already shown, it is
        /// not cleared and re-added.
        /// </summary>
        void ShowPanel(Control control)
        {
            if (mContent.Children.Contains(control))
                return;

            mContent.Children.Clear();
            mContent.Children.Add(control);
        }

        /// <summary>
        /// On an authentication failure, a login prompt is offered whose callback asks for
        /// credentials. A cancelled dialog gives a null user name and stops there. Otherwise the
        /// load is repeated with credential prompting on, and the project and selection are reset
        /// to null. Any other error gets an error view whose retry performs that same reload.
        /// </summary>
        void HandleLoadRepositoriesException(Exception exception, string server)
        {
            if (HandleCredsAliasAndServerCert.IsAuthenticationException(exception))
            {
                mRepositoriesWithWorkspacesListPanel.ShowLogIntoServerPanel(
                    () =>
                    {
                        string userName = CreateAccountDialog.RequestCredentialsForServer(
                            server,
                            new PlasticWebRestApi(),
                            mWindow)?.UserName;

                        if (userName == null)
                            return;

                        LoadRepositories(server, null, null, null, true);
                    });
                return;
            }

            mRepositoriesWithWorkspacesListPanel.ShowError(
                exception,
                () => LoadRepositories(server, null, null, null, true));
        }

        void OnDelayedSearchChanged()
        {
            mRepositoriesWithWorkspacesListPanel.ApplyFilter(mSearchTextBox.Text);
        }

        /// <summary>
        /// Awaited work in an async void handler cannot surface exceptions to its caller, so they
        /// are caught and reported here. Nothing happens while no server is current.
        /// </summary>
        async void AddRepositoryButton_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                if (!string.IsNullOrEmpty(mCurrentServer))
                    await mRepositoryMenuOperations.CreateRepositoryAndWorkspace(
                        mCurrentServer, mCurrentProject);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void SearchTextBox_TextChanged(string text)
        {
            mSearchRunner.Run();
        }

        /// <summary>
        /// Reloads first, and LoadRepositories reads the toggle's new state to decide the filter
        /// while keeping the previous selection targets. The setting is then persisted to the
        /// configuration.
        /// </summary>
        void ShowDeletedRepositoriesToggle_Click(
            object sender,
            RoutedEventArgs e)
        {
            if (mCurrentServer != null)
                LoadRepositories(mCurrentServer, null, mRepositoryToSelect, mWorkspaceToSelect);

            PlasticGuiConfig.Get().Configuration.ShowDeletedRepositories =
                mShowDeletedRepositoriesToggle.IsChecked == true;

            PlasticGuiConfig.Get().Save();
        }

        void BuildComponents(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            RepositoriesWithWorkspacesListPanel.IShowDetails showDetails,
            bool bIsGluon)
        {
            // The content and the progress bar share one Panel, so the bar, added last, draws over
            // the top edge of the content instead of taking layout space.
            DockPanel rootContainer = new DockPanel();

            mProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            mProgressBar.IsIndeterminate = true;
            mProgressBar.MinHeight = 1;
            mProgressBar.Height = 1;
            mProgressBar.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            mProgressBar.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            // A one-pixel upward shift puts the one-pixel bar over the separator line directly
            // above the content.
            mProgressBar.RenderTransform = new TranslateTransform(0, -1);

            mRepositoriesWithWorkspacesListPanel = new RepositoriesWithWorkspacesListPanel(
                workspaceMenuOperations,
                workspacesViewMenu,
                repositoryMenuOperations,
                repositoriesViewMenu,
                showDetails,
                bIsGluon);

            mContent = new Panel();
            mContent.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            mContent.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch;

            Panel contentContainer = new Panel();
            contentContainer.Children.Add(mContent);
            contentContainer.Children.Add(mProgressBar);

            rootContainer.AddChildren(
                new Control[] {
                    CreateHeaderPanel(),
                    ControlBuilder.Separators.CreateHorizontalSeparator()
                },
                null,
                contentContainer);

            Border border = ControlBuilder.Borders.CreateBorder(
                rootContainer, new Avalonia.Thickness(1));
            border.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Border);

            Children.Add(border);
        }

        static SignIntoPlasticSCMPanel BuildLogIntoPlasticSCMPanel(
            IPlasticWebRestApi restApi,
            AccountsPopupPanel.IAccountCreateListener accountCreateListener,
            Window window)
        {
            var signInPanel = new SignIntoPlasticSCMPanel(restApi, accountCreateListener, window);
            signInPanel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            signInPanel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            return signInPanel;
        }

        NoOrganizationsPanel BuildNoOrganizationPanel()
        {
            var noOrganizationsPanel = new NoOrganizationsPanel();
            noOrganizationsPanel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            noOrganizationsPanel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            return noOrganizationsPanel;
        }

        /// <summary>
        /// The server and project are passed as lambdas, so the panel reads their current values
        /// each time it asks, not the values held when it was built.
        /// </summary>
        NoRepositoriesPanel BuildNoRepositoriesPanel()
        {
            var noRepositoriesPanel = new NoRepositoriesPanel(
                () => { return mCurrentServer; },
                () => { return mCurrentProject; },
                mRepositoryMenuOperations);

            noRepositoriesPanel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            noRepositoriesPanel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            return noRepositoriesPanel;
        }

        Panel CreateHeaderPanel()
        {
            DockPanel result = new DockPanel();
            result.Margin = ControlBuilder.Margin.DefaultAll;

            TextBlock titleLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoriesWindowTitle));
            TextBlocks.AddH2Class(titleLabel);
            titleLabel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            titleLabel.TextTrimming = TextTrimming.CharacterEllipsis;
            titleLabel.Margin = ControlBuilder.Margin.DefaultLeft;

            // The text handler attached here only restarts the delayed search; filtering happens
            // in OnDelayedSearchChanged.
            mSearchTextBox = TextBoxes.CreateSearchTextBox();
            mEventExceptionsCatcher.SetObservableTextProperty(
                mSearchTextBox,
                SearchTextBox_TextChanged);
            mSearchTextBox.Margin = new Avalonia.Thickness(0);
            mSearchTextBox.Width = SEARCH_BOX_WIDTH;
            mSearchTextBox.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchTextMessage);

            mAddRepositoryButton = Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconAddNewRepo),
                PlasticLocalization.GetString(PlasticLocalization.Name.AddRepositoryActionButtonTooltip));
            mAddRepositoryButton.Margin = ControlBuilder.Margin.DefaultHorizontal;

            mEventExceptionsCatcher.SetClickEvent(
                mAddRepositoryButton,
                AddRepositoryButton_Click);

            Button moreButton = BuildOptionsButton();

            result.AddChildren(
                null,
                new Control[] { titleLabel, mAddRepositoryButton },
                null,
                new Control[] { mSearchTextBox, moreButton });

            return result;
        }

        Button BuildOptionsButton()
        {
            var optionsFlyout = new Flyout();
            optionsFlyout.Content = CreateOptionsPopupPanel();
            optionsFlyout.Placement = PlacementMode.BottomEdgeAlignedRight;

            mOptionsButton = Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconMainMenuContents));
            mOptionsButton.Margin = ControlBuilder.Margin.DefaultHorizontal;
            mOptionsButton.Flyout = optionsFlyout;
            return mOptionsButton;
        }

        Panel CreateOptionsPopupPanel()
        {
            // The initial state comes from the saved configuration and is set before the click
            // handler is attached, so restoring it does not trigger a reload.
            mShowDeletedRepositoriesToggle = ToggleSwitches.CreateToggleSwitch();
            mShowDeletedRepositoriesToggle.Margin = ControlBuilder.Margin.DefaultLeft;

            mShowDeletedRepositoriesToggle.OffContent = null;
            mShowDeletedRepositoriesToggle.OnContent = null;

            mShowDeletedRepositoriesToggle.IsChecked =
                PlasticGuiConfig.Get().Configuration.ShowDeletedRepositories;

            mEventExceptionsCatcher.SetClickEvent(
                mShowDeletedRepositoriesToggle,
                ShowDeletedRepositoriesToggle_Click);

            Panel contentPanel = EntriesPacker.CreateVPanel(
                10,
                CreateOptionLine(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShowDeletedRepositoriesWithWsToggle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShowDeletedRepositoriesWithWsToggleAdvise),
                mShowDeletedRepositoriesToggle));
            contentPanel.Margin = new Avalonia.Thickness(15, 15, 10, 15);
            contentPanel.Width = OPTIONS_POPUP_WIDTH;

            return contentPanel;
        }

        /// <summary>
        /// Called on the background thread in LoadRepositories. It resolves the workspace for the
        /// path stored in configuration.
        /// </summary>
        static WorkspaceInfo GetCurrentWorkspace()
        {
            var currentWorkspacePath = PlasticGui.Configuration.GetCurrentWorkspace.PathFromConfig();
            return Plastic.API.GetWorkspaceFromPath(currentWorkspacePath);
        }

        static Panel CreateOptionLine(
            string title, string explanation, Button button)
        {
            TextBlock titleLabel = TextBlocks.CreateTextBlock(title);
            titleLabel.FontWeight = FontWeight.SemiBold;

            TextBlock descriptionLabel = TextBlocks.CreateMultilineLabelTextBlock(explanation);
            descriptionLabel.Margin = ControlBuilder.Margin.DefaultTop;
            descriptionLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.FontSizeSmall);

            DockPanel result = new DockPanel();
            result.AddChildren(
                titleLabel,
                null,
                descriptionLabel,
                button,
                null,
                DockPanelChildrenOrder.TopPriority);

            return result;
        }

        /// <summary>
        /// Receives the raw projects together with the selection hints from LoadRepositories. It is
        /// called on completion of a current load even when that load failed.
        /// </summary>
        internal interface ILoadFinished
        {
            void LoadFinished(
                List<ProjectInfo> projects,
                RepositoryInfo repositoryToSelect,
                WorkspaceInfo workspaceToSelect,
                WorkspaceInfo currentWorkspace);
        }

        /// <summary>
        /// Called before the background fetch starts and before the progress bar is shown.
        /// </summary>
        internal interface ILoadStarted
        {
            void LoadStarted();
        }

        readonly ILoadStarted mLoadStarted;
        readonly ILoadFinished mLoadFinished;
        readonly RepositoryMenuOperations mRepositoryMenuOperations;
        readonly RepositoriesWithWorkspacesListPanel.IShowDetails mShowDetails;
        readonly AccountsPopupPanel.IAccountCreateListener mAccountCreateListener;
        readonly IPlasticWebRestApi mRestApi;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly Window mWindow;
        readonly DelayedActionRunner mSearchRunner;

        /// <summary>
        /// Remembered from the last LoadRepositories call, so a toggle reload keeps the same
        /// intended selection.
        /// </summary>
        WorkspaceInfo mWorkspaceToSelect;
        RepositoryInfo mRepositoryToSelect;

        /// <summary>
        /// Null after ShowNoOrganizationsPanel. It also serves as the guard that drops results of
        /// an overtaken load.
        /// </summary>
        string mCurrentServer;
        string mCurrentProject;

        TextBox mSearchTextBox;
        Button mAddRepositoryButton;
        ToggleSwitch mShowDeletedRepositoriesToggle;
        Button mOptionsButton;

        SignIntoPlasticSCMPanel mSignIntoPlasticSCMPanel;

        Panel mContent;
        RepositoriesWithWorkspacesListPanel mRepositoriesWithWorkspacesListPanel;
        ProgressBar mProgressBar;

        NoOrganizationsPanel mNoOrganizationPanel;
        NoRepositoriesPanel mNoRepositoriesPanel;

        const int SEARCH_BOX_WIDTH = 200;
        const int OPTIONS_POPUP_WIDTH = 400;
    }
}
