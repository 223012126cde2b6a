/*
 * Headless Avalonia tests of the Gluon checkin view, each in a fresh temporary config directory
 * from TempConfigDir. A test creates a repository and a workspace whose a.txt is checked in and
 * then changed, opens a GluonWindow on the checkin view, and acts through controls, menus, key
 * presses or the view's operations. It then pumps UI jobs until a condition holds and checks rows,
 * store contents, locks, changelists or files. Rows are compared through the tree's search-value
 * text, and the class also implements the pending-changes notice and status-bar callbacks so tests
 * can read what they were sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.CM.Common.Checkin.Partial;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using AppUiFramework.DataGrid.Tree;
using GluonAvalonia;
using GluonGui.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

using Xunit;

namespace Gluon.Tests
{
    public class CheckinViewTests : TempConfigDir, IUpdatePendingChanges, NotifyStatusBar.INotify
    {
        /// <summary>
        /// new.txt adds a second row beside the changed a.txt. Writing a.txt back to its checked-in
        /// text and deleting new.txt leaves no changes, so the empty-state panel must appear.
        /// </summary>
        [AvaloniaFact]
        public void TheUpdaterRefreshesTheCheckinViewWithTheWorkspaceStatusAndHidesTheNoticeWhenNoneIsLeft()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "new.txt"), "new");
            window.WorkspacePanel.PendingChangesUpdater.Update(DateTime.Now);
            Ui.RunJobsUntil(() => RowTexts(view).Contains(Path.Combine(wkInfo.ClientPath, "new.txt")));
            Assert.Equal(2, RowTexts(view).Length);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "content of a.txt");
            File.Delete(Path.Combine(wkInfo.ClientPath, "new.txt"));
            window.WorkspacePanel.PendingChangesUpdater.Update(DateTime.Now);
            Ui.RunJobsUntil(() => view.EmptyStatePanel != null && view.EmptyStatePanel.IsVisible);
            Assert.True(view.EmptyStatePanel.IsVisible);
            CloseWindow(window);

            // A standalone updater reports to this class; mbNoticeShown starts true, so the final
            // assertion passes only if Hide was called because no changes are left.
            new PendingChangesUpdater(wkInfo, null, PlasticTimerBuilder.Get(), null, new CalculatePendingChanges(), this)
                .Update(DateTime.Now);
            Assert.False(mbNoticeShown);
        }

        [AvaloniaFact]
        public void OptionsSavedInTheDialogApplyToTheListAndChangelistsGroupIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "private.txt"), "private");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            // The dialog handler is registered before the click that opens the dialog. It unticks
            // private files, goes to the third tab and turns on changelists before saving.
            Ui.WhenDialogShown(window, dialog =>
            {
                ((CheckBox)((CheckinOptionsDialog)dialog).PrivateButton).IsChecked = false;
                Ui.Descendants<TabControl>(dialog).Single().SelectedIndex = 2;
                ((CheckBox)Ui.ButtonWith(dialog, PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindChangeListsTab))).IsChecked = true;
                Ui.Click(((CheckinOptionsDialog)dialog).SaveButton);
            });
            Ui.Click(view.OptionsButton);
            Ui.RunJobsUntil(() => RowTexts(view).Contains("Default"));

            // private.txt is gone because private files are now hidden, and a.txt sits under the
            // "Default" changelist row.
            Assert.Equal(new[] { "Default", Path.Combine(wkInfo.ClientPath, "a.txt") }, RowTexts(view));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TicksOutliveARefreshAndTheCheckinTakesOnlyTheTickedChanges()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "b.txt"), "new");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            // Each click toggles a row's tick; the single remaining a.txt row after the checkin
            // shows that only b.txt ended up ticked, and that the ticks survived the refresh.
            ClickRowCheckBox(view, a);
            ClickRowCheckBox(view, Path.Combine(wkInfo.ClientPath, "b.txt"));
            view.Refresh();
            Ui.RunJobsUntil(() => !view.CheckinArea.IsUpdating);
            view.CommentsText.Text = "only b";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => RowTexts(view).SequenceEqual(new[] { a }));

            Assert.Equal(new[] { a }, RowTexts(view));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void AnUnloadedFileIsNotListedAsDeleted()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "b.txt"), "b");
            // b.txt is checked in and then left out of the loaded paths, so it is missing from
            // disk without being a deletion; only a.txt may be listed.
            Store.Open().Checkin(wkInfo, new[] { "b.txt" }, "b");
            Store.Open().SetLoadedPaths(wkInfo, new List<string> { "/a.txt" });
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            Assert.Equal(new[] { Path.Combine(wkInfo.ClientPath, "a.txt") }, RowTexts(view));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheConflictsDialogListsTheChangesTheHeadMadeItsCancelChecksInNothingAndItsOkTheOthers()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            string b = Path.Combine(wkInfo.ClientPath, "b.txt");
            File.WriteAllText(b, "b");
            // b.txt is checked in here, and the second workspace then checks in a.txt, so the
            // branch head has moved past this workspace. This workspace still holds its own a.txt
            // change and a change to b.txt.
            Store.Open().Checkin(wkInfo, new[] { "b.txt" }, "b");
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            WorkspaceInfo other = Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), repSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "a.txt"), "theirs");
            Store.Open().Checkin(other, new[] { "a.txt" }, "theirs");
            File.WriteAllText(b, "mine");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);
            view.CommentsText.Text = "mine";

            // Cancel must check in nothing, so the head comment stays the other workspace's
            // "theirs".
            Assert.Equal(new[] { "/a.txt changed on the branch head. Update the workspace first." },
                CheckinWithConflictsDialog(window, view, "Cancel"));
            Assert.Equal("theirs", Store.Open().GetBranchHead(wkInfo).Comment);

            // Confirming checks in only the change the head did not touch: b.txt becomes "mine",
            // a.txt keeps the head's "theirs" and stays listed as a pending change.
            CheckinWithConflictsDialog(window, view, PlasticLocalization.GetString(PlasticLocalization.Name.CheckinButton));
            Ui.RunJobsUntil(() => RowTexts(view).SequenceEqual(new[] { a }));
            long head = Store.Open().GetBranchHead(wkInfo).ChangesetId;
            Assert.Equal("mine", Store.Open().GetBranchHead(wkInfo).Comment);
            Assert.Equal("theirs", Encoding.UTF8.GetString(Store.Open().GetContent(repSpec, head, "/a.txt")));
            Assert.Equal("mine", Encoding.UTF8.GetString(Store.Open().GetContent(repSpec, head, "/b.txt")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheDiffCommandOfAFileCheckedInOnTopOfTheHeadShowsThatCheckinsContentOnTheLeft()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            // The other workspace moves the head, and this workspace then checks in "changed" on
            // top of it under comment "mine", before a.txt changes again.
            WorkspaceInfo other = Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), repSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "b.txt"), "theirs");
            Store.Open().Checkin(other, new[] { "b.txt" }, "theirs");
            Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "mine");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed again");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);
            XMergeAvalonia.XDiffWindow diffWindow = null;

            view.Tree.RowSelection.Select(new IndexPath(0));
            // The class handler catches the diff window when it opens; disposing the subscription
            // stops it from catching windows in later tests.
            using (Window.WindowOpenedEvent.AddClassHandler<XMergeAvalonia.XDiffWindow>((w, e) => diffWindow = w))
            {
                ((ICheckinViewMenuOperations)view).Diff();
                Ui.RunJobsUntil(() => diffWindow != null);
            }

            // The left side of the diff must be the content of this workspace's own checkin,
            // "changed", and not the head's.
            Assert.Equal("changed", diffWindow.DiffControl.SrcTextView.Text);
            diffWindow.Close();
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheRefusalOfAChangeAnotherUserLockedStaysShownWhileTheWorkspaceFilesDoNotChange()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            Store.Open().Lock(wkInfo, Path.Combine(wkInfo.ClientPath, "a.txt"), "bob");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            view.CommentsText.Text = "mine";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => view.NotifyStatusBar.CurrentMessage != null);
            // An update with unchanged files must not wipe the refusal message from the status
            // bar.
            window.WorkspacePanel.PendingChangesUpdater.AutoUpdate();
            Ui.RunJobsUntil(() => !view.CheckinArea.IsUpdating);

            Assert.Contains("locked by bob", view.NotifyStatusBar.CurrentMessage?.MessageText);
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheHeadersCheckAllTicksThePrivateRowsForTheCheckin()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "b.txt"), "new");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            // The check-all box is the one in the first column header. It is set and then clicked,
            // and the checkin must then take the private b.txt.
            CheckBox checkAll = Ui.Descendants<TreeDataGridColumnHeader>(view.Tree).First()
                .FindDescendantOfType<CheckBox>();
            checkAll.IsChecked = true;
            Ui.Click(checkAll);
            view.CommentsText.Text = "all";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "all");

            Assert.Equal("new", Encoding.UTF8.GetString(Store.Open().GetContent(
                Store.Open().GetRepositorySpec(wkInfo), Store.Open().GetWorkspaceChangeset(wkInfo).ChangesetId,
                "/b.txt")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void GroupedAsATreeTheChangesSitUnderTheirKindAndFolderAndACategoryTickChecksThemIn()
        {
            // Both settings are saved before the window opens, so the view starts grouped in
            // categories and as a tree.
            PlasticGuiConfig.Get().Configuration.CommitGroupInCategories = true;
            PlasticGuiConfig.Get().Configuration.CommitViewAsATree = true;
            PlasticGuiConfig.Get().Save();
            WorkspaceInfo wkInfo = CreateWorkspace();
            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "art"));
            string b = Path.Combine(wkInfo.ClientPath, "art", "b.txt");
            File.WriteAllText(b, "new");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);
            Ui.RunJobsUntil(() => RowTexts(view).Length == 6);

            // Six rows in this order: the Private category, the art folder, b.txt, its folder
            // path, the Changed category and a.txt.
            Assert.Equal(new[] { "Private", "art", b, Path.GetDirectoryName(b), "Changed",
                Path.Combine(wkInfo.ClientPath, "a.txt") }, RowTexts(view));
            // Clicking the two category ticks must leave only the private change ticked: b.txt is
            // checked in while a.txt keeps its first content in the new changeset.
            ClickRowCheckBox(view, "Changed");
            ClickRowCheckBox(view, "Private");
            view.CommentsText.Text = "art only";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "art only");
            Assert.Equal("new", Encoding.UTF8.GetString(Store.Open().GetContent(
                Store.Open().GetRepositorySpec(wkInfo), Store.Open().GetWorkspaceChangeset(wkInfo).ChangesetId,
                "/art/b.txt")));
            Assert.Equal("content of a.txt", Encoding.UTF8.GetString(Store.Open().GetContent(
                Store.Open().GetRepositorySpec(wkInfo), Store.Open().GetWorkspaceChangeset(wkInfo).ChangesetId,
                "/a.txt")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void AShelveUndoesTheShelvedChangesWhenThePreferenceSaysSo()
        {
            // With undo limited to processed items, shelving a.txt must put its checked-in text
            // back on disk.
            PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior = UndoShelveBehavior.UndoShelveProcessedItemsOnly;
            PlasticGuiConfig.Get().Save();
            WorkspaceInfo wkInfo = CreateWorkspace();
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            view.CommentsText.Text = "for later";
            Ui.Click(Ui.ButtonWith(view, PlasticLocalization.GetString(PlasticLocalization.Name.Shelve)));
            Ui.RunJobsUntil(() => Store.Open().GetShelves(Store.Open().GetRepositorySpec(wkInfo)).Count == 1);

            Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "a.txt")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheMenuMovesAChangeToANewChangelistWhoseMenuChecksItIn()
        {
            PlasticGuiConfig.Get().Configuration.CommitUseChangeLists = true;
            PlasticGuiConfig.Get().Save();
            WorkspaceInfo wkInfo = CreateWorkspace();
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");

            // Index (0, 0) is the first change under the first changelist row; raising
            // ContextRequested fills view.Menu for that selection.
            view.Tree.RowSelection.Select(new IndexPath(0, 0));
            view.Tree.RaiseEvent(new ContextRequestedEventArgs());
            MenuItem moveTo = view.Menu.Items.OfType<MenuItem>().Single(item => item.Header as string ==
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuMoveToChangeList));
            // The create-changelist dialog is answered before the first move-to entry is clicked,
            // because that click opens it.
            Ui.WhenDialogShown(window, dialog =>
            {
                ((CreateChangelistDialog)dialog).ChangelistNameEntry.Text = "art";
                Ui.Click(((CreateChangelistDialog)dialog).OkButton);
            });
            Assert.True(moveTo.IsVisible && moveTo.IsEnabled);
            ((MenuItem)moveTo.ItemsSource.Cast<Control>().First()).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Ui.RunJobsUntil(() => RowTexts(view).SequenceEqual(new[] { "Default", "art", a }));
            Assert.Equal(new[] { "Default", "art", a }, RowTexts(view));

            // The key press sends no text, so only the text input fills the comment with "art
            // done".
            view.CommentsText.Focus();
            window.KeyPress(Key.A, RawInputModifiers.None, PhysicalKey.A, "a");
            window.KeyTextInput("art done");
            view.Tree.RowSelection.Clear();
            // Row 1 is the new "art" changelist; its menu must offer Checkin before Checkin is run
            // on it.
            view.Tree.RowSelection.Select(new IndexPath(1));
            IChangelistMenuOperations operations = view;
            Assert.True(ChangelistMenuUpdater.GetAvailableMenuOperations(view.GetSelectedChangesGroupInfo(),
                operations.GetSelectedChangelistInfos()).HasFlag(ChangelistMenuOperations.Checkin));
            operations.Checkin();
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "art done");
            Assert.Equal("art done", LastComment(wkInfo));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void ACheckinRemovesItsChangesNonPersistentChangelistAndEmptiesThePersistentOne()
        {
            PlasticGuiConfig.Get().Configuration.CommitUseChangeLists = true;
            PlasticGuiConfig.Get().Save();
            WorkspaceInfo wkInfo = CreateWorkspace();
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            string b = Path.Combine(wkInfo.ClientPath, "b.txt");
            File.WriteAllText(b, "new");
            // "art" is not persistent and holds a.txt; "docs" is persistent and holds the private
            // b.txt, which is ticked below so both are checked in.
            ChangeLists.Save(wkInfo, new List<ChangeListInfo>
            {
                new ChangeListInfo { Name = "art", Type = ChangeListType.Normal, Paths = { a } },
                new ChangeListInfo { Name = "docs", Type = ChangeListType.Normal, IsPersistent = true, Paths = { b } }
            });
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            ClickRowCheckBox(view, b);
            view.CommentsText.Text = "both";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "both");

            // The non-persistent list must be removed and the persistent one kept with no paths.
            ChangeListInfo left = ChangeLists.Load(wkInfo).Single();
            Assert.Equal("docs", left.Name);
            Assert.Empty(left.Paths);
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheSelectionOutlivesARefreshAndTheMenuChecksOutTheSelectedFile()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "0.txt"), "private");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            view.Tree.RowSelection.Clear();
            // a.txt is selected by its row index, because the private 0.txt adds a row beside it.
            view.Tree.RowSelection.Select(new IndexPath(Array.IndexOf(RowTexts(view), a)));
            view.Tree.RaiseEvent(new ContextRequestedEventArgs());
            // The refresh comes between opening the menu and clicking Checkout, so the selection
            // must survive it for the lock to land on a.txt.
            view.Refresh();
            Ui.RunJobsUntil(() => !view.CheckinArea.IsUpdating);
            view.Menu.Items.OfType<MenuItem>().Single(item => item.Header as string == PlasticLocalization
                .GetString(PlasticLocalization.Name.MenuCheckoutCaption)).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Ui.RunJobsUntil(() => Store.Open().GetLocks(repSpec).Count > 0);

            Assert.Equal("/a.txt", Store.Open().GetLocks(repSpec).Single().Path);
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void AProgramToOpenWithGetsItsArgumentsBeforeTheSelectedFile()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            // The configured program copies its file into the returned folder, so the copy proves
            // which file was opened.
            string copies = Ui.ConfigureACopyProgramToOpenWith(TempDir);
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            view.Tree.RowSelection.Select(new IndexPath(0));
            view.Tree.RaiseEvent(new ContextRequestedEventArgs());
            Ui.ClickOpenWithCopy(view.Menu);
            Ui.RunJobsUntil(() => File.Exists(Path.Combine(copies, "a.txt")));

            // The opened file is the workspace's a.txt, which holds "changed".
            Assert.Equal("changed", File.ReadAllText(Path.Combine(copies, "a.txt")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void TheCheckoutKeyAfterARefreshLocksTheClickedFile()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            Control row = view.Tree.TryGetRow(0);
            // Clicks 200 units into the first row at half its height, in window coordinates, so
            // the row is selected by a real mouse click.
            Point center = row.TranslatePoint(new Point(200, row.Bounds.Height / 2), window).Value;
            window.MouseDown(center, MouseButton.Left);
            window.MouseUp(center, MouseButton.Left);
            // The new private 0.txt changes the rows before the Ctrl+Alt+O checkout key is
            // pressed, which must still act on the clicked a.txt.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "0.txt"), "private");
            view.Refresh();
            Ui.RunJobsUntil(() => view.Tree.Rows.Count == 2 && !view.CheckinArea.IsUpdating);
            window.KeyPress(Key.O, RawInputModifiers.Control | RawInputModifiers.Alt, PhysicalKey.O, "o");
            Ui.RunJobsUntil(() => Store.Open().GetLocks(repSpec).Count > 0);

            Assert.Equal("/a.txt", Store.Open().GetLocks(repSpec).Single().Path);
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void LocksTakenByTheCheckoutAreReleasedByACheckinUnlessKeptAndAnotherUsersLockRefusesIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            // Built without a GluonWindow: the status bar reports to this class, so refusal
            // messages arrive in mStatusMessage.
            CheckinView view = new CheckinView(
                wkInfo, null, null, new ViewHost(), null, null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.CheckinView, this), new PendingChangesViewCheckedStateManager(),
                null, null, null, null, null, null);
            new Window { Content = view }.Show();
            Ui.RunJobsUntil(() => view.Tree.Rows != null && view.Tree.Rows.Count == 1);

            view.Tree.RowSelection.Select(new IndexPath(0));
            view.Operations.Checkout();
            // Checkout must take the lock in the current user's name.
            Assert.Equal(Plastic.API.GetCurrentUser(repSpec.Server).Name, Store.Open().GetLocks(repSpec).Single().Owner);

            Ui.Descendants<CheckBox>(view).Single(box => box.Content as string ==
                PlasticLocalization.GetString(PlasticLocalization.Name.KeepLocked)).IsChecked = true;
            // With Keep locked ticked the lock survives the checkin; unticked, the next checkin
            // releases it.
            CheckIn(view, wkInfo, "kept");
            Assert.Single(Store.Open().GetLocks(repSpec));

            Ui.Descendants<CheckBox>(view).Single(box => box.Content as string ==
                PlasticLocalization.GetString(PlasticLocalization.Name.KeepLocked)).IsChecked = false;
            CheckIn(view, wkInfo, "released");
            Assert.Empty(Store.Open().GetLocks(repSpec));

            // Another user's lock must refuse the checkin, so the last comment stays "released".
            Store.Open().Lock(wkInfo, Path.Combine(wkInfo.ClientPath, "a.txt"), "bob");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "refused");
            view.Refresh();
            Ui.RunJobsUntil(() => view.Tree.Rows.Count == 1 && !view.CheckinArea.IsUpdating);
            view.CommentsText.Text = "refused";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => mStatusMessage.Contains("bob"));
            Assert.Contains("locked by bob", mStatusMessage);
            Assert.Equal("released", LastComment(wkInfo));
            // There is no GluonWindow to deactivate, so the test only waits for background work.
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void AnUnchangedCheckedOutFileIsListedTickedAndItsUndoOrCheckinReleasesTheCheckout()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            // The id is read before a.txt is rewritten with its checked-in text, which leaves the
            // file checked out but unchanged.
            long revisionId = Store.Open().GetWorkspaceRevisions(wkInfo)["/a.txt"].Id;
            File.WriteAllText(a, "content of a.txt");
            Store.Open().Lock(wkInfo, a, Plastic.API.GetCurrentUser(repSpec.Server).Name);
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            Assert.Contains(Ui.Descendants<TextBlock>(view.Tree), text => text.Text == "CheckedOut");
            view.Tree.RowSelection.Select(new IndexPath(0));
            view.Operations.UndoChanges();
            Ui.RunJobsUntil(() => view.EmptyStatePanel != null && view.EmptyStatePanel.IsVisible);
            Assert.Empty(Store.Open().GetLocks(repSpec));

            Store.Open().Lock(wkInfo, a, Plastic.API.GetCurrentUser(repSpec.Server).Name);
            view.Refresh();
            // After locking again, the row must return before the checkin, whose releasing of the
            // lock must leave a.txt at the same revision id.
            Ui.RunJobsUntil(() => RowTexts(view).SequenceEqual(new[] { a }) && !view.CheckinArea.IsUpdating);
            view.CommentsText.Text = "released";
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "released");
            Assert.Empty(Store.Open().GetLocks(repSpec));
            Assert.Equal(revisionId, Store.Open().GetWorkspaceRevisions(wkInfo)["/a.txt"].Id);
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void AHiddenChangesRuleFromTheMenuTakesTheChangedFilesOffTheListAndLeavesThePrivateOnes()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            string b = Path.Combine(wkInfo.ClientPath, "b.txt");
            File.WriteAllText(b, "private");
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);
            // The confirmation dialog is answered with OK as soon as it appears.
            Ui.WhenDialogShown(window, dialog => Ui.Click(((FilterRulesConfirmationDialog)dialog).OkButton));

            view.Tree.RowSelection.Select(
                new IndexPath(Array.IndexOf(RowTexts(view), Path.Combine(wkInfo.ClientPath, "a.txt"))));
            ((IFilesFilterPatternsMenuOperations)view).AddFilesFilterPatterns(
                FilterTypes.NotUnmergedChanged, FilterActions.Extension, FilterOperationType.Add);
            Ui.RunJobsUntil(() => RowTexts(view).SequenceEqual(new[] { b }) && !view.CheckinArea.IsUpdating);

            // The rule is written as "*.txt" in the workspace's hidden_changes.conf.
            Assert.Equal(new[] { "*.txt" }, File.ReadAllLines(Path.Combine(wkInfo.ClientPath, "hidden_changes.conf")));
            CloseWindow(window);
        }

        [AvaloniaFact]
        public void UndoingAChangedCheckedOutFileRestoresItAndReleasesTheCheckout()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            RepositorySpec repSpec = Store.Open().GetRepositorySpec(wkInfo);
            string a = Path.Combine(wkInfo.ClientPath, "a.txt");
            // a.txt holds "changed" and is locked by the current user, so its row shows Changed
            // rather than CheckedOut.
            Store.Open().Lock(wkInfo, a, Plastic.API.GetCurrentUser(repSpec.Server).Name);
            GluonWindow window = OpenCheckinView(wkInfo, out CheckinView view);

            Assert.Contains(Ui.Descendants<TextBlock>(view.Tree), text => text.Text == "Changed");
            view.Tree.RowSelection.Select(new IndexPath(0));
            view.Operations.UndoChanges();
            Ui.RunJobsUntil(() => view.EmptyStatePanel != null && view.EmptyStatePanel.IsVisible);
            Assert.Empty(Store.Open().GetLocks(repSpec));
            // Undo must both release the lock and put back the checked-in text.
            Assert.Equal("content of a.txt", File.ReadAllText(a));
            CloseWindow(window);
        }

        /// <summary>
        /// Writes the comment into a.txt so each call makes a real change, then checks it in with
        /// that comment and waits until it is the workspace changeset's comment.
        /// </summary>
        void CheckIn(CheckinView view, WorkspaceInfo wkInfo, string comment)
        {
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), comment);
            view.Refresh();
            Ui.RunJobsUntil(() => view.Tree.Rows.Count == 1 && !view.CheckinArea.IsUpdating);
            view.CommentsText.Text = comment;
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => LastComment(wkInfo) == comment);
            Assert.Equal(comment, LastComment(wkInfo));
        }

        /// <summary>
        /// Waits first for the view to exist and then for its rows to load, so tests start with
        /// rows shown; every caller has at least the changed a.txt, or the wait would not end.
        /// </summary>
        static GluonWindow OpenCheckinView(WorkspaceInfo wkInfo, out CheckinView view)
        {
            GluonWindow result = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            result.Show();
            result.OpenWorkspace(wkInfo, ViewType.CheckinView);
            Ui.RunJobsUntil(() => Ui.Descendants<CheckinView>(result).Length > 0);
            view = Ui.Descendants<CheckinView>(result).Single();
            // A lambda cannot capture an out parameter, so the view is copied to a local first.
            CheckinView shown = view;
            Ui.RunJobsUntil(() => shown.Tree.Rows != null && shown.Tree.Rows.Count > 0 && !shown.CheckinArea.IsUpdating);
            return result;
        }

        /// <summary>
        /// Registers the dialog handler before clicking Check in; the handler reads each conflict's
        /// description and presses the named button.
        /// </summary>
        static string[] CheckinWithConflictsDialog(GluonWindow window, CheckinView view, string button)
        {
            string[] listed = null;
            Ui.WhenDialogShown(window, dialog =>
            {
                listed = Ui.Descendants<TreeDataGrid>(dialog).Single().Rows
                    .Select(row => ((CheckinConflict)row.Model).Description).ToArray();
                Ui.Click(Ui.ButtonWith(dialog, button));
            });
            Ui.Click(view.CheckinButton);
            Ui.RunJobsUntil(() => listed != null);
            return listed;
        }

        static void CloseWindow(GluonWindow window)
        {
            // Deactivating the workspace panel and then waiting lets background work end before
            // the next test.
            window.WorkspacePanel.OnGluonWindowDeactivated();
            LetBackgroundWorkEnd();
        }

        static void LetBackgroundWorkEnd()
        {
            // Pumps UI jobs for about one second of wall-clock time.
            DateTime end = DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => DateTime.Now > end);
        }

        static void ClickRowCheckBox(CheckinView view, string text)
        {
            // Finds the single realized row whose search text matches; Single throws if none or
            // several match.
            Ui.Click(Ui.Descendants<TreeDataGridRow>(view.Tree).Single(row => PendingChangesTreeDefinition
                .BuildSearchValueFunction()((IPlasticTreeNode)row.DataContext) == text).FindDescendantOfType<CheckBox>());
        }

        static string[] RowTexts(CheckinView view)
        {
            // Reads every row from the tree model: file rows give full paths, group rows names
            // such as "Default".
            return view.Tree.Rows.Select(row => PendingChangesTreeDefinition.BuildSearchValueFunction()(
                (IPlasticTreeNode)row.Model)).ToArray();
        }

        static string LastComment(WorkspaceInfo wkInfo)
        {
            // The workspace changeset's comment, which after a checkin from this workspace is that
            // checkin's.
            return Store.Open().GetWorkspaceChangeset(wkInfo).Comment;
        }

        WorkspaceInfo CreateWorkspace()
        {
            // Each test gets the repository "game" on localhost:8087 and a workspace under its
            // TempDir.
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo result = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repInfo.GetRepSpec());
            File.WriteAllText(Path.Combine(result.ClientPath, "a.txt"), "content of a.txt");
            Store.Open().Checkin(result, new[] { "a.txt" }, "first");
            // Leaves a.txt changed against "content of a.txt", so every test starts with at least
            // one pending change.
            File.WriteAllText(Path.Combine(result.ClientPath, "a.txt"), "changed");
            return result;
        }

        void IUpdatePendingChanges.Show(WorkspaceInfo wkInfo, PendingChangesStatus pendingChangesStatus)
        {
            mbNoticeShown = true;
        }

        void IUpdatePendingChanges.Hide(WorkspaceInfo wkInfo)
        {
            mbNoticeShown = false;
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            // A null message becomes the empty string, so Contains on mStatusMessage never throws.
            mStatusMessage = message?.MessageText ?? string.Empty;
        }

        /// <summary>
        /// Starts true so that only a call to Hide can make the updater test pass.
        /// </summary>
        bool mbNoticeShown = true;
        string mStatusMessage = string.Empty;
    }
}
