/*
 * Drives Gluon's incoming changes view against two workspaces of one repository. wk1 checks every
 * file in twice, first as "content of <name>" and then as "theirs", and wk2, created between the
 * two checkins, writes "mine" into the chosen files. Those files become conflicts and the rest are
 * plain incoming changes. The test class stands in for the status bar, the incoming-changes
 * notifier and the merge tool launcher: the notifications do nothing, while each tool launch
 * records "<tool> <extension>" in mLaunched and writes "merged <extension>" as the result. Tests
 * either tick changes and click Update, or select one row and run a merge operation, then read the
 * files back from wk2.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;

using Xunit;

namespace Gluon.Tests
{
    public class IncomingChangesMergeTests : TempConfigDir,
        NotifyStatusBar.INotify, IUpdateIncomingChanges, XMergeLauncher.ILaunchTool
    {
        [AvaloniaFact]
        public void UpdateKeepsLocalEditsAndAMergedConflictBecomesALocalChangeOnTheHead()
        {
            // a.txt is edited on wk2 and so conflicts, while b.txt is a plain incoming change.
            WorkspaceInfo wk2 = CheckinOnWk1AndEditOnWk2(new[] { "a.txt", "b.txt" }, "a.txt");
            IncomingChangesView view = ShowView(wk2);

            // Updating everything brings in b.txt but leaves the locally edited a.txt as "mine".
            Update(view, Changes(view));
            Assert.Equal("theirs", Read(wk2, "b.txt"));
            Assert.Equal("mine", Read(wk2, "a.txt"));

            // Merging both contributors of a .txt conflict goes to the xmerge launcher, whose fake
            // result replaces the file.
            MergeSelected(view, "/a.txt", ((IIncomingChangesViewMenuOperations)view).MergeContributors);

            Assert.Equal("merged .txt", Read(wk2, "a.txt"));
            Assert.Equal(new[] { "xmerge .txt" }, mLaunched);
            // After the merge the workspace sits on the branch head, so the merged file counts as
            // a local change. The closing checkin would throw InvalidOperationException if the
            // workspace were still behind, as LocalStoreTests shows for a stale checkin.
            Assert.Equal(
                Store.Open().GetBranchHead(wk2).ChangesetId, Store.Open().GetWorkspaceChangeset(wk2).ChangesetId);
            Store.Open().Checkin(wk2, new[] { "a.txt" }, "merged");
        }

        [AvaloniaFact]
        public void UpdateLeavesUntickedLocallyChangedAndUnloadedItemsAlone()
        {
            // Only b.txt is edited locally, and d.txt is left out of the loaded paths, so it
            // counts as unloaded.
            WorkspaceInfo wk2 = CheckinOnWk1AndEditOnWk2(new[] { "a.txt", "b.txt", "c.txt", "d.txt" }, "b.txt");
            Store.Open().SetLoadedPaths(wk2, new List<string> { "/a.txt", "/b.txt", "/c.txt" });
            IncomingChangesView view = ShowView(wk2);

            // Every change except c.txt is ticked.
            Update(view, Changes(view).Where(change => change.GetPath() != "/c.txt").ToList());

            // a.txt is updated, b.txt keeps its local edit, c.txt stays at its first content
            // because it was unticked, and the unloaded d.txt is never written.
            Assert.Equal(new[] { "theirs", "mine", "content of c.txt" }, new[] { "a.txt", "b.txt", "c.txt" }.Select(
                name => Read(wk2, name)));
            Assert.False(File.Exists(Path.Combine(wk2.ClientPath, "d.txt")));
            // After the update, only the locally changed b.txt and the unticked c.txt are still
            // listed as incoming.
            Assert.Equal(new[] { "/b.txt", "/c.txt" }, Changes(view).Select(change => change.GetPath()));
            Assert.Equal(new[] { Path.Combine(wk2.ClientPath, "b.txt") }, GetStatus.ForWorkspace(
                wk2, WorkspaceStatusOptions.Changed, null).Changes.Select(change => change.Path));
        }

        [AvaloniaFact]
        public void EachConflictGoesToItsToolOrTakesTheSideAsked()
        {
            // Each extension selects a tool: .cs goes to semantic merge, .bin to binary merge, and
            // .txt to the plain merge tool or to a chosen side. Every file is edited on wk2, so
            // all four conflict.
            string[] files = { "k.cs", "z.bin", "s.txt", "w.txt" };
            WorkspaceInfo wk2 = CheckinOnWk1AndEditOnWk2(files, files);
            IncomingChangesView view = ShowView(wk2);
            IIncomingChangesViewMenuOperations operations = view;

            MergeSelected(view, "/k.cs", operations.MergeContributors);
            MergeSelected(view, "/z.bin", operations.MergeContributors);
            // Two of the four conflicts are resolved at this point, and the view shows that
            // progress as "2/4".
            Assert.Contains("2/4", Ui.Descendants<TextBlock>(view).Select(text => text.Text));
            // Keeping either side resolves without any tool, so mLaunched ends with only the two
            // tool merges; the source side gives "theirs" and the workspace side gives "mine".
            MergeSelected(view, "/s.txt", operations.MergeKeepingSourceChanges);
            MergeSelected(view, "/w.txt", operations.MergeKeepingWorkspaceChanges);

            Assert.Equal(new[] { "semanticmerge .cs", "binmerge .bin" }, mLaunched);
            Assert.Equal(
                new[] { "merged .cs", "merged .bin", "theirs", "mine" }, files.Select(name => Read(wk2, name)));
            Assert.Empty(IncomingChangesTree.Calculate(wk2).GetChanges());
        }

        /// <summary>
        /// The order matters: wk2 is created after the first checkin, so it holds the first
        /// contents. wk2 is edited before wk1's second checkin. Because editedOnWk2 is params, one
        /// name or a whole array can be passed.
        /// </summary>
        WorkspaceInfo CheckinOnWk1AndEditOnWk2(string[] files, params string[] editedOnWk2)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wk1 = store.CreateWorkspace("wk1", Path.Combine(TempDir, "wk1"), repSpec);

            foreach (string file in files)
                Write(wk1, file, "content of " + file);

            store.Checkin(wk1, files, "first");
            WorkspaceInfo result = store.CreateWorkspace("wk2", Path.Combine(TempDir, "wk2"), repSpec);

            foreach (string file in files)
                Write(wk1, file, "theirs");

            foreach (string file in editedOnWk2)
                Write(result, file, "mine");

            store.Checkin(wk1, files, "second");
            return result;
        }

        /// <summary>
        /// The view gets this test object as notifier and launcher, with null for collaborators
        /// these tests leave unused. It is shown in its own Window, and the method returns once at
        /// least one change is listed.
        /// </summary>
        IncomingChangesView ShowView(WorkspaceInfo wkInfo)
        {
            IncomingChangesView result = new IncomingChangesView(
                wkInfo, Ui.ShowOwner(), new ViewHost(), null, null, this, null, null,
                new IncomingChangesViewLogic.ApplyGluonWorkspaceLocalChanges(),
                new IncomingChangesViewLogic.OutOfDateItemsOperations(),
                new IncomingChangesViewLogic.GetWorkingBranch(),
                new XMergeLauncher(this), null, new NotifyStatusBar(ViewType.IncomingChangesView, this));
            new Window { Content = result }.Show();
            Ui.RunJobsUntil(() => Changes(result).Count > 0);
            return result;
        }

        /// <summary>
        /// Only the passed changes are ticked; the view is refreshed before the localized Update
        /// button is clicked.
        /// </summary>
        static void Update(IncomingChangesView view, List<IncomingChangeInfo> ticked)
        {
            ticked.ForEach(change => change.IsChecked = true);
            view.AutoRefresh();
            Ui.Click(Ui.ButtonWith(view, PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton)));
        }

        /// <summary>
        /// The row is addressed as child index under the first root node, using the change's
        /// position in the flattened Changes list, so this assumes all changes sit under one
        /// top-level node. The method returns once the path has left the list.
        /// </summary>
        static void MergeSelected(IncomingChangesView view, string path, System.Action merge)
        {
            Source(view).RowSelection.Clear();
            Source(view).RowSelection.Select(
                new IndexPath(0, Changes(view).FindIndex(change => change.GetPath() == path)));
            merge();
            Ui.RunJobsUntil(() => Changes(view).All(change => change.GetPath() != path));
        }

        /// <summary>
        /// Flattens the children of each top-level node. Before the grid or its source exists it
        /// returns an empty list, so the polling waits can start before the view is built.
        /// </summary>
        static List<IncomingChangeInfo> Changes(IncomingChangesView view)
        {
            IEnumerable<IPlasticTreeNode> nodes = Source(view)?.Items ?? Enumerable.Empty<IPlasticTreeNode>();
            return nodes.SelectMany(node => node.GetChildren()).OfType<IncomingChangeInfo>().ToList();
        }

        static HierarchicalTreeDataGridSource<IPlasticTreeNode> Source(IncomingChangesView view)
        {
            return Ui.Descendants<TreeDataGrid>(view).FirstOrDefault()?.Source
                as HierarchicalTreeDataGridSource<IPlasticTreeNode>;
        }

        /// <summary>
        /// For .bin files a leading NUL character is written; Read trims leading NULs, so every
        /// file compares as its plain text.
        /// </summary>
        static void Write(WorkspaceInfo wkInfo, string name, string text)
        {
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, name), name.EndsWith(".bin") ? "\0" + text : text);
        }

        static string Read(WorkspaceInfo wkInfo, string name)
        {
            return File.ReadAllText(Path.Combine(wkInfo.ClientPath, name)).TrimStart('\0');
        }

        bool XMergeLauncher.ILaunchTool.LaunchSemanticMergeTool(MergeToolInfo toolInfo)
        {
            return Merged("semanticmerge", toolInfo);
        }

        bool XMergeLauncher.ILaunchTool.LaunchBinMergeTool(MergeToolInfo toolInfo)
        {
            return Merged("binmerge", toolInfo);
        }

        bool XMergeLauncher.ILaunchTool.LaunchMergeTool(MergeToolInfo toolInfo)
        {
            return Merged("xmerge", toolInfo);
        }

        /// <summary>
        /// The extension comes from the right contributor's file name, giving entries such as
        /// "binmerge .bin". Returning true reports the merge as done.
        /// </summary>
        bool Merged(string tool, MergeToolInfo toolInfo)
        {
            string extension = Path.GetExtension(toolInfo.Right.FileName);
            mLaunched.Add(tool + " " + extension);
            File.WriteAllText(toolInfo.ResultFile, "merged " + extension);
            return true;
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
        }

        void IUpdateIncomingChanges.Show(
            WorkspaceInfo wkInfo, string infoText, string actionText, string tooltipText, Severity severity)
        {
        }

        void IUpdateIncomingChanges.Hide(WorkspaceInfo wkInfo)
        {
        }

        /// <summary>
        /// Tool launches in the order they happened.
        /// </summary>
        readonly List<string> mLaunched = new List<string>();
    }
}
