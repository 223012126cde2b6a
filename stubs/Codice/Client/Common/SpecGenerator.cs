// Stand-in for the Codice client's object specs: br:/main@rep@server and lb:name@rep@server.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class SpecGenerator
    {
        public static string GetSpecFromRepObjectInfo(
            RepositorySpec repSpec, ObjectInfo objectInfo, string path, string revision)
        {
            return string.Format(
                "{0}:{1}@rep:{2}@repserver:{3}",
                objectInfo is MarkerInfo ? "lb" : "br",
                objectInfo.Name,
                repSpec.Name,
                ResolveServer.ToDisplayString(repSpec.Server));
        }
    }
}
