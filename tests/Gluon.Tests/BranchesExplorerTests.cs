/*
 * Tests BranchesExplorerDialog on a repository that has /main and its two children, task1 and
 * task2. AskForBranches builds the repository, workspace and branches, and registers a handler
 * that waits for rows and then runs the test's action. It then opens the dialog and returns its
 * result. The dialog shows a flat list or a tree, as set by PlasticGuiConfig's
 * BranchesViewAsATree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;

using Xunit;

namespace Gluon.Tests
{
    public class BranchesExplorerTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheTreeShowsTheBranchesUnderTheirParentAndOkReturnsTheSelectedOne()
        {
            // Tree mode is saved before the dialog opens, so its only top-level row is /main.
            PlasticGuiConfig.Get().Configuration.BranchesViewAsATree = true;
            PlasticGuiConfig.Get().Save();

            List<BranchInfo> result = AskForBranches(dialog =>
            {
                Assert.Equal(new[] { "/main" }, ShownBranches(dialog));
                Assert.Equal(new[] { "/main/task1", "/main/task2" }, ChildrenOf(dialog.Table.Rows[0].Model));

                ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)dialog.Table.Source).Expand(new IndexPath(0));
                dialog.Table.RowSelection.Select(new IndexPath(0, 1));
                Ui.Click(dialog.OkButton);
            });

            Assert.Equal("/main/task2", Assert.Single(result).Name);
        }

        [AvaloniaFact]
        public void TheViewModeSwitchesBetweenTheFlatListAndTheTree()
        {
            AskForBranches(dialog =>
            {
                // With no saved setting the dialog shows the flat list with all three branches as
                // rows.
                Assert.Equal(new[] { "/main", "/main/task1", "/main/task2" }, ShownBranches(dialog));

                // The second toggle in the view mode panel switches to the tree, as the next
                // assert shows.
                Ui.Click(Ui.Descendants<ToggleButton>(Ui.Descendants<BranchesViewModePanel>(dialog)[0])[1]);

                Assert.Equal(new[] { "/main" }, ShownBranches(dialog));
                Ui.Click(dialog.CancelButton);
            });

            // The mode switch is saved to the configuration, not only applied to the open dialog.
            Assert.True(PlasticGuiConfig.Get().Configuration.BranchesViewAsATree);
        }

        [AvaloniaFact]
        public void CancelReturnsNoBranch()
        {
            List<BranchInfo> result = AskForBranches(dialog =>
            {
                // A row is selected before Cancel to show that the selection is not returned.
                dialog.Table.RowSelection.Select(new IndexPath(1));
                Ui.Click(dialog.CancelButton);
            });

            Assert.Null(result);
        }

        List<BranchInfo> AskForBranches(System.Action<BranchesExplorerDialog> action)
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            Store.Open().CreateBranch(repSpec, "/main", "task1", "menu");
            Store.Open().CreateBranch(repSpec, "/main", "task2", "levels");

            Window owner = Ui.ShowOwner();
            Ui.WhenDialogShown(owner, dialog =>
            {
                BranchesExplorerDialog explorer = (BranchesExplorerDialog)dialog;
                Ui.RunJobsUntil(() => explorer.Table.Rows.Count > 0);
                action(explorer);
            });

            // The query names the repository through its spec's string form.
            return BranchesExplorerDialog.AskForBranchesInWorkspace(owner, wkInfo,
                string.Format("find branch on repository '{0}'", repSpec), new GuiHelpEvents());
        }

        static string[] ShownBranches(BranchesExplorerDialog dialog)
        {
            // Only visible rows are read, so in tree mode the collapsed children of /main are not
            // listed.
            return Enumerable.Range(0, dialog.Table.Rows.Count)
                .Select(i => ((BranchTreeNode)dialog.Table.Rows[i].Model).BranchInfo.Name)
                .ToArray();
        }

        static string[] ChildrenOf(object node)
        {
            return ((IPlasticTreeNode)node).GetChildren()
                .Select(child => ((BranchTreeNode)child).BranchInfo.Name)
                .ToArray();
        }
    }
}
