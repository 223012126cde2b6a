/*
 * Sign-in form with user name, password, a sign-in button, a go back link and a status area,
 * working in two modes. With no server set, it signs in to the cloud: input is validated against
 * the cloud server name, the user's organizations are fetched, and sign-in succeeds only when
 * there is at least one; the external provider buttons are shown in this mode. With a server set,
 * it checks the credentials against that server instead and hides the provider buttons. On
 * success, INotify receives user-password credentials built from the two text boxes.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;

using PlasticGui;
using PlasticGui.Configuration;
using PlasticGui.Configuration.TeamEdition;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class SignInView : StackPanel, GetCloudOrganizations.INotify
    {
        internal TextBox UserNameEntry { get { return mUserNameEntry; } }
        internal TextBox PasswordEntry { get { return mPasswordEntry; } }
        internal Button SignInButton { get { return mSignInButton; } }

        internal SignInView(
            string userName,
            INotify notify,
            OAuthSignInButton.INotify oauthSignInButtonNotify,
            IPlasticWebRestApi restApi)
        {
            mNotify = notify;
            mOAuthSignInButtonNotify = oauthSignInButtonNotify;
            mRestApi = restApi;

            BuildComponents(userName);
        }

        /// <summary>
        /// Cloud mode. Clearing mServer is what makes SignInButton_Click fetch organizations
        /// instead of checking a server.
        /// </summary>
        internal void ShowSignInView()
        {
            mServer = null;
            mProxy = string.Empty;
            mTitle.Text = PlasticLocalization.GetString(PlasticLocalization.Name.SignIn);
            mProvidersPanel.IsVisible = true;
            mProgressControls.HideProgress();
            FocusFirstControl();
        }

        /// <summary>
        /// Server mode. The title shows the server in display form, and the provider buttons are
        /// hidden.
        /// </summary>
        internal void ShowSignInToServerView(string server, string proxy)
        {
            mServer = server;
            mProxy = proxy;
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.SignInToServerWindowTitle, ResolveServer.ToDisplayString(server));
            mProvidersPanel.IsVisible = false;
            mProgressControls.HideProgress();
            FocusFirstControl();
        }

        internal void ShowError(string message)
        {
            mProgressControls.ShowError(message);
        }

        internal void FocusFirstControl()
        {
            mUserNameEntry.FocusAsync();
        }

        /// <summary>
        /// Detaches the click handlers registered in BuildComponents and disposes every provider
        /// button created in CreateProvidersPanel.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSignInButton, SignInButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mGoBackLink, GoBackLink_Click);

            foreach (OAuthSignInButton button in mProviderButtons)
                button.Dispose();
        }

        /// <summary>
        /// Called back by GetCloudOrganizations. An empty list is reported as an error naming the
        /// typed user, for example "The user 'dev1' belongs to no cloud organization."
        /// </summary>
        void GetCloudOrganizations.INotify.CloudOrganizationsRetrieved(List<string> cloudOrganizations)
        {
            if (cloudOrganizations.Count == 0)
            {
                mProgressControls.ShowError(string.Format(NO_ORGANIZATIONS, mUserNameEntry.Text));
                return;
            }

            mNotify.SignedIn(BuildCredentials());
        }

        void GetCloudOrganizations.INotify.Error(ErrorResponse.ErrorFields error)
        {
            mProgressControls.ShowError(error.Message);
        }

        /// <summary>
        /// Clears any earlier status first. On invalid input, the validator reports through
        /// ShowError and nothing else runs. In cloud mode the input is validated against "cloud".
        /// </summary>
        void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            mProgressControls.HideProgress();

            if (!ValidateServerAndCreds.IsValidInput(
                    mServer ?? CLOUD_SERVER,
                    mUserNameEntry.Text,
                    SEIDWorkingMode.UPWorkingMode,
                    mPasswordEntry.Text,
                    mProgressControls.ShowError))
                return;

            // Cloud mode hands the request to a thread waiter with this view as the callback
            // target, so the outcome arrives in CloudOrganizationsRetrieved or Error.
            if (mServer == null)
            {
                GetCloudOrganizations.GetOrganizationsInThreadWaiter(
                    mUserNameEntry.Text, mPasswordEntry.Text,
                    mAuthenticationProgressControls, this, mRestApi, CmConnection.Get());
                return;
            }

            SignInToServer();
        }

        void GoBackLink_Click(object sender, RoutedEventArgs e)
        {
            mNotify.GoBack();
        }

        void SignInToServer()
        {
            // The assistant is given the chosen server before the credential check runs.
            ConfigurationDialogUserAssistant userAssistant = new ConfigurationDialogUserAssistant();
            userAssistant.OnServerChanged(mServer);

            // The check reports through the progress controls, and two callbacks switch the go
            // back link off and back on. The working-mode callback does nothing, and the final
            // callback signs in whatever bool it receives.
            ConfigurationCheckCredentialsButtonClickEvent.ClickInThreadWaiter(
                SEIDWorkingMode.UPWorkingMode,
                mUserNameEntry.Text,
                mPasswordEntry.Text,
                Edition.TeamAdvanced,
                userAssistant,
                mProgressControls.HideProgress,
                mProgressControls.ShowError,
                mProgressControls.ShowProgress,
                mProgressControls.HideProgress,
                mProgressControls.ShowNotification,
                () => { mGoBackLink.IsEnabled = false; },
                () => { mGoBackLink.IsEnabled = true; },
                (SEIDWorkingMode mode) => { },
                (bool b) => mNotify.SignedIn(BuildCredentials()),
                mRestApi);
        }

        /// <summary>
        /// Reads the text boxes at the moment of success, not the values that were validated
        /// earlier.
        /// </summary>
        Credentials BuildCredentials()
        {
            return new Credentials(
                new SEID(mUserNameEntry.Text, false, mPasswordEntry.Text),
                SEIDWorkingMode.UPWorkingMode);
        }

        void BuildComponents(string userName)
        {
            VerticalAlignment = VerticalAlignment.Center;

            mTitle = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mTitle.HorizontalAlignment = HorizontalAlignment.Center;
            mTitle.Margin = CreateAccountPanel.DefaultTitleMargin;
            mTitle.FontSize = 22;
            mTitle.TextAlignment = TextAlignment.Center;

            mUserNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mUserNameEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.User);
            mUserNameEntry.Text = userName;
            mUserNameEntry.Height = CONTROLS_HEIGHT;

            mPasswordEntry = ControlBuilder.TextBoxes.CreatePasswordTextBox();
            mPasswordEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.Password);
            mPasswordEntry.Height = CONTROLS_HEIGHT;
            mPasswordEntry.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);

            mSignInButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SignIn));
            // IsDefault lets Enter in the form press the sign-in button.
            mSignInButton.IsDefault = true;
            mSignInButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mSignInButton.Height = CONTROLS_HEIGHT;
            mSignInButton.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mSignInButton, SignInButton_Click);

            mGoBackLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.WrongServerGoBackLink));
            mGoBackLink.HorizontalAlignment = HorizontalAlignment.Right;
            mGoBackLink.Margin = ControlBuilder.Margin.DefaultBottom;
            mEventExceptionsCatcher.SetClickEvent(mGoBackLink, GoBackLink_Click);

            mProvidersPanel = CreateProvidersPanel();

            ValidationArea validationArea = new ValidationArea();
            // Both progress wrappers drive the same progress bar, label and input controls. The
            // organization lookup uses the authentication wrapper; everything else uses the dialog
            // wrapper.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label,
                mUserNameEntry, mPasswordEntry, mSignInButton);
            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                validationArea.Progress, validationArea.Label,
                mUserNameEntry, mPasswordEntry, mSignInButton);

            // This order is the on-screen order from top to bottom: title, go back link, inputs,
            // button, providers, then status.
            Children.Add(mTitle);
            Children.Add(mGoBackLink);
            Children.Add(mUserNameEntry);
            Children.Add(mPasswordEntry);
            Children.Add(mSignInButton);
            Children.Add(mProvidersPanel);
            Children.Add(validationArea);
        }

        Panel CreateProvidersPanel()
        {
            StackPanel result = new StackPanel();
            result.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);
            // VERTICAL_CONTROL_MARGIN is an int, so 25 / 2 is integer division and the spacing is
            // 12.
            result.Spacing = VERTICAL_CONTROL_MARGIN / 2;
            result.Children.Add(SSOSeparatorView.Build());

            // One button per provider type in this array, each built for the cloud server and
            // named by its enum name. The buttons are kept in mProviderButtons so Dispose can
            // release them.
            foreach (AuthProvider.ProviderType type in
                new AuthProvider.ProviderType[] { AuthProvider.ProviderType.Unity, AuthProvider.ProviderType.Google })
            {
                OAuthSignInButton button = new OAuthSignInButton(
                    new AuthProvider(type, type.ToString(), CLOUD_SERVER),
                    string.Empty, this, mOAuthSignInButtonNotify, null);
                mProviderButtons.Add(button);
                result.Children.Add(button);
            }

            return result;
        }

        /// <summary>
        /// Callbacks to the owner: SignedIn after a successful check, and GoBack from the link.
        /// </summary>
        internal interface INotify
        {
            void SignedIn(Credentials credentials);
            void GoBack();
        }

        string mServer;
        string mProxy;

        TextBlock mTitle;
        TextBox mUserNameEntry;
        TextBox mPasswordEntry;
        Button mSignInButton;
        Button mGoBackLink;
        Panel mProvidersPanel;
        IProgressControls mProgressControls;
        IAuthenticationProgressControls mAuthenticationProgressControls;

        readonly List<OAuthSignInButton> mProviderButtons = new List<OAuthSignInButton>();
        readonly INotify mNotify;
        readonly OAuthSignInButton.INotify mOAuthSignInButtonNotify;
        readonly IPlasticWebRestApi mRestApi;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Also used as the server for the provider buttons.
        /// </summary>
        const string CLOUD_SERVER = "cloud";
        const string NO_ORGANIZATIONS = "The user '{0}' belongs to no cloud organization.";
        const int CONTROLS_HEIGHT = 40;
        const int VERTICAL_CONTROL_MARGIN = 25;
    }
}
