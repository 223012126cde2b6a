/*
 * Headless tests of the three-way merge window, plus one test of the text merge executor without
 * UI. Launch writes base, source and destination files into TempDir and fills a MergeToolInfo with
 * AutoSave and result.txt. It then starts LaunchDialogAsync and waits until the window has opened
 * and loaded the source text; the returned task completes when the dialog ends. The tests move
 * between conflicts with the buttons and pick contributors with Alt+digit keys. They check the
 * result text, the unresolved count and the written result file.
 */
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge.Gui.Controller;

using SemanticMergeAvalonia;

using XMergeAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class XMergeWindowTests : TempConfigDir
    {
        [AvaloniaFact]
        public void NavigatesTheConflictsAndSavesTheContributorPickedForAConflict()
        {
            // Only the source changes b to B, which merges alone; both sides change d, to S and to
            // D, which is the unresolved conflict. The window starts on that second of two
            // conflicts.
            XMergeWindow window = Launch("a\nb\nc\nd\n", "a\nB\nc\nS\n", "a\nb\nc\nD\n", out Task merge);

            Assert.Contains("2, 2", window.NavigationPanel.CurrentConflictLabel.Text);
            Assert.Equal(1, window.NavigationPanel.NumNotSolvedConflicts);

            Ui.Click(window.NavigationPanel.PrevConflictButton);
            Assert.Contains("1, 2", window.NavigationPanel.CurrentConflictLabel.Text);
            Ui.Click(window.NavigationPanel.NextUnresolvedConflictButton);
            Assert.Contains("2, 2", window.NavigationPanel.CurrentConflictLabel.Text);

            window.KeyPress(Key.D3, RawInputModifiers.Alt, PhysicalKey.Digit3, "3");
            Assert.Equal(0, window.NavigationPanel.NumNotSolvedConflicts);

            Ui.Click(window.ToolbarPanel.SavePanel.SaveAndExitButton);
            // Save and exit ends the dialog, so the task completes after the result is written.
            Ui.RunJobsUntil(() => merge.IsCompleted);

            Assert.Equal("a\nB\nc\nD\n", File.ReadAllText(ResultFile));
        }

        [AvaloniaFact]
        public void AChangeOfOneSideOrTheSameChangeOfBothMergesAlone()
        {
            // The source changes b and the destination changes c, and both change e to the same X,
            // so all three changes merge alone.
            XMergeWindow window = Launch(
                "a\nb\nc\nd\ne\nf\n", "a\nB\nc\nd\nX\nf\n", "a\nb\nD\nd\nX\nf\n", out Task merge);

            Assert.Equal("a\nB\nD\nd\nX\nf\n", window.MergeView.ResultTextBox.Text);
            Assert.Contains("1, 3", window.NavigationPanel.CurrentConflictLabel.Text);
            Assert.Equal(0, window.NavigationPanel.NumNotSolvedConflicts);
            // No conflict needs marking, so the mark button is not visible.
            Assert.False(window.ConflictResolutionPanel.IsVisible && window.ConflictResolutionPanel.MarkButton.IsVisible);
            window.Close();
        }

        [AvaloniaFact]
        public void ChangesOfBothSidesToTheSameLinesAreAConflictUntilAContributorIsPicked()
        {
            // Both sides replace b, the source with S1 and S2 and the destination with D, so the
            // conflict stays out of the result until picked.
            XMergeWindow window = Launch("a\nb\nc\n", "a\nS1\nS2\nc\n", "a\nD\nc\n", out Task merge);

            Assert.Equal(1, window.NavigationPanel.NumNotSolvedConflicts);
            Assert.Equal("a\nc\n", window.MergeView.ResultTextBox.Text);
            Assert.True(window.ConflictResolutionPanel.MarkButton.IsVisible);

            // Alt+1 then Alt+3 adds the source and then the destination lines, in that order.
            window.KeyPress(Key.D1, RawInputModifiers.Alt, PhysicalKey.Digit1, "1");
            window.KeyPress(Key.D3, RawInputModifiers.Alt, PhysicalKey.Digit3, "3");
            Assert.Equal("a\nS1\nS2\nD\nc\n", window.MergeView.ResultTextBox.Text);

            // Pressing Alt+1 again removes the source lines, leaving only D, and the conflict
            // still counts as resolved.
            window.KeyPress(Key.D1, RawInputModifiers.Alt, PhysicalKey.Digit1, "1");
            Assert.Equal("a\nD\nc\n", window.MergeView.ResultTextBox.Text);
            Assert.Equal(0, window.NavigationPanel.NumNotSolvedConflicts);
            window.Close();
        }

        [Fact]
        public void TheSemanticMergeTextFallbackWritesAMergeWithoutConflictsAlone()
        {
            string resultFile = ResultFile;

            bool bMerged = ((I3WayMergeExecutor)new ThreeWayMergeExecutor()).Merge(
                WriteFile("base.txt", "a\nb\nc\n"), WriteFile("src.txt", "A\nb\nc\n"), WriteFile("dst.txt", "a\nb\nC\n"),
                "base", "src", "dst", ComparisonMethodTypes.IgnoreEol, null, null, resultFile, null);

            Assert.True(bMerged);
            Assert.Equal("A\nb\nC\n", File.ReadAllText(resultFile));
        }

        XMergeWindow Launch(string baseText, string srcText, string dstText, out Task merge)
        {
            MergeToolInfo toolInfo = new MergeToolInfo();
            toolInfo.Base.FileName = WriteFile("base.txt", baseText);
            toolInfo.Left.FileName = WriteFile("src.txt", srcText);
            toolInfo.Right.FileName = WriteFile("dst.txt", dstText);
            toolInfo.ResultFile = ResultFile;
            // With AutoSave set, the merge is written to ResultFile on save.
            toolInfo.AutoSave = true;

            XMergeWindow window = null;

            using (Window.WindowOpenedEvent.AddClassHandler<XMergeWindow>((opened, e) => window = opened))
            {
                merge = XMergeWindowLauncher.LaunchDialogAsync(toolInfo, new MergeInfo(toolInfo));
                // Waiting for the source text ensures the contents are loaded before the tests
                // read them.
                Ui.RunJobsUntil(() => window != null && window.MergeView.SrcTextBox.Text == srcText);
            }

            return window;
        }

        string WriteFile(string name, string content)
        {
            // Returns the full path so it can be passed straight to the merge inputs.
            string result = Path.Combine(TempDir, name);
            File.WriteAllText(result, content);
            return result;
        }

        string ResultFile { get { return Path.Combine(TempDir, "result.txt"); } }
    }
}
