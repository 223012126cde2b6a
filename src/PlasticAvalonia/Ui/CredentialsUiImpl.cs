/*
 * Answers credential requests by showing CreateAccountDialog through GUIActionRunner and
 * converting its outcome into DialogData. A null dialog result becomes a failure that carries the
 * requested working mode.
 */
using System;

using Avalonia.Controls;

using Codice.Client.Common.Connection.AskCredentialsToUser;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using AppUiFramework;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

namespace PlasticAvalonia.Ui
{
    internal class CredentialsUIImpl : IGui
    {
        /// <summary>
        /// The window is fetched through the delegate only when credentials are asked for, so the
        /// window current at that moment becomes the dialog's owner.
        /// </summary>
        internal CredentialsUIImpl(Func<Window> getWindow) { mGetWindow = getWindow; }

        public DialogData AskUserForCredentials(
            string servername,
            SEIDWorkingMode seidWorkingMode)
        {
            IPlasticWebRestApi restApi = new PlasticWebRestApi();

            CreateAccountDialog.CreateAccountResult result = null;
            // The lambda assigns result, and the value is read once RunGuiAction returns.
            GUIActionRunner.RunGuiAction(delegate
            {
                result = CreateAccountDialog.RequestCredentialsForServerWithWorkingMode(
                    servername,
                    seidWorkingMode,
                    restApi,
                    mGetWindow());
            });

            return result == null
                ?
                DialogData.Failure(seidWorkingMode)
                :
                DialogData.Success(result.Credentials);
        }

        readonly Func<Window> mGetWindow;
    }
}
