// Stand-in for the Codice client authentication: the sign-in providers a server offers for a browser-based working mode.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.WebApi;

namespace Codice.Client.Common
{
    public static class GetAuthProviders
    {
        public static Func<List<AuthProvider>> Build(
            string server,
            Guid signInAttemptGuid,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            IGetOnPremSignInInfo getOnPremSignInInfo)
        {
            return () => ForServerMode(server, getOnPremSignInInfo.GetWorkingMode(server));
        }

        static List<AuthProvider> ForServerMode(string server, SEIDWorkingMode serverMode)
        {
            List<AuthProvider> result = new List<AuthProvider>();

            if (serverMode == SEIDWorkingMode.UPWorkingMode || serverMode == SEIDWorkingMode.NameWorkingMode)
                result.Add(new AuthProvider(AuthProvider.ProviderType.UserPassword, server, server));

            return result;
        }
    }
}
