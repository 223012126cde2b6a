// Stand-in for the Codice client's spec parsers: a repository spec written as name@server.
using Codice.CM.Common;

namespace Codice.Client.Common.Specs.Generators
{
    public static class RepositorySpecGenerator
    {
        public static RepositorySpec Parse(bool bResolveServer, string spec)
        {
            if (string.IsNullOrEmpty(spec))
                return null;

            int at = spec.LastIndexOf('@');
            return at < 0 ?
                new RepositorySpec(spec, ClientConfig.Get().WorkspaceServer) :
                new RepositorySpec(spec.Substring(0, at), spec.Substring(at + 1));
        }
    }
}
