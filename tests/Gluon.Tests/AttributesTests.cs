/*
 * Tests applying attribute values to a branch, both through Store calls and through the
 * AttributesDetailsView with its ApplyAttributeDialog. CreateRepositoryWithAttribute must run
 * first: it sets mRepSpec, which Show and the Store calls read, defines the attribute and returns
 * the branch of changeset 0. Every Store step opens a new instance with Store.Open, so the asserts
 * show that values persist across instances. The test class is also the view's
 * IDetailsViewContainer, and its CloseDetailsView does nothing.
 */
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;

using Xunit;

namespace Gluon.Tests
{
    public class AttributesTests : TempConfigDir, AttributesDetailsView.IDetailsViewContainer
    {
        [AvaloniaFact]
        public void AnAttributeValueAppliedToABranchIsListedAfterReopeningTheStore()
        {
            BranchInfo branch = CreateRepositoryWithAttribute("status");
            Window owner = Ui.ShowOwner();
            AttributesDetailsView view = Show(owner, branch);

            // The dialog handler is registered before the click that opens the dialog.
            Ui.WhenDialogShown(owner, dialog => ApplyValue((ApplyAttributeDialog)dialog, "status", "resolved"));
            Ui.Click(Ui.ButtonWith(view, "Add attribute"));
            Ui.RunJobsUntil(() => Badges(view).Length == 1);

            // A second owner and view are built so that the badge is read back from the store
            // rather than from the first view's state.
            AttributesDetailsView reopened = Show(Ui.ShowOwner(), branch);
            Ui.RunJobsUntil(() => Badges(reopened).Length == 1);
            Assert.Equal("status: resolved", Badges(reopened).Single());
        }

        [Fact]
        public void AnAttributeMustExistBeforeItIsApplied()
        {
            BranchInfo branch = CreateRepositoryWithAttribute("status");

            // "priority" was never created, so applying it throws and leaves the branch with no
            // attribute values.
            Assert.Throws<InvalidOperationException>(
                () => Store.Open().ApplyAttribute(mRepSpec, branch.Id, "priority", "high"));
            Assert.Empty(Store.Open().GetAttributeRealizations(mRepSpec, branch.Id));
        }

        [Fact]
        public void ApplyingAnAttributeAgainReplacesItsValue()
        {
            BranchInfo branch = CreateRepositoryWithAttribute("status");

            Store.Open().ApplyAttribute(mRepSpec, branch.Id, "status", "open");
            Store.Open().ApplyAttribute(mRepSpec, branch.Id, "status", "closed");

            AttributeRealizationInfo value = Assert.Single(
                Store.Open().GetAttributeRealizations(mRepSpec, branch.Id));
            Assert.Equal("closed", value.Value);
            // GetAttributeValues lists only "closed", so the earlier "open" value is replaced
            // rather than kept.
            Assert.Equal(new[] { "closed" }, Store.Open().GetAttributeValues(mRepSpec, "status"));
        }

        BranchInfo CreateRepositoryWithAttribute(string attributeName)
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            Store store = Store.Open();
            store.CreateAttribute(mRepSpec, attributeName, string.Empty);

            // Changeset 0's branch is the branch that exists as soon as the repository is created.
            long branchId = store.GetChangeset(mRepSpec, 0).BranchId;
            return (BranchInfo)store.GetObjects(mRepSpec, new long[] { branchId }).Single();
        }

        AttributesDetailsView Show(Window owner, BranchInfo branch)
        {
            // The view is built with a null second argument and this class as its container.
            AttributesDetailsView result = AttributesDetailsView.BuildForShelvesView(mRepSpec, null, owner, this);
            owner.Content = result;

            result.UpdateSelectedObject(branch);
            return result;
        }

        static void ApplyValue(ApplyAttributeDialog dialog, string attributeName, string value)
        {
            // The values are set only once the combo box has names and Apply is enabled.
            Ui.When(
                () => dialog.AttributeNamesComboBox.ItemCount > 0 && ApplyButton(dialog).IsEnabled,
                () =>
                {
                    dialog.AttributeNamesComboBox.SelectedItem = attributeName;
                    dialog.AttributeValuesDropDown.Text = value;
                    Ui.Click(ApplyButton(dialog));
                });
        }

        static Button ApplyButton(Window dialog)
        {
            return Ui.ButtonWith(dialog, "Apply");
        }

        static string[] Badges(Control view)
        {
            // Each AttributePanel becomes the text of its first TextBlock's runs joined together,
            // e.g. "status" and ": resolved" give "status: resolved".
            return Ui.Descendants<AttributePanel>(view)
                .Select(badge => string.Concat(
                    Ui.Descendants<TextBlock>(badge).First().Inlines.OfType<Run>().Select(run => run.Text)))
                .ToArray();
        }

        void AttributesDetailsView.IDetailsViewContainer.CloseDetailsView()
        {
        }

        RepositorySpec mRepSpec;
    }
}
