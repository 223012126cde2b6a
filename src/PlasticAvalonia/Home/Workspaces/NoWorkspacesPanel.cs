/*
 * Shows a centered message, a theme-dependent illustration and a primary button for starting
 * workspace creation when the workspace list is empty. The constructor builds the controls
 * straight into its readonly fields and then registers the panel as an AppTheme listener, so a
 * theme change swaps the illustration between its light and dark variants. A button click awaits
 * the creation dialog, passes the resulting data to CreateWorkspace.ForHomeView and opens the new
 * workspace through IOpenWorkspace. Dispose is the only place that unhooks the click handler and
 * removes the theme registration.
 */
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

namespace PlasticAvalonia.Home.Workspaces
{
    internal class NoWorkspacesPanel :
        Avalonia.Controls.StackPanel,
        AppTheme.IChangeListener,
        System.IDisposable
    {
        internal NoWorkspacesPanel(
            Avalonia.Controls.Window window,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            IOpenWorkspace openWorkspace,
            bool bIsGluon)
        {
            mWindow = window;
            mRestApi = restApi;
            mProgressControls = progressControls;
            mOpenWorkspace = openWorkspace;
            mbIsGluon = bIsGluon;

            // Passing the readonly fields as out arguments lets BuildComponents assign them
            // directly, which the language allows only from the constructor.
            BuildComponents(out mEmptyWorkspacesImage, out mCreateWorkspaceButton);

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// The explicit interface implementation forwards to the private Dispose, so cleanup is
        /// reached only through an IDisposable reference.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// The source is recomputed from AppTheme.CurrentTheme rather than from the theme argument,
        /// and the image is the only theme-dependent part here.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mEmptyWorkspacesImage.Source = GetEmptyWorkspacesImageSource();
        }

        void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateWorkspaceButton, CreateWorkspaceButton_Click);

            AppTheme.RemoveChangeListener(this);
        }

        /// <summary>
        /// The handler has to be async void to match the event signature, so the catch sends any
        /// failure from the dialog or from the creation to ExceptionsHandler instead of letting it
        /// escape with no caller awaiting it.
        /// </summary>
        async void CreateWorkspaceButton_Click(
            object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            try
            {
                WorkspaceCreationData wkCreationData = 
                    await CreateWorkspaceDialog.CreateWorkspaceForWorkspacesViewAsync(
                        mRestApi, mWindow, mbIsGluon);

                // The delegate is handed the created WorkspaceInfo by ForHomeView and opens it
                // through mOpenWorkspace.
                CreateWorkspace.ForHomeView(
                    wkCreationData,
                    mProgressControls,
                    delegate (WorkspaceInfo wkInfo)
                    {
                        mOpenWorkspace.OpenWorkspaceAndUpdate(wkInfo);
                    });
            }
            catch (System.Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents(
            out Avalonia.Controls.Image emptyWorkspacesImage,
            out Avalonia.Controls.Button createWorkspaceButton)
        {
            var descriptionTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspacesDescription));

            ControlBuilder.TextBlocks.AddH2Class(descriptionTextBlock);
            descriptionTextBlock.Margin = new Avalonia.Thickness(0, 20, 0, 0);
            descriptionTextBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            emptyWorkspacesImage = ControlBuilder.Images.CreateImage(GetEmptyWorkspacesImageSource());
            // mEmptyWorkspacesImage already holds the control assigned just above, because the out
            // parameter is an alias of that field.
            mEmptyWorkspacesImage.Height = NO_WORKSPACE_IMAGE_HEIGHT;
            mEmptyWorkspacesImage.Margin = new Avalonia.Thickness(0, 20, 0, 0);

            createWorkspaceButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspacesCreateWorkspaceButton));

            mCreateWorkspaceButton.Margin = new Avalonia.Thickness(0, 20, 0, 0);

            // The handler is registered through the catcher so that Dispose can remove the same
            // handler later.
            mEventExceptionsCatcher.SetClickEvent(
                mCreateWorkspaceButton, CreateWorkspaceButton_Click);

            Children.Add(descriptionTextBlock);
            Children.Add(mEmptyWorkspacesImage);
            Children.Add(mCreateWorkspaceButton);
        }

        /// <summary>
        /// The light theme selects the light illustration, and every other theme gets the dark one.
        /// </summary>
        static Avalonia.Media.IImage GetEmptyWorkspacesImageSource()
        {
            return PlasticImages.GetImage((AppTheme.CurrentTheme == AppTheme.Name.Light) ?
                PlasticImages.Name.EmptyWorkspacesViewLight : PlasticImages.Name.EmptyWorkspacesViewDark);
        }

        const int NO_WORKSPACE_IMAGE_HEIGHT = 100;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly Avalonia.Controls.Button mCreateWorkspaceButton;
        readonly Avalonia.Controls.Image mEmptyWorkspacesImage;
        readonly Avalonia.Controls.Window mWindow;
        readonly IPlasticWebRestApi mRestApi;
        readonly IProgressControls mProgressControls;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly bool mbIsGluon;
    }
}
