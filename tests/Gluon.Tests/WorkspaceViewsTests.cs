/*
 * Headless Avalonia tests that build a real repository and workspace, check in file versions, then
 * host the history, annotate and shelves views in a window. Each test pumps the UI job loop until
 * the view's editors or text blocks show the expected content. The test class implements the
 * listener, progress, refresh, check-in-view and merge-tool interfaces the views call back into,
 * mostly as no-ops. OnShelvesetApplied stores the error list that tests poll for, and
 * LaunchMergeTool writes or declines a merge result depending on mbSaveMerge. Each test calls
 * CheckinEach first, because it fills the fields with the repository, workspace and shown window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaEdit;

using Codice.Client.BaseCommands;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.History;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

using Xunit;

namespace Gluon.Tests
{
    public class WorkspaceViewsTests : TempConfigDir,
        ICloseSideViewListener,
        ShelvesView.IDiffViewContainer,
        GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ICheckinView,
        IProgressOperationHandler, IUpdateProgress, IRefreshableView, IRefreshView, XMergeLauncher.ILaunchTool
    {
        [AvaloniaFact]
        public void TheHistoryViewListsTheRevisionsAndShowsTheSelectedOneInTheDiffViewer()
        {
            // Two check-ins of a.txt, so rev is the revision holding "two".
            RevisionInfo rev = CheckinEach("a.txt", "one\n", "two\n");
            HistoryView view = new HistoryView(
                mWkInfo, mRepSpec, mWindow, null, null, null, null, null, null,
                rev, "a.txt", "/a.txt", null, new OverlappedView());
            mWindow.Content = view;

            // The view loads asynchronously, so wait until an editor shows the selected revision's
            // text.
            Ui.RunJobsUntil(() => EditorTexts(view).Any(text => text.Contains("two")));

            // One list item per checked-in version.
            Assert.Equal(2, view.List.ItemCount);
            Assert.Contains(EditorTexts(view), text => text.Contains("two"));
            // Both versions are in editors, meaning the diff viewer shows the selected revision
            // against the earlier one.
            Assert.Contains(EditorTexts(view), text => text.Contains("one"));
        }

        [AvaloniaFact]
        public void TheHistoryViewSelectsTheRevisionTheWorkspaceLoadedWhenItIsNotTheWorkspacesChangesets()
        {
            CheckinEach("a.txt", "one\n");
            // A second workspace checks in b.txt, so the changeset "mine" is not the next one
            // after this workspace's previous changeset.
            WorkspaceInfo other = Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), mRepSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "b.txt"), "theirs");
            Store.Open().Checkin(other, new[] { "b.txt" }, "theirs");
            File.WriteAllText(Path.Combine(mWkInfo.ClientPath, "a.txt"), "two\n");
            long mine = Store.Open().Checkin(mWkInfo, new[] { "a.txt" }, "mine").ChangesetId;
            RevisionInfo rev = Store.Open().GetRevisions(mRepSpec, mine)["/a.txt"];
            HistoryView view = new HistoryView(
                mWkInfo, mRepSpec, mWindow, null, null, null, null, null, null,
                rev, "a.txt", "/a.txt", null, new OverlappedView());
            mWindow.Content = view;

            Ui.RunJobsUntil(() => view.List.SelectedItem != null);

            // Items are matched by revision id, not by position in the list.
            Assert.Equal(rev.Id, ((RepObjectInfo)view.List.SelectedItem).Id);
        }

        [AvaloniaFact]
        public void TheAnnotateViewShowsEachLineChangesetAndAuthor()
        {
            // The second check-in changes only line two, so the two lines are annotated with
            // different changesets.
            RevisionInfo rev = CheckinEach("a.txt", "one\ntwo\n", "one\nTWO\n");
            AnnotateView view = new AnnotateView(
                mWkInfo, mWindow, mRepSpec, new OverlappedView(), rev, "/a.txt", this,
                null, null, null, null, null, null, null);
            mWindow.Content = view;

            Ui.RunJobsUntil(() => EditorTexts(view).Any(text => text.Contains(Environment.UserName)));

            // The metadata editor is the one whose text holds the author; its first line starts
            // with 1 and its second with 2, each followed by the author.
            string[] metadata = EditorTexts(view).First(text => text.Contains(Environment.UserName)).Split('\n');
            Assert.StartsWith("1 ", metadata[0]);
            Assert.StartsWith("2 ", metadata[1]);
            Assert.All(metadata, line => Assert.Contains(Environment.UserName, line));
        }

        [AvaloniaFact]
        public void TheShelvesViewListsTheShelvesAndShowsTheSelectedOneDiff()
        {
            CheckinEach("a.txt", "one\n");
            File.WriteAllText(Path.Combine(mWkInfo.ClientPath, "menu.txt"), "menu");
            ChangesetInfo shelve = Store.Open().CreateShelve(
                mWkInfo, Environment.UserName, new[] { "menu.txt" }, "fix the menu");
            // Turns on embedded shelve diffs so the selected shelve's diff is shown inside
            // mDiffContainer, where the test looks for "/menu.txt".
            PlasticGuiConfig.Get().Configuration.ShowEmbeddedShelveDiffs = true;

            ShelvesView view = ShelvesView.BuildForGluon(
                mWkInfo, mWindow, shelve, null, this, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null);
            mDiffContainer.Children.Add(view);

            Ui.RunJobsUntil(() => TextsOf(mDiffContainer).Contains("/menu.txt"));

            Assert.Contains("fix the menu", TextsOf(view.ShelvesList));
            Assert.Contains("/menu.txt", TextsOf(mDiffContainer));
            // Keeps pumping UI jobs for one more second before the test ends.
            DateTime end = DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => DateTime.Now > end);
        }

        [AvaloniaFact]
        public void ApplyingAShelveBackMergesAFileChangedOnBothSidesOrKeepsItAsAConflictWhenTheMergeIsNotSaved()
        {
            CheckinEach("a.txt", "one\n");
            string file = Path.Combine(mWkInfo.ClientPath, "a.txt");
            string menu = Path.Combine(mWkInfo.ClientPath, "menu.txt");
            // The shelve holds a.txt as "shelved" plus a new menu.txt; afterwards the workspace
            // changes a.txt to "mine" and deletes menu.txt, so applying conflicts on a.txt only.
            File.WriteAllText(file, "shelved\n");
            File.WriteAllText(menu, "menu");
            ChangesetInfo shelve = Store.Open().CreateShelve(
                mWkInfo, Environment.UserName, new[] { "a.txt", "menu.txt" }, "work");
            File.WriteAllText(file, "mine\n");
            File.Delete(menu);

            // XMergeLauncher(this) routes the merge-tool call to LaunchMergeTool below, and the
            // test itself receives OnShelvesetApplied.
            ShelvesView view = ShelvesView.BuildForGluon(
                mWkInfo, mWindow, shelve, new XMergeLauncher(this), this, this, null, this, this, this, this,
                null, null, null, null, null, null, null, null);
            mDiffContainer.Children.Add(view);
            // Applying waits until the list has loaded and selected a shelve.
            Ui.RunJobsUntil(() => view.ShelvesList.GetSelectedShelve() != null);
            view.ApplyShelveInWorkspace();
            Ui.RunJobsUntil(() => mAppliedErrors != null);

            // With mbSaveMerge false the merge tool reports no save, so a.txt comes back as the
            // single error and keeps "mine", while menu.txt is restored.
            Assert.Equal("/a.txt", Assert.Single(mAppliedErrors).Path);
            Assert.Equal("mine\n", File.ReadAllText(file));
            Assert.Equal("menu", File.ReadAllText(menu));

            mbSaveMerge = true;
            // mAppliedErrors is reset to null because the wait below treats any non-null list as
            // the end of the apply.
            mAppliedErrors = null;
            view.ApplyShelveInWorkspace();
            Ui.RunJobsUntil(() => mAppliedErrors != null);

            Assert.Empty(mAppliedErrors);
            // Base "one", left "shelved" and right "mine" joined by "|" by LaunchMergeTool become
            // the saved result.
            Assert.Equal("one\n|shelved\n|mine\n", File.ReadAllText(file));
        }

        /// <summary>
        /// Stands in for the external merge tool: when mbSaveMerge is set it writes the base, left
        /// and right file contents joined by "|" into ResultFile, and the return value tells the
        /// caller whether a merge was saved.
        /// </summary>
        bool XMergeLauncher.ILaunchTool.LaunchMergeTool(MergeToolInfo toolInfo)
        {
            if (mbSaveMerge)
                File.WriteAllText(toolInfo.ResultFile, string.Join("|",
                    new[] { toolInfo.Base, toolInfo.Left, toolInfo.Right }.Select(side => File.ReadAllText(side.FileName))));

            return mbSaveMerge;
        }

        /// <summary>
        /// The semantic and binary merge tools always decline.
        /// </summary>
        bool XMergeLauncher.ILaunchTool.LaunchSemanticMergeTool(MergeToolInfo toolInfo) { return false; }
        bool XMergeLauncher.ILaunchTool.LaunchBinMergeTool(MergeToolInfo toolInfo) { return false; }

        void GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ICheckinView.OnShelvesetApplied(
            List<ErrorMessage> errorMessages)
        {
            mAppliedErrors = errorMessages;
        }

        /// <summary>
        /// Reports no operation in progress; the progress and refresh callbacks below do nothing.
        /// </summary>
        bool IProgressOperationHandler.CheckOperationInProgress() { return false; }
        void IUpdateProgress.ShowNoCancelableProgress() { }
        void IUpdateProgress.ShowCancelableProgress() { }
        void IUpdateProgress.RefreshProgress(UpdateProgress progress, UpdateProgressData data) { }
        void IUpdateProgress.EndProgress() { }
        void IRefreshableView.Refresh() { }
        void IRefreshView.RefreshView(ViewType viewType) { }

        void ICloseSideViewListener.OnSideViewClosed(Panel view)
        {
        }

        /// <summary>
        /// Diff views requested by the shelves view are added to mDiffContainer, next to the
        /// shelves view, where TextsOf finds them.
        /// </summary>
        void ShelvesView.IDiffViewContainer.ShowDiffViewForParameters(DiffWindowParameters parameters)
        {
            mDiffContainer.Children.Add(DiffView.CreateForView(parameters, null, null, mWindow, this, null));
        }

        void ShelvesView.IDiffViewContainer.CloseDiffView(bool bClearShelvesViewSelection)
        {
        }

        void ShelvesView.IDiffViewContainer.ShowAttributesPanel()
        {
        }

        /// <summary>
        /// Creates repository "game" on localhost:8087 and workspace game_wk under TempDir, then
        /// writes and checks in each content in turn, one changeset per content. It ends by showing
        /// a 900x600 window whose content is mDiffContainer, and returns the file's revision at the
        /// last changeset, looked up by server path "/" plus the name.
        /// </summary>
        RevisionInfo CheckinEach(string fileName, params string[] contents)
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            // With no contents, the lookup below uses changeset 0.
            long changesetId = 0;

            foreach (string content in contents)
            {
                File.WriteAllText(Path.Combine(mWkInfo.ClientPath, fileName), content);
                changesetId = Store.Open().Checkin(mWkInfo, new[] { fileName }, "a version").ChangesetId;
            }

            mWindow = new Window { Width = 900, Height = 600 };
            mDiffContainer = new StackPanel();
            mWindow.Content = mDiffContainer;
            mWindow.Show();

            return Store.Open().GetRevisions(mRepSpec, changesetId)["/" + fileName];
        }

        static string[] EditorTexts(Control control)
        {
            // A TextEditor without a document contributes an empty string.
            return Ui.Descendants<TextEditor>(control).Select(editor => editor.Document?.Text ?? string.Empty).ToArray();
        }

        static string[] TextsOf(Control control)
        {
            return Ui.Descendants<TextBlock>(control).Select(text => text.Text).ToArray();
        }

        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;
        Window mWindow;
        StackPanel mDiffContainer;
        /// <summary>
        /// Null until OnShelvesetApplied runs, which the tests use as the signal that an apply
        /// finished.
        /// </summary>
        List<ErrorMessage> mAppliedErrors;
        /// <summary>
        /// Decides whether LaunchMergeTool saves a result.
        /// </summary>
        bool mbSaveMerge;
    }
}
