/*
 * Finds diff nodes in a tree grid, either by repository and revision id or by a
 * DiffViewEntryDescriptor, and returns the first match or its index through TreeOperations. Each
 * lookup builds a predicate. Xlink descriptors match on mount point and xlink GUID. Every other
 * lookup matches a ClientDiffInfo whose changed revision or base revision satisfies
 * CompareRevisionInfo. Nodes that are not ClientDiffInfo never match.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.DataGrid.Tree;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal static partial class FindClientDiff
    {
        internal static IPlasticTreeNode ByRevision(
            TreeDataGrid tree, RepId repId, long revisionId)
        {
            return TreeOperations.GetFirstItemThatMatches(
                tree, MatchByRevision(repId, revisionId));
        }

        internal static IPlasticTreeNode ByDescriptor(
            TreeDataGrid tree, DiffViewEntryDescriptor descriptor)
        {
            return TreeOperations.GetFirstItemThatMatches(
                tree, MatchByDescriptor(descriptor));
        }

        /// <summary>
        /// Uses the same predicate as ByDescriptor but returns the node's position in the grid
        /// instead of the node.
        /// </summary>
        internal static int IndexByDescriptor(
            TreeDataGrid tree, DiffViewEntryDescriptor descriptor)
        {
            return TreeOperations.GetFirstIndexThatMatches(
                tree, MatchByDescriptor(descriptor));
        }

        static Func<IPlasticTreeNode, bool> MatchByRevision(
            RepId repId, long revisionId)
        {
            // -1L goes into the item-id slot that descriptor lookups fill with descriptor.ItemId;
            // only the repository and revision come from the caller.
            return node => MatchesRevisionInfo(node,
                revInfo => CompareRevisionInfo(revInfo, repId, -1L, revisionId));
        }

        static Func<IPlasticTreeNode, bool> MatchByDescriptor(
            DiffViewEntryDescriptor descriptor)
        {
            return node =>
            {
                // Xlink descriptors are tested first because they are matched by mount and GUID,
                // not by revision ids.
                if (descriptor is DiffViewXlinkEntryDescriptor xlinkEntryDescriptor)
                {
                    return MatchesXlink(node,
                        diffWithMount => CompareXlink(
                            diffWithMount, xlinkEntryDescriptor.Mount,
                            xlinkEntryDescriptor.XlinkGUID));
                }

                return MatchesRevisionInfo(node,
                    revInfo => CompareRevisionInfo(
                        revInfo,
                        descriptor.RepId,
                        descriptor.ItemId,
                        descriptor.RevId));
            };
        }

        static bool MatchesRevisionInfo(IPlasticTreeNode node, Func<RevisionInfo, bool> matches)
        {
            if (!(node is ClientDiffInfo))
                return false;

            ClientDiffInfo clientDiffInfo = (ClientDiffInfo)node;

            // Either side of the difference counts, so a node matches when its changed revision or
            // its base revision fits the predicate.
            return matches(clientDiffInfo.DiffWithMount.Difference.RevInfo)
                || matches(clientDiffInfo.DiffWithMount.Difference.Base);
        }

        static bool MatchesXlink(IPlasticTreeNode node, Func<DiffWithMount, bool> matches)
        {
            if (!(node is ClientDiffInfo))
                return false;

            return matches(((ClientDiffInfo)node).DiffWithMount);
        }

        static bool CompareXlink(
            DiffWithMount diffWithMount,
            MountPoint mount,
            Guid xlinkGUID)
        {
            if (diffWithMount == null)
                return false;

            // The mount must be equal as well as the GUID, so the same xlink under two different
            // mount points matches different nodes.
            if (!diffWithMount.Mount.Mount.Equals(mount))
                return false;

            // Only xlink-changed differences carry an xlink; any other kind of difference under
            // the same mount fails the match.
            DiffXlinkChanged diffXLinkChanged = diffWithMount.Difference as DiffXlinkChanged;
            if (diffXLinkChanged == null)
                return false;

            return diffXLinkChanged.Xlink.GUID.Equals(xlinkGUID);
        }
    }
}
