// Stand-in for the Codice repository spec: names a repository as name@server.
using System;

namespace Codice.CM.Common
{
    public class RepositorySpec
    {
        public RepositorySpec(string name, string server)
        {
            Name = name;
            Server = server;
        }

        public string Name { get; }
        public string Server { get; }

        public static RepositorySpec BuildFromNameAndResolvedServer(string name, string resolvedServer)
        {
            return new RepositorySpec(name, resolvedServer);
        }

        public string ToDisplayString()
        {
            return ToString();
        }

        public override string ToString()
        {
            return string.Format("{0}@{1}", Name, Server);
        }

        public override bool Equals(object obj)
        {
            RepositorySpec other = obj as RepositorySpec;
            return other != null && other.Name == Name && other.Server == Server;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Server);
        }
    }
}
