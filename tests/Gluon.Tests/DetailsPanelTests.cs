/*
 * Tests the details views over a workspace built by CheckinFiles, which checks in a text file and
 * a 16 by 8 PNG and keeps the workspace in mWkInfo for FullPath and ShowPanel. Previews go through
 * Preview, which hands a pending change to the panel, runs jobs until the properties text appears,
 * then reads the first Image source. Other tests check the Plastic link panel and history
 * descriptor for loaded versus private files, and the diff header text for a changeset.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonAvalonia.WorkspaceWindow.Views.Details;
using GluonAvalonia.WorkspaceWindow.Views.Details.History;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using ImagesAvalonia.ItemPreview.Factories;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;

using SkiaSharp;

using Xunit;

namespace Gluon.Tests
{
    public class DetailsPanelTests : TempConfigDir
    {
        [AvaloniaFact]
        public void ATextFileShowsItsTextAndPropertiesAndAnImageShowsAsAnImage()
        {
            ChangesetInfo changeset = CheckinFiles();
            // Rewriting a.txt after the checkin makes the preview show the local text rather than
            // the checked-in "hello".
            File.WriteAllText(FullPath("a.txt"), "hello preview");
            PreviewPanel panel = ShowPanel();

            IImage text = Preview(panel, "a.txt", ChangeType.Changed);

            Assert.Equal("hello preview", ((TextPreviewImage)text).Text);
            Assert.Contains("Status column: Changed", panel.PropertiesPanel.TextBox.Text);
            Assert.Contains("Changeset: " + changeset.ChangesetId, panel.PropertiesPanel.TextBox.Text);

            IImage image = Preview(panel, "pic.png", ChangeType.Changed);

            Assert.IsAssignableFrom<Bitmap>(image);
            // The size text matches the 16 by 8 bitmap written in CheckinFiles.
            Assert.Contains("16 x 8", panel.PropertiesPanel.TextBox.Text);
        }

        [AvaloniaFact]
        public void AFileWithNoPreviewShowsItsPropertiesOnly()
        {
            CheckinFiles();
            File.WriteAllBytes(FullPath("data.bin"), new byte[] { 1, 0, 2, 0, 3 });
            PreviewPanel panel = ShowPanel();

            IImage none = Preview(panel, "data.bin", ChangeType.Private);

            // Five bytes with no preview leave the image source null, while the properties still
            // report the given status and the size of 5.
            Assert.Null(none);
            Assert.Contains("Status column: Private", panel.PropertiesPanel.TextBox.Text);
            Assert.Contains("Size: 5", panel.PropertiesPanel.TextBox.Text);
        }

        [AvaloniaFact]
        public void ALoadedFileOffersItsPlasticLinkAndHistoryAndAPrivateOneNeither()
        {
            CheckinFiles();
            File.WriteAllText(FullPath("new.txt"), "private");
            // Private items are added to the tree so new.txt has a node beside the checked-in
            // a.txt.
            ConfigurationTreeNode tree = WorkspaceItemsTree.Build(mWkInfo, false);
            WorkspaceItemsTree.AddPrivateItems(tree, mWkInfo.ClientPath);
            ExplorerTreeViewNode root = ExplorerTreeViewNode.CreateRootNode(mWkInfo.ClientPath, null, tree, "");
            PlasticLinkPanel panel = new PlasticLinkPanel(mWkInfo.ClientPath);
            Ui.ShowOwner().Content = panel;

            panel.SetInfo(root.GetChild("a.txt", mWkInfo.ClientPath, null));
            // Clicking the panel's first button puts the link on the clipboard, which the
            // assertion reads back.
            Ui.Click(Ui.Descendants<Button>(panel)[0]);

            Assert.True(panel.IsVisible);
            Assert.Equal("plastic://localhost:8087/repos/game/file/1/a.txt",
                TopLevel.GetTopLevel(panel).Clipboard.GetTextAsync().Result);
            Assert.NotNull(HistoryDescriptorFactory.FromTreeListNode(
                mWkInfo.ClientPath, root.GetChild("a.txt", mWkInfo.ClientPath, null)));

            ExplorerTreeViewNode privateFile = root.GetChild("new.txt", mWkInfo.ClientPath, null);
            // Setting a private node on the same panel hides it again, so visibility follows the
            // last node set.
            panel.SetInfo(privateFile);

            Assert.False(panel.IsVisible);
            Assert.Null(HistoryDescriptorFactory.FromTreeListNode(mWkInfo.ClientPath, privateFile));
        }

        [AvaloniaFact]
        public void TheDiffHeaderShowsTheChangesetItsOwnerAndShortGuid()
        {
            ChangesetInfo changeset = CheckinFiles();
            HeaderPanel header = new HeaderPanel();
            Ui.ShowOwner().Content = header;

            header.SetData(new DiffViewObjectMetadata(changeset));

            string[] texts = Ui.Descendants<TextBlock>(header).Select(t => t.Text).ToArray();
            Assert.Contains("Changeset " + changeset.ChangesetId, texts);
            // The owner and the first eight characters of the changeset GUID must share one
            // TextBlock.
            Assert.Contains(texts, t => t.Contains(changeset.Owner) && t.Contains(changeset.GUID.ToString().Substring(0, 8)));
        }

        /// <summary>
        /// Must run before FullPath, ShowPanel or Preview, since it assigns the mWkInfo that they
        /// read.
        /// </summary>
        ChangesetInfo CheckinFiles()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            File.WriteAllText(FullPath("a.txt"), "hello");

            using (SKBitmap bitmap = new SKBitmap(16, 8))
            using (FileStream stream = File.Create(FullPath("pic.png")))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);

            // The returned changeset supplies the id and owner that the assertions compare
            // against.
            return Store.Open().Checkin(mWkInfo, new string[] { "a.txt", "pic.png" }, "files");
        }

        PreviewPanel ShowPanel()
        {
            PreviewPanel result = new PreviewPanel(mWkInfo, new PropertiesPanel());
            Window window = new Window { Content = result, Width = 400, Height = 300 };
            window.Show();
            return result;
        }

        IImage Preview(PreviewPanel panel, string name, ChangeType type)
        {
            IPreviewDescriptorBuilder builder = new CheckinViewPreviewDescriptorBuilder();
            // The ChangeType passed in becomes the status shown in the properties text, for
            // example Changed or Private.
            panel.SetPreviewDescriptor(builder.GetPreviewDescriptor(new PendingChangeInfo(
                new ChangeInfo(FullPath(name), null, false, type), null)));

            // Non-empty properties text signals that the descriptor has been processed; the image
            // is read only after that.
            Ui.RunJobsUntil(() => !string.IsNullOrEmpty(panel.PropertiesPanel.TextBox.Text));
            // Index 0 assumes the panel holds at least one Image; its Source is null when the file
            // has no preview.
            return Ui.Descendants<Image>(panel)[0].Source;
        }

        string FullPath(string name)
        {
            return Path.Combine(mWkInfo.ClientPath, name);
        }

        WorkspaceInfo mWkInfo;
    }
}
