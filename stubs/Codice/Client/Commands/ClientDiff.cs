// Stand-in for the Codice client commands: a difference of a diff with the mount it belongs to, as an entry of the
// diff view whose sides are the base revision and the new one.
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands
{
    public class ClientDiff : DiffViewEntry
    {
        public DiffWithMount DiffWithMount { get; }

        public ClientDiff(DiffWithMount diffWithMount)
        {
            DiffWithMount = diffWithMount;
            Path = diffWithMount.Difference.Path;
            Left = BuildSide(diffWithMount.Mount.RepSpec, diffWithMount.Difference.Base);
            Right = diffWithMount.Difference.DiffType == DifferenceType.Deleted ?
                null : BuildSide(diffWithMount.Mount.RepSpec, diffWithMount.Difference.RevInfo);
        }

        static CodeReviewData BuildSide(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return null;

            CodeReviewData result = new CodeReviewData();
            result.Mount = repSpec;
            result.Revision = revInfo;
            return result;
        }
    }
}
