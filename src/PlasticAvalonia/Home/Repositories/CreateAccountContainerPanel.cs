/*
 * Centers one account-creation panel of fixed width in a stack panel and passes its user name,
 * account type, focus and disposal through to callers. The inner panel is built once in the
 * constructor, so every member may assume it exists.
 */
using AppUiFramework;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common.WebApi;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using static PlasticGui.WorkspaceWindow.Home.UserAccount;

namespace PlasticAvalonia.Home.Repositories
{
    internal class CreateAccountContainerPanel : StackPanel
    {
        internal CreateAccountPanel CreateAccountPanel
        {
            get { return mCreateAccountPanel; }
        }

        internal string UserName
        {
            // Reads the user value from the inner panel's credentials each time it is asked, so it
            // reflects whatever has been entered by then.
            get { return mCreateAccountPanel.AccountCredentials.User.Data; }
        }

        internal Type AccountType
        {
            get { return mCreateAccountPanel.AccountType; }
        }

        internal CreateAccountContainerPanel(
            IPlasticWebRestApi restApi,
            CreateAccountPanel.IContainer container,
            Window parent)
        {
            BuildComponents(restApi, container, parent);
        }

        internal void Dispose()
        {
            mCreateAccountPanel.Dispose();
        }

        internal void FocusFirstControl()
        {
            mCreateAccountPanel.FocusFirstControl();
        }

        void BuildComponents(
            IPlasticWebRestApi restApi,
            CreateAccountPanel.IContainer container,
            Window parent)
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            mCreateAccountPanel = CreateAccountPanel.CreateAccount(
                string.Empty, true, restApi, container, parent);

            // Holds the inner panel at 500 wide so it does not stretch; the centered stack panel
            // sizes itself around it.
            mCreateAccountPanel.Width = ACCOUNT_PANEL_WIDTH;

            Children.Add(mCreateAccountPanel);
        }

        CreateAccountPanel mCreateAccountPanel;

        const double ACCOUNT_PANEL_WIDTH = 500;
    }
}
