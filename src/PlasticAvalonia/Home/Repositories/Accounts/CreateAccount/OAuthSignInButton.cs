/*
 * Builds one full-width sign-in button for a single authentication provider, picking its icon,
 * caption and style from the provider type, and passes clicks to an INotify callback. The
 * constructor stores the provider, proxy, parent control and callbacks before BuildComponents
 * runs, because the switch and the click handler both read those fields. On a click, email
 * providers go to SignInWithEmail with only the provider's server, and every other type goes to
 * SignInWithProvider with the whole provider and the credentials source. Dispose detaches the
 * click handler that was registered through the exceptions catcher.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common.Authentication;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class OAuthSignInButton : Panel
    {
        internal
        OAuthSignInButton(
            AuthProvider authProvider,
            string proxy,
            Control parentControl,
            INotify notify,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mProvider = authProvider;
            mProxy = proxy;
            mParentControl = parentControl;
            mNotify = notify;
            mGetCredentialsFromState = getCredentialsFromState;

            BuildComponents();
        }

        internal void Dispose()
        {
            // Removes the same handler that BuildComponents attached, so the button stops
            // forwarding clicks to the notifier; mButton is always set by then because the
            // constructor builds it.
            mEventExceptionsCatcher.UnsetClickEvent(mButton, Button_Click);
        }

        private void Button_Click(
            object sender,
            EventArgs e)
        {
            // Email sign-in needs only the server address, so it takes its own path and returns
            // before the general provider call.
            if (mProvider.Type == AuthProvider.ProviderType.Email)
            {
                mNotify.SignInWithEmail(mParentControl, mProvider.Server, mProxy);
                return;
            }

            // All non-email types, the SSO ones included, go through this call with the full
            // provider and the credentials source.
            mNotify.SignInWithProvider(
                mParentControl, mProvider, mProxy, mGetCredentialsFromState);
        }

        private void BuildComponents()
        {
            mButton = ControlBuilder.Buttons.CreateButton();
            // The handler is attached through mEventExceptionsCatcher so that Dispose can remove
            // it with the matching UnsetClickEvent call.
            mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

            Image buttonImage = null;
            TextBlock buttonText = null;

            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            // SAML v2 and OpenID share one SSO icon and a caption that includes the provider's
            // name, while the other three types each get fixed caption text. Only these four types
            // assign buttonImage and buttonText, and the lines after the switch use both, so the
            // provider type must be one of them.
            switch (mProvider.Type)
            {
                case AuthProvider.ProviderType.Samlv2:
                case AuthProvider.ProviderType.OpenID:
                    buttonImage = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.SignInSSOIcon));
                    buttonText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SignInWithProviderText, mProvider.ProviderName));

                    ControlBuilder.Buttons.SetSignInWithProviderStyle(mButton);
                    break;
                case AuthProvider.ProviderType.Unity:
                    buttonImage = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.SignInWithUnityIcon, ThemeBrushes.Name.UnityIcon));
                    buttonText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SignInWithUnityText));

                    ControlBuilder.Buttons.SetSignInWithUnityStyle(mButton);
                    break;
                case AuthProvider.ProviderType.Google:
                    buttonImage = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.SignInWithGoogleIcon));
                    buttonText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SignInWithGoogleText));

                    ControlBuilder.Buttons.SetSignInWithGoogleStyle(mButton);
                    break;
                case AuthProvider.ProviderType.Email:
                    buttonImage = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.SignInWithEmailIcon));
                    buttonText = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.SignInWithEmailText));

                    ControlBuilder.Buttons.SetSignInWithEmailStyle(mButton);
                    break;
            }

            // The icon is fixed at 28 units tall whatever its source size, and the caption is
            // centred beside it with the default left margin as spacing.
            buttonImage.Height = 28;

            buttonText.HorizontalAlignment = HorizontalAlignment.Center;
            buttonText.VerticalAlignment = VerticalAlignment.Center;
            buttonText.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            buttonText.Margin = ControlBuilder.Margin.DefaultLeft;

            panel.Children.Add(buttonImage);
            panel.Children.Add(buttonText);

            mButton.Content = panel;
            mButton.Padding = new Thickness(15, 5);

            // Stretching lets the button fill the width of this panel, so buttons stacked by the
            // parent line up at equal width.
            mButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            Children.Add(mButton);
        }

        /// <summary>
        /// Implemented by the owner of the button to carry out the sign-in; both methods receive
        /// the parent control given to the constructor as previousView.
        /// </summary>
        internal interface INotify
        {
            void SignInWithProvider(
                Control previousView,
                AuthProvider provider,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);

            void SignInWithEmail(Control previousView, string server, string proxy);
        }

        Button mButton;
        readonly AuthProvider mProvider;
        readonly string mProxy;
        readonly Control mParentControl;
        readonly INotify mNotify;
        readonly IGetCredentialsFromState mGetCredentialsFromState;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
