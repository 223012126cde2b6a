// Stand-in for PlasticGui's server configuration logic: loads the configured server and checks the sign-in input.
using System;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui.Configuration.TeamEdition;

namespace PlasticGui.Configuration
{
    public enum Edition
    {
        TeamAdvanced
    }

    public static class LoadConfiguration
    {
        public interface INotify
        {
            string GetServer();
            void SetServer(string server, SEIDWorkingMode workingMode, string cacheServer);
            void SetServerNotificationMessage(string message);
        }

        public static void LoadInThreadWaiter(INotify notify, ConfigurationDialogUserAssistant userAssistant)
        {
            ClientConfig config = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { config = ClientConfig.Get(); },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        notify.SetServerNotificationMessage(waiter.Exception.Message);
                        return;
                    }

                    userAssistant.OnServerChanged(config.WorkspaceServer);
                    notify.SetServer(config.WorkspaceServer, config.WorkingMode, config.CacheServer);
                });
        }
    }

    public static class ValidateServerAndCreds
    {
        public static bool IsBrowserBased(SEIDWorkingMode workingMode)
        {
            return workingMode == SEIDWorkingMode.SSOWorkingMode;
        }

        public static bool IsPasswordRequired(SEIDWorkingMode workingMode)
        {
            return workingMode == SEIDWorkingMode.UPWorkingMode;
        }

        public static bool IsValidInput(
            string server, string user, SEIDWorkingMode workingMode, string password, Action<string> showError)
        {
            if (string.IsNullOrWhiteSpace(server))
                return Fail(EMPTY_SERVER, showError);

            if (string.IsNullOrWhiteSpace(user))
                return Fail(EMPTY_USER, showError);

            if (IsPasswordRequired(workingMode) && string.IsNullOrEmpty(password))
                return Fail(EMPTY_PASSWORD, showError);

            return true;
        }

        public static bool ValidateProxy(string proxy, Action<string> showError)
        {
            if (string.IsNullOrWhiteSpace(proxy) || proxy.IndexOf(':') <= 0)
                return Fail(INVALID_PROXY, showError);

            return true;
        }

        static bool Fail(string message, Action<string> showError)
        {
            showError(message);
            return false;
        }

        const string EMPTY_SERVER = "The server cannot be empty.";
        const string EMPTY_USER = "The user name cannot be empty.";
        const string EMPTY_PASSWORD = "The password cannot be empty.";
        const string INVALID_PROXY = "The proxy server must be given as host:port.";
    }
}
