/*
 * Renders one user account as a row inside the accounts drop-down: a check-mark slot, an avatar
 * with the user name (plus the server for Enterprise accounts), and an options button that appears
 * only while the pointer is over the row. Pressing Enter or releasing the left button on the row
 * reports the account to the ISelectionChangeListener, while the options button opens the
 * AccountComboBoxItemMenu for this account. Hover and menu state work together: leaving the row
 * keeps the options button visible while the menu is open, and the menu's closed event hides it
 * afterwards. Dispose detaches the menu-closed and click handlers registered during construction.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Accounts
{
    internal class AccountComboBoxItem : Panel
    {
        internal UserAccount UserAccount { get { return mUserAccount; } }

        internal AccountComboBoxItem(
            UserAccount account,
            ISelectionChangeListener listener,
            AccountComboBoxItemMenu accountComboBoxItemMenu)
        {
            mUserAccount = account;
            mListener = listener;
            mAccountComboBoxItemMenu = accountComboBoxItemMenu;

            // BuildComponents hands the three controls back through out parameters so they can
            // stay readonly fields; it also registers Options_Click, which Dispose removes.
            BuildComponents(
                mUserAccount,
                out mSelectedIcon,
                out mUserNameTextBlock,
                out mOptionsButton);

            // The menu comes from the caller and its closed event is subscribed once per item, so
            // each item must remove this handler again in Dispose.
            mEventExceptionsCatcher.SetMenuClosedEvent(
                mAccountComboBoxItemMenu.ContextMenu,
                AccountComboBoxItem_MenuClosed);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetMenuClosedEvent(
                mAccountComboBoxItemMenu.ContextMenu,
                AccountComboBoxItem_MenuClosed);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOptionsButton, Options_Click);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Returns early if the base class or an earlier handler already consumed the key.
            if (e.Handled)
                return;

            if (e.Key == Key.Enter)
            {
                mListener.OnAccountSelected(mUserAccount);
                e.Handled = true;
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            if (e.Handled)
                return;

            // Only a release that ends a left-button press selects the account; right or middle
            // clicks pass through unhandled.
            if (e.InitialPressMouseButton != MouseButton.Left)
                return;

            mListener.OnAccountSelected(mUserAccount);
            e.Handled = true;
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            ShowOptionsButton();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // Opening the menu can move the pointer off the row, so the button stays visible here
            // and AccountComboBoxItem_MenuClosed hides it once the menu closes.
            if (mAccountComboBoxItemMenu.ContextMenu.IsOpen)
                return;

            HideOptionsButton();
        }

        internal void SetSelected(bool isSelected)
        {
            // Selection is shown two ways: a demi-bold name and the check icon in its reserved
            // slot.
            mUserNameTextBlock.FontWeight = isSelected ?
                FontWeight.DemiBold : FontWeight.Normal;

            mSelectedIcon.IsVisible = isSelected;
        }

        void AccountComboBoxItem_MenuClosed(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            HideOptionsButton();
        }

        void Options_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The menu is anchored to the options button and told which account its actions apply
            // to.
            mAccountComboBoxItemMenu.Popup(mOptionsButton, mUserAccount);
        }

        void HideOptionsButton()
        {
            // Hiding collapses the button to zero width and disables it so it takes no clicks; its
            // wrapper panel keeps OPTIONS_BUTTON_WIDTH, so the row layout does not shift.
            mOptionsButton.Width = 0;
            mOptionsButton.IsEnabled = false;
        }

        void ShowOptionsButton()
        {
            mOptionsButton.Width = OPTIONS_BUTTON_WIDTH;
            mOptionsButton.IsEnabled = true;
        }

        void BuildComponents(
            UserAccount userAccount,
            out Image selectedIcon,
            out TextBlock userNameTextBlock,
            out Button optionsButton)
        {
            DockPanel dockPanel = new DockPanel();

            Panel selectedIconPanel = CreateSelectedIconPanel(out selectedIcon);

            // Enterprise accounts get a panel with the server beneath the user name; any other
            // account type shows only the avatar and name.
            Panel contentPanel = userAccount.AccountType == UserAccount.Type.Enterprise ?
                CreateOnPremUserPanel(userAccount, out userNameTextBlock) :
                CreateCloudUserPanel(userAccount, out userNameTextBlock);

            contentPanel.Margin =
                AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            optionsButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconTabMenu),
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuOptions));

            // Starts hidden, matching HideOptionsButton; OnPointerEntered reveals it.
            optionsButton.Width = 0;
            optionsButton.IsEnabled = false;

            // The wrapper's fixed width equals the button's shown width, reserving that space
            // whether or not the button is visible.
            Panel optionsButtonPanel = new Panel()
            {
                Width = OPTIONS_BUTTON_WIDTH,
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 3
            };
            optionsButtonPanel.Children.Add(optionsButton);

            mEventExceptionsCatcher.SetClickEvent(optionsButton, Options_Click);

            dockPanel.AddChildren(
                null,
                new[] { selectedIconPanel, contentPanel },
                null,
                new[] { optionsButtonPanel },
                null,
                DockPanelChildrenOrder.Default);

            // The whole layout is wrapped in a ComboBoxItem with its own padding, and that item
            // becomes this panel's child.
            ComboBoxItem comboBoxItem = new ComboBoxItem();
            comboBoxItem.Padding = new Thickness(14, 7, 14, 8);
            comboBoxItem.Content = dockPanel;

            Children.Add(comboBoxItem);
        }

        static Panel CreateSelectedIconPanel(out Image selectedIcon)
        {
            // A fixed width keeps the content column aligned across selected and unselected rows,
            // since the icon inside starts invisible.
            Panel result = new Panel() { Width = 10 };
            selectedIcon = CreateSelectedIcon();
            selectedIcon.IsVisible = false;
            result.Children.Add(selectedIcon);

            return result;
        }

        static Image CreateSelectedIcon()
        {
            Image result = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IconCheck),
                SELECTED_ICON_SIZE);

            return result;
        }

        static Panel CreateCloudUserPanel(
            UserAccount user,
            out TextBlock userNameTextBlock)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            Control userImage = AvatarImages.Create(user.UserName, 32);

            userNameTextBlock = TextBlocks.CreateTextBlock(user.UserName);
            userNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            userNameTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            userNameTextBlock.Margin = new Thickness(10, 0, 0, 0);

            stackPanel.Children.Add(userImage);
            stackPanel.Children.Add(userNameTextBlock);

            return stackPanel;
        }

        static Panel CreateOnPremUserPanel(
            UserAccount user,
            out TextBlock userNameTextBlock)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            // The name text block is returned so SetSelected can change its font weight later.
            userNameTextBlock = TextBlocks.CreateTextBlock(user.UserName);

            // The server is shown in label style under the name, inside the vertical info panel.
            TextBlock serverTextBlock = TextBlocks.CreateLabelTextBlock(user.Server);

            StackPanel infoPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(10, 0, 0, 0)
            };

            infoPanel.Children.Add(userNameTextBlock);
            infoPanel.Children.Add(serverTextBlock);

            Control userImage = AvatarImages.Create(user.UserName, 32);

            stackPanel.Children.Add(userImage);
            stackPanel.Children.Add(infoPanel);

            return stackPanel;
        }

        /// <summary>
        /// Implemented by AccountsComboBox; called on Enter or on a left-button release over a row.
        /// </summary>
        internal interface ISelectionChangeListener
        {
            void OnAccountSelected(UserAccount account);
        }

        /// <summary>
        /// Shown width of the options button, and the fixed width of its wrapper panel.
        /// </summary>
        const double OPTIONS_BUTTON_WIDTH = 24;
        const double SELECTED_ICON_SIZE = 12;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly UserAccount mUserAccount;
        readonly ISelectionChangeListener mListener;
        readonly AccountComboBoxItemMenu mAccountComboBoxItemMenu;
        readonly TextBlock mUserNameTextBlock;
        readonly Image mSelectedIcon;
        readonly Button mOptionsButton;
    }
}
