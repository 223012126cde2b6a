/*
 * Checks the semantic diff of two small C# sources. Between SRC and DST one method body changes,
 * one method moves from class A to class B, one is renamed with an identical body, one is added,
 * one is deleted and one stays untouched. Diff writes both sources into TempDir and runs
 * SemanticDiffCalculator on them, and Find picks a single difference by declaration name. One test
 * renders the outline panel and checks which methods it lists; another shows that plain text files
 * yield no semantic info.
 */
using System.IO;
using System.Linq;
using System.Text;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.SemanticMerge;

using DiffAvalonia.Semantic.Outline;

using Xunit;

namespace Gluon.Tests
{
    public class SemanticDiffTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheOutlineListsTheDifferencesOfTwoFiles()
        {
            // The grid has three columns: two star-sized outer ones and an Auto middle one. The
            // panel is given the first two column definitions and a splitter.
            Grid grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };
            SemanticOutlinePanel panel = new SemanticOutlinePanel(
                grid.ColumnDefinitions[0], grid.ColumnDefinitions[1], new GridSplitter(), null);
            grid.Children.Add(panel);
            new Window { Content = grid, Width = 1600, Height = 800 }.Show();

            // The differences are set before ShowPanel, and the text blocks are read only after
            // both calls.
            panel.SetDifferencesInfo(Diff());
            panel.ShowPanel();

            string[] texts = Ui.Descendants<TextBlock>(panel).Select(t => t.Text).ToArray();
            Assert.Contains("method Changed()", texts);
            Assert.Contains("method Moving()", texts);
            Assert.Contains("method NewName()", texts);
            Assert.Contains("method Added()", texts);
            Assert.Contains("method Deleted()", texts);
            // Kept has the same body on both sides, so it produces no difference and gets no
            // outline entry.
            Assert.DoesNotContain("method Kept()", texts);
        }

        [Fact]
        public void AMethodWhoseBodyChangedIsChanged()
        {
            Assert.Equal(DifferenceType.CHANGED, Find("Changed").Type);
        }

        [Fact]
        public void AMethodMovedToAnotherClassIsMoved()
        {
            // The cast requires the move to be reported as a DiffMoved; any other type would throw
            // InvalidCastException.
            DiffMoved moved = (DiffMoved)Find("Moving");
            Assert.Equal(MovedType.MOVED, moved.MovedType);
        }

        [Fact]
        public void RenamedAddedAndDeletedMethodsAreSo()
        {
            // OldName becomes NewName with an unchanged body, and the difference is looked up
            // under the new name.
            Assert.Equal(MovedType.RENAMED, ((DiffMoved)Find("NewName")).MovedType);
            Assert.Equal(DifferenceType.ADDED, Find("Added").Type);
            Assert.Equal(DifferenceType.DELETED, Find("Deleted").Type);
            // List.Find returns null when nothing matches, so this asserts that Kept produced no
            // difference at all.
            Assert.Null(Find("Kept"));
        }

        [Fact]
        public void ANonCSharpFileHasNoSemanticInfo()
        {
            // This is the same call Diff makes, but on .txt files; the expected null means no
            // semantic info is produced for them.
            Assert.Null(SemanticDiffCalculator.ForFiles(
                Write("src.txt", "a"), Write("dst.txt", "b"), Encoding.UTF8));
        }

        Difference Find(string name)
        {
            // Each call rewrites both files and recomputes the whole diff from scratch.
            return Diff().DiffResult.Differences.Find(d => d.Declaration.Name == name);
        }

        SemanticDiffInfo Diff()
        {
            return SemanticDiffCalculator.ForFiles(Write("src.cs", SRC), Write("dst.cs", DST), Encoding.UTF8);
        }

        string Write(string name, string content)
        {
            string result = Path.Combine(TempDir, name);
            File.WriteAllText(result, content);
            return result;
        }

        /// <summary>
        /// These are verbatim strings, so each doubled quote stands for a single quote in the C#
        /// source.
        /// </summary>
        const string SRC = @"namespace Demo
{
    class A
    {
        void Kept() { }
        void Changed() { int x = 1; }
        void Deleted() { Delete(); }
        void Moving() { System.Console.WriteLine(""m""); }
        void OldName() { System.Console.WriteLine(""r""); }
    }

    class B
    {
    }
}";

        const string DST = @"namespace Demo
{
    class A
    {
        void Kept() { }
        void Changed() { int x = 2; }
        void NewName() { System.Console.WriteLine(""r""); }
        void Added() { }
    }

    class B
    {
        void Moving() { System.Console.WriteLine(""m""); }
    }
}";
    }
}
