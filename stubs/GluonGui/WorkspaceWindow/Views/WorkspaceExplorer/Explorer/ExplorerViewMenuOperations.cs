// Stand-in for GluonGui's workspace explorer menu logic: the operations the explorer's context menu runs, and which of
// them the selected items allow (by loaded, private, checked out, file or directory).
using System;
using System.Linq;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public interface IExplorerViewMenuOperations
    {
        SelectedPathsGroupInfo GetSelectedPathsGroupInfo();
        void Add();
        void AddRecursive();
        void DiffWithPrevious();
        void Checkin();
        void Checkout();
        void LockAndCheckout();
        void CheckoutRecursive();
        void UndoCheckout();
        void UndoChanges();
        void Update();
        void Rename();
        void CopyFilePath(bool relativePath);
        void Cut();
        void Paste();
        void Delete();
        void NewFile();
        void NewDirectory();
        void HidePrivateItems();
        void ShowPrivateItems();
        void IncludePrivateItemsSize();
        void ExcludePrivateItemsSize();
        void SwitchViewMode();
    }

    [Flags]
    public enum ExplorerViewMenuOperations
    {
        None = 0,
        Add = 1 << 0,
        AddRecursive = 1 << 1,
        Checkin = 1 << 2,
        Checkout = 1 << 3,
        LockAndCheckout = 1 << 4,
        CheckoutRecursive = 1 << 5,
        UndoCheckout = 1 << 6,
        UndoChanges = 1 << 7,
        Update = 1 << 8,
        DiffWithPrevious = 1 << 9,
        CopyFilePath = 1 << 10,
        Cut = 1 << 11,
        Paste = 1 << 12,
        Rename = 1 << 13,
        Delete = 1 << 14,
        NewFile = 1 << 15,
        NewDirectory = 1 << 16,
        HidePrivate = 1 << 17,
        ExcludePrivateSizes = 1 << 18
    }

    public static class ExplorerViewMenuUpdater
    {
        public static ExplorerViewMenuOperations GetAvailableMenuOperations(SelectedPathsGroupInfo info)
        {
            ExplorerViewMenuOperations result =
                ExplorerViewMenuOperations.HidePrivate | ExplorerViewMenuOperations.ExcludePrivateSizes;

            if (info.SelectedCount == 0)
                return result;

            return result | ForPrivate(info) | ForControlled(info) | ForAny(info) | ForSingle(info);
        }

        static ExplorerViewMenuOperations ForPrivate(SelectedPathsGroupInfo info)
        {
            if (!info.IsAnyPrivateSelected)
                return ExplorerViewMenuOperations.None;

            return ExplorerViewMenuOperations.Add | ExplorerViewMenuOperations.Checkin |
                (info.IsAnyDirectorySelected ? ExplorerViewMenuOperations.AddRecursive : ExplorerViewMenuOperations.None) |
                (info.SelectedPaths.Any(path => path.IsChanged) ?
                    ExplorerViewMenuOperations.UndoChanges : ExplorerViewMenuOperations.None);
        }

        static ExplorerViewMenuOperations ForControlled(SelectedPathsGroupInfo info)
        {
            if (info.IsAnyPrivateSelected)
                return ExplorerViewMenuOperations.None;

            ExplorerViewMenuOperations result = ExplorerViewMenuOperations.Checkout | ExplorerViewMenuOperations.Update;

            if (info.IsAnyDirectorySelected)
                result |= ExplorerViewMenuOperations.CheckoutRecursive;

            if (info.SelectedPaths.Any(path => path.IsChanged))
                result |= ExplorerViewMenuOperations.Checkin |
                    ExplorerViewMenuOperations.UndoCheckout | ExplorerViewMenuOperations.UndoChanges;

            if (info.SelectedPaths.Any(path => path.IsCheckedOut))
                result |= ExplorerViewMenuOperations.UndoCheckout | ExplorerViewMenuOperations.UndoChanges;

            return result;
        }

        static ExplorerViewMenuOperations ForAny(SelectedPathsGroupInfo info)
        {
            if (info.IsRootSelected)
                return ExplorerViewMenuOperations.CopyFilePath;

            return ExplorerViewMenuOperations.CopyFilePath |
                ExplorerViewMenuOperations.Cut | ExplorerViewMenuOperations.Delete;
        }

        static ExplorerViewMenuOperations ForSingle(SelectedPathsGroupInfo info)
        {
            if (info.SelectedCount != 1)
                return ExplorerViewMenuOperations.None;

            SelectedPathInfo path = info.SelectedPaths[0];

            if (path.IsDirectory)
                return ExplorerViewMenuOperations.NewFile | ExplorerViewMenuOperations.NewDirectory |
                    (MoveOperation.IsAnyPathCut() && !path.IsPrivate ?
                        ExplorerViewMenuOperations.Paste : ExplorerViewMenuOperations.None) |
                    (path.IsRoot ? ExplorerViewMenuOperations.None : ExplorerViewMenuOperations.Rename);

            return ExplorerViewMenuOperations.Rename | (path.IsPrivate ? ExplorerViewMenuOperations.None :
                ExplorerViewMenuOperations.LockAndCheckout | ExplorerViewMenuOperations.DiffWithPrevious);
        }
    }
}
