/*
 * Runs find in files over diff view entries and checks the hits, the filters applied to them,
 * cancelling, and the dialog that remembers the last search. Entries feeds the operation the full
 * and visible entry lists. Results catches the callbacks: FindFinished fills Found and
 * FindCanceled sets IsCanceled. Most tests go through the Find overloads, which start a new
 * operation, pump UI jobs until Found is set and return its destination results. WriteLocalFile
 * writes each file into TempDir, the folder the DiffViewManager workspace is rooted at, and marks
 * the entry's right side as local data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs;

using Xunit;

namespace Gluon.Tests
{
    public class FindInFilesTests : TempConfigDir
    {
        [AvaloniaFact]
        public void FindListsTheHitsOfBothRevisionsInTheResultsPanel()
        {
            // A real repository lets the left side be read from a checked-in changeset while the
            // right side is the local file.
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "old\nsay hello\n");
            long changesetId = Store.Open().Checkin(wkInfo, new string[] { "a.txt" }, "add").ChangesetId;
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "new\n\nhello again\n");

            DiffViewEntry entry = new DiffViewEntry
            {
                Path = "/a.txt",
                Left = new CodeReviewData { Mount = repSpec, Revision = new RevisionInfo { Changeset = changesetId } },
                Right = new CodeReviewData { bLocalData = true }
            };

            Window owner = Ui.ShowOwner();
            // The splitter and the hidden results panel start in zero-height rows.
            // LaunchFindInFiles receives these row definitions, the splitter and the panel, and
            // the test later expects the panel to be visible.
            Grid grid = new Grid { RowDefinitions = new RowDefinitions("*,0,0") };
            GridSplitter splitter = new GridSplitter();
            FindInFilesResultsPanel panel = new FindInFilesResultsPanel(new Listener()) { IsVisible = false };
            Grid.SetRow(splitter, 1);
            Grid.SetRow(panel, 2);
            grid.Children.Add(splitter);
            grid.Children.Add(panel);
            owner.Content = grid;

            FindInFilesLogic.LaunchFindInFiles(
                owner, new FindInFilesOperation(), new Entries(entry), new DiffViewManager(wkInfo), wkInfo,
                panel, grid.RowDefinitions[2], splitter, grid.RowDefinitions[1], 200);

            // The launch opens the find dialog as the owner's first owned window.
            FindInFilesDialog dialog = (FindInFilesDialog)owner.OwnedWindows[0];
            dialog.SearchTerm.Text = "hello";
            Ui.Click(dialog.FindButton);
            // Waits for one row per side.
            Ui.RunJobsUntil(() => panel.Table.Rows.Count == 2);

            List<(string, string, FindResultType)> rows = Enumerable.Range(0, 2)
                .Select(i => (FindInFileResult)panel.Table.Rows[i].Model)
                .Select(r => (r.Path, r.DisplayLineNumber, r.Type))
                .ToList();
            Assert.True(panel.IsVisible);
            Assert.Contains(("/a.txt", "2", FindResultType.SourceChange), rows);
            Assert.Contains(("/a.txt", "3", FindResultType.DestinationChange), rows);
            // Layout is forced so the rows' text blocks exist before they are searched.
            owner.UpdateLayout();
            Assert.Contains("hello again", Ui.Descendants<TextBlock>(panel).Select(t => t.Text));
        }

        [AvaloniaFact]
        public void MatchCaseFindsOnlyTheSameCase()
        {
            DiffViewEntry entry = WriteLocalFile("a.cs", "Hello\nhello\nHELLO");

            Assert.Equal(new[] { 1, 2, 3 }, Find("hello", false, null, entry).Select(r => r.Match.Line));
            Assert.Equal(new[] { 2 }, Find("hello", true, null, entry).Select(r => r.Match.Line));
        }

        [AvaloniaFact]
        public void HitsGiveTheColumnAndLineAndFilesWithoutHitsAreNotListed()
        {
            DiffViewEntry hit = WriteLocalFile("hit.cs", "int a;\r\n  return a; // a\r\n");
            DiffViewEntry noHit = WriteLocalFile("nohit.cs", "int b;\n");

            // Single also proves that nohit.cs produces no result.
            FindInFileResult result = Assert.Single(Find("return", false, null, hit, noHit));
            Assert.Equal("/hit.cs", result.Path);
            Assert.Equal("3", result.DisplayColumnNumber);
            Assert.Equal("  return a; // a", result.Line);
        }

        [AvaloniaFact]
        public void ExtensionFilterSearchesOnlyThoseExtensions()
        {
            DiffViewEntry code = WriteLocalFile("main.cs", "// TODO");
            DiffViewEntry notes = WriteLocalFile("notes.md", "TODO");

            Assert.Equal(new[] { "/main.cs" }, Find("todo", false, new List<string> { ".CS" }, code, notes)
                .Select(r => r.Path));
        }

        [AvaloniaFact]
        public void TargetRevisionChoosesTheEntriesShownInTheViewOrTheOthers()
        {
            DiffViewEntry shown = WriteLocalFile("shown.cs", "x");
            DiffViewEntry hidden = WriteLocalFile("hidden.cs", "x");
            // Visible is narrowed to shown.cs while the full list keeps both entries.
            Entries entries = new Entries(shown, hidden) { Visible = new List<DiffViewEntry> { shown } };

            Assert.Equal(new[] { "/shown.cs" }, Find(entries, EnumTargetRevision.OnlyRevisionsInCurrentView));
            Assert.Equal(new[] { "/hidden.cs" }, Find(entries, EnumTargetRevision.OnlyRevisionsNotInCurrentView));
            // AllRevisions searches both entries, visible or not.
            Assert.Equal(2, Find(entries, EnumTargetRevision.AllRevisions).Count);
        }

        [AvaloniaFact]
        public void StoppedSearchReportsItIsCanceledBeforeTheStopEnds()
        {
            Results results = new Results();
            FindInFilesOperation operation = new FindInFilesOperation();

            // The stop is requested right after the start, before any jobs are pumped.
            operation.StartOperation(
                new Entries(WriteLocalFile("a.cs", "x")), new FindInFilesOptions { SearchTerm = "x" },
                new DiffViewManager(new WorkspaceInfo("wk-1", "wk", TempDir)), results);
            Task stopped = operation.StopOperation();
            Ui.RunJobsUntil(() => stopped.IsCompleted);

            // Once the stop task has completed, the cancel callback has run and the finish
            // callback has not.
            Assert.True(results.IsCanceled);
            Assert.Null(results.Found);
        }

        [AvaloniaFact]
        public void TheDialogOpensWithTheLastSearchOfTheWorkspace()
        {
            WorkspaceInfo wkInfo = new WorkspaceInfo("wk-1", "wk", TempDir);
            Window owner = Ui.ShowOwner();

            // The returned task is not awaited; the test works on the dialog window directly.
            FindInFilesDialog.GetFindInFilesOptionsAsync(wkInfo, owner);
            FindInFilesDialog first = (FindInFilesDialog)owner.OwnedWindows[0];
            first.SearchTerm.Text = "needle";
            first.MatchCaseCheckBox.IsChecked = true;
            first.FileExtensions.Text = "cs, txt";
            // Clicking Find closes the dialog and keeps the options for workspace wk-1, which the
            // second dialog below shows.
            Ui.Click(first.FindButton);
            Ui.RunJobsUntil(() => owner.OwnedWindows.Count == 0);

            FindInFilesDialog.GetFindInFilesOptionsAsync(wkInfo, owner);
            FindInFilesDialog second = (FindInFilesDialog)owner.OwnedWindows[0];

            Assert.Equal("needle", second.SearchTerm.Text);
            Assert.True(second.MatchCaseCheckBox.IsChecked);
            // Extensions typed without dots come back with a leading dot on each, joined by comma
            // and space.
            Assert.Equal(".cs, .txt", second.FileExtensions.Text);
        }

        /// <summary>
        /// Writes the text into TempDir and returns an entry with only a local right side and no
        /// left side.
        /// </summary>
        DiffViewEntry WriteLocalFile(string name, string text)
        {
            File.WriteAllText(Path.Combine(TempDir, name), text);
            return new DiffViewEntry { Path = "/" + name, Right = new CodeReviewData { bLocalData = true } };
        }

        List<FindInFileResult> Find(
            string term, bool isMatchCase, List<string> extensions, params DiffViewEntry[] entries)
        {
            return Find(new Entries(entries), new FindInFilesOptions
            {
                SearchTerm = term,
                IsMatchCase = isMatchCase,
                Extensions = extensions
            });
        }

        /// <summary>
        /// Searches for x with the given target revision and returns only the paths of the hits.
        /// </summary>
        List<string> Find(Entries entries, EnumTargetRevision targetRevision)
        {
            return Find(entries, new FindInFilesOptions { SearchTerm = "x", TargetRevision = targetRevision })
                .Select(r => r.Path).ToList();
        }

        /// <summary>
        /// Each call uses a fresh operation and a fresh Results, so Found is null until this
        /// search's FindFinished.
        /// </summary>
        List<FindInFileResult> Find(Entries entries, FindInFilesOptions options)
        {
            Results results = new Results();

            new FindInFilesOperation().StartOperation(
                entries, options, new DiffViewManager(new WorkspaceInfo("wk-1", "wk", TempDir)), results);
            Ui.RunJobsUntil(() => results.Found != null);

            // Only the destination side's hits are returned; in the first test the local file's
            // hit is the DestinationChange.
            return results.Found.DestinationFindResults;
        }

        class Entries : IGetDiffViewEntries
        {
            /// <summary>
            /// Starts as the same list as the full one; setting it lets a test hide entries from
            /// the view.
            /// </summary>
            internal List<DiffViewEntry> Visible { get; set; }

            internal Entries(params DiffViewEntry[] entries)
            {
                mEntries = entries.ToList();
                Visible = mEntries;
            }

            List<DiffViewEntry> IGetDiffViewEntries.GetAllEntries()
            {
                return mEntries;
            }

            List<DiffViewEntry> IGetDiffViewEntries.GetVisibleEntries()
            {
                return Visible;
            }

            /// <summary>
            /// Always the first entry; it throws if the instance was built with none.
            /// </summary>
            DiffViewEntry IGetDiffViewEntries.GetCurrentEntry()
            {
                return mEntries[0];
            }

            readonly List<DiffViewEntry> mEntries;
        }

        class Results : FindInFilesOperation.IFindInFilesResults
        {
            internal CodeReviewFindResults Found { get; private set; }
            internal bool IsCanceled { get; private set; }

            void FindInFilesOperation.IFindInFilesResults.FindStarted(FindInFilesOptions options)
            {
            }

            void FindInFilesOperation.IFindInFilesResults.UpdateStatus(FindInFilesOperation.FindStatus status)
            {
            }

            void FindInFilesOperation.IFindInFilesResults.FindFinished(
                CodeReviewFindResults results, FindInFilesOperation.FindStatus status)
            {
                Found = results;
            }

            void FindInFilesOperation.IFindInFilesResults.FindCanceled(CodeReviewFindResults results)
            {
                IsCanceled = true;
            }
        }

        /// <summary>
        /// Every callback does nothing; the results panel test only needs an instance to construct
        /// the panel.
        /// </summary>
        class Listener : IFindInFilesListener
        {
            void IFindInFilesListener.OnFindInFilesButton()
            {
            }

            void IFindInFilesListener.OnCloseResultsPanel()
            {
            }

            void IFindInFilesListener.OnSelectSearchResult(FindInFileResult findInFileResult)
            {
            }
        }
    }
}
