/*
 * Shows a centered waiting message and, below it, a progress row with a Cancel button while
 * sign-in finishes in the browser. It also runs the later steps of account creation behind the
 * same progress display. The constructor builds the controls first, so the progress controls that
 * wrap the validation area exist before any of the three thread-waiter methods passes them to the
 * OAuth sign-in, the cloud organization lookup or the account save. Results go back through the
 * notify objects and callbacks passed in, not through this view.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticAvalonia.Ui;

using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// A control to display the UI for waiting for the authentication process to finish.
    /// </summary>
    internal class WaitingSignInView : StackPanel
    {
        /// <summary>
        /// Set only by OAuthSignInInThreadWaiter; the Cancel button handler and Dispose both call
        /// Cancel on it, so they rely on a sign-in having been started.
        /// </summary>
        OAuthSignIn mSignIn;
        Button mCancelBrowserSignInWait;
        /// <summary>
        /// Created in BuildComponents over the validation area's progress indicator and label; each
        /// operation below reports its progress through this one instance.
        /// </summary>
        IAuthenticationProgressControls mAuthenticationProgressControls;

        readonly OAuthSignIn.INotify mOauthSignInNotify;
        readonly GetCloudOrganizations.INotify mGetCloudOrganizationsNotify;
        readonly IPlasticWebRestApi mRestApi;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal WaitingSignInView(
            OAuthSignIn.INotify oauthSignInNotify,
            GetCloudOrganizations.INotify getCloudOrganizationsNotify,
            IPlasticWebRestApi restApi)
        {
            mOauthSignInNotify = oauthSignInNotify;
            mGetCloudOrganizationsNotify = getCloudOrganizationsNotify;
            mRestApi = restApi;

            BuildComponents();
        }

        internal void OAuthSignInInThreadWaiter(
            AuthProvider provider,
            string proxy,
            IGetCredentialsFromState getCredentialsFromState)
        {
            // Each call makes a fresh sign-in object, so a later Cancel only stops the most recent
            // sign-in.
            mSignIn = new OAuthSignIn();

            mSignIn.SignInForProviderInThreadWaiter(
                provider, proxy,
                mAuthenticationProgressControls,
                mOauthSignInNotify,
                new OAuthSignIn.Browser(),
                getCredentialsFromState);
        }

        internal void GetCloudOrganizationsInThreadWaiter(string email, string token)
        {
            // Looks up the cloud organizations for the given email and token over the connection
            // returned by CmConnection.Get, and reports to the notifier given to the constructor.
            GetCloudOrganizations.GetOrganizationsInThreadWaiter(
                email, token,
                mAuthenticationProgressControls,
                mGetCloudOrganizationsNotify,
                mRestApi,
                CmConnection.Get());
        }

        internal void SaveAccountWithFirstAvailableServerInThreadWaiter(
            string authProviderName,
            Credentials credentials,
            List<string> cloudOrganizations,
            Action<string> onAccountCreated,
            Action<string> onError)
        {
            // Only the user name, password and mode are taken from the credentials; each callback
            // takes a string, one on success and one on error.
            PlasticGui.WorkspaceWindow.Home.UserAccounts.SaveAccountWithFirstAvailableServerInThreadWaiter(
                credentials.User.Data,
                credentials.User.Password,
                credentials.Mode,
                cloudOrganizations,
                authProviderName,
                mRestApi,
                mAuthenticationProgressControls,
                onAccountCreated,
                onError);
        }

        internal void Dispose()
        {
            // Detaches the click handler set in BuildComponents, then cancels the pending browser
            // sign-in.
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelBrowserSignInWait , CancelWaitingForSession_Click);

            mSignIn.Cancel();
        }

        void CancelWaitingForSession_Click(object sender, EventArgs e)
        {
            mSignIn.Cancel();
        }

        void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Center;

            var waitForBrowser = AppUiFramework
                .ControlBuilder
                .TextBlocks
                .CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForSignInInBrowser));
            waitForBrowser.HorizontalAlignment = HorizontalAlignment.Center;
            waitForBrowser.Margin = new Thickness(0, 10, 0, 0);

            var validationArea = new ValidationArea();
            // NoWrap keeps progress messages on one line beside the Cancel button in the
            // horizontal row.
            validationArea.Label.TextWrapping = Avalonia.Media.TextWrapping.NoWrap;
            validationArea.HorizontalAlignment = HorizontalAlignment.Center;

            mCancelBrowserSignInWait = AppUiFramework
                .ControlBuilder
                .Buttons
                .CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel lets the Escape key trigger this button, which cancels the wait the same
            // way a click does.
            mCancelBrowserSignInWait.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelBrowserSignInWait, CancelWaitingForSession_Click);
            mCancelBrowserSignInWait.HorizontalAlignment = HorizontalAlignment.Center;

            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                validationArea.Progress, validationArea.Label);

            // Row holding the progress area, then the Cancel button; its top margin of 20
            // separates it from the waiting message, which itself sits 10 below the top.
            Avalonia.Controls.Panel progressAreaPanel = AppUiFramework
                .EntriesPacker
                .CreateHPanel(
                    5,
                    validationArea,
                    mCancelBrowserSignInWait);
            progressAreaPanel.HorizontalAlignment = HorizontalAlignment.Center;
            progressAreaPanel.Margin = new Thickness(0, 20, 0, 0);

            Children.Add(waitForBrowser);
            Children.Add(progressAreaPanel);
        }
    }
}
