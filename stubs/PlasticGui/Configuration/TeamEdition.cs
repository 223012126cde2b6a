// Stand-in for PlasticGui's server configuration logic: the server entry's assistant, and the connect and
// sign-in buttons, which resolve the server to the local store and check the user against its users.
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.LocalStore;

namespace PlasticGui.Configuration.TeamEdition
{
    public class ConfigurationDialogUserAssistant
    {
        public bool IsSslServer(string server)
        {
            return server != null && server.StartsWith(SSL_PREFIX, StringComparison.OrdinalIgnoreCase);
        }

        public void OnServerChanged(string server)
        {
            mIsSsl = IsSslServer(server);
            mServer = mIsSsl ? server.Substring(SSL_PREFIX.Length) : server;
        }

        public void OnSslChanged(string server, bool isSsl)
        {
            OnServerChanged(server);
            mIsSsl = isSsl;
        }

        public string GetProposedServer()
        {
            string server = (mServer ?? string.Empty).Trim();

            if (server.Length > 0 && server.IndexOf(':') < 0)
                server += ":" + (mIsSsl ? DEFAULT_SSL_PORT : DEFAULT_PORT);

            return mIsSsl ? SSL_PREFIX + server : server;
        }

        string mServer;
        bool mIsSsl;

        const string SSL_PREFIX = "ssl://";
        const int DEFAULT_PORT = 8087;
        const int DEFAULT_SSL_PORT = 8088;
    }

    public static class ConfigurationConnectServerButtonClickEvent
    {
        public static void ClickInThreadWaiter(
            string server,
            Action hideErrors,
            Action<string> showError,
            Action<string> showProgress,
            Action hideProgress,
            Action<string> showNotification,
            Action disableButtons,
            Action enableButtons,
            Action<SEIDWorkingMode> onConnected,
            Action<SEIDWorkingMode> setWorkingMode,
            Action<bool> onFinished)
        {
            hideErrors();

            if (string.IsNullOrWhiteSpace(server))
            {
                showError(EMPTY_SERVER);
                return;
            }

            SEIDWorkingMode workingMode = SEIDWorkingMode.ServerWorkingMode;

            showProgress(string.Format(CONNECTING, server));
            disableButtons();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { workingMode = ServerUsers.GetWorkingMode(server); },
                delegate
                {
                    hideProgress();
                    enableButtons();

                    if (waiter.Exception != null)
                    {
                        showError(waiter.Exception.Message);
                        onFinished(false);
                        return;
                    }

                    setWorkingMode(workingMode);
                    onConnected(workingMode);
                    onFinished(true);
                });
        }

        const string CONNECTING = "Connecting to {0}...";
        const string EMPTY_SERVER = "The server cannot be empty.";
    }

    public static class ConfigurationCheckCredentialsButtonClickEvent
    {
        public static void ClickInThreadWaiter(
            SEIDWorkingMode workingMode,
            string user,
            string password,
            Edition edition,
            ConfigurationDialogUserAssistant userAssistant,
            Action hideErrors,
            Action<string> showError,
            Action<string> showProgress,
            Action hideProgress,
            Action<string> showNotification,
            Action disableButtons,
            Action enableButtons,
            Action<SEIDWorkingMode> setWorkingMode,
            Action<bool> onSignedIn,
            IPlasticWebRestApi restApi)
        {
            string server = userAssistant.GetProposedServer();
            SEIDWorkingMode serverWorkingMode = workingMode;

            hideErrors();
            showProgress(string.Format(CHECKING, server));
            disableButtons();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    serverWorkingMode = ServerUsers.GetWorkingMode(server);
                    ServerUsers.CheckCredentials(server, user, password);
                    SaveConfiguration(server, serverWorkingMode);
                },
                delegate
                {
                    hideProgress();
                    enableButtons();

                    if (waiter.Exception != null)
                    {
                        showError(waiter.Exception.Message);
                        return;
                    }

                    setWorkingMode(serverWorkingMode);
                    onSignedIn(true);
                });
        }

        static void SaveConfiguration(string server, SEIDWorkingMode workingMode)
        {
            ClientConfig config = ClientConfig.Get();
            config.WorkspaceServer = server;
            config.WorkingMode = workingMode;
            config.Save();
        }

        const string CHECKING = "Checking the credentials on {0}...";
    }
}
