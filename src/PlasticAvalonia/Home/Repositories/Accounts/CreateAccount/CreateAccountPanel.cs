/*
 * Shows one credential-entry view at a time inside a content panel: cloud sign-in/sign-up,
 * on-premises sign-in, a list of auth providers, or a waiting view while OAuth sign-in runs. The
 * static factory methods build the panel and pick the first view, and the child views report back
 * through the INotify interfaces the panel implements. A successful sign-in stores the credentials
 * and account type, then closes the container with Ok. Errors and cancellations reactivate the
 * container and return to the view saved in mPreviousView, showing the message there. Dispose
 * releases the child views and unhooks the mode-switch link's click handler.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Authentication.GetAuthProviders;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class CreateAccountPanel : StackPanel,
        SignInOnPremisesView.INotify,
        SignInView.INotify,
        OAuthSignIn.INotify,
        OAuthSignInButton.INotify,
        ProvidersView.INotify,
        GetCloudOrganizations.INotify
    {
        /// <summary>
        /// These three are set only by the sign-in callbacks below, so until one of them runs they
        /// hold their default values.
        /// </summary>
        internal Credentials AccountCredentials { get { return mAccountCredentials; } }
        internal UserAccount.Type AccountType { get { return mAccountType; } }
        internal SignInOnPremisesView SignInOnPremisesView { get { return mSignInOnPremisesView; } }

        /// <summary>
        /// Passes isRequestingCredentials as false, so both the welcome/top panel and the
        /// cloud/on-premises switch link are built. Cloud editions open on the sign-in/sign-up view
        /// with the given user name; every other edition opens on the on-premises view.
        /// </summary>
        internal static CreateAccountPanel CreateAccount(
            string userName,
            bool isWelcome,
            IPlasticWebRestApi restApi,
            IContainer container,
            Avalonia.Controls.Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(
                restApi, container, window, isWelcome, false);

            if (EditionToken.IsCloudEdition())
            {
                panel.SwitchToSignInSignUpView(userName, string.Empty);
                return panel;
            }

            panel.SwitchToOnPremisesView();
            return panel;
        }

        /// <summary>
        /// Reuses RequestCredentialsForServer, so no top panel or switch link is built, then
        /// prefills the on-premises view with the account being edited.
        /// </summary>
        internal static CreateAccountPanel EditCredentials(
            UserAccount accountToEdit,
            IPlasticWebRestApi restApi,
            IContainer container,
            Avalonia.Controls.Window window)
        {
            CreateAccountPanel panel = RequestCredentialsForServer(
                accountToEdit.Server, restApi, container, window);

            panel.SignInOnPremisesView.SetAccountToEdit(accountToEdit);

            return panel;
        }

        /// <summary>
        /// Passes isRequestingCredentials as true, so only the content panel is built and
        /// mConnectToOnPremisesServerLink stays null; that is why later code checks the link for
        /// null.
        /// </summary>
        internal static CreateAccountPanel RequestCredentialsForServer(
            string server,
            IPlasticWebRestApi restApi,
            IContainer container,
            Avalonia.Controls.Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(
                restApi, container, window, false, true);

            panel.SwitchToOnPremisesView();
            panel.SignInOnPremisesView.ConnectToServer(server);

            return panel;
        }

        /// <summary>
        /// Same layout as RequestCredentialsForServer, but the on-premises view jumps straight to
        /// signing in to the server with the given working mode.
        /// </summary>
        internal static CreateAccountPanel RequestCredentialsForServerWithWorkingMode(
            string server,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            IContainer container,
            Avalonia.Controls.Window window)
        {
            CreateAccountPanel panel = new CreateAccountPanel(
                restApi, container, window, false, true);

            panel.SwitchToOnPremisesView();
            panel.SignInOnPremisesView.SwitchToSignInToServerWithWorkingMode(
                server, workingMode, true);

            return panel;
        }

        /// <summary>
        /// Host of the panel. Activate is called before closing or showing an error, and Close ends
        /// the dialog with its result.
        /// </summary>
        internal interface IContainer
        {
            void Activate();

            void Close(DialogResult dialogResult);
        }

        /// <summary>
        /// Attaches the switch link's click handler; the same instance detaches it in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private CreateAccountPanel(
            IPlasticWebRestApi restApi,
            IContainer container,
            Avalonia.Controls.Window window,
            bool isWelcome,
            bool isRequestingCredentials)
        {
            mRestApi = restApi;
            mContainer = container;
            mWindow = window;
            mbIsRequestingCredentials = isRequestingCredentials;

            // mbIsRequestingCredentials is kept because each ProvidersView built later needs it,
            // not only BuildComponents.
            BuildComponents(isWelcome, isRequestingCredentials);
        }

        internal void FocusFirstControl()
        {
            // Only the cloud sign-in view has a first control to focus here, and it is null when
            // the panel started on the on-premises view.
            mSignInView?.FocusFirstControl();
        }

        /// <summary>
        /// The link's current text is the only record of which mode is showing. If it reads the
        /// on-premises label, the panel switches to on-premises and relabels the link for cloud;
        /// otherwise it switches back to cloud and shows the sign-in form.
        /// </summary>
        void ConnectToOnPremisesServer_Click(object sender, EventArgs e)
        {
            if ((string)mConnectToOnPremisesServerLink.Content ==
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConnectToOnPremisesLinkLabel))
            {
                mConnectToOnPremisesServerLink.Content =
                    (PlasticLocalization.GetString(
                        PlasticLocalization.Name.ConnectToCloudLinkLabel));

                SwitchToOnPremisesView();
                return;
            }

            mConnectToOnPremisesServerLink.Content =
                (PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConnectToOnPremisesLinkLabel));

            SwitchToSignInSignUpView(string.Empty, string.Empty);

            mSignInView.ShowSignInView();
        }

        void SignInOnPremisesView.INotify.SignedIn(Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.OnPremise;

            mContainer.Close(DialogResult.Ok);
        }

        void SignInOnPremisesView.INotify.ShowProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            SwitchToProvidersView(server, authProviders, proxy, getCredentialsFromState);
        }

        void SignInOnPremisesView.INotify.SignInWithProvider(
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Saving the on-premises view means an error or cancellation in the next step returns
            // there.
            mPreviousView = mSignInOnPremisesView;

            // User/password providers use the email/password form against the provider's server.
            // Every other provider goes to the waiting view, which runs the OAuth sign-in.
            if (provider.Type == AuthProvider.ProviderType.UserPassword)
            {
                SwitchToSignInSignUpView(string.Empty, string.Empty);
                mSignInView.ShowSignInToServerView(provider.Server, proxy);
                return;
            }

            SwitchToWaitingSignInView();
            mWaitingSignInView.OAuthSignInInThreadWaiter(provider, proxy, getCredentialsFromState);
        }

        void OAuthSignInButton.INotify.SignInWithProvider(
            Avalonia.Controls.Control previousView,
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // The button supplies the view that hosts it, so a failure returns to that view rather
            // than to a fixed one.
            mPreviousView = previousView;
            SwitchToWaitingSignInView();

            mWaitingSignInView.OAuthSignInInThreadWaiter(provider, proxy, getCredentialsFromState);
        }

        void OAuthSignInButton.INotify.SignInWithEmail(
            Avalonia.Controls.Control previousView,
            string server,
            string proxy)
        {
            mPreviousView = previousView;
            SwitchToSignInSignUpView(string.Empty, string.Empty);

            mSignInView.ShowSignInToServerView(server, proxy);
        }

        /// <summary>
        /// Cloud OAuth does not close the dialog yet. It keeps the credentials and provider name,
        /// then asks the waiting view for the user's cloud organizations; saving continues in
        /// CloudOrganizationsRetrieved.
        /// </summary>
        void OAuthSignIn.INotify.SignedInForCloud(string authProviderName, Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.Cloud;
            mChosenAuthProviderName = authProviderName;

            mWaitingSignInView.GetCloudOrganizationsInThreadWaiter(
                mAccountCredentials.User.Data, mAccountCredentials.User.Password);
        }

        void OAuthSignIn.INotify.SignedInForOnPremise(string server, string proxy, Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.OnPremise;

            // On-premises OAuth saves the account right away; the outcome arrives through
            // OnAccountCreated or OnError.
            UserAccounts.SaveAccount(
                server,
                credentials.User.Data,
                credentials.User.Password,
                credentials.Mode,
                OnAccountCreated,
                OnError,
                proxy);
        }

        void GetCloudOrganizations.INotify.CloudOrganizationsRetrieved(List<string> cloudOrganizations)
        {
            // Hands the organization list, provider name and stored credentials to the waiting
            // view, which saves the account and reports through OnAccountCreated or OnError.
            mWaitingSignInView.SaveAccountWithFirstAvailableServerInThreadWaiter(
                mChosenAuthProviderName,
                mAccountCredentials,
                cloudOrganizations,
                OnAccountCreated,
                OnError);
        }

        void GetCloudOrganizations.INotify.Error(ErrorResponse.ErrorFields error)
        {
            OnError(error.Message);
        }

        /// <summary>
        /// The user name is not used; the container is activated and then closed with Ok.
        /// </summary>
        void OnAccountCreated(string userName)
        {
            mContainer.Activate();

            mContainer.Close(DialogResult.Ok);
        }

        void OnError(string errorMessage)
        {
            mContainer.Activate();

            // Re-enables the link disabled by SwitchToWaitingSignInView. The link is null when the
            // panel was created only to request credentials.
            if (mConnectToOnPremisesServerLink != null)
                mConnectToOnPremisesServerLink.IsEnabled = true;

            SwitchToPreviousView(errorMessage);
        }

        void OAuthSignIn.INotify.Cancel(string errorMessage)
        {
            OnError(errorMessage);
        }

        void SignInView.INotify.SignedIn(Credentials credentials)
        {
            mAccountCredentials = credentials;
            mAccountType = UserAccount.Type.Cloud;

            mContainer.Close(DialogResult.Ok);
        }

        void SignInView.INotify.GoBack()
        {
            // An empty message means the previous view is shown with no error.
            SwitchToPreviousView(string.Empty);
        }

        void ProvidersView.INotify.Back()
        {
            // Providers are always listed from the on-premises view, so going back always goes
            // there.
            SwitchToOnPremisesView();
        }

        /// <summary>
        /// Disposes only the child views that were actually created, since each is created lazily.
        /// </summary>
        internal void Dispose()
        {
            mSignInView?.Dispose();
            mWaitingSignInView?.Dispose();
            mSignInOnPremisesView?.Dispose();
            mProvidersView?.Dispose();

            if (mConnectToOnPremisesServerLink != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mConnectToOnPremisesServerLink,
                    ConnectToOnPremisesServer_Click);
            }
        }

        /// <summary>
        /// Picks the view by the type of mPreviousView. If it is null or another type, nothing
        /// changes and the current view, such as the waiting view, stays visible. The on-premises
        /// branch shows no error message.
        /// </summary>
        void SwitchToPreviousView(string errorMessage)
        {
            if (mPreviousView is SignInView)
            {
                SwitchToSignInSignUpView(string.Empty, errorMessage);
                return;
            }

            if (mPreviousView is ProvidersView)
            {
                SwitchToProvidersView(errorMessage);
                return;
            }

            if (mPreviousView is SignInOnPremisesView)
            {
                SwitchToOnPremisesView();
                return;
            }
        }

        /// <summary>
        /// The view is created only once, so userName applies only on the first call; later calls
        /// reuse the same view and its entered data. An error is shown only when the message is
        /// non-empty.
        /// </summary>
        void SwitchToSignInSignUpView(string userName, string errorMessage)
        {
            if (mSignInView == null)
                mSignInView = new SignInView(
                    userName, this, this, mRestApi);

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mSignInView);
            mSignInView.FocusFirstControl();

            if (String.IsNullOrEmpty(errorMessage))
                return;

            mSignInView.ShowError(errorMessage);
        }

        void SwitchToWaitingSignInView()
        {
            if (mWaitingSignInView == null)
                mWaitingSignInView = new WaitingSignInView(this, this, mRestApi);

            // Disables mode switching while a sign-in is in progress; OnError turns it back on.
            if (mConnectToOnPremisesServerLink != null)
                mConnectToOnPremisesServerLink.IsEnabled = false;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mWaitingSignInView);
        }

        /// <summary>
        /// Created lazily and reused, so anything entered earlier is still there when the user
        /// returns.
        /// </summary>
        void SwitchToOnPremisesView()
        {
            if (mSignInOnPremisesView == null)
            {
                mSignInOnPremisesView = new SignInOnPremisesView(
                    mRestApi, new GetOnPremSignInInfo(), this, mWindow);
            }

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mSignInOnPremisesView);
            mSignInOnPremisesView.FocusFirstControl();
        }

        void SwitchToProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Unlike the other views, this one is rebuilt each time because the server and
            // provider list can change; the old instance is disposed first.
            mProvidersView?.Dispose();

            mProvidersView = new ProvidersView(
                 server, authProviders, proxy, this, 
                 this, mbIsRequestingCredentials,
                 getCredentialsFromState);

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mProvidersView);
        }

        /// <summary>
        /// Returns without doing anything when no providers view was built, so the error message is
        /// lost in that case.
        /// </summary>
        void SwitchToProvidersView(string errorMessage)
        {
            if (mProvidersView == null)
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mProvidersView);
            mProvidersView.ShowError(errorMessage);
        }

        /// <summary>
        /// Builds the layout top to bottom: optional top panel, content panel, optional switch-link
        /// area. Requesting credentials leaves out both optional parts.
        /// </summary>
        void BuildComponents(bool isWelcome, bool isRequestingCredentials)
        {
            mContentPanel = new Panel();
            mContentPanel.Margin = new Avalonia.Thickness(30, 20);
            mContentPanel.MinHeight = MIN_HEIGHT;

            if (!isRequestingCredentials)
                Children.Add(CreateTopPanel(isWelcome));

            Children.Add(mContentPanel);

            if (!isRequestingCredentials)
                Children.Add(CreateOnPremisesArea());
        }

        Panel CreateOnPremisesArea()
        {
            StackPanel onPremisesArea = new StackPanel();

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();
            horizontalSeparator.Margin = new Avalonia.Thickness(0, 13, 0, 0);

            // The first label depends on the edition. Cloud editions offer on-premises, and the
            // others offer cloud. ConnectToOnPremisesServer_Click compares against this exact
            // localized text.
            mConnectToOnPremisesServerLink = Buttons.CreateLinkLabel(
                PlasticGui.PlasticLocalization.GetString(
                    EditionToken.IsCloudEdition()
                              ? PlasticLocalization.Name.ConnectToOnPremisesLinkLabel
                              : PlasticLocalization.Name.ConnectToCloudLinkLabel));

            mConnectToOnPremisesServerLink.Margin = new Avalonia.Thickness(0, 15);

            mEventExceptionsCatcher.SetClickEvent(
                mConnectToOnPremisesServerLink,
                ConnectToOnPremisesServer_Click);

            onPremisesArea.Children.Add(horizontalSeparator);
            onPremisesArea.Children.Add(mConnectToOnPremisesServerLink);

            return onPremisesArea;
        }

        /// <summary>
        /// The text depends only on isWelcome: a welcome message, or a not-connected-to-any-account
        /// message.
        /// </summary>
        static Panel CreateTopPanel(bool isWelcome)
        {
            StackPanel result = new StackPanel();

            TextBlock label = TextBlocks.CreateTextBlock(
                PlasticGui.PlasticLocalization.GetString(
                    isWelcome ? PlasticLocalization.Name.PlasticWelcomeMessage
                              : PlasticLocalization.Name.NotConnectedToAnyUserAccount));

            label.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlocks.AddH4Class(label);

            label.Margin = new Avalonia.Thickness(0, 15, 0, 15);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();

            result.Children.Add(label);
            result.Children.Add(horizontalSeparator);

            return result;
        }

        internal static Avalonia.Thickness DefaultTitleMargin = new Avalonia.Thickness(0, 0, 0, 20);

        Panel mContentPanel;

        /// <summary>
        /// Set before leaving a view for the waiting view or the sign-in form; SwitchToPreviousView
        /// reads it to decide where to return.
        /// </summary>
        Avalonia.Controls.Control mPreviousView;
        SignInView mSignInView;
        WaitingSignInView mWaitingSignInView;
        SignInOnPremisesView mSignInOnPremisesView;
        ProvidersView mProvidersView;
        Avalonia.Controls.Button mConnectToOnPremisesServerLink;

        Credentials mAccountCredentials;
        string mChosenAuthProviderName;
        UserAccount.Type mAccountType;

        /// <summary>
        /// Minimum height of the content panel, in device-independent units, applied to whichever
        /// view is shown.
        /// </summary>
        const int MIN_HEIGHT = 270;

        readonly IPlasticWebRestApi mRestApi;
        readonly IContainer mContainer;
        readonly Avalonia.Controls.Window mWindow;
        readonly bool mbIsRequestingCredentials;
    }
}
