// Stand-in for PlasticGui's merged annotate of a diff: each line of a revision shown in the diff marked as a change of
// the branch when the diff changed it, none otherwise (the local store keeps no merges to tell other origins).
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.Diff.Annotate
{
    public static class BuildDiffAnnotateLoader
    {
        public static IDiffAnnotateLoader<DiffAnnotation> FromObjectInfo(RepositorySpec repSpec, RepObjectInfo repObj)
        {
            return new DiffAnnotateLoader(repSpec);
        }

        class DiffAnnotateLoader : IDiffAnnotateLoader<DiffAnnotation>
        {
            internal DiffAnnotateLoader(RepositorySpec repSpec)
            {
                mRepSpec = repSpec;
            }

            void IDiffAnnotateLoader<DiffAnnotation>.FillXlinksTargets(List<ClientDiff> diffs)
            {
                mDiffs = diffs;
            }

            List<DiffAnnotation> IAnnotateLoader<DiffAnnotation>.Load(AnnotateSpec spec)
            {
                ClientDiff diff = mDiffs.FirstOrDefault(
                    clientDiff => clientDiff.Right?.Revision?.Id == spec.RevInfo?.Id);

                if (diff == null)
                    return new List<DiffAnnotation>();

                string text = GetText(diff.Right, diff.Path);
                string baseText = diff.Left == null ? string.Empty : GetText(diff.Left, diff.DiffWithMount.Difference.SrcPath ?? diff.Path);

                DiffAnnotation[] result = Enumerable.Repeat(
                    DiffAnnotation.None, LineDifferences.SplitLines(text).Count).ToArray();

                foreach (LineDifference difference in LineDifferences.Calculate(
                    baseText, text, ComparisonMethodTypes.AllAreSignificant))
                {
                    for (int i = 0; i < difference.DstCount; i++)
                        result[difference.DstLine + i] = DiffAnnotation.BranchChanges;
                }

                return result.ToList();
            }

            string GetText(CodeReviewData side, string path)
            {
                byte[] content = Store.Open().GetContent(side.Mount ?? mRepSpec, side.Revision.Changeset, path);
                return content == null ? string.Empty : Encoding.UTF8.GetString(content);
            }

            List<ClientDiff> mDiffs = new List<ClientDiff>();

            readonly RepositorySpec mRepSpec;
        }
    }
}
