// Stand-in for the Codice client servers list: the servers the user knows, the configured one first, then those of the user's accounts.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.WebApi;

using PlasticGui.WorkspaceWindow.Home;

namespace Codice.Client.Common.Servers
{
    public static class KnownServers
    {
        /// <summary>
        /// This stub ignores restApi and builds the list only from the configured workspace server
        /// and the account servers.
        /// </summary>
        public static List<string> Get(IPlasticWebRestApi restApi, ProfileManager profileManager)
        {
            List<string> result = new List<string> { ClientConfig.Get().WorkspaceServer };
            result.AddRange(profileManager.GetProfileServers());
            return result.Where(server => !string.IsNullOrEmpty(server)).Distinct().ToList();
        }
    }
}

namespace Codice.Client.Common
{
    public class ProfileManager
    {
        public IEnumerable<string> GetProfileServers()
        {
            return UserAccounts.Load().Select(account => account.Server);
        }

        public ServerProfile GetProfileForServer(string server)
        {
            return ProfilesConfig.Load().Find(profile => profile.Server == server) ??
                UserAccounts.Load().SelectMany(account => account.Profiles)
                    .FirstOrDefault(profile => profile.Server == server);
        }
    }
}
