// Stand-in for the client library's revision spec resolver: a revision as the store has it, found by its id.
using System.Linq;

using Codice.LocalStore;

namespace Codice.CM.Common
{
    public static class RevisionSpecResolver
    {
        public static RevisionInfo GetRevSpecBasedOnId(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            return Store.Open().GetObjects(repSpec, new long[] { revInfo.Id }).OfType<RevisionInfo>().Single();
        }
    }
}
