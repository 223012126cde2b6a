/*
 * Opens a diff window. Both public entry points go through LaunchXDiff, which constructs an
 * XDiffWindow with the comparison method, the listener and an optional changeset action,
 * initializes it with the data and shows it. ForMergeToolInfo builds the data and takes the
 * comparison method from the merge tool info; ForDiffViewerData passes no changeset action.
 */
using System;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

namespace XMergeAvalonia
{
    public static class LaunchXDiffWindow
    {
        public static void ForMergeToolInfo(
            MergeToolInfo mergeToolInfo,
            IComparisonMethodListener comparisonMethodSaver,
            Action<long> openChangesetAction = null)
        {
            LaunchXDiff(
                DiffViewerData.From(mergeToolInfo),
                mergeToolInfo.ComparisonMethod,
                comparisonMethodSaver,
                openChangesetAction);
        }

        internal static void ForDiffViewerData(
            DiffViewerData data,
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver)
        {
            LaunchXDiff(
                data,
                comparisonMethod,
                comparisonMethodSaver,
                null);
        }

        static void LaunchXDiff(
            DiffViewerData data,
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver,
            Action<long> openChangesetAction)
        {
            XDiffWindow window = new XDiffWindow(
                comparisonMethod, comparisonMethodSaver, openChangesetAction);

            // Initialize runs before Show, so the window already has its data when it first
            // appears.
            window.Initialize(data);

            window.Show();
        }
    }
}
