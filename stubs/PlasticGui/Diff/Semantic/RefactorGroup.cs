// Stand-in for PlasticGui's multi-file semantic diff: a refactor (declarations moved from one file to another) with
// the differences of its files and their declarations' differences, and the diff entries that declarations point to.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.Tree;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.Diff.Semantic
{
    public class RefactorGroup
    {
        public string Name { get; }
        public List<ClientDiff> Diffs { get; }
        public SemanticDiffInfo MultiFileDiffs { get; }

        public RefactorGroup(string name, List<ClientDiff> diffs, SemanticDiffInfo multiFileDiffs)
        {
            Name = name;
            Diffs = diffs;
            MultiFileDiffs = multiFileDiffs;
        }
    }

    public static class DiffViewEntryUtils
    {
        public static DiffViewEntryDescriptor GetItemDescriptorFromEntry(DiffViewEntry entry)
        {
            RevisionInfo revision = (entry.Right ?? entry.Left).Revision;
            return new DiffViewEntryDescriptor(new RepId(-1), revision.ItemId, revision.Id);
        }
    }

    public static class DeclarationItemDescriptor
    {
        public static DiffViewEntryDescriptor GetItemDescriptor(DiffViewEntry entry)
        {
            return DiffViewEntryUtils.GetItemDescriptorFromEntry(entry);
        }

        public static DiffViewEntryDescriptor GetEntryDescriptor(Declaration declaration)
        {
            lock (mDescriptors)
            {
                DiffViewEntryDescriptor result;
                mDescriptors.TryGetValue(declaration.FileIdentifier ?? string.Empty, out result);
                return result;
            }
        }

        public static void Register(string fileIdentifier, DiffViewEntry entry)
        {
            lock (mDescriptors)
                mDescriptors[fileIdentifier] = GetItemDescriptor(entry);
        }

        static readonly Dictionary<string, DiffViewEntryDescriptor> mDescriptors =
            new Dictionary<string, DiffViewEntryDescriptor>();
    }
}

namespace Codice.CM.SemanticMerge.MultiFile
{
    public static class MultiFileSemanticDiffInfoUpdater
    {
        public static SemanticDiffInfo GetMultiFileDifferences(
            PlasticGui.WorkspaceWindow.Diff.DiffViewEntryDescriptor descriptor, SemanticDiffInfo multiFileDiffs)
        {
            DiffResult result = new DiffResult();
            result.Differences.AddRange(multiFileDiffs.DiffResult.Differences.Where(
                difference => IsInEntry(descriptor, difference)));

            return new SemanticDiffInfo(
                multiFileDiffs.SrcTree, multiFileDiffs.DstTree, multiFileDiffs.Language, result);
        }

        public static void UpdateWithMultiFileDifferences(
            PlasticGui.WorkspaceWindow.Diff.DiffViewEntryDescriptor descriptor,
            string path,
            SemanticDiffInfo semanticDiffInfo,
            DiffResult multiFileDiffResult)
        {
            semanticDiffInfo.DiffResult.Differences.AddRange(multiFileDiffResult.Differences.Where(
                difference => IsInEntry(descriptor, difference) &&
                    !semanticDiffInfo.DiffResult.Differences.Contains(difference)));
        }

        static bool IsInEntry(PlasticGui.WorkspaceWindow.Diff.DiffViewEntryDescriptor descriptor, Difference difference)
        {
            DiffChanged changed = difference as DiffChanged;

            return Matches(descriptor, difference.Declaration) ||
                (changed != null && Matches(descriptor, changed.BaseDeclaration));
        }

        static bool Matches(PlasticGui.WorkspaceWindow.Diff.DiffViewEntryDescriptor descriptor, Declaration declaration)
        {
            PlasticGui.WorkspaceWindow.Diff.DiffViewEntryDescriptor other =
                PlasticGui.Diff.Semantic.DeclarationItemDescriptor.GetEntryDescriptor(declaration);

            return other != null && other.ItemId == descriptor.ItemId && other.RevId == descriptor.RevId;
        }
    }
}
