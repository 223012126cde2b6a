/*
 * Checks the visual diff drawing for a semantic merge. The base has class A with Keep, Moving and
 * Change, plus an empty class B. The source only alters Change's return value, while the
 * destination changes Change and moves Moving into B. LaunchMerge opens the merge window and waits
 * for the destination diff info, and OpenFromOutline then opens the visual diff from the outline's
 * destination button. Boxes and Box collect the drawn DrawingTree objects, leaving out
 * FileDrawing, so the tests can assert captions, adorners and links.
 */
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;

using Codice.CM.Client.Differences.Merge;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

using SemanticMergeAvalonia;
using SemanticMergeAvalonia.Merge;

using XMergeAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class SemanticVisualDiffTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheOutlineDrawsABoxForEachDeclarationAndLinksTheChangedAndMovedOnes()
        {
            VisualDiffWindow window = OpenFromOutline();

            // Unchanged declarations are not drawn at first; this option shows them, so Keep also
            // gets a box on each side.
            Ui.Click(Ui.ButtonWith(window, "Unchanged code show"));

            // Every declaration is drawn once per side, so each caption appears twice: namespace
            // N, classes A and B, and the three methods.
            Assert.Equal(
                new[] { "A", "A", "B", "B", "Change", "Change", "Keep", "Keep", "Moving", "Moving", "N", "N" },
                Boxes(window).Select(b => b.Caption).OrderBy(c => c).ToArray());
            // Index 1 picks the second of the two boxes with that caption. Its left adorners are C
            // for the changed method, M for the moved one and none for the unchanged one.
            Assert.Equal(new[] { "C" }, Box(window, "Change", 1).LeftAdorners.Select(a => a.Caption));
            Assert.Equal(new[] { "M" }, Box(window, "Moving", 1).LeftAdorners.Select(a => a.Caption));
            Assert.Empty(Box(window, "Keep", 1).LeftAdorners);
            // Two complete links are expected, one for the changed method and one for the moved
            // one.
            Assert.Equal(2, Ui.Descendants<DrawingLink>(window).Count(l => l.IsComplete));
        }

        [AvaloniaFact]
        public void AMovedMethodIsLinkedAcrossItsTwoParents()
        {
            VisualDiffWindow window = OpenFromOutline();

            DrawingLink link = Ui.Descendants<DrawingLink>(window)
                .Single(l => l.DstAdorner.Caption == DifferenceDrawingAdorner.Captions.MOVE);

            // Three Parent steps lead from an adorner up to the box of its enclosing class: A on
            // the source side and B on the destination side.
            Assert.Equal("A", ((DrawingTree)link.SrcAdorner.Parent.Parent.Parent).Caption);
            Assert.Equal("B", ((DrawingTree)link.DstAdorner.Parent.Parent.Parent).Caption);
        }

        [AvaloniaFact]
        public void UnchangedDeclarationsAreHiddenOrGroupedPerTheOption()
        {
            VisualDiffWindow window = OpenFromOutline();

            Assert.DoesNotContain("Keep", Boxes(window).Select(b => b.Caption));
            Assert.Contains("B", Boxes(window).Select(b => b.Caption));

            Ui.Click(Ui.ButtonWith(window, "Unchanged code group"));

            Assert.DoesNotContain("Keep", Boxes(window).Select(b => b.Caption));
            // Grouping replaces unchanged declarations with "Hidden unchanged" boxes, and three of
            // them are expected for these sources.
            Assert.Equal(3, Boxes(window).Count(b => b.Caption == "Hidden unchanged"));
        }

        [AvaloniaFact]
        public void TheVisualMergeLinksTheBaseToBothContributors()
        {
            MergeWindow mergeWindow = LaunchMerge();
            ((SemanticMergeAvalonia.Options.OptionsContextMenuButton.IMergeWindowActions)mergeWindow).ShowVisualMerge();
            VisualDiffWindow window = mergeWindow.VisualDiffWindow;

            DrawingTree baseChange = Box(window, "Change", 1);

            // Change is modified in both contributors, so its base box carries a C adorner on each
            // side and two complete links start from it.
            Assert.Equal(new[] { "C" }, baseChange.LeftAdorners.Select(a => a.Caption));
            Assert.Equal(new[] { "C" }, baseChange.RightAdorners.Select(a => a.Caption));
            Assert.Equal(2, Ui.Descendants<DrawingLink>(window)
                .Count(l => l.IsComplete && l.SrcAdorner.Parent == baseChange));
        }

        [AvaloniaFact]
        public void ClickingALinkedAdornerOpensTheTextDiffOfTheDeclaration()
        {
            VisualDiffWindow window = OpenFromOutline();
            DrawingTree change = Box(window, "Change", 1);
            DrawingAdorner adorner = change.LeftAdorners[0];
            // The adorner's rectangle centre is in the box's coordinates and is translated to
            // window coordinates for the simulated press.
            Point point = change.TranslatePoint(adorner.Rectangle.Center, window).Value;

            XDiffWindow diffWindow = null;

            using (Window.WindowOpenedEvent.AddClassHandler<XDiffWindow>((opened, e) => diffWindow = opened))
            {
                window.MouseDown(point, MouseButton.Left);
                Ui.RunJobsUntil(() => diffWindow != null);
            }

            // The title names the same declaration on both sides of the text diff.
            Assert.Equal("method Change() - method Change()", diffWindow.Title);
            diffWindow.Close();
        }

        VisualDiffWindow OpenFromOutline()
        {
            MergeWindow mergeWindow = LaunchMerge();
            VisualDiffWindow result = null;

            using (Window.WindowOpenedEvent.AddClassHandler<VisualDiffWindow>((opened, e) => result = opened))
            {
                Ui.Click(mergeWindow.OutlinePanel.DstVisualDiffButton);
                Ui.RunJobsUntil(() => result != null);
            }

            return result;
        }

        MergeWindow LaunchMerge()
        {
            MergeToolInfo toolInfo = new MergeToolInfo();
            toolInfo.Base.FileName = WriteFile("base.cs", BASE);
            toolInfo.Left.FileName = WriteFile("src.cs", BASE.Replace("return 1", "return 2"));
            toolInfo.Right.FileName = WriteFile("dst.cs", DST);
            toolInfo.ResultFile = Path.Combine(TempDir, "result.cs");

            MergeWindow result = null;

            using (Window.WindowOpenedEvent.AddClassHandler<MergeWindow>((opened, e) => result = opened))
            {
                SemanticMergeLauncher.LaunchFromMergeToolInfo(Ui.ShowOwner(), toolInfo);
                Ui.RunJobsUntil(() => result != null);
            }

            // Waits for the outline to have the destination diff info before any visual diff
            // button is pressed.
            Ui.RunJobsUntil(() => result.OutlinePanel.DstDiffInfo != null);

            return result;
        }

        string WriteFile(string name, string content)
        {
            string result = Path.Combine(TempDir, name);
            File.WriteAllText(result, content);
            return result;
        }

        static DrawingTree[] Boxes(Window window)
        {
            // FileDrawing is excluded, so only declaration boxes are counted and searched.
            return Ui.Descendants<DrawingTree>(window).Where(t => !(t is FileDrawing)).ToArray();
        }

        static DrawingTree Box(Window window, string caption, int index)
        {
            return Boxes(window).Where(b => b.Caption == caption).ElementAt(index);
        }

        /// <summary>
        /// The source text is BASE with "return 1" replaced by "return 2", so it differs from the
        /// base only in Change.
        /// </summary>
        const string BASE = @"namespace N
{
    class A
    {
        void Keep() { }
        void Moving() { int x = 1; }
        int Change() { return 1; }
    }

    class B
    {
    }
}
";

        const string DST = @"namespace N
{
    class A
    {
        void Keep() { }
        int Change() { return 3; }
    }

    class B
    {
        void Moving() { int x = 1; }
    }
}
";
    }
}
