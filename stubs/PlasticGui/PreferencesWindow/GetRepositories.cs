// Stand-in for PlasticGui's repository listing: the repositories of the configured server, read without asking for credentials.
using System.Collections;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetRepositories
    {
        public static IList WithoutAskingCredentials()
        {
            return Plastic.API.GetAllRepositories(
                ClientConfig.Get().WorkspaceServer, false, RepositoryType.All);
        }
    }
}
