// Stand-in for the Codice model: resolves the branches that the revisions of a diff belong to; the local store's
// revisions carry their branch, so there is nothing to look up.
namespace Codice.CM.Common
{
    public class BranchResolver
    {
    }
}
