// Stand-in for the Codice client library: a discovered server, where it answers and its version.
namespace Codice.Client.Common
{
    public class DiscoveredServer
    {
        public string Address { get { return mAddress; } }
        public int Port { get { return mPort; } }
        public string Version { get { return mVersion; } }

        public DiscoveredServer(string address, int port, string version)
        {
            mAddress = address;
            mPort = port;
            mVersion = version;
        }

        readonly string mAddress;
        readonly int mPort;
        readonly string mVersion;
    }
}
