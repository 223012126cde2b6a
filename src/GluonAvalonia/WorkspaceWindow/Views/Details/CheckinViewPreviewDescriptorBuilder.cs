/*
 * Builds the details preview for a pending-changes node by casting it to PendingChangeInfo and
 * describing the ChangeInfo it carries.
 */
using ImagesGui.ItemPreview.Descriptors;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonAvalonia.WorkspaceWindow.Views.Details
{
    internal class CheckinViewPreviewDescriptorBuilder : IPreviewDescriptorBuilder
    {
        PreviewDescriptor IPreviewDescriptorBuilder.GetPreviewDescriptor(
            IPlasticTreeNode node)
        {
            // A node of any other type throws InvalidCastException here.
            PendingChangeInfo pendingChange = (PendingChangeInfo)node;

            return ChangeInfoDescriptor.FromChangeInfo(pendingChange.ChangeInfo);
        }
    }
}
