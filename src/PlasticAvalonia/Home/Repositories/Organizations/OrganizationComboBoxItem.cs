/*
 * Renders one organization row in the organizations dropdown: a fixed slot for a check icon, an
 * OrganizationItemPanel with the organization's name, and an options button that appears on hover.
 * Pressing Enter, or releasing the left mouse button on the row, reports the organization to the
 * ISelectionChangeListener. The options button opens the OrganizationComboBoxItemMenu for this
 * row's organization, and that menu is shared with the other rows. The button starts collapsed and
 * disabled. It is revealed when the pointer enters a non-Local row, and hidden when the pointer
 * leaves while the menu is closed, or when the menu closes. Dispose detaches the handlers this row
 * put on the shared menu and on its own button.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Organizations
{
    internal class OrganizationComboBoxItem : Panel
    {
        internal OrganizationInfo Organization { get { return mOrganizationInfo; } }

        internal OrganizationComboBoxItem(
            OrganizationInfo organizationInfo,
            ISelectionChangeListener listener,
            OrganizationComboBoxItemMenu organizationComboBoxItemMenu)
        {
            mOrganizationInfo = organizationInfo;
            mListener = listener;
            mOrganizationComboBoxItemMenu = organizationComboBoxItemMenu;

            // The out arguments are the readonly fields themselves, so an assignment to a
            // parameter inside BuildComponents already sets the field. That is why BuildComponents
            // can read mOptionsButton right after creating optionsButton.
            BuildComponents(
                organizationInfo, 
                out mOrganizationItemPanel,
                out mSelectedIcon,
                out mOptionsButton);

            // Every row registers this handler on the same ContextMenu. Closing the menu therefore
            // hides the options button of every registered row, including the one whose button
            // stayed visible because the menu was open when the pointer left.
            mEventExceptionsCatcher.SetMenuClosedEvent(
                mOrganizationComboBoxItemMenu.ContextMenu,
                OrganizationComboBoxItem_MenuClosed);
        }

        /// <summary>
        /// OrganizationsPopupPanel.Clear calls this before discarding rows. It removes the
        /// menu-closed handler from the shared menu and the click handler set in BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetMenuClosedEvent(
                mOrganizationComboBoxItemMenu.ContextMenu,
                OrganizationComboBoxItem_MenuClosed);

            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton, Options_Click);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Checked after the base call, so a key that a child control already consumed does not
            // also select the row.
            if (e.Handled)
                return;

            if (e.Key == Key.Enter)
            {
                mListener.OnOrganizationSelected(mOrganizationInfo);
                e.Handled = true;
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            if (e.Handled)
                return;

            // Only a release that ends a left-button press selects. A release already handled by a
            // child control, such as the options button, was skipped just above.
            if (e.InitialPressMouseButton != MouseButton.Left)
                return;

            mListener.OnOrganizationSelected(mOrganizationInfo);
            e.Handled = true;
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // Local organizations never reveal the options button through hover, so their menu is
            // not reachable this way.
            if (mOrganizationInfo.Type == OrganizationInfo.OrganizationType.Local)
                return;

            ShowOptionsButton();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // While the menu is open the button stays visible. It is hidden later by
            // OrganizationComboBoxItem_MenuClosed.
            if (mOrganizationComboBoxItemMenu.ContextMenu.IsOpen)
                return;

            HideOptionsButton();
        }

        /// <summary>
        /// Shows the selected state with a bolder name and the check icon.
        /// OrganizationsPopupPanel.SetSelectedOrganization calls it for every row.
        /// </summary>
        internal void SetSelected(bool isSelected)
        {
            mOrganizationItemPanel.SetSelected(isSelected);
            mSelectedIcon.IsVisible = isSelected;
        }

        void OrganizationComboBoxItem_MenuClosed(object sender, RoutedEventArgs e)
        {
            HideOptionsButton();
        }

        void Options_Click(object sender, RoutedEventArgs e)
        {
            // Passes this row's organization so the shared menu acts on the row that opened it.
            mOrganizationComboBoxItemMenu.Popup(mOptionsButton, mOrganizationInfo);
        }

        void HideOptionsButton()
        {
            // Collapsing the width, rather than hiding the button, leaves the enclosing panel at
            // its fixed OPTIONS_BUTTON_WIDTH. Rows therefore keep the same layout whether the
            // button shows or not.
            mOptionsButton.Width = 0;
            mOptionsButton.IsEnabled = false;
        }

        void ShowOptionsButton()
        {
            mOptionsButton.Width = OPTIONS_BUTTON_WIDTH;
            mOptionsButton.IsEnabled = true;
        }

        void BuildComponents(
            OrganizationInfo organizationInfo,
            out OrganizationItemPanel organizationItemPanel,
            out Image selectedIcon,
            out Button optionsButton)
        {
            DockPanel dockPanel = new DockPanel();

            Panel selectedIconPanel = CreateSelectedIconPanel(out selectedIcon);

            organizationItemPanel = new OrganizationItemPanel(organizationInfo);
            organizationItemPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            optionsButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.OptionsBg),
                PlasticLocalization.GetString(PlasticLocalization.Name.OptionsButton));

            // Starting state matches HideOptionsButton. It writes through the field aliased by
            // optionsButton.
            mOptionsButton.Width = 0;
            mOptionsButton.IsEnabled = false;

            Panel optionsButtonPanel = new Panel();
            optionsButtonPanel.Width = OPTIONS_BUTTON_WIDTH;
            optionsButtonPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 3;
            optionsButtonPanel.Children.Add(mOptionsButton);

            mEventExceptionsCatcher.SetClickEvent(optionsButton, Options_Click);

            dockPanel.AddChildren(
                null, new Control[] { selectedIconPanel, organizationItemPanel },
                null, new Control[] { optionsButtonPanel },
                null);

            ComboBoxItem comboBoxItem = new ComboBoxItem();
            comboBoxItem.Padding = new Avalonia.Thickness(14, 7, 14, 8);

            comboBoxItem.Content = dockPanel;

            Children.Add(comboBoxItem);
        }

        static Panel CreateSelectedIconPanel(out Image selectedIcon)
        {
            Panel result = new Panel();
            // The slot keeps a fixed width even when the icon is hidden, so the names of selected
            // and unselected rows line up.
            result.Width = 10;
            selectedIcon = CreateSelectedIcon();
            selectedIcon.IsVisible = false;
            result.Children.Add(selectedIcon);
            return result;
        }

        static Image CreateSelectedIcon()
        {
            Image result = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Checked_16x16),
                SELECTED_ICON_SIZE);

            return result;
        }

        /// <summary>
        /// Implemented by OrganizationsComboBox, which hides its flyout and applies the selection.
        /// </summary>
        internal interface ISelectionChangeListener
        {
            void OnOrganizationSelected(OrganizationInfo organizationInfo);
        }

        readonly OrganizationInfo mOrganizationInfo;
        readonly ISelectionChangeListener mListener;
        readonly OrganizationComboBoxItemMenu mOrganizationComboBoxItemMenu;

        readonly OrganizationItemPanel mOrganizationItemPanel;
        readonly Image mSelectedIcon;
        readonly Button mOptionsButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double OPTIONS_BUTTON_WIDTH = 24;
        const double SELECTED_ICON_SIZE = 12;
    }
}
