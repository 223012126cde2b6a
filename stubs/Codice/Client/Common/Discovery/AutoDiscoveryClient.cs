// Stand-in for the Codice client's server discovery: no server answers on the network here, so it discovers the
// servers of this machine's local store, the configured one and those its repositories were created on.
using System;
using System.Collections.Generic;
using System.Reflection;

using Codice.CM.Common;
using Codice.LocalStore;

namespace Codice.Client.Common
{
    public class AutoDiscoveryClient
    {
        public void Start()
        {
            mIsRunning = true;
        }

        public void Stop()
        {
            mIsRunning = false;
        }

        public List<DiscoveredServer> GetNewDiscoveredServers()
        {
            List<DiscoveredServer> result = new List<DiscoveredServer>();

            if (!mIsRunning)
                return result;

            AddNew(result, ClientConfig.Get().WorkspaceServer);

            foreach (RepositoryInfo repInfo in Store.Open().GetRepositories())
                AddNew(result, repInfo.Server);

            return result;
        }

        void AddNew(List<DiscoveredServer> result, string server)
        {
            string address = ResolveServer.ToDisplayString(server);
            int separator = address.LastIndexOf(':');

            if (separator < 0 || !int.TryParse(address.Substring(separator + 1), out int port))
                return;

            if (!mKnownServers.Add(address))
                return;

            result.Add(new DiscoveredServer(address.Substring(0, separator), port, VERSION));
        }

        bool mIsRunning;

        readonly HashSet<string> mKnownServers = new HashSet<string>();

        static readonly string VERSION = typeof(Store).Assembly.GetName().Version.ToString();
    }
}
