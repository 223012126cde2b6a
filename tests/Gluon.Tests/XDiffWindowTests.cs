/*
 * Headless tests of the standalone diff window. Launch writes the left and right files into
 * TempDir, starts the xdiff tool through XDiffLauncher with -s and -d arguments plus extra
 * options, and captures the XDiffWindow from the window-opened class event to return its
 * DiffControl. The tests then drive the navigation buttons, editing with Ctrl+S, and the
 * comparison, encoding and syntax menus. They check the difference count, the saved file and the
 * settings written to the config file.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;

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
            // The second difference is on the sixth line, index 5.
            Assert.Equal(5, diff.Differences[1].DstLine);
            Assert.Equal("2 / 2", diff.DifferencesLabel.Text);
            Assert.False(diff.NextDifferenceButton.IsEnabled);
        }

        [AvaloniaFact]
        public void SavesTheEditedRightSide()
        {
            DiffControl diff = Launch("one\ntwo\n", "one\n2\n", string.Empty);

            // Replaces "one" at offsets 0 to 3 with "uno" in the right editor, which marks it
            // unsaved and shows the save panel.
            diff.DstTextView.Document.Replace(0, 3, "uno");
            Assert.True(diff.SaveChangesPanel.IsVisible);

            // Ctrl+S goes to the focused editor, so the right side is focused first.
            diff.DstTextView.TextArea.Focus();
            ((Window)TopLevel.GetTopLevel(diff)).KeyPress(Key.S, RawInputModifiers.Control, PhysicalKey.S, "s");

            Assert.Equal("uno\n2\n", File.ReadAllText(Path.Combine(TempDir, "right.txt")));
            Assert.False(diff.HasUnsavedChanges());

            ((Window)TopLevel.GetTopLevel(diff)).Close();
            // Closing the window writes its diffwindow settings to the config file.
            Assert.Contains("diffwindow", File.ReadAllText(PlasticGui.PlasticGuiConfig.GetConfigFile()));
        }

        [AvaloniaFact]
        public void IgnoringWhitespaceHidesAWhitespaceOnlyChangeAndIsKept()
        {
            DiffControl diff = Launch("int a = 1;\nsame\nx\r\n", "int  a = 1;\nsame\nx\n", "-i=AllAreSignificant");
            Assert.Equal(2, diff.Differences.Count);

            Click(diff.OptionsContextMenuButton.ComparisonMenu.IgnoreWhitespaceComparisonMenuItem.MenuItem);
            Assert.Single(diff.Differences);

            // Ignoring line endings and whitespace drops the last difference, and the choice is
            // stored in the configuration.
            Click(diff.OptionsContextMenuButton.ComparisonMenu.IgnoreEolWhitespaceComparisonMenuItem.MenuItem);
            Assert.Empty(diff.Differences);
            Assert.Equal("IgnoreEolWhitespaces", PlasticGui.PlasticGuiConfig.Get().Configuration.ComparisonMethod);
        }

        [AvaloniaFact]
        public void HighlightsByTheFileLanguageAndRereadsASideInThePickedEncoding()
        {
            // The left side is written as UTF-16 and the right as UTF-8, so the bytes differ and
            // one difference is reported.
            DiffControl diff = Launch("class A {}\n", "class A {}\n", string.Empty, ".cs", Encoding.Unicode);
            Assert.Single(diff.Differences);

            MenuItem leftEncodings = diff.OptionsContextMenuButton.LeftEncodingMenu.GetMenuItem();
            // Picking the item at UNICODE_ITEM rereads the left file in that encoding, so both
            // sides match.
            Click((MenuItem)((List<Control>)leftEncodings.ItemsSource)[UNICODE_ITEM]);

            Assert.Empty(diff.Differences);
            Assert.Equal("class A {}\n", diff.SrcTextView.Text);
            MenuItem syntaxMenu = (MenuItem)((List<Control>)diff.OptionsContextMenuButton.Menu.ItemsSource)[SYNTAX_ITEM];
            // The .cs extension checks C# in the syntax submenu at SYNTAX_ITEM.
            Assert.Contains((List<MenuItem>)syntaxMenu.ItemsSource, item => item.IsChecked && (string)item.Header == "C#");
        }

        DiffControl Launch(string left, string right, string options, string extension = ".txt", Encoding leftEncoding = null)
        {
            string leftFile = Path.Combine(TempDir, "left" + extension);
            string rightFile = Path.Combine(TempDir, "right" + extension);
            // The left text is encoded with the given encoding, or UTF-8 when none is passed.
            File.WriteAllBytes(leftFile, (leftEncoding ?? Encoding.UTF8).GetBytes(left));
            File.WriteAllText(rightFile, right);

            XDiffWindow window = null;
            bool bLaunched;

            // The handler is removed when the using block ends, so only the window opened by this
            // launch is captured.
            using (Window.WindowOpenedEvent.AddClassHandler<XDiffWindow>((opened, e) => window = opened))
            {
                bLaunched = ((IToolLauncher)new XDiffLauncher()).Launch(
                    "xdiff", string.Format("-s=\"{0}\" -d=\"{1}\" {2}", leftFile, rightFile, options), null);
                Ui.RunJobsUntil(() => window != null);
            }

            Assert.True(bLaunched);
            return window.DiffControl;
        }

        static void Click(MenuItem menuItem)
        {
            // Raises the click directly on the item without opening the menu.
            menuItem.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// Indexes into the options menu and the encoding submenu item lists.
        /// </summary>
        const int SYNTAX_ITEM = 1;
        const int UNICODE_ITEM = 2;
    }
}
