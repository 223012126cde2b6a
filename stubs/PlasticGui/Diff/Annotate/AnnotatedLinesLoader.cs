// Stand-in for PlasticGui's annotate loader: each line of a revision with the revision that last changed it, found by
// diffing the contents of the item's revisions from the first one on.
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow;

namespace PlasticGui.Diff.Annotate
{
    public class AnnotatedLinesLoader : IAnnotateLoader<AnnotatedLine>
    {
        List<AnnotatedLine> IAnnotateLoader<AnnotatedLine>.Load(AnnotateSpec spec)
        {
            Store store = Store.Open();
            List<HistoryRevision> owners = new List<HistoryRevision>();
            string text = string.Empty;

            foreach (HistoryRevision rev in store.GetRevisionAncestry(spec.Mount, spec.RevInfo.ItemId, spec.RevInfo.Id))
            {
                string newText = Encoding.UTF8.GetString(store.GetRevisionContent(spec.Mount, rev.Id));
                owners = Attribute(text, newText, owners, rev);
                text = newText;
            }

            return owners.Select(rev => BuildLine(spec.Mount, rev)).ToList();
        }

        static List<HistoryRevision> Attribute(
            string text, string newText, List<HistoryRevision> owners, HistoryRevision rev)
        {
            if (owners.Count == 0)
                return Enumerable.Repeat(rev, LineDifferences.SplitLines(newText).Count).ToList();

            List<HistoryRevision> result = new List<HistoryRevision>();
            int oldLine = 0;

            foreach (LineDifference diff in LineDifferences.Calculate(text, newText, ComparisonMethodTypes.AllAreSignificant))
            {
                result.AddRange(owners.Skip(oldLine).Take(diff.SrcLine - oldLine));
                result.AddRange(Enumerable.Repeat(rev, diff.DstCount));
                oldLine = diff.SrcLine + diff.SrcCount;
            }

            result.AddRange(owners.Skip(oldLine));
            return result;
        }

        static AnnotatedLine BuildLine(RepositorySpec repSpec, HistoryRevision rev)
        {
            AnnotatedLine result = new AnnotatedLine();
            result.Author = Plastic.API.GetUserName(repSpec.Server, rev.Owner);
            result.Branch = BranchInfoCache.GetProtectedBranchName(repSpec, rev.BranchId);
            result.AnnotateInfo = new AnnotateInfo { Rev = rev };
            return result;
        }
    }
}
