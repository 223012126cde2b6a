// Stand-in for the web REST API of the cloud service, which is not rebuilt: it knows the cloud
// organizations and the newer version that the client configuration names, and no others.
using System.Collections.Generic;

namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
        List<string> GetCloudOrganizations(string user, string token);
        Responses.NewVersionResponse GetLastVersion();
    }

    public class PlasticWebRestApi : IPlasticWebRestApi
    {
        List<string> IPlasticWebRestApi.GetCloudOrganizations(string user, string token)
        {
            return new List<string>(ClientConfig.Get().CloudOrganizations);
        }

        Responses.NewVersionResponse IPlasticWebRestApi.GetLastVersion()
        {
            return ClientConfig.Get().NewVersion;
        }
    }
}

namespace Codice.Client.Common.WebApi.Responses
{
    public class ErrorResponse
    {
        public class ErrorFields
        {
            public string Message;
        }
    }

    public class CloudOrganizationHelpActionsResponse
    {
        public class Action
        {
            public string Message;
            public ActionButton Button;
        }

        public class ActionButton
        {
            public string Caption;
            public string Url;
        }
    }
}
