/*
 * Shows a message, a theme-dependent image and a create-repository button stacked vertically, for
 * when there are no repositories to list. The constructor stores the server and project providers
 * and the repository operations, builds the children, then registers for theme changes so the
 * image can be swapped to match the theme. A click reads the selected server and project at that
 * moment and hands them to CreateRepositoryAndWorkspace. Disposing detaches the click handler and
 * the theme listener.
 */
using Avalonia;
using Avalonia.Interactivity;
using System;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticAvalonia.Home.Repositories;
using AppUiFramework;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    internal class NoRepositoriesPanel : StackPanel, AppUiFramework.Theme.AppTheme.IChangeListener, System.IDisposable
    {
        private Button mCreateRepositoryButton;
        private Image mEmptyRepositoryImage;

        /// <summary>
        /// Read on each click rather than at construction, so the button uses whatever is selected
        /// at that moment.
        /// </summary>
        private readonly System.Func<string> mFetchSelectedServer;
        private readonly System.Func<string> mFetchSelectedProject;
        private readonly RepositoryMenuOperations mRepositoryMenuOperations;

        private const int NO_REPOSITORY_IMAGE_HEIGHT = 100;

        #region Setup

        internal NoRepositoriesPanel(
            System.Func<string> fetchSelectedServer,
            System.Func<string> fetchSelectedProject,
            RepositoryMenuOperations repositoryMenuOperations)
        {
            mFetchSelectedServer = fetchSelectedServer;
            mFetchSelectedProject = fetchSelectedProject;
            mRepositoryMenuOperations = repositoryMenuOperations;
            // Has to run before the listener is registered, because OnAppThemeChanged writes to
            // mEmptyRepositoryImage, which BuildComponents creates.
            BuildComponents();

            AppTheme.AddChangeListener(this);
        }

        void System.IDisposable.Dispose()
        {
            Dispose();
        }

        void AppUiFramework.Theme.AppTheme.IChangeListener.OnAppThemeChanged(AppUiFramework.Theme.AppTheme.Name theme)
        {
            mEmptyRepositoryImage.Source = GetEmptyRepositoryImageSource();
        }

        /// <summary>
        /// Undoes both registrations made during setup; without it the theme listener would keep
        /// calling OnAppThemeChanged on this panel.
        /// </summary>
        void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateRepositoryButton, CreateRepositoryButton_Click);
            AppTheme.RemoveChangeListener(this);
        }

        /// <summary>
        /// As an async void handler it gives no task to observe, so every exception is caught here
        /// and sent to ExceptionsHandler. A null or empty server ends the click with no action; the
        /// project is passed on as returned, even if empty.
        /// </summary>
        async void CreateRepositoryButton_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                string currentServer = mFetchSelectedServer();

                if (string.IsNullOrEmpty(currentServer))
                    return;

                string currentProject = mFetchSelectedProject();

                await mRepositoryMenuOperations.CreateRepositoryAndWorkspace(
                    currentServer,
                    currentProject);
            }
            catch (System.Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(
                    ex);
            }
        }
        #endregion

        void BuildComponents()
        {
            TextBlock noRepositoryTextBlock = TextBlocks.CreateTextBlock(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.NoRepositoryMsg));

            TextBlocks.AddH2Class(noRepositoryTextBlock);

            noRepositoryTextBlock.Margin = new Thickness(0, 20, 0, 0);
            noRepositoryTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

            // Picks the image for the theme active now; later theme changes replace Source through
            // OnAppThemeChanged.
            mEmptyRepositoryImage = Images.CreateImage(GetEmptyRepositoryImageSource());
            mEmptyRepositoryImage.Height = NO_REPOSITORY_IMAGE_HEIGHT;
            mEmptyRepositoryImage.Margin = new Thickness(0, 20, 0, 0);

            mCreateRepositoryButton = Buttons.CreatePrimaryButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.CreateRepositoryButton));

            mCreateRepositoryButton.Margin = new Thickness(0, 20, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mCreateRepositoryButton, CreateRepositoryButton_Click);

            Children.Add(noRepositoryTextBlock);
            Children.Add(mEmptyRepositoryImage);
            Children.Add(mCreateRepositoryButton);
        }

        /// <summary>
        /// Only the Dark theme gets the dark image; any other theme value gets the light one.
        /// </summary>
        static IImage GetEmptyRepositoryImageSource()
        {
            return PlasticImages.GetImage(AppUiFramework.Theme.AppTheme.CurrentTheme
                == AppUiFramework.Theme.AppTheme.Name.Dark
                ? PlasticImages.Name.EmptyRepositoryListGluonDark
                : PlasticImages.Name.EmptyRepositoryListGluonLight);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this exists when BuildComponents
        /// registers the click handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
