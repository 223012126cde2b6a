/*
 * Exercises the semantic three-way merge, both directly through MergeController and through the
 * windows that SemanticMergeLauncher opens. BuildToolInfo builds every case: it writes the base,
 * source (Left) and destination (Right) texts into TempDir and names a result file there. Class
 * joins method bodies into a single class C with a fixed line layout. Merge runs the controller
 * steps in order: build the semantic tool info, get a parser, construct the controller,
 * BuildMergeSource, then CalculateMerge. The window tests capture the opened window through a
 * class handler on WindowOpenedEvent and pump UI jobs until it is ready.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

using DiffAvalonia;

using SemanticMergeAvalonia;
using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.Outline;

using XMergeAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class SemanticMergeTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheWindowShowsTheConflictsAndSaveAndExitWritesTheResolvedResult()
        {
            // Method A changes only on the source side (1 to 2), while B changes on both sides (to
            // 2 and to 3), so exactly one conflict is expected.
            MergeToolInfo toolInfo = BuildToolInfo(".cs",
                Class("int A() { return 1; }", "int B() { return 1; }"),
                Class("int A() { return 2; }", "int B() { return 2; }"),
                Class("int A() { return 1; }", "int B() { return 3; }"));

            MergeWindow window = null;
            Task<bool> merge;

            // The handler is disposed when the using block ends, so windows of this type opened
            // later no longer overwrite the captured one.
            using (Window.WindowOpenedEvent.AddClassHandler<MergeWindow>((opened, e) => window = opened))
            {
                merge = SemanticMergeLauncher.LaunchFromMergeToolInfo(Ui.ShowOwner(), toolInfo);
                // The launch returns a task that stays pending while the window is open; jobs run
                // until the window exists and shows its single conflict.
                Ui.RunJobsUntil(() => window != null && Ui.Descendants<ConflictItem>(window).Length == 1);
            }

            Assert.Equal(1, window.MergeController.NumUnsolvedConflicts);

            // Keeping the destination resolves B to return 3, and A merges on its own to the
            // source's return 2.
            Ui.Click(Ui.Descendants<ConflictItem>(window)[0].ResolveKeepDstButton);
            Ui.RunJobsUntil(() => window.MergeController.NumUnsolvedConflicts == 0);

            Ui.Click(window.SaveAndExitButton);
            // The task completes only after Save and exit has been pressed, and its result is then
            // asserted to be true.
            Ui.RunJobsUntil(() => merge.IsCompleted);

            Assert.True(merge.Result);
            Assert.Equal(
                Class("int A() { return 2; }", "int B() { return 3; }"),
                File.ReadAllText(toolInfo.ResultFile));
        }

        [AvaloniaFact]
        public void AnAutomaticMergeWithoutConflictsWritesTheResultWithoutTheWindow()
        {
            MergeToolInfo toolInfo = BuildToolInfo(".cs",
                Class("int A() { return 1; }", "int B() { return 1; }"),
                Class("int A() { return 2; }", "int B() { return 1; }"),
                Class("int A() { return 1; }", "int B() { return 3; }"));
            // With automatic resolution, and changes that never overlap (A only on the source, B
            // only on the destination), the assertion expects the task to be finished right after
            // the launch call, with no jobs pumped.
            toolInfo.MergeResolutionType = MergeResolutionType.Automatic;

            Task<bool> merge = SemanticMergeLauncher.LaunchFromMergeToolInfo(Ui.ShowOwner(), toolInfo);

            Assert.True(merge.IsCompleted && merge.Result);
            Assert.Equal(
                Class("int A() { return 2; }", "int B() { return 3; }"),
                File.ReadAllText(toolInfo.ResultFile));
        }

        [Fact]
        public void AMethodChangedOnOneSideMergesAlone()
        {
            MergeController controller = Merge(
                Class("int A() { return 1; }", "int B() { return 1; }"),
                Class("int A() { return 2; }", "int B() { return 1; }"),
                Class("int A() { return 1; }", "int B() { return 3; }"));

            // Each side changes a different method, so no conflict remains and the result takes A
            // from the source and B from the destination.
            Assert.Equal(0, controller.NumUnsolvedConflicts);
            Assert.Equal(
                Class("int A() { return 2; }", "int B() { return 3; }"),
                controller.GetResultText());
        }

        [Fact]
        public void AMethodChangedOnBothSidesIsAConflict()
        {
            MergeController controller = Merge(
                Class("int A() { return 1; }"),
                Class("int A() { return 2; }"),
                Class("int A() { return 3; }"));

            Conflict conflict = controller.GetConflictsForCurrentFile().Single();

            // The conflict's source-side difference carries the name of the declaration in
            // conflict.
            Assert.Equal("A", conflict.SrcDiff.Declaration.Name);
            Assert.Equal(1, controller.NumUnsolvedConflicts);
        }

        [Fact]
        public void AConflictResolvedWithOneContributorPutsItsDeclarationInTheResult()
        {
            // A conflicts, while C is added only on the source side.
            MergeController controller = Merge(
                Class("int A() { return 1; }", "int B() { return 1; }"),
                Class("int A() { return 2; }", "int B() { return 1; }", "int C() { return 1; }"),
                Class("int A() { return 3; }", "int B() { return 1; }"));

            // KEEP_SRC takes A from the source, and the expected result also keeps C, the addition
            // made only on the source side.
            controller.ResolveConflict(
                controller.GetConflictsForCurrentFile().Single(), ResolveConflictAction.KEEP_SRC);

            Assert.Equal(0, controller.NumUnsolvedConflicts);
            Assert.Equal(
                Class("int A() { return 2; }", "int B() { return 1; }", "int C() { return 1; }"),
                controller.GetResultText());
        }

        [AvaloniaFact]
        public void OpeningOnAConflictScrollsAllPanesToItsDeclaration()
        {
            string[] filler = Enumerable.Range(0, 40).Select(i => "int F" + i + "() { return 0; }").ToArray();
            MergeToolInfo toolInfo = BuildToolInfo(".cs",
                Class(filler.Append("int B() { return 1; }").ToArray()),
                Class(filler.Append("int B() { return 2; }").ToArray()),
                Class(filler.Append("int B() { return 3; }").ToArray()));

            MergeWindow window = null;

            using (Window.WindowOpenedEvent.AddClassHandler<MergeWindow>((opened, e) => window = opened))
            {
                SemanticMergeLauncher.LaunchFromMergeToolInfo(Ui.ShowOwner(), toolInfo);
                Ui.RunJobsUntil(() => window != null && Ui.Descendants<TextEditor>(window).Length == 4 &&
                    Ui.Descendants<TextEditor>(window).All(ShowsLine83));
            }

            Assert.All(Ui.Descendants<TextEditor>(window), editor => Assert.True(ShowsLine83(editor)));
        }

        static bool ShowsLine83(TextEditor editor)
        {
            TextView view = editor.TextArea.TextView;
            // HasValidVisualLines guards the visible-line queries, and a first visible line above
            // 1 shows that the view really scrolled.
            return view.HasValidVisualLines() && view.GetFirstVisibleLine() > 1 &&
                view.GetFirstVisibleLine() <= 83 && view.GetLastVisibleLine() >= 83;
        }

        [AvaloniaFact]
        public void AFileWithNoParserFallsBackToTheTextMerge()
        {
            // Each contributor changes a different line, so the text merge combines them into
            // "A\nB\n" without a conflict.
            MergeToolInfo toolInfo = BuildToolInfo(".txt", "a\nb\n", "A\nb\n", "a\nB\n");
            // With AutoSave set, the test reads the merged text from the text merge window's
            // result box.
            toolInfo.AutoSave = true;

            XMergeWindow window = null;

            using (Window.WindowOpenedEvent.AddClassHandler<XMergeWindow>((opened, e) => window = opened))
            {
                SemanticMergeLauncher.LaunchFromMergeToolInfo(Ui.ShowOwner(), toolInfo);
                Ui.RunJobsUntil(() => window != null);
            }

            Assert.Equal("A\nB\n", window.MergeView.ResultTextBox.Text);
            window.Close();
        }

        MergeController Merge(string baseText, string srcText, string dstText)
        {
            SemanticToolInfo toolInfo = SemanticMergeLauncher.SemanticMergeToolInfoBuilder.BuildFromMergeInfo(
                BuildToolInfo(".cs", baseText, srcText, dstText));

            // The returned bool is ignored; every input built by Merge has the .cs extension.
            SemanticMergeLauncher.TryGetParser(toolInfo, out IParser parser);

            // The last three constructor arguments are passed as null.
            MergeController result = new MergeController(
                toolInfo, parser, ColorConfiguration.Value, new Automatic3WayMergeExecutor(), null, null, null);
            // Both steps run in this order before any conflict or result text is read.
            result.BuildMergeSource();
            result.CalculateMerge();
            return result;
        }

        MergeToolInfo BuildToolInfo(string extension, string baseText, string srcText, string dstText)
        {
            MergeToolInfo result = new MergeToolInfo();
            result.Base.FileName = WriteFile("base" + extension, baseText);
            result.Left.FileName = WriteFile("src" + extension, srcText);
            result.Right.FileName = WriteFile("dst" + extension, dstText);
            // Only the path is set here; the window tests read this file after the merge finishes.
            result.ResultFile = Path.Combine(TempDir, "result" + extension);
            return result;
        }

        string WriteFile(string name, string content)
        {
            string result = Path.Combine(TempDir, name);
            File.WriteAllText(result, content);
            return result;
        }

        static string Class(params string[] methods)
        {
            // Class("int A() { return 1; }") gives "class C\n{\n    int A() { return 1; }\n}\n";
            // when there are several methods, a blank line separates each pair.
            return "class C\n{\n    " + string.Join("\n\n    ", methods) + "\n}\n";
        }
    }
}
