/*
 * Implements the account selector of the repositories view: a button showing the selected
 * account's avatar, name and server, which opens a flyout holding an AccountsPopupPanel with one
 * row per account. SetAccounts replaces the list and picks an account from the selection data,
 * from a server profile lookup or from the first entry, while rows, the Up and Down keys and the
 * mouse wheel also change the selection. Every change goes through SetSelectedAccount, which
 * updates the button, marks the row in the popup and, when asked, calls the onSelectionChanged
 * callback with the account and any SelectionData. The order of mUserAccounts defines where Up and
 * Down move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Accounts
{
    internal class AccountsComboBox : Panel, AccountComboBoxItem.ISelectionChangeListener
    {
        internal UserAccount SelectedAccount { get { return mSelectedAccount; } }
        /// <summary>
        /// Returns a new copy so callers cannot change the internal list, or null when the list is
        /// null.
        /// </summary>
        internal List<UserAccount> UserAccountList { get { return mUserAccounts?.AsReadOnly().ToList(); } }
        internal AccountsPopupPanel PopupPanel { get { return mPopupPanel; } }

        internal AccountsComboBox(
            Action<UserAccount, RepositoriesPanel.SelectionData> onSelectionChanged,
            AccountsPopupPanel.IAccountCreateListener accountCreateListener,
            AccountComboBoxItemMenu.IAccountActionsListener accountActionsListener,
            IPlasticWebRestApi restApi,
            Window window)
        {
            mOnSelectionChanged = onSelectionChanged;
            BuildComponents(
                accountCreateListener,
                accountActionsListener,
                restApi,
                window,
                out mPopupPanel,
                out mFlyout,
                out mComboboxButton,
                out mAvatarImage,
                out mUserNameTextBlock,
                out mUserServerTextBlock);
        }

        internal void Dispose()
        {
            mPopupPanel.Dispose();
        }

        internal void SetAccounts(List<UserAccount> accounts, RepositoriesPanel.SelectionData selectionData, bool fireSelectionEvent)
        {
            // The list is kept by reference, not copied, and the popup gets the same list.
            mUserAccounts = accounts;
            mPopupPanel.SetUserAccounts(mUserAccounts);
            SetSelection(selectionData, fireSelectionEvent);
        }

        internal void SetSelectedUserName(string userName, bool fireSelectionEvent)
        {
            // The match ignores case; First throws InvalidOperationException when no account has
            // this user name, and no SelectionData is passed on.
            var account = mUserAccounts.First(account => account.UserName.Equals(userName, StringComparison.InvariantCultureIgnoreCase));
            SetSelectedAccount(account, null, fireSelectionEvent);
        }

        internal void SetSelection(RepositoriesPanel.SelectionData selectionData, bool fireSelectionEvent)
        {
            SetSelectedAccount(GetAccountToSelect(mUserAccounts, selectionData), selectionData, fireSelectionEvent);
        }

        internal void ClearSelectedAccount()
        {
            // Clears only the stored selection: the button text and popup highlight keep their
            // values, and no callback fires.
            SetSelectedAccount(null, null, false);
        }

        internal void SelectAccount(string userName, UserAccount.Type type)
        {
            // This match is case-sensitive and also checks the account type; when nothing matches,
            // Find returns null and only the stored selection is cleared, without a callback.
            SetSelectedAccount(
                mUserAccounts.Find(account =>
                    account.UserName.Equals(userName) &&
                    account.AccountType == type), null, true);
        }

        void AccountComboBoxItem.ISelectionChangeListener.OnAccountSelected(UserAccount account)
        {
            // The flyout closes first, then the change fires with no SelectionData.
            mFlyout.Hide();
            SetSelectedAccount(account, null, true);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
                return;

            if (e.Key == Key.Down)
            {
                SelectNextAccount();
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                SelectPreviousAccount();
                e.Handled = true;
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);

            if (e.Handled)
                return;

            // Wheel selection applies only to the closed, focused button, so scrolling inside the
            // open list or elsewhere on the page is left alone.
            if (mFlyout.IsOpen)
                return;

            if (!mComboboxButton.IsFocused)
                return;

            // A negative Y delta (wheel rolled down) moves down the list, like the Down key.
            if (e.Delta.Y < 0)
                SelectNextAccount();
            else
                SelectPreviousAccount();

            e.Handled = true;
        }

        void SelectNextAccount()
        {
            if (mSelectedAccount == null)
                return;

            // If the selected account is not in the list, IndexOf gives -1 and nextIndex 0, so the
            // first account is selected; at the last entry nothing happens.
            int index = mUserAccounts.IndexOf(mSelectedAccount);
            int nextIndex = index + 1;

            if (nextIndex == mUserAccounts.Count)
                return;

            SetSelectedAccount(mUserAccounts[nextIndex], null, true);
        }

        void SelectPreviousAccount()
        {
            if (mSelectedAccount == null)
                return;

            // For an account missing from the list, index -1 gives -2 and the method returns; at
            // the first entry it also stops rather than wrapping around.
            int index = mUserAccounts.IndexOf(mSelectedAccount);
            int previousIndex = index - 1;

            if (previousIndex < 0)
                return;

            SetSelectedAccount(mUserAccounts[previousIndex], null, true);
        }

        void SetSelectedAccount(
            UserAccount account,
            RepositoriesPanel.SelectionData selectionData,
            bool fireSelectionEvent)
        {
            mSelectedAccount = account;

            // A null account stops after clearing the field, so the button and popup keep showing
            // the previous account.
            if (account == null)
                return;

            mAvatarImage.UserName = account.UserName;
            mUserNameTextBlock.Text = account.UserName;
            mUserServerTextBlock.Text = account.Server;

            mPopupPanel.SetSelectedAccount(mSelectedAccount);

            if (fireSelectionEvent)
            {
                // The callback fires only when asked and only for a non-null account, so
                // SetAccounts can set the initial selection quietly.
                mOnSelectionChanged(account, selectionData);
            }
        }

        static UserAccount GetAccountToSelect(List<UserAccount> userAccounts, RepositoriesPanel.SelectionData selectionData)
        {
            if (selectionData != null)
            {
                // Selection data takes priority whenever its server profile maps to one of the
                // accounts.
                UserAccount account = FindUserAccount.ForServerProfile(selectionData.ServerProfile, userAccounts);

                if (account != null)
                    return account;
            }

            // Otherwise the profile for the first account's server is mapped back to an account,
            // and with no match the first account is used, or null for an empty list; for example,
            // with accounts [A on s1, B on s2] and no selection data, the lookup starts from s1
            // and falls back to A.
            return FindUserAccount.ForServerProfile(
                CmConnection.Get().GetProfileManager().GetProfileForServer(userAccounts.FirstOrDefault()?.Server),
                userAccounts) ?? userAccounts.FirstOrDefault();
        }

        void BuildComponents(
            AccountsPopupPanel.IAccountCreateListener accountCreateListener,
            AccountComboBoxItemMenu.IAccountActionsListener accountActionsListener,
            IPlasticWebRestApi restApi,
            Window window,
            out AccountsPopupPanel popupPanel,
            out Flyout flyout,
            out Button comboboxButton,
            out AvatarImage avatarImage,
            out TextBlock userNameTextBlock,
            out TextBlock userServerTextBlock)
        {
            // The popup gets this combo box as its ISelectionChangeListener, so clicks on a row
            // come back through OnAccountSelected.
            popupPanel = new AccountsPopupPanel(this, accountCreateListener, accountActionsListener, restApi, window);

            flyout = new Flyout();
            // The out parameters alias the fields passed by the constructor, so mPopupPanel
            // already holds the panel assigned above; the same holds for mFlyout and
            // mComboboxButton below.
            flyout.Content = mPopupPanel;
            flyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            comboboxButton = Buttons.CreateFlyoutButton(mFlyout);
            comboboxButton.VerticalAlignment = VerticalAlignment.Top;

            // The controls inside the button's content come back through out parameters, and
            // SetSelectedAccount updates them later.
            comboboxButton.Content = CreateButtonContent(out avatarImage, out userNameTextBlock, out userServerTextBlock);

            Children.Add(mComboboxButton);
        }

        static Panel CreateButtonContent(out AvatarImage avatarImage, out TextBlock userNameTextBlock, out TextBlock userServerTextBlock)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            // The avatar starts with no user name until an account is selected.
            avatarImage = AvatarImages.Create(null, 32);

            userNameTextBlock = TextBlocks.CreateTextBlock();
            userNameTextBlock.FontWeight = FontWeight.DemiBold;

            userServerTextBlock = TextBlocks.CreateLabelTextBlock(string.Empty);

            StackPanel infoPanel = new StackPanel();
            infoPanel.VerticalAlignment = VerticalAlignment.Center;
            infoPanel.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            infoPanel.Children.Add(userNameTextBlock);
            infoPanel.Children.Add(userServerTextBlock);

            stackPanel.Children.Add(avatarImage);
            stackPanel.Children.Add(infoPanel);

            return stackPanel;
        }

        /// <summary>
        /// Starts empty so navigation and lookups work before SetAccounts, which then replaces it
        /// by reference.
        /// </summary>
        List<UserAccount> mUserAccounts = new List<UserAccount>();

        UserAccount mSelectedAccount;
        readonly Action<UserAccount, RepositoriesPanel.SelectionData> mOnSelectionChanged;

        readonly AccountsPopupPanel mPopupPanel;
        readonly Button mComboboxButton;
        readonly Flyout mFlyout;
        readonly TextBlock mUserNameTextBlock;
        readonly TextBlock mUserServerTextBlock;
        readonly AvatarImage mAvatarImage;
    }
}
