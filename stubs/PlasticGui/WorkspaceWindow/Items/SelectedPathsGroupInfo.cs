// Stand-in for PlasticGui's selection of workspace items: each selected path with its kind and state, which the item
// menus read to decide what they offer.
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class SelectedPathInfo
    {
        public readonly string Path;
        public readonly bool IsDirectory;
        public readonly bool IsPrivate;
        public readonly bool IsChanged;
        public readonly bool IsRoot;
        public readonly bool IsCheckedOut;

        public SelectedPathInfo(
            string path, bool bIsDirectory, bool bIsPrivate, bool bIsChanged, bool bIsRoot, bool bIsCheckedOut = false)
        {
            Path = path;
            IsDirectory = bIsDirectory;
            IsPrivate = bIsPrivate;
            IsChanged = bIsChanged;
            IsRoot = bIsRoot;
            IsCheckedOut = bIsCheckedOut;
        }
    }

    public class SelectedPathsGroupInfo
    {
        public readonly string WorkspacePath;
        public readonly List<SelectedPathInfo> SelectedPaths;

        public int SelectedCount { get { return SelectedPaths.Count; } }
        public bool IsAnyDirectorySelected { get { return SelectedPaths.Any(path => path.IsDirectory); } }
        public bool IsAnyPrivateSelected { get { return SelectedPaths.Any(path => path.IsPrivate); } }
        public bool IsAnyControlledSelected { get { return SelectedPaths.Any(path => !path.IsPrivate); } }
        public bool IsRootSelected { get { return SelectedPaths.Any(path => path.IsRoot); } }

        public SelectedPathsGroupInfo(string wkPath, List<SelectedPathInfo> selectedPaths)
        {
            WorkspacePath = wkPath;
            SelectedPaths = selectedPaths;
        }
    }
}
