/*
 * Holds the result of a file search: the selected paths and one of five follow-up actions, one of
 * which is None.
 */
using System.Collections.Generic;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    internal class SearchFilesResult
    {
        internal enum Action
        {
            None,
            Select,
            Locate,
            Checkin,
            ExpandSubtree
        }

        internal List<string> SelectedPaths { get; set; }
        internal Action ResultAction { get; set; }
    }
}
