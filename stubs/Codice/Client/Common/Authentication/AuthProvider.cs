// Stand-in for the Codice client authentication: the ways a server lets a user sign in, and the progress UI of a sign-in.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

namespace Codice.Client.Common.Authentication
{
    public class AuthProvider
    {
        public enum ProviderType
        {
            UserPassword,
            Email,
            Samlv2,
            OpenID,
            Unity,
            Google
        }

        public readonly ProviderType Type;
        public readonly string ProviderName;
        public readonly string Server;

        public AuthProvider(ProviderType type, string providerName, string server)
        {
            Type = type;
            ProviderName = providerName;
            Server = server;
        }
    }

    public interface IAuthenticationProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
    }

    public interface IGetCredentialsFromState
    {
        Credentials GetCredentials(string state);
    }

    public interface IGetOnPremSignInInfo
    {
        SEIDWorkingMode GetWorkingMode(string server);
    }

    public static class GetCredentialsFromState
    {
        public static IGetCredentialsFromState Build(
            string server, Guid signInAttemptGuid, SEIDWorkingMode workingMode, IPlasticWebRestApi restApi)
        {
            return new FromSignInState(workingMode);
        }

        class FromSignInState : IGetCredentialsFromState
        {
            internal FromSignInState(SEIDWorkingMode workingMode)
            {
                mWorkingMode = workingMode;
            }

            Credentials IGetCredentialsFromState.GetCredentials(string state)
            {
                return new Credentials(new SEID(state, false, string.Empty), mWorkingMode);
            }

            readonly SEIDWorkingMode mWorkingMode;
        }
    }

    public static class RunGetAuthProviders
    {
        public interface INotify
        {
            void Success(string server, List<AuthProvider> authProviders);
            void Error(string message);
        }

        public static void RunInThreadWaiter(
            string server,
            Func<List<AuthProvider>> getAuthProviders,
            IAuthenticationProgressControls progressControls,
            INotify notify)
        {
            List<AuthProvider> providers = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { providers = getAuthProviders(); },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(waiter.Exception.Message);
                        return;
                    }

                    notify.Success(server, providers);
                });
        }
    }
}

namespace Codice.Client.Common.Authentication.GetAuthProviders
{
    public class GetOnPremSignInInfo : IGetOnPremSignInInfo
    {
        SEIDWorkingMode IGetOnPremSignInInfo.GetWorkingMode(string server)
        {
            return LocalStore.ServerUsers.GetWorkingMode(server);
        }
    }
}
