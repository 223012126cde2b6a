using System.IO;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.Commands;

using DiffAvalonia;
using PlasticAvalonia.Diff;
using XMergeAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class XDiffWindowTests : TempConfigDir
    {
        [AvaloniaFact]
        public void ShowsTheDifferencesAndMovesBetweenThem()
        {
            DiffControl diff = Launch("a\nb\nc\nd\ne\nf\n", "a\nB\nc\nd\ne\nF\n", string.Empty);

            Assert.Equal(2, diff.Differences.Count);
            Assert.Equal("1 / 2", diff.DifferencesLabel.Text);
            Assert.False(diff.PreviousDifferenceButton.IsEnabled);

            Ui.Click(diff.NextDifferenceButton);

            Assert.Equal(1, diff.CurrentDifference);
            Assert.Equal(5, diff.Differences[1].DstLine);
            Assert.Equal("2 / 2", diff.DifferencesLabel.Text);
            Assert.False(diff.NextDifferenceButton.IsEnabled);
        }

        [AvaloniaFact]
        public void SavesTheEditedRightSide()
        {
            DiffControl diff = Launch("one\ntwo\n", "one\n2\n", string.Empty);

            diff.DstTextView.Document.Replace(0, 3, "uno");
            Assert.True(diff.SaveChangesPanel.IsVisible);

            Ui.Click(diff.SaveChangesPanel.SaveButton);

            Assert.Equal("uno\n2\n", File.ReadAllText(Path.Combine(TempDir, "right.txt")));
            Assert.False(diff.HasUnsavedChanges());
        }

        [AvaloniaFact]
        public void IgnoringWhitespaceHidesAWhitespaceOnlyChangeAndIsKept()
        {
            DiffControl diff = Launch("int a = 1;\nsame\nx\r\n", "int  a = 1;\nsame\nx\n", "-i=AllAreSignificant");
            Assert.Equal(2, diff.Differences.Count);

            Click(diff.OptionsContextMenuButton.ComparisonMenu.IgnoreWhitespaceComparisonMenuItem.MenuItem);
            Assert.Single(diff.Differences);

            Click(diff.OptionsContextMenuButton.ComparisonMenu.IgnoreEolWhitespaceComparisonMenuItem.MenuItem);
            Assert.Empty(diff.Differences);
            Assert.Equal("IgnoreEolWhitespaces", PlasticGui.PlasticGuiConfig.Get().Configuration.ComparisonMethod);
        }

        DiffControl Launch(string left, string right, string options)
        {
            string leftFile = Path.Combine(TempDir, "left.txt");
            string rightFile = Path.Combine(TempDir, "right.txt");
            File.WriteAllText(leftFile, left);
            File.WriteAllText(rightFile, right);

            XDiffWindow window = null;
            Window.WindowOpenedEvent.AddClassHandler<XDiffWindow>((opened, e) => window = opened);

            bool bLaunched = ((IToolLauncher)new XDiffLauncher()).Launch(
                "xdiff", string.Format("-s=\"{0}\" -d=\"{1}\" {2}", leftFile, rightFile, options), null);
            Ui.RunJobsUntil(() => window != null);

            Assert.True(bLaunched);
            return window.DiffControl;
        }

        static void Click(MenuItem menuItem)
        {
            menuItem.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
        }
    }
}
