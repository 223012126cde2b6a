/*
 * Tests the repository permissions dialogs under headless Avalonia. Each test creates a repository
 * with one checked-in file, src/main.cs, and writes users.conf listing the members the selection
 * dialog offers. Since dialogs open from clicks or calls, callbacks are registered through
 * Ui.WhenDialogShown before the opening action, and RunDialog pumps jobs until the dialog closes.
 * After OK, the ACL is read back through Store.Open().GetAcl: null stands for the repository
 * itself, and a SecuredPathInfo for a secured path. Permission panels are found by their label
 * text, and each has an allow panel and a deny panel holding one check box.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Headless.XUnit;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Security;

using Xunit;

namespace Gluon.Tests
{
    public class PermissionsTests : TempConfigDir
    {
        [AvaloniaFact]
        public void AllowedAndDeniedPermissionsOfAnAddedUserAreStoredAndShownOnReopening()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();

            // First pass: add alice, allow checkin and deny rmbranch, then save.
            ShowPermissions(repInfo, owner, dialog =>
            {
                AddUser(dialog, "alice");
                ClickCheckBox(GetPanel(dialog, "checkin").AllowPanel);
                ClickCheckBox(GetPanel(dialog, "rmbranch").DenyPanel);
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
            });

            bool?[] shown = null;

            // Second pass reopens the dialog and reads the check boxes only after the permission
            // panels exist.
            ShowPermissions(repInfo, owner, dialog => WhenPanelsFilled(dialog, () =>
            {
                shown = new bool?[]
                {
                    GetCheckBox(GetPanel(dialog, "checkin").AllowPanel).IsChecked,
                    GetCheckBox(GetPanel(dialog, "checkin").DenyPanel).IsChecked,
                    GetCheckBox(GetPanel(dialog, "rmbranch").DenyPanel).IsChecked,
                };
                Ui.Click(Ui.ButtonWith(dialog, "Cancel"));
            }));

            AclEntryData entry = Store.Open().GetAcl(repInfo.GetRepSpec(), null).Entries.Single();
            Assert.Equal("alice", entry.Name);
            Assert.Equal(new string[] { "checkin" }, entry.Allowed);
            Assert.Equal(new string[] { "rmbranch" }, entry.Denied);
            Assert.Equal(new bool?[] { true, false, true }, shown);
        }

        [AvaloniaFact]
        public void TheRepositorysOwnerIsTheSignedInUserWhoCreatedIt()
        {
            // Saving alice as the account for the server makes her the signed-in user, so she
            // becomes the owner of the repository created next.
            UserAccounts.SaveAccount("localhost:8087", "alice", null, SEIDWorkingMode.NameWorkingMode, null, null, null);
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();
            bool bAliceShown = false;

            // The flag is assigned inside the wait condition, so it is already true when the
            // cancel action runs.
            ShowPermissions(repInfo, owner, dialog => Ui.When(
                () => bAliceShown = Ui.Descendants<TextBlock>(dialog).Any(text => text.Text == "alice"),
                () => Ui.Click(Ui.ButtonWith(dialog, "Cancel"))));

            Assert.True(bAliceShown);
        }

        [AvaloniaFact]
        public void DenyWinsOverAllow()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();
            CheckBox allow = null;

            ShowPermissions(repInfo, owner, dialog =>
            {
                AddUser(dialog, "alice");
                // The allow box is kept so its state can be checked after deny is clicked: it ends
                // up unchecked and disabled, and only the denial is stored.
                allow = GetCheckBox(GetPanel(dialog, "view").AllowPanel);
                ClickCheckBox(GetPanel(dialog, "view").AllowPanel);
                ClickCheckBox(GetPanel(dialog, "view").DenyPanel);
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
            });

            AclEntryData entry = Store.Open().GetAcl(repInfo.GetRepSpec(), null).Entries.Single();
            Assert.Equal(new bool?[] { false, false }, new bool?[] { allow.IsChecked, allow.IsEnabled });
            Assert.Empty(entry.Allowed);
            Assert.Equal(new string[] { "view" }, entry.Denied);
        }

        [AvaloniaFact]
        public void TheEmptyPartOfThePermissionsGridIsLightOnTheLightTheme()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();
            IBrush background = null;

            ShowPermissions(repInfo, owner, dialog =>
            {
                // The background of the scroll area inside the permissions view is checked. An HSL
                // lightness above 0.5 counts as light.
                background = Ui.Descendants<ScrollViewer>(((PermissionsDialog)dialog).PermissionsView).Single().Background;
                Ui.Click(Ui.ButtonWith(dialog, "Cancel"));
            });

            Assert.True(((ISolidColorBrush)background).Color.ToHsl().L > 0.5);
        }

        [AvaloniaFact]
        public void SecuredPathPickedInTheRepositoryBrowserIsStoredWithItsPermissions()
        {
            RepositoryInfo repInfo = CreateRepository();
            Window owner = Ui.ShowOwner();

            // This dialog is opened without a secured path, so the new path has to be chosen
            // through nested dialogs.
            PermissionsDialog.ShowRepositoryPathPermissions(
                repInfo.GetRepSpec(), repInfo, null, owner, new PlasticGuiMessage(owner));

            RunDialog(owner, dialog =>
            {
                // The handlers are nested and registered before the clicks that open their
                // dialogs. "New group" opens the path dialog, "Browse" opens the repository
                // browser, and row 0 is picked and confirmed before OK on the path dialog; the
                // assertions expect that row to be /src.
                Ui.WhenDialogShown(dialog, newPathDialog =>
                {
                    Ui.WhenDialogShown(newPathDialog, browseDialog => WhenBrowseTreeFilled(browseDialog, tree =>
                    {
                        tree.RowSelection.Select(new IndexPath(0, 0));
                        Ui.Click(Ui.ButtonWith(browseDialog, "Ok"));
                    }));
                    Ui.Click(Ui.ButtonWith(newPathDialog, "Browse"));
                    Ui.Click(Ui.ButtonWith(newPathDialog, "Ok"));
                });
                Ui.Click(Ui.ButtonWith(dialog, "New group"));

                AddUser(dialog, "bob");
                ClickCheckBox(GetPanel(dialog, "checkin").DenyPanel);
                Ui.Click(Ui.ButtonWith(dialog, "Ok"));
            });

            SecuredPathInfo securedPath = Store.Open().GetSecuredPaths(repInfo.GetRepSpec()).Single();
            AclEntryData entry = Store.Open().GetAcl(repInfo.GetRepSpec(), securedPath).Entries.Single();
            Assert.Equal("/src", securedPath.Path);
            // No branch was chosen, so the secured path applies to every branch.
            Assert.True(securedPath.IsForAllBranches());
            Assert.Equal("bob", entry.Name);
            Assert.Equal(new string[] { "checkin" }, entry.Denied);
        }

        RepositoryInfo CreateRepository()
        {
            // users.conf in ConfigDir supplies the names the selection dialog lists.
            File.WriteAllLines(Path.Combine(ConfigDir, "users.conf"), new string[] { "alice", "bob", "@dev" });

            RepositoryInfo result = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), result.GetRepSpec());
            string filePath = Path.Combine(wkInfo.ClientPath, "src", "main.cs");

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, "main");
            Store.Open().Checkin(wkInfo, new string[] { "src/main.cs" }, "first");
            return result;
        }

        static void ShowPermissions(RepositoryInfo repInfo, Window owner, Action<Window> action)
        {
            PermissionsDialog.ShowPermissions(
                repInfo.GetRepSpec(), repInfo, repInfo.Server, null, owner, new PlasticGuiMessage(owner));

            RunDialog(owner, action);
        }

        /// <summary>
        /// The Closed handler is attached inside the shown callback, and jobs are pumped until it
        /// fires. The action must close the dialog itself, through OK or Cancel.
        /// </summary>
        static void RunDialog(Window owner, Action<Window> action)
        {
            bool bDone = false;

            Ui.WhenDialogShown(owner, dialog =>
            {
                dialog.Closed += (sender, args) => bDone = true;
                action(dialog);
            });

            Ui.RunJobsUntil(() => bDone);
        }

        static void AddUser(Window dialog, string user)
        {
            Ui.WhenDialogShown(dialog, selectDialog =>
            {
                TreeDataGrid table = Ui.Descendants<TreeDataGrid>(selectDialog).Single();
                // Rows are matched by the SecurityMember name. First throws if the user is not
                // listed, and the row index is converted to a model index before selection.
                int row = Enumerable.Range(0, table.Rows.Count).First(
                    i => ((SecurityMember)table.Rows[i].Model).Name == user);
                table.RowSelection.Select(table.Rows.RowIndexToModelIndex(row));
                Ui.Click(Ui.ButtonWith(selectDialog, "Ok"));
            });

            Ui.Click(Ui.ButtonWith(dialog, "Add"));
        }

        static void WhenPanelsFilled(Window dialog, Action action)
        {
            Ui.When(() => ((PermissionsDialog)dialog).PermissionsView.PermissionPanels.Count > 0, action);
        }

        static void WhenBrowseTreeFilled(Window dialog, Action<TreeDataGrid> action)
        {
            TreeDataGrid tree = Ui.Descendants<TreeDataGrid>(dialog).First(t => t.Name == "BrowseRepositoryTree");
            // The wait is for more than one row, so it ends only after entries beyond the first
            // row have loaded.
            Ui.When(() => tree.Rows.Count > 1, () => action(tree));
        }

        /// <summary>
        /// Returns the first panel that holds a TextBlock whose text equals the permission name.
        /// </summary>
        static PermissionPanel GetPanel(Window dialog, string permission)
        {
            return ((PermissionsDialog)dialog).PermissionsView.PermissionPanels.First(
                panel => Ui.Descendants<TextBlock>(panel).Any(text => text.Text == permission));
        }

        static CheckBox GetCheckBox(Panel panel)
        {
            return panel.Children.OfType<CheckBox>().Single();
        }

        static void ClickCheckBox(Panel panel)
        {
            Ui.Click(GetCheckBox(panel));
        }
    }
}
