/*
 * Exercises the diff viewer and diff window against a repository whose first checkin, made by
 * ShowViewer, holds a.txt as "one\ntwo\n" and a 16 by 4 PNG. Each test edits the workspace, then
 * ShowChange looks the file up in the workspace status, passes the change to the viewer and runs
 * jobs until the expected child control appears. The assertions then read the texts, differences
 * or outline of the control chosen for that change.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;

using DiffAvalonia.Semantic.Outline;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using SkiaSharp;

using Xunit;

namespace Gluon.Tests
{
    public class DiffViewerTests : TempConfigDir
    {
        [AvaloniaFact]
        public void AChangedTextFileShowsInTheDiffControlWithItsDifferences()
        {
            DiffViewer viewer = ShowViewer();
            WriteFile("a.txt", "one\nTWO\n");

            ShowChange(viewer, "a.txt", () => viewer.Child == viewer.DiffControl);

            // Source is the checked-in revision and destination the workspace file; the only
            // changed line is the second, reported as DstLine 1.
            Assert.Equal("one\ntwo\n", viewer.DiffControl.SrcTextView.Text);
            Assert.Equal("one\nTWO\n", viewer.DiffControl.DstTextView.Text);
            Assert.Equal(1, Assert.Single(viewer.DiffControl.Differences).DstLine);
        }

        [AvaloniaFact]
        public void AChangedFileCheckedInOnTopOfTheHeadDiffsAgainstTheRevisionTheWorkspaceLoaded()
        {
            DiffViewer viewer = ShowViewer();
            // A second workspace checks in new.txt so the head moves past what mWkInfo loaded;
            // mWkInfo then checks in a.txt on top and edits it again.
            WorkspaceInfo other = Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), mRepSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "new.txt"), "theirs");
            Store.Open().Checkin(other, new[] { "new.txt" }, "theirs");
            WriteFile("a.txt", "one\nTWO\n");
            Store.Open().Checkin(mWkInfo, new[] { "a.txt" }, "mine");
            WriteFile("a.txt", "one\nTWO\nthree\n");

            ShowChange(viewer, "a.txt", () => viewer.Child == viewer.DiffControl);

            // The source is mWkInfo's own checkin, "one\nTWO\n", rather than the first revision.
            Assert.Equal("one\nTWO\n", viewer.DiffControl.SrcTextView.Text);
        }

        [AvaloniaFact]
        public void AnAddedFileShowsInTheContentControl()
        {
            DiffViewer viewer = ShowViewer();
            WriteFile("new.txt", "brand new\n");

            // A file with no checked-in revision shows in the content control instead of the
            // two-sided diff.
            ShowChange(viewer, "new.txt", () => viewer.Child == viewer.ContentControl);

            Assert.Equal("brand new\n", viewer.ContentControl.TextEditor.Text);
        }

        [AvaloniaFact]
        public void AChangedImageShowsInTheImageDiffControl()
        {
            DiffViewer viewer = ShowViewer();
            // Rewritten as 8 by 8 against the 16 by 4 revision, so the image differs.
            WritePng("logo.png", 8, 8);

            ShowChange(viewer, "logo.png", () => viewer.Child is ImageDiffControl);

            Assert.IsType<ImageDiffControl>(viewer.Child);
        }

        [AvaloniaFact]
        public void EditingTheRightSideAndSwitchingAsksAndSavesTheEdition()
        {
            DiffViewer viewer = ShowViewer();
            WriteFile("a.txt", "one\nTWO\n");
            WriteFile("new.txt", "brand new\n");
            ShowChange(viewer, "a.txt", () => viewer.Child == viewer.DiffControl);

            // Replaces "one", the first three characters, with "uno" on the workspace side only,
            // leaving an unsaved edit.
            viewer.DiffControl.DstTextView.Document.Replace(0, 3, "uno");
            // Messages are routed to mWindow so the handler below can press Save in the prompt
            // they show.
            GuiMessage.Initialize(new PlasticGuiMessage(mWindow));
            Ui.WhenDialogShown(mWindow, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton))));

            // Runs before switching to new.txt, so the edit is written to a.txt before the viewer
            // leaves it.
            DiffUnsavedChangesHandler.HandleUnsavedChanges(viewer, out bool cancel);
            ShowChange(viewer, "new.txt", () => viewer.Child == viewer.ContentControl);

            Assert.False(cancel);
            Assert.Equal("uno\nTWO\n", File.ReadAllText(Path.Combine(mWkInfo.ClientPath, "a.txt")));
        }

        [AvaloniaFact]
        public void TheDiffWindowOnAChangesetListsItsChangesAndShowsTheSelectedOne()
        {
            ShowViewer();
            WriteFile("a.txt", "one\nTWO\n");
            WriteFile("new.txt", "brand new\n");
            // The window is built from this changeset only, so it lists just its two files and
            // opens on the first, a.txt.
            ChangesetInfo changeset = Store.Open().Checkin(mWkInfo, new[] { "a.txt", "new.txt" }, "second");

            DiffWindow window = DiffWindow.Diff(DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, null, null, null, null, null, changeset), null);
            DiffViewer viewer = window.DiffView.DiffViewer;
            // Requiring a difference as well as the control means the assertions read a finished
            // comparison.
            Ui.RunJobsUntil(() => viewer.Child == viewer.DiffControl && viewer.DiffControl.Differences.Count > 0);

            string[] paths = window.DiffTreeViewPanel.DiffViewTree.DiffTree.Tree.Rows
                .Select(row => row.Model).OfType<ClientDiffInfo>().Select(diff => diff.PathString).ToArray();
            Assert.Equal(new[] { "/a.txt", "/new.txt" }, paths);
            Assert.Equal("one\nTWO\n", viewer.DiffControl.DstTextView.Text);
            Assert.Equal("changeset 2 changes", window.Title);
        }

        [AvaloniaFact]
        public void TheDiffWindowShowsTheOutlineOfAChangedCSharpFile()
        {
            ShowViewer();
            // The second checkin adds a call inside Run, so the changeset changes the body of a C#
            // method that the outline lists.
            WriteFile("A.cs", "class A\n{\n    void Run()\n    {\n    }\n}\n");
            Store.Open().Checkin(mWkInfo, new[] { "A.cs" }, "code");
            WriteFile("A.cs", "class A\n{\n    void Run()\n    {\n        Run();\n    }\n}\n");
            ChangesetInfo changeset = Store.Open().Checkin(mWkInfo, new[] { "A.cs" }, "changed");

            DiffWindow window = DiffWindow.Diff(DiffWindowParametersBuilder.Build(
                mWkInfo, mRepSpec, null, null, null, null, null, changeset), null);
            DiffViewer viewer = window.DiffView.DiffViewer;
            Ui.RunJobsUntil(() => viewer.Child == viewer.DiffControl && viewer.DiffControl.Differences.Count > 0);

            // Single requires exactly one outline panel inside the diff control.
            SemanticOutlinePanel outline = Ui.Descendants<SemanticOutlinePanel>(viewer.DiffControl).Single();
            Assert.True(outline.IsVisible);
            Assert.Contains("method Run()", Ui.Descendants<TextBlock>(outline).Select(t => t.Text));
        }

        /// <summary>
        /// Every test calls this first: it checks in the baseline files and sets mRepSpec, mWkInfo
        /// and mWindow, which WriteFile, WritePng and ShowChange read.
        /// </summary>
        DiffViewer ShowViewer()
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            WriteFile("a.txt", "one\ntwo\n");
            WritePng("logo.png", 16, 4);
            Store.Open().Checkin(mWkInfo, new[] { "a.txt", "logo.png" }, "first");

            mWindow = new Window { Width = 900, Height = 600 };
            DiffViewer result = new DiffViewer(
                mWkInfo, new BranchResolver(), mWindow, null, null, null, null, null, false);
            mWindow.Content = result;
            mWindow.Show();
            return result;
        }

        void ShowChange(DiffViewer viewer, string name, System.Func<bool> isShown)
        {
            // Changed plus PrivateFiles status covers both edited and new files; Single throws if
            // the name matches no change or more than one.
            ChangeInfo change = GetStatus.ForWorkspace(
                mWkInfo, WorkspaceStatusOptions.Changed | WorkspaceStatusOptions.PrivateFiles, null)
                .Changes.Single(candidate => Path.GetFileName(candidate.Path) == name);

            viewer.ShowDiffFromChange(change, null);
            Ui.RunJobsUntil(isShown);
        }

        void WriteFile(string name, string content)
        {
            File.WriteAllText(Path.Combine(mWkInfo.ClientPath, name), content);
        }

        void WritePng(string name, int width, int height)
        {
            using (SKBitmap bitmap = new SKBitmap(width, height))
            using (FileStream stream = File.Create(Path.Combine(mWkInfo.ClientPath, name)))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
        }

        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;
        Window mWindow;
    }
}
