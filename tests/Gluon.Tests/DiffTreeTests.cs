/*
 * Builds a repository with two checkins, computes the differences of the second changeset and
 * shows them in a PlasticTree configured from DiffTreeDefinition. CreateChangesetDiff yields one
 * changed, one added and one deleted file. ShowDiffTree groups them into categories, fills the
 * rows and hosts the tree in a shown window. Tests check the row order and selection, restoring
 * the deleted file through a dialog adapter, and the toolbar's mode selector and filter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using AppUiFramework.DataGrid.Tree;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using Xunit;

namespace Gluon.Tests
{
    public class DiffTreeTests : TempConfigDir
    {
        [AvaloniaFact]
        public void ChangesetDiffIsListedUnderItsCategoriesAndTheSelectedEntryIsReturned()
        {
            RepositoryInfo repInfo = CreateChangesetDiff(out WorkspaceInfo wkInfo, out List<ClientDiff> diffs);
            PlasticTree<ClientDiffInfo> tree = ShowDiffTree(diffs);

            // Each category row carries its entry count and is followed by its file, so every
            // category is expanded as filled.
            Assert.Equal(
                new string[] { "Changed (1)", "/a.txt", "Added (1)", "/c.txt", "Deleted (1)", "/b.txt" },
                tree.Tree.Rows.Select(row => GetPathText((IPlasticTreeNode)row.Model)).ToArray());
            // The default selection lands on the first file entry rather than on a category row.
            Assert.Equal("/a.txt", tree.GetSelectedNode().PathString);

            // The descriptor identifies the entry by repository id and the revision id of /b.txt's
            // difference; SelectEntry returns the matched node and moves the selection onto it
            // alone.
            ClientDiffInfo deleted = (ClientDiffInfo)DiffTreeSelection.SelectEntry(
                tree.Tree, new DiffViewEntryDescriptor(repInfo.Id, -1, GetDiff(diffs, "/b.txt").RevInfo.Id));

            Assert.Equal("/b.txt", deleted.PathString);
            Assert.Same(deleted, Assert.Single(tree.GetSelectedNodes()));
        }

        [AvaloniaFact]
        public void RestoreRefusesATakenPathAndWritesTheDeletedRevisionContentAtTheChosenOneAndACancelEndsSilently()
        {
            CreateChangesetDiff(out WorkspaceInfo wkInfo, out List<ClientDiff> diffs);
            PlasticTree<ClientDiffInfo> tree = ShowDiffTree(diffs);
            ClientDiffInfo deleted = (ClientDiffInfo)TreeOperations.GetFirstItemThatMatches(
                tree.Tree, node => node is ClientDiffInfo diff && diff.PathString == "/b.txt");
            // The restored folder is never created by the test, so reading the file afterwards
            // shows that the restore made it.
            string restorePath = Path.Combine(wkInfo.ClientPath, "restored", "b.txt");
            int undeletes = 0;

            Window owner = Ui.ShowOwner();
            // The handler cancels the first prompt, and the counter staying at zero shows the
            // completion callback did not run.
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(dialog, "Cancel")));
            UndeleteClientDiffsOperation.UndeleteToSpecifiedPaths(
                wkInfo, new List<ClientDiffInfo> { deleted }, null, null,
                new RestorePathDialog(owner), null, null, null, () => undeletes++);
            Assert.Equal(0, undeletes);

            Ui.WhenDialogShown(owner, dialog =>
            {
                TextBox pathTextBox = Ui.Descendants<TextBox>(dialog)[0];
                // a.txt already exists in the workspace, so Ok on this path is refused and the
                // dialog must still be visible.
                pathTextBox.Text = Path.Combine(wkInfo.ClientPath, "a.txt");
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
                Assert.True(dialog.IsVisible);

                pathTextBox.Text = restorePath;
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
            });

            UndeleteClientDiffsOperation.UndeleteToSpecifiedPaths(
                wkInfo, new List<ClientDiffInfo> { deleted }, null, null,
                new RestorePathDialog(owner), null, null, null, () => undeletes++);

            // b1 is the content b.txt had in the first checkin, the revision the second checkin
            // deleted.
            Assert.Equal("b1", File.ReadAllText(restorePath));
            Assert.Equal(1, undeletes);
        }

        [AvaloniaFact]
        public void ModeSelectorNotifiesTheChosenModeAndTheFilterNarrowsTheTree()
        {
            CreateChangesetDiff(out WorkspaceInfo wkInfo, out List<ClientDiff> diffs);
            PlasticTree<ClientDiffInfo> tree = ShowDiffTree(diffs);
            ModeListener listener = new ModeListener();

            // Both toolbars share the tree and listener; only the window variant gets a mode
            // selector and a find in files button, as the assertions below check.
            DiffToolbarArea windowToolbar = DiffToolbarArea.BuildForDiffWindow(tree, tree.Tree, null, listener);
            DiffToolbarArea embeddedToolbar = DiffToolbarArea.BuildForEmbeddedView(tree, tree.Tree, null, listener);
            ((Window)tree.Tree.Parent).Content = new StackPanel { Children = { windowToolbar, embeddedToolbar } };

            // The second segment maps to DIFF_CHANGESET_BY_CHANGESET, and one click produces one
            // listener notification.
            Ui.Click(Ui.Descendants<ToggleButton>(windowToolbar.DiffModeSelector)[1]);
            embeddedToolbar.FilterEntry.Text = "c.txt";
            // Running pending jobs lets the filter text reach the tree before its rows are read.
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(1, listener.Changes);
            Assert.Equal(DiffModeSelector.DIFF_CHANGESET_BY_CHANGESET, windowToolbar.DiffModeSelector.SelectedSegment);
            Assert.NotNull(windowToolbar.FindInFilesButton);
            Assert.Null(embeddedToolbar.DiffModeSelector);
            Assert.Null(embeddedToolbar.FindInFilesButton);
            // Only c.txt matches, so just the Added category and its entry remain.
            Assert.Equal(new string[] { "Added (1)", "/c.txt" },
                tree.Tree.Rows.Select(row => GetPathText((IPlasticTreeNode)row.Model)).ToArray());
        }

        /// <summary>
        /// The first checkin writes a1 and b1; the second changes a.txt, adds c.txt and deletes
        /// b.txt from disk while still listing it. That gives one Changed, one Added and one
        /// Deleted difference, taken for the second changeset only.
        /// </summary>
        RepositoryInfo CreateChangesetDiff(out WorkspaceInfo wkInfo, out List<ClientDiff> diffs)
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            RepositorySpec repSpec = repInfo.GetRepSpec();
            wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);

            WriteFile(wkInfo, "a.txt", "a1");
            WriteFile(wkInfo, "b.txt", "b1");
            Store.Open().Checkin(wkInfo, new string[] { "a.txt", "b.txt" }, "first");

            WriteFile(wkInfo, "a.txt", "a2");
            WriteFile(wkInfo, "c.txt", "c1");
            File.Delete(Path.Combine(wkInfo.ClientPath, "b.txt"));
            long changesetId = Store.Open().Checkin(
                wkInfo, new string[] { "a.txt", "b.txt", "c.txt" }, "second").ChangesetId;

            diffs = new GetDifferences().ForChangesets(
                repSpec, Store.Open().GetChangeset(repSpec, changesetId), null);
            return repInfo;
        }

        /// <summary>
        /// The returned tree is hosted in a new shown Window, which lets tests replace that
        /// window's content through Tree.Parent.
        /// </summary>
        static PlasticTree<ClientDiffInfo> ShowDiffTree(List<ClientDiff> diffs)
        {
            PlasticTree<ClientDiffInfo> result = new PlasticTree<ClientDiffInfo>(
                DiffTreeDefinition.BuildColumns(),
                DiffTreeDefinition.BuildCellRenderFunction(new ViewedDiffs()),
                DiffTreeDefinition.BuildSearchValueFunction(),
                DiffTreeDefinition.BuildExpandFunction(),
                DiffTreeDefinition.BuildDefaultSelectionFunction(),
                null,
                new DiffTreeDefinition.EqualityComparer(),
                DiffTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffTreeEmptyMessage),
                true,
                DiffTreeDefinition.NAME,
                new Avalonia.Thickness(0, 1, 0, 0));

            DiffTree diffTree = new DiffTree();
            // Categories are built from the diffs first; filling the tree from them also selects
            // the default row, as the first test shows.
            diffTree.BuildCategories(new DiffViewDifferencesSet(diffs), new BranchResolver());
            result.FillItemsAndSelectRows(diffTree, null, null);

            new Window { Content = result.Tree }.Show();
            return result;
        }

        /// <summary>
        /// The search value function doubles as the row label, giving "Changed (1)" for a category
        /// and "/a.txt" for a file.
        /// </summary>
        static string GetPathText(IPlasticTreeNode node)
        {
            return DiffTreeDefinition.BuildSearchValueFunction()(node);
        }

        static Codice.CM.Common.Merge.Difference GetDiff(List<ClientDiff> diffs, string path)
        {
            return diffs.First(diff => diff.Path == path).DiffWithMount.Difference;
        }

        static void WriteFile(WorkspaceInfo wkInfo, string name, string content)
        {
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, name), content);
        }

        /// <summary>
        /// Adapts GetRestorePathDialog to the interface the undelete operation asks for, supplying
        /// the owner window the test watches for dialogs.
        /// </summary>
        class RestorePathDialog : UndeleteClientDiffsOperation.IGetRestorePathDialog
        {
            internal RestorePathDialog(Window owner)
            {
                mOwner = owner;
            }

            GetRestorePathData UndeleteClientDiffsOperation.IGetRestorePathDialog.GetRestorePath(
                string wkPath, string restorePath, string explanation, bool isDirectory, bool showSkipButton)
            {
                return GetRestorePathDialog.GetRestorePath(wkPath, restorePath, explanation, showSkipButton, mOwner);
            }

            readonly Window mOwner;
        }

        /// <summary>
        /// Counts mode changes so the test can require exactly one notification per click.
        /// </summary>
        class ModeListener : DiffModeSelector.IDiffModeListener
        {
            internal int Changes { get; private set; }

            void DiffModeSelector.IDiffModeListener.SelectedSegmentChanged()
            {
                Changes++;
            }
        }
    }
}
