/*
 * Tests BrowseRepositoryExplorerDialog on a repository where a first checkin adds five files and a
 * second deletes old.txt. Each test registers a handler that waits for the tree named
 * BrowseRepositoryTree to fill, then selects items or searches and clicks Ok or Cancel.
 * BrowseRepository then returns the chosen path, or null on Cancel. The tree is expected to show
 * the head of the main branch, so old.txt is absent.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Headless.XUnit;
using Avalonia.Input;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

using Xunit;

namespace Gluon.Tests
{
    public class BrowseRepositoryTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TreeShowsTheBranchHeadItemsAndOkReturnsTheSelectedPath()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();
            string[] shownRows = null;

            Ui.WhenDialogShown(owner, dialog => WhenTreeFilled(dialog, tree =>
            {
                // Rows are captured before any expansion: the root is already expanded and shows
                // src and readme.txt but not the deleted old.txt.
                shownRows = tree.Rows.Select(row => ((BrowseRepositoryTreeNode)row.Model).Node.Name).ToArray();
                ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)tree.Source).Expand(new IndexPath(0, 0));
                // After src, at (0, 0), is expanded, (0, 0, 1) is its second child, which the
                // asserted path shows is main.cs.
                tree.RowSelection.Select(new IndexPath(0, 0, 1));
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
            }));

            string path = BrowseRepositoryExplorerDialog.BrowseRepository(repInfo, GetMainBranch(repInfo), owner);

            Assert.Equal(new string[] { "/", "src", "readme.txt" }, shownRows);
            Assert.Equal("/src/main.cs", path);
        }

        [AvaloniaFact]
        public void ItemSearchFindsAnItemByNameIgnoringCaseAndSelectsItInTheTree()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();
            int resultsCount = 0;

            Ui.WhenDialogShown(owner, dialog => WhenTreeFilled(dialog, tree =>
            {
                TextBox searchField = Ui.Descendants<TextBox>(dialog)[0];
                // The upper-case text checks that the search matches button.cs regardless of case.
                searchField.Text = "BUTT";

                // The results table does not exist at first; the null-conditional yields null, and
                // null > 0 is false, so the wait goes on until results appear.
                Ui.When(() => GetResultsTable(dialog)?.Rows.Count > 0, () =>
                {
                    resultsCount = GetResultsTable(dialog).Rows.Count;
                    // Enter in the search field selects the found item in the tree, so Ok returns
                    // its path.
                    searchField.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
                    Ui.Click(Ui.ButtonWith(dialog, "Ok"));
                });
            }));

            string path = BrowseRepositoryExplorerDialog.BrowseRepository(repInfo, GetMainBranch(repInfo), owner);

            Assert.Equal(1, resultsCount);
            Assert.Equal("/src/ui/button.cs", path);
        }

        [AvaloniaFact]
        public void CancelReturnsNoPath()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();

            Ui.WhenDialogShown(owner, dialog => WhenTreeFilled(dialog, tree =>
            {
                tree.RowSelection.Select(new IndexPath(0, 1));
                Ui.Click(Ui.ButtonWith(dialog, "Cancel"));
            }));

            Assert.Null(BrowseRepositoryExplorerDialog.BrowseRepository(repInfo, GetMainBranch(repInfo), owner));
        }

        RepositoryInfo CreateRepository()
        {
            RepositoryInfo result = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), result.GetRepSpec());
            // Paths are relative to the workspace root; nested folders are created before each
            // file is written.
            string[] files = { "src/main.cs", "src/ui/button.cs", "src/ui/label.cs", "old.txt", "readme.txt" };

            foreach (string file in files)
            {
                string filePath = Path.Combine(wkInfo.ClientPath, file);
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, file);
            }

            Store.Open().Checkin(wkInfo, files, "first");
            File.Delete(Path.Combine(wkInfo.ClientPath, "old.txt"));
            // The deletion is checked in separately, so the head changeset no longer has old.txt.
            Store.Open().Checkin(wkInfo, new string[] { "old.txt" }, "old file deleted");
            return result;
        }

        static BranchInfo GetMainBranch(RepositoryInfo repInfo)
        {
            return Store.Open().GetBranch(repInfo.GetRepSpec(), BranchInfo.MAIN_BRANCH_NAME);
        }

        static void WhenTreeFilled(Window dialog, System.Action<TreeDataGrid> action)
        {
            TreeDataGrid tree = Ui.Descendants<TreeDataGrid>(dialog).First(t => t.Name == "BrowseRepositoryTree");
            // More than one row means the tree holds items beyond the root.
            Ui.When(() => tree.Rows.Count > 1, () => action(tree));
        }

        static TreeDataGrid GetResultsTable(Window dialog)
        {
            // Any visible TreeDataGrid not named BrowseRepositoryTree counts as the search results
            // table; before a search shows results this returns null.
            return Ui.Descendants<TreeDataGrid>(dialog).FirstOrDefault(
                t => t.Name != "BrowseRepositoryTree" && t.IsEffectivelyVisible);
        }
    }
}
