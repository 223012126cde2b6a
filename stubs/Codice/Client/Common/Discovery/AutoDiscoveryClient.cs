// Stand-in for the Codice client library: listens for the UDP datagrams "address port version" that servers broadcast to announce themselves.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Codice.Client.Common
{
    public class AutoDiscoveryClient
    {
        public void Start()
        {
            mClient = new UdpClient();
            mClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            mClient.Client.Bind(new IPEndPoint(IPAddress.Any, DISCOVERY_PORT));
        }

        public void Stop()
        {
            mClient.Dispose();
        }

        public List<DiscoveredServer> GetNewDiscoveredServers()
        {
            List<DiscoveredServer> result = new List<DiscoveredServer>();

            while (mClient.Available > 0)
            {
                IPEndPoint sender = null;
                DiscoveredServer server = Parse(mClient.Receive(ref sender));

                if (server != null && mKnownServers.Add(server.Address + ":" + server.Port))
                    result.Add(server);
            }

            return result;
        }

        static DiscoveredServer Parse(byte[] datagram)
        {
            string[] fields = Encoding.UTF8.GetString(datagram).Split(
                ' ', StringSplitOptions.RemoveEmptyEntries);

            if (fields.Length != 3 || !int.TryParse(fields[1], out int port))
                return null;

            return new DiscoveredServer(fields[0], port, fields[2]);
        }

        UdpClient mClient;

        readonly HashSet<string> mKnownServers = new HashSet<string>();

        const int DISCOVERY_PORT = 8087;
    }
}
