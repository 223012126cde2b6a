/*
 * Shows the empty state used when there are no organizations: a localized message, an instruction
 * line, a theme-dependent illustration and a primary button that opens the web dashboard in the
 * browser. The constructor builds the children first and only then registers the panel as a theme
 * change listener. Later theme switches swap the illustration for its light or dark variant.
 * Dispose must be called to detach the button click handler and remove the theme listener
 * registration that the constructor added.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

using Codice.Utils;

namespace PlasticAvalonia.Home.Repositories.Organizations
{
    internal class NoOrganizationsPanel : StackPanel, AppTheme.IChangeListener
    {
        internal NoOrganizationsPanel()
        {
            BuildComponents();
            // Registration happens after BuildComponents, so mEmptyOrganizationImage already
            // exists when the first theme change callback runs.
            AppTheme.AddChangeListener(this);
        }

        internal void Dispose()
        {
            // Detaches the handler through the same catcher instance that attached it in
            // BuildComponents.
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenUnityDashboardButton, OpenUnityDashboardButton_Click);

            AppTheme.RemoveChangeListener(this);
        }

        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            // The image is the only theme-dependent part, so it is the only thing refreshed. The
            // variant is picked again from AppTheme.CurrentTheme.
            mEmptyOrganizationImage.Source = GetEmptyOrganizationImageSource();
        }

        void OpenUnityDashboardButton_Click(object sender, RoutedEventArgs args)
        {
            // Hands the dashboard URL produced by the GUI URL helper to OpenBrowser.
            OpenBrowser.TryOpen(
                PlasticGui.UnityUrl.UnityDashboard.Plastic.Get());
        }

        void BuildComponents()
        {
            TextBlock headerTextBlock =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoOrganizationsFoundHeaderText));

            ControlBuilder.TextBlocks.AddH2Class(headerTextBlock);
            headerTextBlock.Margin = new Thickness(10);
            headerTextBlock.VerticalAlignment = VerticalAlignment.Center;

            TextBlock messageTextBlock =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoOrganizationsFoundMessage));

            ControlBuilder.TextBlocks.AddH2Class(messageTextBlock);
            messageTextBlock.Margin = new Thickness(0, 20, 0, 0);
            messageTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock instructionTextBlock =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoOrganizationsFoundInstruction));

            instructionTextBlock.Margin = new Thickness(0, 10, 0, 0);
            instructionTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            instructionTextBlock.TextWrapping = TextWrapping.Wrap;
            instructionTextBlock.TextAlignment = TextAlignment.Center;

            // The height is fixed by NO_ORGANIZATION_IMAGE_HEIGHT (100).
            mEmptyOrganizationImage = ControlBuilder.Images.CreateImage(GetEmptyOrganizationImageSource());
            mEmptyOrganizationImage.Height = NO_ORGANIZATION_IMAGE_HEIGHT;
            mEmptyOrganizationImage.Margin = new Thickness(0, 20, 0, 0);

            mOpenUnityDashboardButton =
                ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NoOrganizationsOpenUnityDashboard));
            mOpenUnityDashboardButton.Margin = new Thickness(0, 20, 0, 0);

            // The click is routed through EventExceptionsCatcher rather than subscribed directly.
            // Dispose has to unset it with the same handler.
            mEventExceptionsCatcher.SetClickEvent(
                mOpenUnityDashboardButton, OpenUnityDashboardButton_Click);

            // Insertion order is the vertical order in the stack: message, instruction, image,
            // then button.
            Children.Add(messageTextBlock);
            Children.Add(instructionTextBlock);
            Children.Add(mEmptyOrganizationImage);
            Children.Add(mOpenUnityDashboardButton);
        }

        static IImage GetEmptyOrganizationImageSource()
        {
            // Only the Light theme gets the light image; every other theme value falls through to
            // the dark variant.
            return PlasticImages.GetImage(
                AppTheme.CurrentTheme == AppTheme.Name.Light ?
                    PlasticImages.Name.EmptyOrganization :
                    PlasticImages.Name.EmptyOrganizationDark);
        }

        Button mOpenUnityDashboardButton;
        Image mEmptyOrganizationImage;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int NO_ORGANIZATION_IMAGE_HEIGHT = 100;
    }
}
