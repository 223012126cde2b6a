/*
 * Shows a centered sign-in prompt made of a title, a description and a primary button. A click
 * opens the account dialog prefilled with the user name stored through SetSelectedUserName. A
 * non-null result passes the new account's user name and type to the listener. Dispose removes the
 * click handler that BuildComponents attached.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using PlasticAvalonia.Home.Repositories.Accounts;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using PlasticGui;
namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    internal class SignIntoPlasticSCMPanel : StackPanel
    {
        internal SignIntoPlasticSCMPanel(
            IPlasticWebRestApi restApi,
            AccountsPopupPanel.IAccountCreateListener accountCreateListener,
            Window window)
        {
            mRestApi = restApi;
            mAccountCreateListener = accountCreateListener;
            mWindow = window;

            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mSignInButton,
                SignInButton_Click);
        }

        /// <summary>
        /// Only stores the name, which is read when the button is clicked, so it can be set after
        /// the panel is already shown.
        /// </summary>
        internal void SetSelectedUserName(string userName)
        {
            mUserName = userName;
        }

        /// <summary>
        /// The dialog is awaited inside an async void handler, so exceptions are caught and
        /// reported here rather than lost.
        /// </summary>
        async void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateAccountDialog.CreateAccountResult createAccountResult =
                    await CreateAccountDialog.CreateAccountAsync(
                        mUserName,
                        mRestApi,
                        mWindow);

                // A null result means the dialog ended without an account, so the listener is not
                // notified.
                if (createAccountResult == null)
                    return;

                mAccountCreateListener.OnAccountCreated(
                    createAccountResult.UserName,
                    createAccountResult.Type);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents()
        {
            mTitleTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LogInPlasticSCMTitle));
            TextBlocks.AddH1Class(mTitleTextBlock);
            mTitleTextBlock.TextWrapping = TextWrapping.Wrap;
            mTitleTextBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            mTitleTextBlock.TextAlignment = TextAlignment.Center;

            mDescriptionTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LogInPlasticSCMDescription));
            mDescriptionTextBlock.Margin = new Avalonia.Thickness(0, 5);
            mDescriptionTextBlock.TextWrapping = TextWrapping.Wrap;
            mDescriptionTextBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            mDescriptionTextBlock.TextAlignment = TextAlignment.Center;

            mSignInButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.LogInPlasticSCMButton));
            mSignInButton.Margin = new Avalonia.Thickness(0, 10);
            mSignInButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(
                mSignInButton,
                SignInButton_Click);

            Children.Add(mTitleTextBlock);
            Children.Add(mDescriptionTextBlock);
            Children.Add(mSignInButton);
        }

        readonly IPlasticWebRestApi mRestApi;
        readonly AccountsPopupPanel.IAccountCreateListener mAccountCreateListener;
        readonly Window mWindow;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        string mUserName;

        TextBlock mTitleTextBlock;
        TextBlock mDescriptionTextBlock;
        Button mSignInButton;
    }
}
