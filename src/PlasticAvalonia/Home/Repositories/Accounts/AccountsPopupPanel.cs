/*
 * Builds the body of an accounts drop-down: account items grouped into a cloud section and an
 * enterprise section, followed by a separator and an add-account button. SetUserAccounts rebuilds
 * the whole list on each call and disposes the previous items, and SetSelectedAccount then marks
 * one item as selected. Every item shares the same selection listener and one context menu object
 * owned by this panel. Clicking the add button opens the create-account dialog and, unless it
 * returns null, passes the new user name and type to the create listener. Dispose releases the
 * menu, the items and the button's click handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

namespace PlasticAvalonia.Home.Repositories.Accounts
{
    internal class AccountsPopupPanel : StackPopupPanel
    {
        /// <summary>
        /// Called after the add-account dialog finishes with a result; it is not called when the
        /// dialog is cancelled or fails.
        /// </summary>
        internal interface IAccountCreateListener
        {
            void OnAccountCreated(string userName, UserAccount.Type type);
        }

        internal AccountsPopupPanel(
            AccountComboBoxItem.ISelectionChangeListener selectionChangeListener,
            IAccountCreateListener accountCreateListener,
            AccountComboBoxItemMenu.IAccountActionsListener accountActionsListener,
            IPlasticWebRestApi restApi,
            Window window)
        {
            mSelectionChangeListener = selectionChangeListener;
            mAccountCreateListener = accountCreateListener;
            // One menu instance is shared by every item created later in CreateAccountsPanel, and
            // it is disposed only in Dispose, not when the list is rebuilt.
            mAccountComboBoxItemMenu = new AccountComboBoxItemMenu(
                accountActionsListener);
            mRestApi = restApi;
            mWindow = window;

            BuildComponents();
        }

        /// <summary>
        /// The add button is kept as a field and is only detached from its click handler here, not
        /// disposed; the items are disposed through Clear.
        /// </summary>
        internal void Dispose()
        {
            mAccountComboBoxItemMenu.Dispose();

            Clear();

            if (mAddAccountButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mAddAccountButton, AddAccountButton_Click);
            }
        }

        internal void SetUserAccounts(List<UserAccount> accounts)
        {
            // BeginInit and EndInit bracket the rebuild, and the finally block makes EndInit run
            // even if building an item throws.
            BeginInit();

            try
            {
                // Removes every child, including the separator and add button from the previous
                // call, so they can be appended again at the end.
                Clear();

                // Accounts of any type other than cloud or enterprise are filtered out here and
                // never shown.
                List<UserAccount> cloudAccounts = GetAccounts(
                    accounts, UserAccount.Type.PlasticCloud);

                List<UserAccount> enterpriseAccounts = GetAccounts(
                    accounts, UserAccount.Type.PlasticEnterprise);

                // A group is added only when it is non-empty, which CreateAccountsPanel relies on
                // because it reads accounts[0]. Example: two cloud accounts and no enterprise
                // accounts give three children: the cloud panel, the separator and the add button.
                if (cloudAccounts.Any())
                    Children.Add(CreateAccountsPanel(cloudAccounts));

                if (enterpriseAccounts.Any())
                    Children.Add(CreateAccountsPanel(enterpriseAccounts));

                // The button is created once and reused across rebuilds, so its click handler is
                // hooked only once.
                if (mAddAccountButton == null)
                    mAddAccountButton = CreateAddAccountButton();

                Children.Add(CreateSeparator());
                Children.Add(mAddAccountButton);
            }
            finally
            {
                EndInit();
            }
        }

        /// <summary>
        /// Items whose account equals the argument become selected and all others are deselected.
        /// userAccount must not be null because Equals is called on it, and only items from the
        /// last SetUserAccounts call are affected.
        /// </summary>
        internal void SetSelectedAccount(UserAccount userAccount)
        {
            foreach (AccountComboBoxItem item in mComboBoxItems)
            {
                item.SetSelected(userAccount.Equals(item.UserAccount));
            }
        }

        /// <summary>
        /// Disposes every item built by CreateAccountsPanel; the add button is left alive for
        /// reuse.
        /// </summary>
        void Clear()
        {
            Children.Clear();

            foreach (AccountComboBoxItem item in mComboBoxItems)
            {
                item.Dispose();
            }

            mComboBoxItems.Clear();
        }

        /// <summary>
        /// Because this handler is async void, an exception here would not return to any caller, so
        /// everything is caught and handed to ExceptionsHandler.
        /// </summary>
        async void AddAccountButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens with an empty user name, and it returns null when closed
                // without Ok or when it fails.
                CreateAccountDialog.CreateAccountResult result = await CreateAccountDialog.CreateAccountAsync(
                    string.Empty, mRestApi, mWindow);

                if (result == null)
                    return;

                mAccountCreateListener.OnAccountCreated(result.UserName, result.Type);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents()
        {
            Margin = new Thickness(0, 5, 0, 3);
        }

        /// <summary>
        /// Each item is also recorded in mComboBoxItems so that selection and disposal can reach
        /// items in both groups. The list must be non-empty and hold accounts of one type, because
        /// the header text comes from the first account only.
        /// </summary>
        Panel CreateAccountsPanel(List<UserAccount> accounts)
        {
            StackPanel stackPanel = new StackPanel();

            foreach (UserAccount userAccount in accounts)
            {
                AccountComboBoxItem comboBoxItem = new AccountComboBoxItem(
                userAccount,
                mSelectionChangeListener,
                mAccountComboBoxItemMenu);

                mComboBoxItems.Add(comboBoxItem);

                stackPanel.Children.Add(comboBoxItem);
            }

            UserAccount.Type accountType = accounts[0].AccountType;

            var categoryTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                GetAccountTypeString(accountType));
            categoryTextBlock.Margin = new Thickness(10, 3, 0, 3);
            categoryTextBlock.FontWeight = FontWeight.DemiBold;
            // The fixed name comes from the internal constant, so the header can be found by that
            // name.
            categoryTextBlock.Name = CATEGORY_HEADER_NAME;

            var accountsPanel = new DockPanel();
            accountsPanel.AddChildren(
                categoryTextBlock,
                null,
                stackPanel,
                null,
                null);

            return accountsPanel;
        }

        /// <summary>
        /// Stores the button in mAddAccountButton as well as returning it, and wires the click
        /// through the exceptions catcher that Dispose later unhooks.
        /// </summary>
        Button CreateAddAccountButton()
        {
            var buttonImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IconPlus), 16);

            var buttonLayout = new StackPanel();
            buttonLayout.Orientation = Orientation.Horizontal;

            var addAccountButtonText = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddAccount));
            addAccountButtonText.FontWeight = FontWeight.DemiBold;
            addAccountButtonText.VerticalAlignment = VerticalAlignment.Center;
            addAccountButtonText.HorizontalAlignment = HorizontalAlignment.Center;
            addAccountButtonText.Margin = new Thickness(10, 0, 0, 0);

            buttonLayout.Children.Add(buttonImage);
            buttonLayout.Children.Add(addAccountButtonText);

            mAddAccountButton = ControlBuilder.Buttons.CreateComboBoxItemButton();
            mAddAccountButton.Content = buttonLayout;
            mAddAccountButton.Padding = new Thickness(13, 5);

            mEventExceptionsCatcher.SetClickEvent(mAddAccountButton, AddAccountButton_Click);

            return mAddAccountButton;
        }

        static Panel CreateSeparator()
        {
            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();
            separator.Margin = new Thickness(0, 3);
            return separator;
        }

        static string GetAccountTypeString(UserAccount.Type accountType)
        {
            switch (accountType)
            {
                case UserAccount.Type.PlasticCloud:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.PlasticCloudCategoryAccounts);
                case UserAccount.Type.PlasticEnterprise:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.PlasticEnterpriseCategoryAccounts);
            }

            // Any other account type gets an empty header.
            return string.Empty;
        }

        static List<UserAccount> GetAccounts(List<UserAccount> accounts, UserAccount.Type accountType)
        {
            // The matching accounts keep their input order.
            return accounts
                .Where(x => x.AccountType == accountType)
                .ToList();
        }

        internal const string CATEGORY_HEADER_NAME = "categoryHeaderTextBlock";

        Button mAddAccountButton;

        readonly List<AccountComboBoxItem> mComboBoxItems =
            new List<AccountComboBoxItem>();
        readonly AccountComboBoxItem.ISelectionChangeListener mSelectionChangeListener;
        readonly IAccountCreateListener mAccountCreateListener;
        readonly IPlasticWebRestApi mRestApi;
        readonly Window mWindow;
        readonly AccountComboBoxItemMenu mAccountComboBoxItemMenu;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
