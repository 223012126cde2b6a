/*
 * Headless tests of the Gluon workspace explorer. Some host the configuration and explorer models
 * in bare trees through the nested ConfigurationTreeView and ExplorerTreeView, and others drive a
 * full GluonWindow for checkout, locks, undo, ignore rules, search, history, diff, update and
 * checkin flows. Most tests start from CreateWorkspaceWithFiles, whose files src/a.cs, src/b.cs
 * and docs/readme.txt hold "<name> = 1", 5 bytes for each .cs file. Window tests open the view
 * with OpenExplorerView, act through Select, which waits out refreshes and selects a path before
 * returning the menu operations, and end with StopUpdaters or a direct window deactivation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Controls;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid.Tree;

using Codice.Client.Common.GameUI;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;

using GluonAvalonia.WorkspaceWindow.Views.Changesets;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.Details.History;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Dialogs;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow;

using Codice.Client.Common.WebApi;
using GluonAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class WorkspaceExplorerTests : TempConfigDir
    {
        [AvaloniaFact]
        public void UntickingAFolderAndApplyingUnloadsItsFilesAndTickingItLoadsThemAgain()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            ConfigurationTreeView view = new ConfigurationTreeView(wkInfo);
            string srcFile = Path.Combine(wkInfo.ClientPath, "src", "a.cs");

            // Only the root and its two top-level folders show, because child rows stay collapsed.
            Assert.Equal(new[] { "/", "docs", "src" }, view.GetRowNames());

            // With src unticked nothing remains to download, so the info reads zero files.
            view.ClickCheckBox("src");
            Assert.Equal("0 files to download (0 bytes)", view.DownloadInfo.Text);
            view.Model.ApplyConfiguration();

            Assert.False(File.Exists(srcFile));
            Assert.True(File.Exists(Path.Combine(wkInfo.ClientPath, "docs", "readme.txt")));

            // Ticking src again counts a.cs and b.cs, 5 bytes each, so 2 files and 10 bytes.
            view.ClickCheckBox("src");
            Assert.Equal("2 files to download (10 bytes)", view.DownloadInfo.Text);
            view.Model.ApplyConfiguration();

            Assert.Equal("a = 1", File.ReadAllText(srcFile));
        }

        [AvaloniaFact]
        public void AFolderWithSomeOfItsFilesLoadedIsPartial()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            ConfigurationTreeView view = new ConfigurationTreeView(wkInfo);
            ConfigurationTreeNode src = view.Root.Children.Single(node => node.Name == "src");

            // Unticks just b.cs, so after applying, src has one of its two files loaded.
            view.Model.Toggle(src.Children.Single(node => node.Name == "b.cs"));
            view.Model.ApplyConfiguration();
            // FillRoot reassigns Root on every fill, so src is fetched again to get the node of
            // the latest fill.
            src = view.Root.Children.Single(node => node.Name == "src");

            Assert.Equal("Partially loaded", ConfigurationTreeInfoView.GetColumnText(src, null,
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn)));
            // The half-check style class marks a partially loaded folder's checkbox.
            Assert.Contains("halfCheck", GetCheckboxClasses.ForNode(src, PlasticTableCell.ColorType.Normal));
            Assert.False(File.Exists(Path.Combine(wkInfo.ClientPath, "src", "b.cs")));
        }

        [AvaloniaFact]
        public void SearchFindsAFileByPartOfItsNameAndTheResultsTableShowsItsFolder()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            ConfigurationTreeView view = new ConfigurationTreeView(wkInfo);
            // The table is built from the search dialog's own definitions and shown in a window so
            // its cells are realized as TextBlocks.
            PlasticTable<ConfigurationTreeSearchResult> table = new PlasticTable<ConfigurationTreeSearchResult>(
                SearchFilesTableDefinition.BuildColumns(false),
                SearchFilesTableDefinition.BuildCellRenderFunction(() => null, null, false),
                SearchFilesTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<ConfigurationTreeSearchResult>.Default,
                SearchFilesTableDefinition.BuildColumnComparers(),
                null,
                1,
                string.Empty,
                true,
                SearchFilesTableDefinition.NAME);
            new Window { Content = table.Table }.Show();

            // The upper-case "READ" still finds readme.txt, so the match is on part of the name,
            // case-insensitively.
            table.FillEntriesAndSelectRows(
                ConfigurationTreeSearchResult.Search(view.Root, wkInfo.ClientPath, "READ"), null, null);

            // Skips header texts up to the file name, then takes the next cell, which is the
            // containing folder as a full path.
            Assert.Equal(new[] { "readme.txt", Path.Combine(wkInfo.ClientPath, "docs") },
                Ui.Descendants<TextBlock>(table.Table).Select(text => text.Text).Where(text => text != null)
                    .SkipWhile(text => text != "readme.txt").Take(2));
        }

        [AvaloniaFact]
        public void ExplorerTreeShowsTheLoadedItemsAndThePrivateOnesWithTheirStatusOnDiskAndLocks()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            // Only a.cs stays loaded, so docs and b.cs are absent from the explorer. a.cs is then
            // edited, notes.txt is a private file, and a.cs is locked by another user.
            Store.Open().SetLoadedPaths(wkInfo, new List<string> { "/src/a.cs" });
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs"), "a = 2");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "notes.txt"), "mine");
            Store.Open().Lock(wkInfo, Path.Combine(wkInfo.ClientPath, "src", "a.cs"), "someone else");

            ExplorerTreeView view = new ExplorerTreeView(wkInfo);

            // GetRows expands down to a.cs, so its row and the private notes.txt follow src.
            Assert.Equal(new[] { "/", "src", "a.cs", "notes.txt" }, view.GetRows().Select(row => row.Node.Name));
            // Rows 2 and 3 are a.cs and notes.txt: the edited loaded file is Changed and the
            // unversioned one is Private.
            Assert.Equal(new[] { "Changed", "Private" }, view.GetRows().Skip(2).Select(row =>
                ConfigurationTreeInfoView.GetColumnText(row.Node, view.Fields,
                    PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))));
            // The locked a.cs row is sized for the lock image.
            Assert.Equal(ExplorerTreeDefinition.ITEM_LOCK_IMAGE_SIZE,
                ExplorerTreeDefinition.GetNodeIconHeight(view.GetRows()[2], view.Fields));
        }

        [AvaloniaFact]
        public void UpdateProgressPanelShowsTheUpdateStatusAndItsCancelButtonCancelsIt()
        {
            UpdateProgressPanel panel = new UpdateProgressPanel();
            UpdateProgress progress = new UpdateProgress();
            new Window { Content = panel }.Show();

            // The cancel button appears only when the panel is made cancellable, and Single needs
            // exactly one button.
            panel.SetCancellable(true);
            panel.RefreshProgress(progress, new UpdateProgressData("Downloading", 40, "/src/a.cs"));
            Button cancelButton = Ui.Descendants<Button>(panel).Single();
            Ui.Click(cancelButton);

            string[] texts = Ui.Descendants<TextBlock>(panel).Select(t => t.Text).ToArray();
            Assert.Contains("Downloading", texts);
            Assert.Contains("/src/a.cs", texts);
            // Clicking cancel marks the progress cancelled and disables the button, so it cannot
            // be pressed twice.
            Assert.True(progress.IsCancelled);
            Assert.False(cancelButton.IsEnabled);
        }

        [AvaloniaFact]
        public void UpdateReportForcesTheUpdateOfTheCheckedFilesAndKeepsTheOtherErrors()
        {
            // A workspace record with no repository is enough here, because the dialog only
            // reports the given errors.
            WorkspaceInfo wkInfo = new WorkspaceInfo("1", "wk", TempDir);
            ErrorMessage locked = new ErrorMessage(Path.Combine(TempDir, "a.cs"), "The file is locked");
            ErrorMessage changed = new ErrorMessage(Path.Combine(TempDir, "b.cs"), "The file has local changes");
            Window owner = Ui.ShowOwner();

            // Registered before ShowUpdateReport, which blocks until the dialog closes. The
            // handler runs inside that modal loop.
            Ui.WhenDialogShown(owner, dialog =>
            {
                Button updateForced = Ui.ButtonWith(dialog, "Update forced");
                // Forced update stays disabled until at least one row is ticked.
                Assert.False(updateForced.IsEnabled);

                CheckablePlasticTableCell<ErrorMessage> lockedCell = Ui.Descendants<
                    CheckablePlasticTableCell<ErrorMessage>>(dialog).Single(cell => cell.DataContext == locked);
                // Ticks only the locked file's row. The other error is left unticked.
                Ui.Descendants<CheckBox>(lockedCell)[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Ui.Click(updateForced);
            });

            UpdateReportResult result = UpdateReportDialog.ShowUpdateReport(
                wkInfo, owner, new List<ErrorMessage> { locked, changed });

            // Only the ticked path is forced, and the unticked error comes back unaffected.
            Assert.True(result.Result);
            Assert.Equal(new[] { locked.Path }, result.UpdateForcedPaths);
            Assert.Equal(new[] { changed }, result.UnaffectedErrors);
        }

        [AvaloniaFact]
        public void TheExplorerViewConfiguresTheWorkspaceAndTickingAFolderAndApplyingLoadsIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            // Keeps only the docs paths loaded, so src/a.cs is not on disk when the view opens.
            Store.Open().SetLoadedPaths(wkInfo, Store.Open().GetLoadedPaths(wkInfo)
                .Where(path => path.Contains("docs")).ToList());
            string srcFile = Path.Combine(wkInfo.ClientPath, "src", "a.cs");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // Configure switches the view's tree to configuration mode. The wait lasts until the
            // src row appears in that tree.
            Ui.Click(view.ConfigureButton);
            Ui.RunJobsUntil(() => GetRowNames(view).Contains("src"));
            Assert.Equal(new[] { "/", "docs", "src" }, GetRowNames(view));
            Assert.False(File.Exists(srcFile));

            CheckablePlasticTableCell<IPlasticTreeNode> cell = Ui.Descendants<CheckablePlasticTableCell<IPlasticTreeNode>>(
                view.Tree).Single(c => ((ConfigurationTreeViewNode)c.DataContext).Node.Name == "src");
            // Ticks src through its cell checkbox, as a user click would, then applies.
            Ui.Descendants<CheckBox>(cell)[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Ui.Click(view.ApplyButton);

            Assert.Equal("a = 1", File.ReadAllText(srcFile));
            // The Configure button showing again means the view is back in explorer mode after
            // applying.
            Assert.True(view.ConfigureButton.IsVisible);
            ((GluonWindow)TopLevel.GetTopLevel(view)).WorkspacePanel.OnGluonWindowDeactivated();
        }

        [AvaloniaFact]
        public void TheMenuDeletesAPrivateFileAndUndoingAFoldersChangesBringsBackOnlyItsLoadedFiles()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            // Only a.cs is loaded, so b.cs is in the repository but not in the workspace.
            Store.Open().SetLoadedPaths(wkInfo, new List<string> { "/src/a.cs" });
            string notes = Path.Combine(wkInfo.ClientPath, "notes.txt");
            string srcFile = Path.Combine(wkInfo.ClientPath, "src", "a.cs");
            File.WriteAllText(notes, "mine");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // Deleting a private file removes it from disk. Deleting a.cs becomes a pending
            // deletion.
            Select(view, notes).Delete();
            Select(view, srcFile).Delete();
            // Undoing src's changes restores the deleted a.cs but does not download b.cs, which
            // was never loaded.
            Select(view, Path.Combine(wkInfo.ClientPath, "src")).UndoChanges();

            Assert.False(File.Exists(notes));
            Assert.Equal("a = 1", File.ReadAllText(srcFile));
            Assert.False(File.Exists(Path.Combine(wkInfo.ClientPath, "src", "b.cs")));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void CheckingOutAFileShowsItCheckedOutAndItsUndoCheckoutReleasesTheLockAndAnotherUsersLockIsTold()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string srcFile = Path.Combine(wkInfo.ClientPath, "src", "a.cs");
            string lockedFile = Path.Combine(wkInfo.ClientPath, "src", "b.cs");
            // b.cs is locked by another user, so checking it out must report that lock in a
            // dialog.
            Store.Open().Lock(wkInfo, lockedFile, "bob");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            string message = null;
            // Captures all the dialog's text and closes it with OK. It acts on the first dialog
            // only, which the checkout of b.cs opens.
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                message = string.Join(" ", Ui.Descendants<TextBlock>(dialog).Select(text => text.Text));
                Ui.Click(Ui.ButtonWith(dialog, "OK"));
            });

            Select(view, lockedFile).Checkout();
            Assert.Contains("locked by bob", message);

            Select(view, srcFile).Checkout();
            // Selected again so the status is read from the node created by the refresh after the
            // checkout.
            Select(view, srcFile);

            Assert.Equal("Checked out", SelectedStatus(view));
            Assert.True(IsMenuItemEnabled(view, PlasticLocalization.Name.UndoCheckoutActionMenu));
            Select(view, srcFile).UndoCheckout();
            Select(view, srcFile);
            Assert.Equal("Loaded", SelectedStatus(view));
            // Undoing the checkout released this user's lock on a.cs, leaving only the other
            // user's lock on b.cs.
            Assert.Equal("bob", Assert.Single(Store.Open().GetLocks(Store.Open().GetRepositorySpec(wkInfo))).Owner);
            string rule = null;
            // A second handler for the dialog that LockAndCheckout opens. The fourth radio button
            // fills the rule box with the file's server path, which is captured before accepting.
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                Ui.Click(Ui.Descendants<RadioButton>(dialog)[3]);
                rule = Ui.Descendants<TextBox>(dialog).First().Text;
                Ui.Click(Ui.ButtonWith(dialog, PlasticLocalization.GetString(PlasticLocalization.Name.Accept)));
            });
            Select(view, srcFile).LockAndCheckout();
            Assert.Equal("/src/a.cs", rule);
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void AFileTheUserCheckedOutInAnotherWorkspaceIsNeitherCheckedOutNorListedInThisOne()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            // A second workspace on the same repository locks a.cs under the current user's name
            // for that server.
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
            WorkspaceInfo other = Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), repSpec);
            Store.Open().Lock(other, Path.Combine(other.ClientPath, "src", "a.cs"),
                Plastic.API.GetCurrentUser(repSpec.Server).Name);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "notes.txt"), "mine");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // A lock held from another workspace does not make the file checked out here.
            Assert.Equal("Loaded", SelectedStatus(view, Path.Combine(wkInfo.ClientPath, "src", "a.cs")));
            string message = null;
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                message = string.Join(" ", Ui.Descendants<TextBlock>(dialog).Select(text => text.Text));
                Ui.Click(Ui.ButtonWith(dialog, "OK"));
            });
            // Checking it out here is refused with a message that names the other workspace.
            Select(view, Path.Combine(wkInfo.ClientPath, "src", "a.cs")).Checkout();
            Assert.Contains("game_wk2", message);
            GluonWindow window = (GluonWindow)TopLevel.GetTopLevel(view);
            window.WorkspacePanel.ShowView(ViewType.CheckinView);
            CheckinView checkin = Ui.Descendants<CheckinView>(window).Single();
            // Rows can be null before the first fill, hence the null-conditional. The wait also
            // lasts until the checkin area stops updating.
            Ui.RunJobsUntil(() => checkin.Tree.Rows?.Count > 0 && !checkin.CheckinArea.IsUpdating);
            // The only pending change is the private notes.txt, so the file locked elsewhere is
            // not listed.
            Assert.Equal(ChangeType.Private, ((PendingChangeInfo)Assert.Single(checkin.Tree.Rows).Model).ChangeInfo.Type);
            window.WorkspacePanel.OnGluonWindowDeactivated();
        }

        [AvaloniaFact]
        public void ReleasingTheLockOfACheckedOutFileInTheLocksPaneShowsItLoadedInTheExplorer()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string srcFile = Path.Combine(wkInfo.ClientPath, "src", "a.cs");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            Select(view, srcFile).Checkout();
            Assert.Equal("Checked out", SelectedStatus(view, srcFile));

            // The toggle is checked before its Click is raised, because raising the event alone
            // does not toggle it.
            view.LocksButton.IsChecked = true;
            Ui.Click(view.LocksButton);
            LocksView locks = Ui.Descendants<LocksView>(view).Single();
            Ui.RunJobsUntil(() => locks.LocksList.ListBox.ItemCount == 1);
            locks.LocksList.ListBox.SelectedIndex = 0;
            Ui.Click(Ui.ButtonWith(locks, PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseLocksButton)));
            // Releasing the lock from the pane makes the explorer refresh, after which a.cs reads
            // Loaded. SelectedStatus re-selects the file on each poll.
            Ui.RunJobsUntil(() => SelectedStatus(view, srcFile) == "Loaded");

            Assert.Equal("Loaded", SelectedStatus(view, srcFile));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void AnIgnorePatternAddedFromTheMenuTakesThePrivateItemOffTheExplorerAsIgnoreConfsFolderRulesDo()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string notes = Path.Combine(wkInfo.ClientPath, "notes.txt");
            File.WriteAllText(notes, "mine");
            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "bin"));
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "bin", "out.dll"), "built");
            // ignore.conf already hides /bin, so the bin folder never shows. The menu then adds a
            // name rule for notes.txt.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "ignore.conf"), "/bin");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            // Replaces the proposed rule with "*.txt" before confirming, so the rule written is
            // the one the dialog ends up holding.
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                ((FilterRulesConfirmationDialog)dialog).Rules.Text = "*.txt";
                Ui.Click(((FilterRulesConfirmationDialog)dialog).OkButton);
            });

            ((IFilesFilterPatternsMenuOperations)Select(view, notes)).AddFilesFilterPatterns(
                FilterTypes.Ignore, FilterActions.Name, FilterOperationType.Add);

            Ui.RunJobsUntil(() => !GetExplorerRowNames(view).Contains("notes.txt"));
            // The private ignore.conf itself still shows, while notes.txt and bin are hidden.
            Assert.Equal(new[] { "/", "docs", "src", "ignore.conf" }, GetExplorerRowNames(view));
            // The new rule is appended after the existing line.
            Assert.Equal(new[] { "/bin", "*.txt" }, File.ReadAllLines(Path.Combine(wkInfo.ClientPath, "ignore.conf")));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void DoubleClickingASearchResultSelectsItInTheExplorer()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                SearchFilesDialog search = (SearchFilesDialog)dialog;
                search.SearchTextBox.Text = "readme";
                // Waits for the search to select its single result before raising the double tap,
                // which needs a selected row.
                Ui.When(() => search.ResultsTable.GetSelectedRowsCount() == 1, () => search.Table.RaiseEvent(
                    new TappedEventArgs(InputElement.DoubleTappedEvent, null)));
            });

            view.ShowSearchFilesDialog();

            // The double tap closes the search and selects the file in the explorer tree.
            Ui.RunJobsUntil(() => SelectedNodes(view).Count == 1);
            Assert.Equal("readme.txt", SelectedNodes(view).Single().Node.Name);
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void CheckingInASearchResultClosesTheSearchAndShowsTheCheckinView()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            GluonWindow window = (GluonWindow)TopLevel.GetTopLevel(OpenExplorerView(wkInfo));
            Ui.WhenDialogShown(window, dialog =>
            {
                SearchFilesDialog search = (SearchFilesDialog)dialog;
                search.SearchTextBox.Text = "readme";
                // Checkin runs once the single result is selected. It must close the dialog and
                // switch the window to the checkin view.
                Ui.When(() => search.ResultsTable.GetSelectedRowsCount() == 1, search.Operations.Checkin);
            });

            Ui.Descendants<WorkspaceExplorerView>(window).Single().ShowSearchFilesDialog();

            Ui.RunJobsUntil(() => Ui.Descendants<CheckinView>(window).Length > 0);
            // No owned window is left, so the search dialog was closed.
            Assert.Empty(window.OwnedWindows);
            Assert.Single(Ui.Descendants<CheckinView>(window));
            window.WorkspacePanel.OnGluonWindowDeactivated();
        }

        [AvaloniaFact]
        public void ASearchResultCheckedOutWithNoChangeOffersUndoCheckoutWhichReleasesTheLock()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            // Checked out with no edit, so the search result offers undo checkout.
            Select(view, Path.Combine(wkInfo.ClientPath, "src", "a.cs")).Checkout();
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(view), dialog =>
            {
                SearchFilesDialog search = (SearchFilesDialog)dialog;
                search.SearchTextBox.Text = "a.cs";
                Ui.When(() => search.ResultsTable.GetSelectedRowsCount() == 1, () =>
                {
                    search.Table.RaiseEvent(new ContextRequestedEventArgs());
                    // Single with IsEnabled requires the undo checkout item to be present and
                    // enabled in the search menu.
                    search.Menu.Items.OfType<MenuItem>().Single(item => item.IsEnabled && (item.Header as string) ==
                        PlasticLocalization.GetString(PlasticLocalization.Name.MenuUndoCheckoutItem))
                        .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    // Closing the dialog ends its modal loop, so ShowSearchFilesDialog returns.
                    search.Close();
                });
            });

            view.ShowSearchFilesDialog();

            // Undoing the checkout releases the lock in the background, so the test waits for the
            // store to show no locks.
            Ui.RunJobsUntil(() => Store.Open().GetLocks(Store.Open().GetRepositorySpec(wkInfo)).Count == 0);
            Assert.Empty(Store.Open().GetLocks(Store.Open().GetRepositorySpec(wkInfo)));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void AFileDeletedOnDiskShowsDeletedAndNotCountedAndAMovedOneMovedAndCountedOnceInItsFoldersSize()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            // readme.txt is deleted on disk and b.cs is renamed to c.cs on disk. Neither change
            // goes through the explorer.
            File.Delete(Path.Combine(wkInfo.ClientPath, "docs", "readme.txt"));
            File.Move(Path.Combine(wkInfo.ClientPath, "src", "b.cs"), Path.Combine(wkInfo.ClientPath, "src", "c.cs"));
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // Both the old and the new path of the renamed file report Moved.
            Assert.Equal(new[] { "Deleted", "Moved", "Moved" }, new[] { "docs/readme.txt", "src/b.cs", "src/c.cs" }
                .Select(path => SelectedStatus(view, Path.Combine(wkInfo.ClientPath, path))));
            // src counts a.cs 5 bytes plus the moved file once, 5 bytes, for 10. docs counts
            // nothing for the deleted readme, so 0.
            Assert.Equal(new[] { SizeText.Get(10), SizeText.Get(0) }, new[] { "src", "docs" }.Select(folder =>
            {
                Select(view, Path.Combine(wkInfo.ClientPath, folder));
                return ConfigurationTreeInfoView.GetColumnText(SelectedNodes(view).Single().Node,
                    view.ExplorerViewTree.WkExplorerCalculatedFields,
                    PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn));
            }));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void AFileChangedOnDiskShowsItsSizeOnDiskAlsoInItsFoldersSize()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs"), new string('a', 100));
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // a.cs now holds 100 bytes on disk, and src adds the untouched b.cs, 5 bytes, for 105.
            Assert.Equal(new[] { SizeText.Get(100), SizeText.Get(105) }, new[] { "src/a.cs", "src" }.Select(path =>
            {
                Select(view, Path.Combine(wkInfo.ClientPath, path));
                return ConfigurationTreeInfoView.GetColumnText(SelectedNodes(view).Single().Node,
                    view.ExplorerViewTree.WkExplorerCalculatedFields,
                    PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn));
            }));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void AddingAPrivateFileMakesItAnAddedChangeTickedInTheCheckinViewWhoseUndoMakesItPrivateAgainAndWhoseCheckinLoadsIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string notes = Path.Combine(wkInfo.ClientPath, "notes.txt");
            File.WriteAllText(notes, "mine");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // Adding turns the private file into a pending addition.
            Select(view, notes).Add();
            Assert.Equal("Added", SelectedStatus(view, notes));
            GluonWindow window = (GluonWindow)TopLevel.GetTopLevel(view);
            window.WorkspacePanel.ShowView(ViewType.CheckinView);
            CheckinView checkin = Ui.Descendants<CheckinView>(window).Single();
            // Waits for exactly one pending change and an idle checkin area, so the row below is
            // the added file.
            Ui.RunJobsUntil(() => checkin.Tree.Rows?.Count == 1 && !checkin.CheckinArea.IsUpdating);
            PendingChangeInfo added = (PendingChangeInfo)checkin.Tree.Rows[0].Model;
            Assert.Equal(ChangeType.Added, added.ChangeInfo.Type);
            Assert.True(added.IsChecked);

            checkin.Tree.RowSelection.Select(new Avalonia.Controls.IndexPath(0));
            // Undoing the addition in the checkin view makes the file private again in the
            // explorer.
            checkin.Operations.UndoChanges();
            Assert.Equal("Private", SelectedStatus(view, notes));

            Select(view, notes).Add();
            // The checkin view is refreshed explicitly so it picks up the new addition made from
            // the explorer.
            checkin.Refresh();
            Ui.RunJobsUntil(() => checkin.Tree.Rows?.Count == 1 && !checkin.CheckinArea.IsUpdating);
            checkin.CommentsText.Text = "notes";
            Ui.Click(checkin.CheckinButton);
            // Waits until the store lists the file among the workspace revisions, which means the
            // checkin finished.
            Ui.RunJobsUntil(() => Store.Open().GetWorkspaceRevisions(wkInfo).ContainsKey("/notes.txt"));
            Assert.Equal("Loaded", SelectedStatus(view, notes));
            window.WorkspacePanel.OnGluonWindowDeactivated();
        }

        [AvaloniaFact]
        public void TheExplorerMenusUndoChangesOfAnAddedFileMakesItPrivateAgain()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string notes = Path.Combine(wkInfo.ClientPath, "notes.txt");
            File.WriteAllText(notes, "mine");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            Select(view, notes).Add();

            Assert.Equal("Added", SelectedStatus(view, notes));
            // The menu must offer undo changes for an added file.
            Assert.True(IsMenuItemEnabled(view, PlasticLocalization.Name.UndoChangesActionMenu));
            Select(view, notes).UndoChanges();
            Assert.Equal("Private", SelectedStatus(view, notes));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void UndoChangesOnEitherPathOfAMovedFileLeavesItLoadedAtItsOldPathOnly()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string oldPath = Path.Combine(wkInfo.ClientPath, "src", "b.cs");
            string newPath = Path.Combine(wkInfo.ClientPath, "src", "c.cs");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // The file is moved again on each pass, once undoing from the new path and once from
            // the old, so both paths are covered.
            foreach (string selected in new[] { newPath, oldPath })
            {
                File.Move(oldPath, newPath);
                ((IRefreshableView)view).Refresh();
                // Selecting either path of the move must show Moved.
                Assert.Equal("Moved", SelectedStatus(view, selected));
                Assert.True(IsMenuItemEnabled(view, PlasticLocalization.Name.UndoChangesActionMenu));
                Select(view, selected).UndoChanges();

                // After undoing, the file exists only at its old path with its original content.
                Assert.False(File.Exists(newPath));
                Assert.Equal("b = 1", File.ReadAllText(oldPath));
                Assert.Equal("Loaded", SelectedStatus(view, oldPath));
            }
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void PasteIsOfferedOnALoadedFolderAndNotOnAPrivateOne()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "mine"));
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "mine", "notes.txt"), "mine");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            // Puts readme.txt on the cut clipboard so Paste can be offered.
            Select(view, Path.Combine(wkInfo.ClientPath, "docs", "readme.txt")).Cut();

            Select(view, Path.Combine(wkInfo.ClientPath, "mine"));
            // mine is a private folder, so Paste must not be enabled there.
            bool bPrivateFolder = IsMenuItemEnabled(view, PlasticLocalization.Name.PasteActionMenu);
            Select(view, Path.Combine(wkInfo.ClientPath, "src"));
            bool bLoadedFolder = IsMenuItemEnabled(view, PlasticLocalization.Name.PasteActionMenu);

            Assert.False(bPrivateFolder);
            Assert.True(bLoadedFolder);
            // The cut is held in static MoveOperation state that outlives this view, so it is
            // cleared here.
            MoveOperation.ClearCut();
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void TheExplorersTabIsNamedForItAndItsButtonsAreDisabledWhileItShowsProgress()
        {
            WorkspaceExplorerView view = OpenExplorerView(CreateWorkspaceWithFiles());
            // The explorer's tab is found by the view type stored in its Tag.
            TabItem tab = Ui.Descendants<TabItem>(TopLevel.GetTopLevel(view))
                .Single(item => (ViewType)item.Tag == ViewType.WorkspaceExplorerView);

            view.ProgressControls.ShowProgress("Updating the workspace...");
            // Both buttons are read while progress shows. Either being enabled fails the test.
            bool enabledWhileInProgress = view.UpdateButton.IsEnabled || view.RefreshButton.IsEnabled;
            view.ProgressControls.HideProgress();

            Assert.Equal(PlasticLocalization.GetString(PlasticLocalization.Name.TabWorkspaceExplorer), tab.Header);
            Assert.False(enabledWhileInProgress);
            Assert.True(view.UpdateButton.IsEnabled);
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void TheDetailsPanelsHistoryMenuOpensTheSelectedRevisionWithAProgramAndRevertsTheFileToIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string readme = Path.Combine(wkInfo.ClientPath, "docs", "readme.txt");
            File.WriteAllText(readme, "readme = 2");
            // A second revision of readme.txt is checked in, so its history has two entries.
            Store.Open().Checkin(wkInfo, new[] { "docs/readme.txt" }, "second");
            string copies = Ui.ConfigureACopyProgramToOpenWith(TempDir);
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            HistoryPanel history = view.DetailsPanel.HistoryPanel;
            Select(view, readme);
            // Checked before the click because raising Click does not toggle the button.
            view.DetailsButton.IsChecked = true;
            Ui.Click(view.DetailsButton);
            Ui.RunJobsUntil(() => history.List.ItemCount == 2);

            // Index 1 is the older revision, as the copied content "readme = 1" confirms.
            history.List.SelectedIndex = 1;
            history.List.RaiseEvent(new ContextRequestedEventArgs());
            // Opens that revision with the copy program, which writes it into the copies folder.
            Ui.ClickOpenWithCopy(history.Menu);
            Ui.RunJobsUntil(() => File.Exists(Path.Combine(copies, "readme.txt")));
            Assert.Equal("readme = 1", File.ReadAllText(Path.Combine(copies, "readme.txt")));
            MenuItem revert = history.Menu.Items.OfType<MenuItem>().Single(item => (item.Header as string) ==
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertToThisRevision_MenuItem));
            // Reverting writes the older revision's content back to the workspace file.
            revert.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Ui.RunJobsUntil(() => File.ReadAllText(readme) == "readme = 1");
            Assert.Equal("readme = 1", File.ReadAllText(readme));
            history.Menu.Close();
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void DiffWithPreviousOfAChangedFileShowsItsLoadedRevisionAgainstTheWorkspaceFile()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string readme = Path.Combine(wkInfo.ClientPath, "docs", "readme.txt");
            File.WriteAllText(readme, "readme = 2");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            XMergeAvalonia.XDiffWindow diffWindow = null;

            // A class handler captures the diff window as it opens. Disposing it removes the
            // handler once the window is caught.
            using (Window.WindowOpenedEvent.AddClassHandler<XMergeAvalonia.XDiffWindow>((w, e) => diffWindow = w))
            {
                Select(view, readme).DiffWithPrevious();
                Ui.RunJobsUntil(() => diffWindow != null);
            }

            // The left side is the loaded revision and the right side is the edited workspace
            // file.
            Assert.Equal("readme = 1", diffWindow.DiffControl.SrcTextView.Text);
            Assert.Equal("readme = 2", diffWindow.DiffControl.DstTextView.Text);
            diffWindow.Close();
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void UndeletingAFileInAChangesetsDiffListsItInTheExplorer()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            string b = Path.Combine(wkInfo.ClientPath, "src", "b.cs");
            File.Delete(b);
            // The deletion changeset is kept so a diff of it can be opened.
            ChangesetInfo deletion = Store.Open().Checkin(wkInfo, new[] { "src/b.cs" }, "delete b");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);
            GluonWindow window = (GluonWindow)TopLevel.GetTopLevel(view);
            // Waits for the explorer's first refresh to end before opening the diff window over
            // it.
            Ui.RunJobsUntil(() => !view.ExplorerViewTree.Model.IsRefreshing);
            DiffWindow diffWindow = DiffWindow.Diff(DiffWindowParametersBuilder.Build(
                wkInfo, Plastic.API.GetRepositorySpec(wkInfo), window, null, null, null, null, deletion),
                window.WorkspacePanel.ViewHost);
            DiffTreeView diffTree = diffWindow.DiffTreeViewPanel.DiffViewTree;
            // Waits until the diff of the deletion changeset selects its single entry, which
            // Undelete then acts on.
            Ui.RunJobsUntil(() => diffTree.GetSelectedDiffs().Count == 1);

            ((IDiffTreeViewMenuOperations)diffTree).Undelete();

            // After undelete, b.cs is back and can be selected in the explorer.
            Select(view, b);
            Assert.Equal("b.cs", SelectedNodes(view).Single().Node.Name);
            diffWindow.Close();
            StopUpdaters(view);
        }

        /// <summary>
        /// Polls until the tree is not refreshing and the path is found and selected, then returns
        /// the operations, which act on that selection. If the path is never found, the wait ends
        /// after 5 s.
        /// </summary>
        static IExplorerViewMenuOperations Select(WorkspaceExplorerView view, string path)
        {
            Ui.RunJobsUntil(() => !view.ExplorerViewTree.Model.IsRefreshing && view.FindAndSelectPathForTesting(path));
            return view.ExplorerViewTree.Operations;
        }

        static List<ExplorerTreeViewNode> SelectedNodes(WorkspaceExplorerView view)
        {
            return ExplorerTreeSelection.GetSelectedNodes(view.ExplorerViewTree);
        }

        /// <summary>
        /// Requires exactly one selected node, because the status is read with Single.
        /// </summary>
        static string SelectedStatus(WorkspaceExplorerView view, string path)
        {
            Select(view, path);
            return SelectedStatus(view);
        }

        static string SelectedStatus(WorkspaceExplorerView view)
        {
            return ConfigurationTreeInfoView.GetColumnText(SelectedNodes(view).Single().Node,
                view.ExplorerViewTree.WkExplorerCalculatedFields,
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn));
        }

        /// <summary>
        /// Pops up the context menu so the items' enabled states are computed, reads the first item
        /// with the localized header, and closes the menu.
        /// </summary>
        static bool IsMenuItemEnabled(WorkspaceExplorerView view, PlasticLocalization.Name name)
        {
            view.ExplorerViewTree.PlasticContextMenu.Popup(view, new Point(0, 0));
            MenuItem item = view.ExplorerViewTree.Menu.Items.OfType<MenuItem>()
                .First(menuItem => (menuItem.Header as string) == PlasticLocalization.GetString(name));
            view.ExplorerViewTree.Menu.Close();
            return item.IsEnabled;
        }

        /// <summary>
        /// Explorer-mode rows hold ExplorerTreeViewNode. Configuration-mode rows need GetRowNames
        /// below instead.
        /// </summary>
        static string[] GetExplorerRowNames(WorkspaceExplorerView view)
        {
            return view.Tree.Rows.Select(row => ((ExplorerTreeViewNode)row.Model).Node.Name).ToArray();
        }

        /// <summary>
        /// Deactivating the window stops its background updaters so they do not keep running after
        /// the test.
        /// </summary>
        static void StopUpdaters(WorkspaceExplorerView view)
        {
            ((GluonWindow)TopLevel.GetTopLevel(view)).WorkspacePanel.OnGluonWindowDeactivated();
        }

        [AvaloniaFact]
        public void UpdatingSelectedItemsWritesOnlyTheirUnchangedLoadedFilesAndMovesToTheHeadWhenNoneIsLeft()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            WorkspaceInfo other = Plastic.API.CreateWorkspace(
                "game_wk2", Path.Combine(TempDir, "game_wk2"), Plastic.API.GetRepositorySpec(wkInfo));
            // Changes all three files in another workspace and checks them in, which becomes the
            // new head.
            foreach (string path in new[] { "src/a.cs", "src/b.cs", "docs/readme.txt" })
                File.WriteAllText(Path.Combine(other.ClientPath, path), "new " + path);
            ChangesetInfo head = Store.Open().Checkin(
                other, new[] { "src/a.cs", "src/b.cs", "docs/readme.txt" }, "second");
            // b.cs is edited locally, readme.txt is unloaded and a.cs stays unchanged.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs"), "mine");
            Store.Open().SetLoadedPaths(wkInfo, new List<string> { "/src/a.cs", "/src/b.cs" });
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            // Updating only the selected a.cs leaves the locally edited b.cs and the unloaded
            // readme.txt untouched.
            UpdateSelected(view, Path.Combine(wkInfo.ClientPath, "src", "a.cs"));

            Assert.Equal("new src/a.cs", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs")));
            Assert.False(File.Exists(Path.Combine(wkInfo.ClientPath, "docs", "readme.txt")));

            // b.cs gets its original content back so it is unchanged, and updating src can then
            // overwrite it.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs"), "b = 1");
            UpdateSelected(view, Path.Combine(wkInfo.ClientPath, "src"));

            Assert.Equal("new src/b.cs", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs")));
            // No outdated loaded file is left, so the workspace now points to the head changeset.
            Assert.Equal(head.ChangesetId, Store.Open().GetWorkspaceChangeset(wkInfo).ChangesetId);
            ((GluonWindow)TopLevel.GetTopLevel(view)).WorkspacePanel.OnGluonWindowDeactivated();
            // Keeps processing dispatcher jobs for about one more second after deactivating the
            // window.
            DateTime end = DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => DateTime.Now > end);
        }

        [AvaloniaFact]
        public void TheToolbarsUpdateBringsTheHeadsOtherChangesAndKeepsTheLocalEdits()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            WorkspaceInfo other = Plastic.API.CreateWorkspace(
                "game_wk2", Path.Combine(TempDir, "game_wk2"), Plastic.API.GetRepositorySpec(wkInfo));
            foreach (string path in new[] { "src/a.cs", "docs/readme.txt" })
                File.WriteAllText(Path.Combine(other.ClientPath, path), "new " + path);
            Store.Open().Checkin(other, new[] { "src/a.cs", "docs/readme.txt" }, "second");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs"), "mine a");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs"), "mine b");
            WorkspaceExplorerView view = OpenExplorerView(wkInfo);

            Ui.Click(view.UpdateButton);

            // readme.txt had no local edit, so it receives the head's content. a.cs keeps the
            // local edit even though the head also changed it.
            Assert.Equal("new docs/readme.txt", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "docs", "readme.txt")));
            Assert.Equal("mine a", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs")));
            Assert.Equal("mine b", File.ReadAllText(Path.Combine(wkInfo.ClientPath, "src", "b.cs")));
            StopUpdaters(view);
        }

        [AvaloniaFact]
        public void RefreshingAViewByItsTypeRefreshesThatViewNotTheShownOne()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFiles();
            GluonWindow window = (GluonWindow)TopLevel.GetTopLevel(OpenExplorerView(wkInfo));
            window.WorkspacePanel.ShowView(ViewType.ChangesetsView);
            ChangesetsView changesets = Ui.Descendants<ChangesetsView>(window).Single();
            // Two rows before the new checkin, three after.
            Ui.RunJobsUntil(() => changesets.Table.Rows.Count == 2);
            // The explorer is shown again so the refresh below targets a view that is not on
            // screen.
            window.WorkspacePanel.ShowView(ViewType.WorkspaceExplorerView);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "src", "a.cs"), "a = 2");
            Store.Open().Checkin(wkInfo, new[] { "src/a.cs" }, "second");

            ((IWorkspaceWindow)window).RefreshView(ViewType.ChangesetsView);
            Ui.RunJobsUntil(() => changesets.Table.Rows.Count == 3);

            Assert.Equal(3, changesets.Table.Rows.Count);
            window.WorkspacePanel.OnGluonWindowDeactivated();
        }

        /// <summary>
        /// Selects the path without reloading its parent, then runs Update on that selection.
        /// </summary>
        static void UpdateSelected(WorkspaceExplorerView view, string path)
        {
            ((IWorkspaceExplorerTree)view.ExplorerViewTree).FindAndSelectPath(path, false);
            view.ExplorerViewTree.Operations.Update();
        }

        /// <summary>
        /// Each call creates and shows a new GluonWindow, opens the workspace in explorer view, and
        /// waits until the view is in the visual tree.
        /// </summary>
        static WorkspaceExplorerView OpenExplorerView(WorkspaceInfo wkInfo)
        {
            GluonWindow window = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            window.Show();
            window.OpenWorkspace(wkInfo, ViewType.WorkspaceExplorerView);
            Ui.RunJobsUntil(() => Ui.Descendants<WorkspaceExplorerView>(window).Length > 0);
            return Ui.Descendants<WorkspaceExplorerView>(window).Single();
        }

        static string[] GetRowNames(WorkspaceExplorerView view)
        {
            return view.Tree.Rows.Select(row => ((ConfigurationTreeViewNode)row.Model).Node.Name).ToArray();
        }

        /// <summary>
        /// Creates the "game" repository on localhost:8087 and a workspace under TempDir/game_wk.
        /// Each file holds its name without extension plus " = 1", so a.cs holds "a = 1" (5 bytes)
        /// and readme.txt holds "readme = 1". Folders are created first, and all three files are
        /// checked in as one changeset.
        /// </summary>
        WorkspaceInfo CreateWorkspaceWithFiles()
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo result = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repInfo.GetRepSpec());

            string[] paths = { "src/a.cs", "src/b.cs", "docs/readme.txt" };

            foreach (string path in paths)
            {
                string fullPath = Path.Combine(result.ClientPath, path);
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllText(fullPath, Path.GetFileNameWithoutExtension(path) + " = 1");
            }

            Store.Open().Checkin(result, paths, "first");
            return result;
        }

        /// <summary>
        /// Hosts ConfigurationTreeModel in a bare tree outside GluonWindow. The model fills the
        /// tree through FillRoot and UpdateTreeSizes, and checkbox clicks go through a
        /// SelectionActivator whose effect shows in DownloadInfo. Members the tests do not need do
        /// nothing or return fixed values.
        /// </summary>
        class ConfigurationTreeView :
            ConfigurationTreeModel.IConfigurationTree, IWorkspaceExplorerTree
        {
            internal ConfigurationTreeModel Model { get; }
            internal TextBlock DownloadInfo { get; } = new TextBlock();
            internal ConfigurationTreeNode Root { get; private set; }

            internal ConfigurationTreeView(WorkspaceInfo wkInfo)
            {
                mWkInfo = wkInfo;
                // The renderer, search and comparers read mFields through lambdas because the
                // field is replaced on every fill and size update.
                mTree = new PlasticTree<ConfigurationTreeViewNode>(
                    ConfigurationTreeDefinition.BuildColumns(),
                    ConfigurationTreeDefinition.BuildCellRenderFunction(wkInfo, () => mFields, OnCheckBoxClicked),
                    ConfigurationTreeDefinition.BuildSearchValueFunction(() => mFields),
                    ConfigurationTreeDefinition.BuildExpandRootFunction(new ExpandedPathsCache()),
                    null,
                    null,
                    new ConfigurationTreeDefinition.EqualityComparer(),
                    ConfigurationTreeDefinition.BuildColumnComparers(() => mFields),
                    SelectionType.Multiple,
                    string.Empty,
                    true,
                    ConfigurationTreeDefinition.NAME,
                    new Avalonia.Thickness(0));

                IProgressControls progressControls = new ProgressControlsForViews(new OverlayProgressControl());
                Model = new ConfigurationTreeModel(wkInfo, progressControls, this);
                mActivator = new SelectionActivator(
                    this, Model, progressControls, new DownloadInfoUpdater(DownloadInfo));

                // Shown in a window so rows and checkbox cells are realized for Descendants to
                // find.
                new Window { Content = mTree.Tree, Width = 900 }.Show();
                // Refresh ends by calling FillRoot, which sets Root and mFields.
                Model.Refresh();
            }

            internal string[] GetRowNames()
            {
                return mTree.Tree.Rows.Select(row => ((ConfigurationTreeViewNode)row.Model).Node.Name).ToArray();
            }

            internal void ClickCheckBox(string name)
            {
                CheckablePlasticTableCell<IPlasticTreeNode> cell = Ui.Descendants<CheckablePlasticTableCell<IPlasticTreeNode>>(
                    mTree.Tree).Single(c => ((ConfigurationTreeViewNode)c.DataContext).Node.Name == name);

                // The first CheckBox in the cell is the row's tick box, and raising Click on it
                // reaches OnCheckBoxClicked.
                Ui.Descendants<CheckBox>(cell)[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

            void OnCheckBoxClicked(IPlasticTreeNode node, bool isChecked)
            {
                mActivator.OnSelectionActivated((ConfigurationTreeViewNode)node, () => mFields);
            }

            void ConfigurationTreeModel.IConfigurationTree.SaveSettings()
            {
            }

            void ConfigurationTreeModel.IConfigurationTree.FillRoot(
                ConfigurationTreeNode root, WkExplorerCalculatedFields fields)
            {
                mFields = fields;
                Root = root;
                mTree.FillItemsAndSelectRows(new ConfigurationTree(
                    ConfigurationTreeViewNode.BuildTree(mWkInfo.ClientPath, root)), null, null);
            }

            /// <summary>
            /// Rebuilds the fields from the new sizes, then redraws the size column only in rows
            /// already realized.
            /// </summary>
            void ConfigurationTreeModel.IConfigurationTree.UpdateTreeSizes(CalculatedSizes sizes)
            {
                mFields = WkExplorerCalculatedFields.BuildForConfigurationMode(sizes);
                GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration.RedrawColumnInRealizedRows
                    .ForSize(mTree.Tree, () => mFields);
            }

            Avalonia.Controls.TreeDataGrid IWorkspaceExplorerTree.Tree { get { return mTree.Tree; } }
            bool IWorkspaceExplorerTree.IsRefreshing { get { return false; } }
            Codice.Client.Common.ISearchProvider IWorkspaceExplorerTree.SearchProvider { get { return null; } }

            void IWorkspaceExplorerTree.Refresh(
                PlasticGui.Help.GuiHelpEvents events, PlasticGui.Help.GuiHelp help, PlasticGui.Help.IHelpPanel panel)
            {
                Model.Refresh();
            }

            void IWorkspaceExplorerTree.ShowHelp(
                PlasticGui.Help.GuiHelpEvents events, PlasticGui.Help.GuiHelp help, PlasticGui.Help.IHelpPanel panel)
            {
            }

            bool IWorkspaceExplorerTree.FindAndSelectPath(string fullPath, bool bReloadParentIfNotFound)
            {
                return false;
            }

            void IWorkspaceExplorerTree.SetPathsToFocus(List<string> paths)
            {
            }

            void IWorkspaceExplorerTree.Dispose()
            {
            }

            WkExplorerCalculatedFields mFields;

            readonly WorkspaceInfo mWkInfo;
            readonly PlasticTree<ConfigurationTreeViewNode> mTree;
            readonly ISelectionActivator mActivator;
        }
    
        /// <summary>
        /// Hosts ExplorerTreeModel in a bare tree so status, size and lock fields can be checked
        /// without GluonWindow. Fields is replaced on each fill and each status update.
        /// </summary>
        class ExplorerTreeView : ExplorerTreeModel.IExplorerTree
        {
            internal WkExplorerCalculatedFields Fields { get; private set; }

            internal ExplorerTreeView(WorkspaceInfo wkInfo)
            {
                mWkInfo = wkInfo;
                mTree = new PlasticTree<ExplorerTreeViewNode>(
                    ExplorerTreeDefinition.BuildColumns(),
                    ExplorerTreeDefinition.BuildCellRenderFunction(wkInfo, () => Fields),
                    ExplorerTreeDefinition.BuildSearchValueFunction(() => Fields),
                    ExplorerTreeDefinition.BuildExpandRootFunction(new ExpandedPathsCache()),
                    null,
                    null,
                    new ExplorerTreeDefinition.EqualityComparer(),
                    ExplorerTreeDefinition.BuildColumnComparers(() => Fields),
                    SelectionType.Multiple,
                    string.Empty,
                    true,
                    ExplorerTreeDefinition.NAME,
                    new Avalonia.Thickness(0));

                mModel = new ExplorerTreeModel(
                    wkInfo, new ProgressControlsForViews(new OverlayProgressControl()), this, false);

                new Window { Content = mTree.Tree, Width = 900 }.Show();
                mModel.Refresh();
            }

            internal ExplorerTreeViewNode[] GetRows()
            {
                // Selecting src/a.cs expands src, so its children are included in the rows
                // returned. This needs FillRoot to have run, since it sets mExplorerTree.
                ExplorerTreeSelection.FindAndSelectPath(mWkInfo.ClientPath,
                    Path.Combine(mWkInfo.ClientPath, "src", "a.cs"), mTree.Tree, mExplorerTree, false, true, null);

                return mTree.Tree.Rows.Select(row => (ExplorerTreeViewNode)row.Model).ToArray();
            }

            void ExplorerTreeModel.IExplorerTree.FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields fields)
            {
                Fields = fields;
                mExplorerTree = new ExplorerTree(
                    ExplorerTreeViewNode.CreateRootNode(mWkInfo.ClientPath, mModel, root, string.Empty),
                    mWkInfo, mModel, null);
                // The root is expanded so its top-level items are rows.
                mExplorerTree.Expand(mExplorerTree.GetRootNode());
                mTree.FillItemsAndSelectRows(mExplorerTree, null, null);
            }

            void ExplorerTreeModel.IExplorerTree.SaveSettings()
            {
            }

            void ExplorerTreeModel.IExplorerTree.UpdateTreeStatusAndSizes(
                StatusLoader statusLoader, CalculatedSizes calculatedSizes)
            {
                // Status and sizes arrive after the fill, so the fields are rebuilt and only the
                // realized rows are redrawn.
                Fields = WkExplorerCalculatedFields.BuildForExplorerMode(statusLoader, calculatedSizes);
                GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.RedrawColumnInRealizedRows
                    .ForItemsStatusAndSize(mTree.Tree, mWkInfo, () => Fields);
            }

            ExplorerTree mExplorerTree;

            readonly WorkspaceInfo mWkInfo;
            readonly PlasticTree<ExplorerTreeViewNode> mTree;
            readonly ExplorerTreeModel mModel;
        }
    }
}
