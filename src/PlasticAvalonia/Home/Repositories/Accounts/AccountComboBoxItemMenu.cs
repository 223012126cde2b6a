/*
 * Holds one context menu with Edit and Delete entries for user accounts and forwards the chosen
 * action to an IAccountActionsListener. Popup must run before either entry is clicked, because it
 * records which account the menu targets, anchors the menu below the given control and shows Edit
 * only for Enterprise accounts. Since each Popup replaces the target account, one instance can
 * serve many rows. Dispose detaches both click handlers that BuildComponents registers.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Accounts
{
    internal class AccountComboBoxItemMenu
    {
        internal ContextMenu ContextMenu { get { return mMenu; } }
        internal MenuItem EditAccountMenuItem { get { return mEditAccountMenuItem; } }

        internal AccountComboBoxItemMenu(IAccountActionsListener accountActionsListener)
        {
            mAccountActionsListener = accountActionsListener;
            BuildComponents(out mMenu, out mDeleteAccountMenuItem, out mEditAccountMenuItem);
        }

        internal void Popup(
            Control control,
            UserAccount userAccount)
        {
            // The account is stored before the menu opens, so the click handlers act on this
            // account and not on one from an earlier popup.
            mUserAccount = userAccount;

            // The menu is anchored at the control's bottom-left corner and grows down and to the
            // right; the SlideX and SlideY adjustment shifts it back on screen when it would
            // overflow.
            mMenu.PlacementAnchor = global::Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.BottomLeft;
            mMenu.PlacementGravity = global::Avalonia.Controls.Primitives.PopupPositioning.PopupGravity.BottomRight;
            mMenu.Placement = PlacementMode.AnchorAndGravity;
            mMenu.PlacementConstraintAdjustment = global::Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideX | global::Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideY;
            mMenu.HorizontalOffset = 0;
            // With no PlacementRect, the control's own bounds serve as the anchor area.
            mMenu.PlacementRect = null;

            mMenu.Open(control);

            // Edit's visibility is set for each popup; Delete stays visible for every account
            // type.
            mEditAccountMenuItem.IsVisible = mUserAccount.AccountType == UserAccount.Type.Enterprise;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteAccountMenuItem, DeleteAccount_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mEditAccountMenuItem, EditAccount_Click);
        }

        void DeleteAccount_Click(object sender, EventArgs e)
        {
            // Deletion needs confirmation, and declining returns without notifying the listener;
            // the null-conditional still builds the message if Popup has not run yet.
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WarningTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteAccountWarningLabel,
                        mUserAccount?.UserName),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Delete)))
                return;

            mAccountActionsListener.OnAccountDelete(mUserAccount);
        }

        void EditAccount_Click(object sender, EventArgs e)
        {
            mAccountActionsListener.OnAccountEdit(mUserAccount);
        }

        void BuildComponents(
            out ContextMenu menu,
            out MenuItem deleteAccountMenuItem,
            out MenuItem editAccountMenuItem)
        {
            deleteAccountMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeleteAccountLinkEnabled),
                AppUiFramework.PlasticImages.Name.DeleteUser);

            // Handlers are registered through mEventExceptionsCatcher so that Dispose can remove
            // the same ones.
            mEventExceptionsCatcher.SetClickEvent(
                deleteAccountMenuItem, DeleteAccount_Click);

            editAccountMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EditAccountLinkEnabled),
                AppUiFramework.PlasticImages.Name.PencilIcon);

            mEventExceptionsCatcher.SetClickEvent(
                editAccountMenuItem, EditAccount_Click);

            // Edit is listed above Delete.
            menu = MenuBuilder.BuildMenu(
                editAccountMenuItem,
                deleteAccountMenuItem);
        }

        internal interface IAccountActionsListener
        {
            void OnAccountDelete(UserAccount userAccount);
            void OnAccountEdit(UserAccount userAccount);
        }

        readonly AccountComboBoxItemMenu.IAccountActionsListener mAccountActionsListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly ContextMenu mMenu;
        readonly MenuItem mEditAccountMenuItem;
        readonly MenuItem mDeleteAccountMenuItem;
        /// <summary>
        /// Set by each Popup call; null until the first one.
        /// </summary>
        UserAccount mUserAccount;
    }
}
