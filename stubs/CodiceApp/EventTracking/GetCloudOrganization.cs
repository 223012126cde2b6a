// Stand-in for the host's event tracking helpers: the cloud organization a repository's server names
// ("organization@cloud"), none for an on-premises server.
using Codice.CM.Common;

using PlasticGui;

namespace CodiceApp.EventTracking
{
    public static class GetCloudOrganization
    {
        public static string FromRepSpec(RepositorySpec repSpec)
        {
            if (!PlasticGui.Plastic.API.IsCloud(repSpec.Server))
                return null;

            return repSpec.Server.Substring(0, repSpec.Server.IndexOf('@'));
        }
    }
}
