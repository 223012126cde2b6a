/*
 * Shows the provider selection screen for one server. It holds a centred heading that names the
 * server, an optional link back to the server list, the sign-in buttons split into two groups with
 * an SSO separator between them, and a validation area for progress and errors.
 * CreateSignInButtons fills both button lists before BuildComponents packs them into panels. Every
 * button is an OAuthSignInButton that shares the same proxy, notifier and credentials source and
 * gets this view as its parent control. Dispose releases every button and the back link's click
 * handler.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using PlasticAvalonia.Ui;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class ProvidersView : StackPanel
    {
        internal
        ProvidersView(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            INotify notify,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            bool isRequestingCredentials,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mNotify = notify;

            BuildComponents(
                server,
                authProviders,
                proxy,
                ssoSignInButtonNotify,
                isRequestingCredentials,
                getCredentialsFromState);
        }

        internal void ShowError(string error)
        {
            mProgressControls.ShowError(error);
        }

        internal void Dispose()
        {
            foreach (OAuthSignInButton signInButton in mSignInButtonsAboveSeparator)
            {
                signInButton.Dispose();
            }

            foreach (OAuthSignInButton signInButton in mSignInButtonsBelowSeparator)
            {
                signInButton.Dispose();
            }

            if (mGoBackLink != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mGoBackLink, GoBack_Click);
            }
        }

        private void GoBack_Click(object sender, EventArgs e)
        {
            mNotify.Back();
        }

        private void BuildComponents(
            string server,
            List<AuthProvider> authProviders,
            string proxy,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            bool isRequestingCredentials,
            IGetCredentialsFromState getCredentialsFromState)
        {
            VerticalAlignment = VerticalAlignment.Center;

            var selectProviderLabel = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SelectProviderLabel,
                    ResolveServer.ToDisplayString(server)));

            selectProviderLabel.HorizontalAlignment = HorizontalAlignment.Center;
            // When credentials are being requested the back link is left out below, and the
            // heading's bottom margin becomes 40 instead of 20.
            selectProviderLabel.Margin = new Thickness(0, 38, 0, isRequestingCredentials ? 40 : 20);
            selectProviderLabel.FontSize = 22;
            selectProviderLabel.TextAlignment = TextAlignment.Center;

            CreateSignInButtons(authProviders, proxy, ssoSignInButtonNotify, getCredentialsFromState);

            // Each group starts as an empty Panel and is replaced only when it has buttons, so the
            // children added below keep the same order even when a group is empty.
            Panel aboveSeparator = new Panel();
            if (mSignInButtonsAboveSeparator.Count > 0)
            {
                aboveSeparator = EntriesPacker.CreateVPanel(VERTICAL_CONTROL_MARGIN, mSignInButtonsAboveSeparator.ToArray());
                aboveSeparator.Margin = new Thickness(0, 0, 0, VERTICAL_CONTROL_MARGIN);
            }

            Panel sseSeparatorPanel = new Panel();
            // The separator appears only between two non-empty groups. For example, an OpenID
            // provider and an email provider give one button above, then the separator, then one
            // button below, while an email provider alone leaves the top group and the separator
            // as empty panels.
            if (mSignInButtonsAboveSeparator.Count > 0 &&
                mSignInButtonsBelowSeparator.Count > 0)
            {
                sseSeparatorPanel.Children.Add(SSOSeparatorView.Build());
                sseSeparatorPanel.Margin = new Thickness(0, 0, 0, VERTICAL_CONTROL_MARGIN);
            }

            Panel belowSeparator = new Panel();
            if (mSignInButtonsBelowSeparator.Count > 0)
            {
                belowSeparator = EntriesPacker.CreateVPanel(VERTICAL_CONTROL_MARGIN, mSignInButtonsBelowSeparator.ToArray());
            }

            // mProgressControls is created here, so ShowError works only once the constructor has
            // finished.
            ValidationArea validationArea = new ValidationArea();
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);

            Children.Add(selectProviderLabel);
            // mGoBackLink stays null when this area is skipped, which is why Dispose checks it
            // before unsetting its handler.
            if (!isRequestingCredentials)
                Children.Add(CreateGoBackArea());
            Children.Add(aboveSeparator);
            Children.Add(sseSeparatorPanel);
            Children.Add(belowSeparator);

            Children.Add(validationArea);
        }

        void CreateSignInButtons(
            List<AuthProvider> authProviders,
            string proxy,
            OAuthSignInButton.INotify ssoSignInButtonNotify,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mSignInButtonsAboveSeparator = new List<OAuthSignInButton>();
            mSignInButtonsBelowSeparator = new List<OAuthSignInButton>();

            foreach (AuthProvider provider in authProviders)
            {
                OAuthSignInButton signInButton = new OAuthSignInButton(
                    provider,
                    proxy,
                    this,
                    ssoSignInButtonNotify,
                    getCredentialsFromState);

                // SAML v2 and OpenID providers go to the top group, and every other type, email
                // for one, goes below the separator. Within each group the buttons keep the input
                // order.
                if (provider.Type == AuthProvider.ProviderType.OpenID ||
                    provider.Type == AuthProvider.ProviderType.Samlv2)
                {
                    mSignInButtonsAboveSeparator.Add(signInButton);
                }
                else
                {
                    mSignInButtonsBelowSeparator.Add(signInButton);
                }
            }
        }

        Panel CreateGoBackArea()
        {
            TextBlock goBackLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BackToServerListLabel));

            goBackLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Active);

            mGoBackLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.PickAnotherServerLabel));
            // The click handler is registered through the same catcher that Dispose uses to remove
            // it.
            mEventExceptionsCatcher.SetClickEvent(mGoBackLink, GoBack_Click);

            Panel result = EntriesPacker.CreateHPanel(5, goBackLabel, mGoBackLink);
            // The label gets the theme's form-entry height as its minimum height, and the row is
            // right-aligned with 30 units of space above and 10 below.
            goBackLabel.MinHeight = ThemeMetrics.GetMetric(ThemeMetrics.Name.FormEntryHeight);
            result.Margin = new Thickness(0, 30, 0, 10);
            result.HorizontalAlignment = HorizontalAlignment.Right;

            return result;
        }

        internal interface INotify
        {
            void Back();
        }

        Button mGoBackLink;
        List<OAuthSignInButton> mSignInButtonsAboveSeparator;
        List<OAuthSignInButton> mSignInButtonsBelowSeparator;
        private IProgressControls mProgressControls;
        /// <summary>
        /// Spacing between stacked buttons, also used below each non-empty group and below the
        /// separator.
        /// </summary>
        const int VERTICAL_CONTROL_MARGIN = 10;

        readonly INotify mNotify;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
