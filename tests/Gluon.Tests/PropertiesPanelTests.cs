/*
 * Checks the properties panel for a changeset checked in to a freshly created repository. The
 * panel's selectable text must show the owner, the creation date and the comment, and an edited
 * comment must reach both the store and the displayed text. CheckinChangeset sets mRepSpec, which
 * Show then hands to the panel, so each test calls it first.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.Properties;

using Xunit;

namespace Gluon.Tests
{
    public class PropertiesPanelTests : TempConfigDir
    {
        [AvaloniaFact]
        public void ThePanelShowsTheOwnerDateAndCommentOfAChangeset()
        {
            ChangesetInfo changeset = CheckinChangeset("first file");

            PropertiesPanel panel = Show(changeset);

            string[] texts = Ui.Descendants<SelectableTextBlock>(panel).Select(t => t.Text).ToArray();
            Assert.Contains(texts, t => t.Contains(changeset.Owner));
            // The expected date string comes from the same formatter the view uses, so the
            // assertion does not depend on a particular date format.
            Assert.Contains(texts, t => t.Contains(RepObjectPropertiesView.GetCreationDateString(changeset)));
            Assert.Contains("first file", texts);
        }

        [AvaloniaFact]
        public void AnEditedCommentIsSavedInTheStore()
        {
            ChangesetInfo changeset = CheckinChangeset("first file");
            PropertiesPanel panel = Show(changeset);

            Ui.Click(panel.CommentsPanel.EditButton);
            // Single also asserts that edit mode exposes exactly one TextBox inside the comments
            // panel.
            Ui.Descendants<TextBox>(panel.CommentsPanel).Single().Text = "fixed typo";
            Ui.Click(Ui.ButtonWith(panel.CommentsPanel, "Save"));
            // The edit button becoming visible again is the signal that saving finished, so the
            // store is read only after it appears.
            Ui.RunJobsUntil(() => panel.CommentsPanel.EditButton.IsVisible);

            // The changeset is read back from a newly opened store rather than from the panel, so
            // this checks the persisted comment.
            Assert.Equal("fixed typo", Store.Open().GetChangeset(mRepSpec, changeset.ChangesetId).Comment);
            Assert.Contains("fixed typo", Ui.Descendants<SelectableTextBlock>(panel).Select(t => t.Text));
        }

        ChangesetInfo CheckinChangeset(string comment)
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "hello");

            return Store.Open().Checkin(wkInfo, new string[] { "a.txt" }, comment);
        }

        PropertiesPanel Show(ChangesetInfo changeset)
        {
            // Only the repository spec is supplied; the other two constructor arguments are null.
            PropertiesPanel result = new PropertiesPanel(mRepSpec, null, null);
            Window window = Ui.ShowOwner();
            window.Content = result;

            result.UpdateSelectedObject(changeset);
            return result;
        }

        /// <summary>
        /// Set by CheckinChangeset; read by Show and by the store lookup in the edit test.
        /// </summary>
        RepositorySpec mRepSpec;
    }
}
