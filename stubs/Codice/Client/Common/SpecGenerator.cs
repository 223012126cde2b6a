// Stand-in for the Codice client's object specs: the spec of a branch or label, as br:/main@rep:name@repserver:server.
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
