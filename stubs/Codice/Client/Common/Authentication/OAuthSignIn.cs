// Stand-in for the browser (OAuth) sign-in, a service that is not rebuilt: it opens no session and reports the
// sign-in as cancelled, so the caller goes back to its previous view.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;

namespace Codice.Client.Common.Authentication
{
    public class OAuthSignIn
    {
        public interface INotify
        {
            void SignedInForCloud(string authProviderName, Credentials credentials);
            void SignedInForOnPremise(string server, string proxy, Credentials credentials);
            void Cancel(string errorMessage);
        }

        public class Browser
        {
        }

        public void SignInForProviderInThreadWaiter(
            AuthProvider provider,
            string proxy,
            IAuthenticationProgressControls progressControls,
            INotify notify,
            Browser browser,
            IGetCredentialsFromState getCredentialsFromState)
        {
            mNotify = notify;
            notify.Cancel(string.Format(NOT_AVAILABLE, provider.ProviderName));
        }

        public void Cancel()
        {
            mNotify = null;
        }

        INotify mNotify;

        const string NOT_AVAILABLE = "Signing in with {0} in the browser is not available in this client.";
    }

    public static class GetCloudOrganizations
    {
        public interface INotify
        {
            void CloudOrganizationsRetrieved(List<string> cloudOrganizations);
            void Error(ErrorResponse.ErrorFields error);
        }

        public static void GetOrganizationsInThreadWaiter(
            string email,
            string token,
            IAuthenticationProgressControls progressControls,
            INotify notify,
            IPlasticWebRestApi restApi,
            CmConnection connection)
        {
            List<string> organizations = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { organizations = restApi.GetCloudOrganizations(email, token); },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(new ErrorResponse.ErrorFields { Message = waiter.Exception.Message });
                        return;
                    }

                    notify.CloudOrganizationsRetrieved(organizations);
                });
        }
    }
}
