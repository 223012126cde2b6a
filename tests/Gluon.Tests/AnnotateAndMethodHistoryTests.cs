/*
 * Tests annotate and method history against a repository that each test builds. CheckinEach
 * creates a repository and a workspace, checks in each given text of one file as its own changeset
 * with the comment "version N", and returns the revision from the last check-in. Annotate runs the
 * annotate controller on that revision. The method history tests run MethodHistoryCalculator and
 * show its result in the list or header control. UI tests place the control through Ui.ShowOwner
 * and read the Text of its TextBox or TextBlock descendants. CheckinEach must run first in each
 * test, because it sets the repository and workspace fields that the other helpers read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.MethodHistory;

using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List;

using Xunit;

namespace Gluon.Tests
{
    public class AnnotateAndMethodHistoryTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheLinePropertiesShowTheChangesetAuthorAndCommentThatLastChangedTheLine()
        {
            // The second line becomes TWO in the second check-in and stays so in the third, so
            // index 1 of the annotation belongs to changeset 2, whose comment is version 2.
            RevisionInfo rev = CheckinEach("a.txt", "one\ntwo\n", "one\nTWO\n", "one\nTWO\nthree\n");
            AnnotateLinePropertiesView view = new AnnotateLinePropertiesView();
            Ui.ShowOwner().Content = view;

            view.SetAnnotatedLine(Annotate(rev)[1]);

            string[] texts = Ui.Descendants<TextBox>(view).Select(t => t.Text).ToArray();
            Assert.Contains("2", texts);
            Assert.Contains("/main", texts);
            Assert.Contains(Environment.UserName, texts);
            Assert.Contains("version 2", texts);
            // Besides the full texts, a TextBlock holds only the first letter of the user name,
            // upper-cased.
            Assert.Contains(
                Environment.UserName.Substring(0, 1).ToUpperInvariant(),
                Ui.Descendants<TextBlock>(view).Select(t => t.Text));
        }

        /// <summary>
        /// This test builds no control, so a plain xUnit Fact is used rather than AvaloniaFact.
        /// </summary>
        [Fact]
        public void ALineIsAttributedToTheRevisionThatLastChangedIt()
        {
            // Worked example: the final lines are zero (added in changeset 2), one (present since
            // changeset 1, untouched when old was dropped in 2) and TWO (changed in 3), which
            // gives 2, 1, 3.
            RevisionInfo rev = CheckinEach("a.txt", "one\ntwo\nold\n", "zero\none\ntwo\n", "zero\none\nTWO\n");

            List<long> changesets = Annotate(rev).Select(line => line.AnnotateInfo.Rev.ChangeSet).ToList();

            Assert.Equal(new long[] { 2, 1, 3 }, changesets);
        }

        [AvaloniaFact]
        public void TheMethodHistoryListShowsOnlyTheRevisionsWhereTheMethodChanged()
        {
            // Bar changes in the second check-in and Foo in the third, so a history of Foo lists
            // changesets 3 and 1 (its first appearance) and skips 2.
            RevisionInfo rev = CheckinEach("A.cs",
                "class A\n{\n    void Foo() { }\n    void Bar() { }\n}\n",
                "class A\n{\n    void Foo() { }\n    void Bar() { int b; }\n}\n",
                "class A\n{\n    void Foo() { int f; }\n    void Bar() { int b; }\n}\n");

            // The line argument 2 is meant to fall inside Foo, as the expected changesets 3 and 1
            // show.
            List<MethodHistoryRevision> revisions = MethodHistoryCalculator.Calculate(mRepSpec, rev, "A.cs", 2);
            MethodHistoryRevisionList list = new MethodHistoryRevisionList(
                mWkInfo.ClientPath, mRepSpec, revisions, () => true, () => true);

            string[] texts = Ui.Descendants<TextBlock>(ShowList(list)).Select(t => t.Text).ToArray();

            Assert.Equal(new long[] { 3, 1 }, list.GetRevisions().Select(r => r.Changeset));
            Assert.Contains("version 3", texts);
            Assert.Contains("version 1", texts);
            Assert.DoesNotContain("version 2", texts);
            Assert.Contains(texts, t => t != null && t.Contains("cs:3@/main"));
        }

        [AvaloniaFact]
        public void ARenamedMethodsHistoryReachesBackPastItsRename()
        {
            // The body changes in changeset 2 and the name in changeset 3, so all three check-ins
            // belong to the history of the method.
            RevisionInfo rev = CheckinEach("A.cs",
                "class A\n{\n    int Sub() { return 1; }\n}\n",
                "class A\n{\n    int Sub() { return 2; }\n}\n",
                "class A\n{\n    int Subtract() { return 2; }\n}\n");

            List<MethodHistoryRevision> revisions = MethodHistoryCalculator.Calculate(mRepSpec, rev, "A.cs", 2);
            MethodHistoryRevisionList list = new MethodHistoryRevisionList(
                mWkInfo.ClientPath, mRepSpec, revisions, () => true, () => true);

            Assert.Equal(new long[] { 3, 2, 1 }, list.GetRevisions().Select(r => r.Changeset));
            // Index 1 is changeset 2, where the method still had its old name Sub.
            Assert.Equal("int Sub() { return 2; }", list.GetRevisions()[1].Method.GetText());
        }

        [AvaloniaFact]
        public void TheMethodHistoryHeaderShowsTheRevisionChangesetBranchAndComment()
        {
            RevisionInfo rev = CheckinEach("A.cs", "class A\n{\n    void Foo() { }\n}\n");
            MethodHistoryHeaderPanel header = new MethodHistoryHeaderPanel(mRepSpec, null);
            Ui.ShowOwner().Content = header;

            header.SetMethodHistoryRevision(MethodHistoryCalculator.Calculate(mRepSpec, rev, "A.cs", 2)[0]);

            string[] texts = Ui.Descendants<TextBlock>(header).Select(t => t.Text).ToArray();
            // The header shows these values padded with a space on each side, so the asserts match
            // the padded strings.
            Assert.Contains(" 1 ", texts);
            Assert.Contains(" /main ", texts);
            Assert.Contains("version 1", texts);
        }

        RevisionInfo CheckinEach(string fileName, params string[] contents)
        {
            // The repository and workspace are created anew on each call, and the asserts rely on
            // the i-th check-in (counting from 0) being changeset i + 1 in this fresh repository.
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            // With no contents the loop does not run and changesetId stays 0.
            long changesetId = 0;

            for (int i = 0; i < contents.Length; i++)
            {
                File.WriteAllText(Path.Combine(mWkInfo.ClientPath, fileName), contents[i]);
                changesetId = Store.Open().Checkin(
                    mWkInfo, new string[] { fileName }, "version " + (i + 1)).ChangesetId;
            }

            // Revisions are keyed by repository path, hence the leading slash before the file
            // name.
            return Store.Open().GetRevisions(mRepSpec, changesetId)["/" + fileName];
        }

        List<AnnotatedLine> Annotate(RevisionInfo rev)
        {
            AnnotateController<AnnotatedLine> controller =
                new AnnotateController<AnnotatedLine>(new AnnotatedLinesLoader());

            return controller.CalculateAnnotations(
                new AnnotateSpec { Mount = mRepSpec, RevInfo = rev, LocalPath = string.Empty });
        }

        ListBox ShowList(MethodHistoryRevisionList list)
        {
            ListBox result = new ListBox();
            // Each item of the list is built as a MethodHistoryRevisionPanel, and the true
            // argument lets Avalonia reuse built panels for other items.
            result.DataTemplates.Add(new FuncDataTemplate<MethodHistoryRevision>(
                (_, __) => new MethodHistoryRevisionPanel(mRepSpec, () => -1), true));
            result.ItemsSource = list.GetRevisions();

            Ui.ShowOwner().Content = result;
            return result;
        }

        /// <summary>
        /// These fields are set by CheckinEach and read by the tests, Annotate and ShowList, so
        /// they stay null until CheckinEach runs.
        /// </summary>
        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;
    }
}
