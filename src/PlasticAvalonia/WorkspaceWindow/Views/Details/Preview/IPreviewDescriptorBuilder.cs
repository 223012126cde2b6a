/*
 * Builds a preview descriptor for a given tree node.
 */
using ImagesGui.ItemPreview.Descriptors;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    internal interface IPreviewDescriptorBuilder
    {
        PreviewDescriptor GetPreviewDescriptor(IPlasticTreeNode node);
    }
}
