/*
 * Renders one project row in a project combo box drop-down: a checkmark slot shown when the row is
 * selected, the project's item panel, and a small options button that opens a context menu for
 * this row's organization and project. Pressing Enter, or releasing the left mouse button over the
 * row, reports the row's project to the selection listener. The options button is collapsed and
 * disabled until the pointer enters the row, except on the all-projects entry. It stays shown
 * while the menu is open and collapses again when the menu closes. Handlers are attached through
 * an exceptions catcher, and Dispose detaches them.
 */
using System;

using AppUiFramework.Controls;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using AppUiFramework;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.Home.Repositories.Projects
{
    /// <summary>
    /// Input is handled on this wrapper panel rather than on the inner ComboBoxItem, and selection
    /// is reported through ISelectionChangeListener.
    /// </summary>
    internal class ProjectComboBoxItem : Panel
    {
        internal ProjectInfo Project { get { return mProjectInfo; } }

        internal ProjectComboBoxItem(
            OrganizationInfo organizationInfo,
            ProjectInfo projectInfo,
            ISelectionChangeListener listener,
            ProjectComboBoxItemMenu projectComboBoxItemMenu)
        {
            mOrganizationInfo = organizationInfo;
            mProjectInfo = projectInfo;
            mListener = listener;
            // The menu is passed in, not built here: this item only subscribes to its closed event
            // and opens it with this row's organization and project.
            mProjectComboBoxItemMenu = projectComboBoxItemMenu;

            BuildComponents(
                projectInfo,
                out mProjectItemPanel,
                out mSelectedIcon,
                out mOptionsButton);

            // Subscribed after BuildComponents, so the options button already exists when a close
            // event arrives.
            mEventExceptionsCatcher.SetMenuClosedEvent(mProjectComboBoxItemMenu.ContextMenu,
                new EventHandler<RoutedEventArgs>(ProjectComboBoxItem_MenuClosed));
        }

        /// <summary>
        /// New delegate instances work for unsubscribing because delegates compare equal when they
        /// have the same target and method.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetMenuClosedEvent(mProjectComboBoxItemMenu.ContextMenu,
                new EventHandler<RoutedEventArgs>(ProjectComboBoxItem_MenuClosed));
            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton,
                new EventHandler<RoutedEventArgs>(Options_Click));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // If a child control already handled the key, the row does not also report a
            // selection.
            if (e.Handled)
                return;

            if (e.Key == Key.Enter)
            {
                mListener.OnProjectSelected(mProjectInfo);
                e.Handled = true;
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            if (e.Handled)
                return;

            // InitialPressMouseButton is the button that started the press, so right and middle
            // clicks never select the row.
            if (e.InitialPressMouseButton != MouseButton.Left)
                return;

            mListener.OnProjectSelected(mProjectInfo);
            e.Handled = true;
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // The all-projects entry never shows the options button, so its menu cannot be opened
            // for it.
            if (ProjectInfo.AllProjects.Equals(mProjectInfo))
                return;

            ShowOptionsButton();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // While the menu is open, the button that anchors it stays visible when the pointer
            // leaves the row; ProjectComboBoxItem_MenuClosed hides it later.
            if (mProjectComboBoxItemMenu.ContextMenu.IsOpen)
                return;

            HideOptionsButton();
        }

        /// <summary>
        /// Toggles both the panel's selected look and the checkmark, which is hidden at
        /// construction.
        /// </summary>
        internal void SetSelected(bool isSelected)
        {
            mProjectItemPanel.SetSelected(isSelected);
            mSelectedIcon.IsVisible = isSelected;
        }

        void ProjectComboBoxItem_MenuClosed(object sender, RoutedEventArgs e)
        {
            HideOptionsButton();
        }

        void Options_Click(object sender, RoutedEventArgs e)
        {
            mProjectComboBoxItemMenu.Popup(mOptionsButton, mOrganizationInfo, mProjectInfo);
        }

        /// <summary>
        /// The button shrinks to zero width instead of being made invisible. Its parent
        /// optionsPanel keeps a fixed OPTIONS_BUTTON_WIDTH, so the row layout does not shift.
        /// </summary>
        void HideOptionsButton()
        {
            mOptionsButton.Width = 0;
            mOptionsButton.IsEnabled = false;
        }

        void ShowOptionsButton()
        {
            mOptionsButton.Width = OPTIONS_BUTTON_WIDTH;
            mOptionsButton.IsEnabled = true;
        }

        void BuildComponents(
            ProjectInfo projectInfo,
            out ProjectItemPanel projectItemPanel,
            out Image selectedIcon,
            out Button optionsButton)
        {
            DockPanel result = new DockPanel();
            Panel selectedIconPanel = CreateSelectedIconPanel(out selectedIcon);

            projectItemPanel = new ProjectItemPanel(projectInfo);
            projectItemPanel.Margin = ControlBuilder.Margin.DefaultLeft * 2;

            optionsButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.DropDownArrow),
                PlasticLocalization.GetString(PlasticLocalization.Name.OptionsButton));
            // mOptionsButton is already assigned here because the out parameter refers to the same
            // field. The button therefore starts hidden, as in HideOptionsButton.
            mOptionsButton.Width = 0;
            mOptionsButton.IsEnabled = false;

            Panel optionsPanel = new Panel()
            {
                Width = OPTIONS_BUTTON_WIDTH,
                Margin = ControlBuilder.Margin.DefaultLeft * 3
            };
            optionsPanel.Children.Add(optionsButton);

            mEventExceptionsCatcher.SetClickEvent(optionsButton,
                new EventHandler<RoutedEventArgs>(Options_Click));

            result.AddChildren(
                null,
                new Control[] { selectedIconPanel, projectItemPanel },
                null,
                new Control[] { optionsPanel },
                null,
                DockPanelChildrenOrder.Left);

            ComboBoxItem cboItem = new ComboBoxItem();
            cboItem.Padding = new Thickness(14, 7, 14, 8);
            cboItem.Content = result;

            Children.Add(cboItem);
        }

        Panel CreateSelectedIconPanel(out Image selectedIcon)
        {
            Panel result = new Panel();
            // Fixed width, reserved even while the icon is hidden, so project names line up in
            // selected and unselected rows.
            result.Width = 10;

            selectedIcon = CreateSelectedIcon();
            selectedIcon.IsVisible = false;

            result.Children.Add(selectedIcon);

            return result;
        }

        static Image CreateSelectedIcon()
        {
            Image result = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ApplyButton16), SELECTED_ICON_SIZE);

            return result;
        }

        /// <summary>
        /// Called when Enter or a left-button release selects a row, with that row's project.
        /// </summary>
        internal interface ISelectionChangeListener
        {
            void OnProjectSelected(ProjectInfo projectInfo);
        }

        readonly OrganizationInfo mOrganizationInfo;
        readonly ProjectInfo mProjectInfo;
        readonly ISelectionChangeListener mListener;
        readonly ProjectComboBoxItemMenu mProjectComboBoxItemMenu;
        readonly ProjectItemPanel mProjectItemPanel;
        readonly Image mSelectedIcon;
        readonly Button mOptionsButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double OPTIONS_BUTTON_WIDTH = 24;
        const double SELECTED_ICON_SIZE = 12;
    }
}
