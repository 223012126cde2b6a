/*
 * Builds the window's 40-unit-high top bar: a home button, a back button, a slot that holds one
 * workspace-specific topbar control, and an options menu button, with dark separators above and
 * below. The home and back buttons only pass their clicks to an IHomeContainer. The owner then
 * calls ShowForHomeView or ShowForWorkspaceView, so that only the matching button and the
 * workspace slot are visible. Clicks are hooked through an EventExceptionsCatcher, and Dispose
 * unhooks them and disposes the options button.
 */
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class Topbar : DockPanel
    {
        internal OptionsContextMenuButton OptionsContextMenuButton { get { return mOptionsContextMenuButton; } }
        internal Button BackButton { get { return mBackButton; } }
        internal Button HomeButton { get { return mHomeButton; } }

        /// <summary>
        /// Returns the container rather than the control passed to SetWorkspaceTopbar, so callers
        /// keep the same object when the workspace topbar is replaced.
        /// </summary>
        internal Control WorkspaceTopbar { get { return mWorkspaceTopbarContainer; } }

        internal Topbar(
            PlasticFlavor plasticFlavor,
            OptionsContextMenuButton.IWindowHandler windowHandler,
            IHomeContainer homeContainer)
        {
            // Stored before BuildComponents so the click handlers wired there have a container to
            // call; mEventExceptionsCatcher is a field initializer and already exists at this
            // point.
            mHomeContainer = homeContainer;
            BuildComponents(plasticFlavor, windowHandler);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mOptionsContextMenuButton.SetWorkspace(wkInfo);
        }

        internal void SetWorkspaceTopbar(Control workspaceTopbar)
        {
            // Clearing first keeps at most one workspace topbar in the slot; without it each call
            // would add another control next to the previous one.
            mWorkspaceTopbarContainer.Children.Clear();
            mWorkspaceTopbarContainer.Children.Add(workspaceTopbar);
        }

        internal void ShowForWorkspaceView()
        {
            // Back is hidden here because the home button is the way out of workspace view; the
            // home view reverses all three flags.
            mBackButton.IsVisible = false;
            mHomeButton.IsVisible = true;
            mWorkspaceTopbarContainer.IsVisible = true;
        }

        internal void ShowForHomeView()
        {
            mBackButton.IsVisible = true;
            mHomeButton.IsVisible = false;
            mWorkspaceTopbarContainer.IsVisible = false;
        }

        internal void Dispose()
        {
            // Unsets the same method groups that CreateContainerPanel passed to SetClickEvent, so
            // later clicks no longer reach mHomeContainer.
            mOptionsContextMenuButton.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mHomeButton, HomeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mBackButton, BackButton_Click);
        }

        void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only asks the container to show the home panel; the button visibility changes only
            // when the caller runs ShowForHomeView.
            mHomeContainer.ShowHomePanel();
        }

        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            mHomeContainer.HideHomePanel();
        }

        void BuildComponents(
            PlasticFlavor plasticFlavor,
            OptionsContextMenuButton.IWindowHandler windowHandler)
        {
            Height = TOP_BAR_HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WhiteGrayBackground);

            Panel topBorder = Separators.CreateHorizontalSeparator();
            topBorder.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DarkGrayBackground);

            Panel bottomBorder = Separators.CreateHorizontalSeparator();
            bottomBorder.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DarkGrayBackground);

            // Children are passed by position: the top separator first, the bottom separator last,
            // and the container panel in the middle, with nulls in the other two slots.
            this.AddChildren(
                topBorder,
                null,
                CreateContainerPanel(plasticFlavor, windowHandler),
                null,
                bottomBorder);
        }

        Panel CreateContainerPanel(
            PlasticFlavor plasticFlavor,
            OptionsContextMenuButton.IWindowHandler windowHandler)
        {
            DockPanel panel = new DockPanel();

            panel.Background = BACKGROUND_BRUSH;

            mHomeButton = CreateHomeButton();
            mEventExceptionsCatcher.SetClickEvent(mHomeButton, HomeButton_Click);

            mBackButton = CreateBackButton();
            mEventExceptionsCatcher.SetClickEvent(mBackButton, BackButton_Click);

            mOptionsContextMenuButton = new OptionsContextMenuButton(windowHandler, plasticFlavor);

            mWorkspaceTopbarContainer = new Panel();

            // Home and back share one slot, which works because only one of them is visible at a
            // time; the workspace slot comes next and the options button follows it.
            panel.AddChildren(
                null,
                new Control[] { mHomeButton, mBackButton },
                mWorkspaceTopbarContainer,
                new Control[] { mOptionsContextMenuButton },
                null);

            return panel;
        }

        static Button CreateHomeButton()
        {
            Button result = SideBar.CreateSideBarButton();

            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.BorderThickness = new Avalonia.Thickness(0, 0, 1, 0);
            result.CornerRadius = new Avalonia.CornerRadius(0);
            result.Padding = new Avalonia.Thickness(10, 0);

            result.Content = Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.PlasticLogo, ThemeBrushes.Name.DarkGrayForeground),
                18);

            return result;
        }

        static Button CreateBackButton()
        {
            Button result = SideBar.CreateSideBarButton();

            // Starts hidden while home starts visible, the same state ShowForWorkspaceView
            // produces, until one of the Show methods is called.
            result.IsVisible = false;

            result.VerticalAlignment = VerticalAlignment.Stretch;

            result.BorderThickness = new Avalonia.Thickness(0, 0, 1, 0);
            result.CornerRadius = new Avalonia.CornerRadius(0);
            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            result.Padding = new Avalonia.Thickness(10, 0);

            result.Content = Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.BackArrow, ThemeBrushes.Name.DarkGrayForeground),
                18);

            return result;
        }

        internal interface IHomeContainer
        {
            void ShowHomePanel();
            void HideHomePanel();
            bool IsHomePanelVisible();
        }

        Button mHomeButton;
        Button mBackButton;
        Panel mWorkspaceTopbarContainer;
        OptionsContextMenuButton mOptionsContextMenuButton;
        readonly IHomeContainer mHomeContainer;

        const int TOP_BAR_HEIGHT = 40;

        /// <summary>
        /// Static, so every Topbar instance shares it; it paints the inner container panel, while
        /// the bar itself uses the white-gray brush set in BuildComponents.
        /// </summary>
        internal static IBrush BACKGROUND_BRUSH = ThemeBrushes.GetBrush(ThemeBrushes.Name.Transparent);

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
