/*
 * Checks three parts of the Gluon workspace explorer: which context menu items are enabled for a
 * selection, how the new-name dialog handles a name that is already taken, and what the preview
 * descriptor reports for a checked-in, locked file. The test class implements every menu
 * operations interface itself, so the menu is built with this four times. Its only state is mInfo,
 * which Enabled sets before each popup and GetSelectedPathsGroupInfo hands back. The operation
 * callbacks do nothing, because the tests only read each item's enabled state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using ImagesGui.ItemPreview.Descriptors;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Open;

using GluonAvalonia.WorkspaceWindow.Views.Details;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;

using Xunit;

namespace Gluon.Tests
{
    public class ExplorerMenuTests : TempConfigDir,
        IExplorerViewMenuOperations, IFilesFilterPatternsMenuOperations,
        IExternalToolsMenuOperations, IOpenMenuOperations
    {
        [AvaloniaFact]
        public void TheMenuEnablesItsItemsPerTheSelectedNode()
        {
            // The four this arguments fill the explorer, filter-pattern, external-tool and open
            // operations slots, and the stub members below answer all of them.
            ExplorerViewMenu menu = new ExplorerViewMenu(this, this, this, this, new GuiHelpEvents(), false, false);
            Window window = Ui.ShowOwner();

            // The same menu and owner window serve all three selections, because Enabled replaces
            // mInfo and pops the menu up again each time.
            bool[] loadedFile = Enabled(menu, window, new SelectedPathInfo("/wk/a.txt", false, false, false, false));
            bool[] privateFile = Enabled(menu, window, new SelectedPathInfo("/wk/b.txt", false, true, false, false));
            bool[] folder = Enabled(menu, window, new SelectedPathInfo("/wk/src", true, false, false, false));

            // Each array reads Add, Checkout, DiffWithPrevious, NewFile in that order. The first
            // selection allows only Checkout and DiffWithPrevious, the one with the third flag set
            // allows only Add, and the one with the second flag set allows Checkout and NewFile.
            Assert.Equal(new bool[] { false, true, true, false }, loadedFile);
            Assert.Equal(new bool[] { true, false, false, false }, privateFile);
            Assert.Equal(new bool[] { false, true, false, true }, folder);
        }

        [AvaloniaFact]
        public void TheNewNameDialogRefusesAnExistingNameAndReturnsANewOne()
        {
            // A real file named taken.txt must exist in the target folder so that the first
            // submitted name collides.
            File.WriteAllText(Path.Combine(TempDir, "taken.txt"), "x");
            Window owner = Ui.ShowOwner();
            string error = null;

            // The handler runs when the dialog appears and submits the taken name. error stays
            // null until then, and RunJobsUntil below waits on it.
            Ui.WhenDialogShown(owner, dialog => error = Submit((InputTextDialog)dialog, "taken.txt"));
            Task<string> newPath = NewNameDialog.NewNameAsync(owner, TempDir, "new.txt", true, false);
            Ui.RunJobsUntil(() => error != null);
            // The dialog stays open after the refusal, so it is found again as the owner's first
            // owned window and given a free name.
            Submit((InputTextDialog)owner.OwnedWindows[0], "fresh.txt");
            Ui.RunJobsUntil(() => newPath.IsCompleted);

            Assert.Contains("already", error);
            Assert.Equal(Path.Combine(TempDir, "fresh.txt"), newPath.Result);
        }

        [AvaloniaFact]
        public void ThePreviewBuilderGivesALoadedFilesDescriptorWithTheTreesStatus()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "wk"), repSpec);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "hello");
            ChangesetInfo changeset = Store.Open().Checkin(wkInfo, new string[] { "a.txt" }, "file");
            // Locks a.txt for the current user after the checkin; the test expects this to show as
            // Checked out in the store properties.
            Store.Open().Lock(wkInfo, Path.Combine(wkInfo.ClientPath, "a.txt"),
                Plastic.API.GetCurrentUser("localhost:8087").Name);
            ConfigurationTreeNode tree = WorkspaceItemsTree.Build(wkInfo, false);
            ExplorerTreeViewNode root = ExplorerTreeViewNode.CreateRootNode(wkInfo.ClientPath, null, tree, "");
            IPreviewDescriptorBuilder builder = new WorkspaceExplorerPreviewDescriptorBuilder(wkInfo);

            // The a.txt node is looked up under the root built from the workspace tree. Its
            // descriptor must carry the absolute client path and the changeset id of the checkin.
            PreviewDescriptor descriptor = builder.GetPreviewDescriptor(root.GetChild("a.txt", wkInfo.ClientPath, null));

            Assert.Equal(Path.Combine(wkInfo.ClientPath, "a.txt"), descriptor.Path);
            Assert.False(descriptor.IsDirectory);
            Assert.Contains("Checked out", descriptor.GetStoreProperties());
            Assert.Contains("Changeset: " + changeset.ChangesetId, descriptor.GetStoreProperties());
        }

        /// <summary>
        /// Sets the selection and pops the menu up at the window origin so its items get their
        /// enabled state. It gathers the top-level items plus one level of submenu items, closes
        /// the menu, and returns the enabled flags of four items found by localized header text.
        /// First throws if an item is missing or nested deeper than one submenu level.
        /// </summary>
        bool[] Enabled(ExplorerViewMenu menu, Window window, SelectedPathInfo selected)
        {
            mInfo = new SelectedPathsGroupInfo("/wk", new List<SelectedPathInfo> { selected });
            ((IPlasticContextMenu)menu).Popup(window, new Point(0, 0));
            List<MenuItem> items = menu.Menu.Items.OfType<MenuItem>()
                .SelectMany(item => new MenuItem[] { item }.Concat(item.Items.OfType<MenuItem>())).ToList();
            menu.Menu.Close();

            return new PlasticLocalization.Name[]
            {
                PlasticLocalization.Name.AddActionMenu, PlasticLocalization.Name.CheckoutActionMenu,
                PlasticLocalization.Name.DiffWithPreviousActionMenu, PlasticLocalization.Name.NewFileMenu
            }.Select(name => items.First(item => (item.Header as string) == PlasticLocalization.GetString(name)).IsEnabled)
            .ToArray();
        }

        /// <summary>
        /// Empties the notification label first, so a message from an earlier submit is not read
        /// back as the result of this click.
        /// </summary>
        static string Submit(InputTextDialog dialog, string name)
        {
            dialog.NotificationLabel.Text = string.Empty;
            dialog.NameEntry.Text = name;
            Ui.Click(dialog.OkButton);
            return dialog.NotificationLabel.Text;
        }

        /// <summary>
        /// Returns whatever Enabled stored last; it is null before the first call.
        /// </summary>
        SelectedPathsGroupInfo IExplorerViewMenuOperations.GetSelectedPathsGroupInfo() { return mInfo; }
        void IExplorerViewMenuOperations.Add() { }
        void IExplorerViewMenuOperations.AddRecursive() { }
        void IExplorerViewMenuOperations.DiffWithPrevious() { }
        void IExplorerViewMenuOperations.Checkin() { }
        void IExplorerViewMenuOperations.Checkout() { }
        void IExplorerViewMenuOperations.LockAndCheckout() { }
        void IExplorerViewMenuOperations.CheckoutRecursive() { }
        void IExplorerViewMenuOperations.UndoCheckout() { }
        void IExplorerViewMenuOperations.UndoChanges() { }
        void IExplorerViewMenuOperations.Update() { }
        void IExplorerViewMenuOperations.Rename() { }
        void IExplorerViewMenuOperations.CopyFilePath(bool relativePath) { }
        void IExplorerViewMenuOperations.Cut() { }
        void IExplorerViewMenuOperations.Paste() { }
        void IExplorerViewMenuOperations.Delete() { }
        void IExplorerViewMenuOperations.NewFile() { }
        void IExplorerViewMenuOperations.NewDirectory() { }
        void IExplorerViewMenuOperations.HidePrivateItems() { }
        void IExplorerViewMenuOperations.ShowPrivateItems() { }
        void IExplorerViewMenuOperations.IncludePrivateItemsSize() { }
        void IExplorerViewMenuOperations.ExcludePrivateItemsSize() { }
        void IExplorerViewMenuOperations.SwitchViewMode() { }
        void IFilesFilterPatternsMenuOperations.AddFilesFilterPatterns(
            FilterTypes type, FilterActions action, FilterOperationType operation) { }
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool) { }
        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo() { return null; }
        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.FileSystemItem;
        }
        void IOpenMenuOperations.Open() { }
        void IOpenMenuOperations.OpenWith() { }
        void IOpenMenuOperations.OpenWithCustom(string exePath, string args) { }
        void IOpenMenuOperations.OpenInExplorer() { }

        /// <summary>
        /// The selection the menu reads through GetSelectedPathsGroupInfo; only Enabled writes it.
        /// </summary>
        SelectedPathsGroupInfo mInfo;
    }
}
