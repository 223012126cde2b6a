// Stand-in for PlasticGui's attribute panel logic: changes or removes one attribute value of an object.
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Attributes
{
    public static class AttributePanelOperations
    {
        public interface IAttributePanel
        {
            void DisableEditionMode();
            void Remove();
        }

        public static void ChangeAttributeValue(
            RepositorySpec repSpec,
            AttributeRealizationInfo attribute,
            string value,
            IProgressControls progressControls,
            IAttributePanel attributePanel)
        {
            AttributeOperation.Run(
                progressControls,
                () => Store.Open().ApplyAttribute(
                    repSpec, attribute.ObjectId, attribute.AttributeName, value),
                attributePanel.DisableEditionMode);
        }

        public static void DeleteAttribute(
            RepositorySpec repSpec,
            AttributeRealizationInfo attribute,
            IProgressControls progressControls,
            IAttributePanel attributePanel)
        {
            AttributeOperation.Run(
                progressControls,
                () => Store.Open().DeleteAttributeRealization(repSpec, attribute.Id),
                attributePanel.Remove);
        }
    }
}
