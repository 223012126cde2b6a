/*
 * Checks the history views for a single file: CheckinTwice builds a repository where a.txt is
 * checked in twice and returns the file's item id, and GetHistory wraps that item's store history
 * in a HistoryRevisionList. The revisions are then shown through HistoryRevisionPanel in a
 * ListBox, through the header panel or through the move details panel, and the tests read the
 * texts these render. One test checks the initial selection rule directly, with no window. The
 * revisions come back newest first, which the tests rely on when they take index 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;

using AppUiFramework.Controls;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.History;

using PlasticAvalonia.WorkspaceWindow.Views.History;
using PlasticAvalonia.WorkspaceWindow.Views.History.Details;
using PlasticAvalonia.WorkspaceWindow.Views.History.List;

using Xunit;

namespace Gluon.Tests
{
    public class HistoryPanelsTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheListShowsTheChangesetOwnerAndCommentOfEachRevision()
        {
            long itemId = CheckinTwice();
            HistoryRevisionList list = GetHistory(itemId);

            string[] texts = Ui.Descendants<TextBlock>(ShowList(list)).Select(t => t.Text).ToArray();

            Assert.Contains("first version", texts);
            Assert.Contains("second version", texts);
            // The first changeset's row text includes its spec on /main and the owner, which is
            // the current OS user here.
            Assert.Contains(texts, t => t != null && t.Contains("cs:1@/main") && t.Contains(Environment.UserName));
            Assert.Contains(texts, t => t != null && t.Contains("cs:2@/main"));
        }

        [AvaloniaFact]
        public void TheHeaderShowsTheSelectedRevisionCommentAndItsModes()
        {
            HistoryRevision newest = (HistoryRevision)GetHistory(CheckinTwice()).GetRevisions()[0];
            HistoryHeaderPanel header = new HistoryHeaderPanel(mRepSpec, null, null);
            Ui.ShowOwner().Content = header;

            header.SetHistoryRevision(newest);

            Assert.Contains("second version", Ui.Descendants<TextBlock>(header).Select(t => t.Text));
            Assert.True(Ui.Descendants<ButtonGroup>(header).Single().IsVisible);
        }

        [Fact]
        public void TheInitialSelectionIsTheAskedRevisionElseTheLoadedOneElseTheNewest()
        {
            List<RepObjectInfo> revisions = GetHistory(CheckinTwice()).GetRevisions();
            HistoryRevisionList list = new HistoryRevisionList(revisions);
            long newest = revisions[0].Id;
            long oldest = revisions[1].Id;

            // Asked revision oldest wins over the loaded newest; with none asked (-1) the loaded
            // oldest is picked; with none asked and 12345 not in the list, the newest is picked.
            Assert.Equal(oldest, InitialSelection.Get(list, oldest, newest).Single().Id);
            Assert.Equal(oldest, InitialSelection.Get(list, -1, oldest).Single().Id);
            Assert.Equal(newest, InitialSelection.Get(list, -1, 12345).Single().Id);
        }

        [AvaloniaFact]
        public void AMovedItemShowsItsMoveBetweenItsRevisions()
        {
            long itemId = CheckinTwice();
            File.Move(Path.Combine(mWkInfo.ClientPath, "a.txt"), Path.Combine(mWkInfo.ClientPath, "b.txt"));
            // Both the old and the new path are checked in so the store records a move of the item
            // rather than a delete and an add.
            Store.Open().Checkin(mWkInfo, new string[] { "a.txt", "b.txt" }, "renamed");

            List<RepObjectInfo> revisions = GetHistory(itemId).GetRevisions();
            MoveRealizationInfo move = Assert.IsType<MoveRealizationInfo>(revisions[0]);
            MoveRealizationInfoDetailsPanel details = new MoveRealizationInfoDetailsPanel();
            details.SetData(move);

            // Three revisions: the two edits and the move, with the move first as the newest.
            Assert.Equal(3, revisions.Count);
            Assert.Equal(
                new string[] { "/a.txt", "/b.txt" },
                Ui.Descendants<TextBox>(details).Select(t => t.Text));
            Assert.Contains(
                Ui.Descendants<TextBlock>(ShowList(GetHistory(itemId))).Select(t => t.Text),
                t => t != null && t.StartsWith("History revision details format: Status moved"));
        }

        /// <summary>
        /// Creates repository "game" and workspace "game_wk" and sets both fields, so it must come
        /// before GetHistory or ShowList in a test.
        /// </summary>
        long CheckinTwice()
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            string path = Path.Combine(mWkInfo.ClientPath, "a.txt");

            File.WriteAllText(path, "one");
            Store.Open().Checkin(mWkInfo, new string[] { "a.txt" }, "first version");
            File.WriteAllText(path, "two");
            long changesetId = Store.Open().Checkin(mWkInfo, new string[] { "a.txt" }, "second version").ChangesetId;

            // The revisions of the second changeset are keyed by path, and the "/a.txt" entry
            // gives the item id shared by every revision of the file.
            return Store.Open().GetRevisions(mRepSpec, changesetId)["/a.txt"].ItemId;
        }

        HistoryRevisionList GetHistory(long itemId)
        {
            return new HistoryRevisionList(Store.Open().GetItemHistory(mRepSpec, itemId));
        }

        ListBox ShowList(HistoryRevisionList list)
        {
            ListBox result = new ListBox();
            // Each RepObjectInfo in the list is drawn by a new HistoryRevisionPanel for the same
            // repository, and the template allows item containers to be recycled.
            result.DataTemplates.Add(new FuncDataTemplate<RepObjectInfo>(
                (_, __) => new HistoryRevisionPanel(mRepSpec, () => -1), true));
            result.ItemsSource = list.GetRevisions();

            // Placing the list in a shown owner window lets it create its item panels before the
            // caller reads their TextBlocks.
            Ui.ShowOwner().Content = result;
            return result;
        }

        RepositorySpec mRepSpec;
        WorkspaceInfo mWkInfo;
    }
}
