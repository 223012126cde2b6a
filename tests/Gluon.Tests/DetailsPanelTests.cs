using System.IO;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonAvalonia.WorkspaceWindow.Views.Details;
using ImagesAvalonia.ItemPreview.Factories;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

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
            File.WriteAllText(FullPath("a.txt"), "hello preview");
            PreviewPanel panel = ShowPanel();

            IImage text = Preview(panel, "a.txt", ChangeType.Changed);

            Assert.Equal("hello preview", ((TextPreviewImage)text).Text);
            Assert.Contains("Status column: Changed", panel.PropertiesPanel.TextBox.Text);
            Assert.Contains("Changeset: " + changeset.ChangesetId, panel.PropertiesPanel.TextBox.Text);

            IImage image = Preview(panel, "pic.png", ChangeType.Changed);

            Assert.IsAssignableFrom<Bitmap>(image);
            Assert.Contains("16 x 8", panel.PropertiesPanel.TextBox.Text);
        }

        [AvaloniaFact]
        public void AFileWithNoPreviewShowsItsPropertiesOnly()
        {
            CheckinFiles();
            File.WriteAllBytes(FullPath("data.bin"), new byte[] { 1, 0, 2, 0, 3 });
            PreviewPanel panel = ShowPanel();

            IImage none = Preview(panel, "data.bin", ChangeType.Private);

            Assert.Null(none);
            Assert.Contains("Status column: Private", panel.PropertiesPanel.TextBox.Text);
            Assert.Contains("Size: 5", panel.PropertiesPanel.TextBox.Text);
        }

        ChangesetInfo CheckinFiles()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            mWkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            File.WriteAllText(FullPath("a.txt"), "hello");

            using (SKBitmap bitmap = new SKBitmap(16, 8))
            using (FileStream stream = File.Create(FullPath("pic.png")))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);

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
            panel.SetPreviewDescriptor(builder.GetPreviewDescriptor(new PendingChangeInfo(
                new ChangeInfo(FullPath(name), null, false, type), null)));

            Ui.RunJobsUntil(() => !string.IsNullOrEmpty(panel.PropertiesPanel.TextBox.Text));
            return Ui.Descendants<Image>(panel)[0].Source;
        }

        string FullPath(string name)
        {
            return Path.Combine(mWkInfo.ClientPath, name);
        }

        WorkspaceInfo mWkInfo;
    }
}
