/*
 * Shows a centered, localized title, a description and a primary sign-in button, stacked
 * vertically. A click runs whatever action was last passed to SetSignInAction, so that call has to
 * come before the button is clicked; the list panel makes it each time it shows this panel.
 * Dispose detaches the click handler that BuildComponents attached through the exceptions catcher.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    internal class SignIntoServerPanel : StackPanel
    {
        TextBlock mTitleTextBlock;
        TextBlock mDescriptionTextBlock;
        Button mSignInButton;
        /// <summary>
        /// Replaced on each SetSignInAction call and read only when the button is clicked.
        /// </summary>
        Action mSignInAction;
        /// <summary>
        /// Holds the click subscription so that Dispose can remove the same handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal SignIntoServerPanel()
        {
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSignInButton, SignInButton_Click);
        }

        internal void SetSignInAction(Action signInAction)
        {
            mSignInAction = signInAction;
        }

        void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            mSignInAction.Invoke();
        }

        void BuildComponents()
        {
            mTitleTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.SignInToOrganization));
            mTitleTextBlock.TextWrapping = TextWrapping.Wrap;
            mTitleTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mTitleTextBlock.TextAlignment = TextAlignment.Center;
            // The H1 class gives the title its heading style.
            AppUiFramework.ControlBuilder.TextBlocks.AddH1Class(mTitleTextBlock);

            mDescriptionTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.SignInToSeeOrganizationServerDescription));
            mDescriptionTextBlock.Margin = new Thickness(0, 5);
            mDescriptionTextBlock.TextWrapping = TextWrapping.Wrap;
            mDescriptionTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mDescriptionTextBlock.TextAlignment = TextAlignment.Center;

            mSignInButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.SignIn));
            mSignInButton.Margin = new Thickness(0, 10);
            mSignInButton.HorizontalAlignment = HorizontalAlignment.Center;
            mEventExceptionsCatcher.SetClickEvent(mSignInButton, SignInButton_Click);

            // The order in which children are added sets the vertical order: title, description,
            // then button.
            Children.Add(mTitleTextBlock);
            Children.Add(mDescriptionTextBlock);
            Children.Add(mSignInButton);
        }
    }
}
