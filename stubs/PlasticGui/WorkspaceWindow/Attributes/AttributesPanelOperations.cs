// Stand-in for PlasticGui's attributes panel logic: lists the attribute values of an object and applies new ones.
using System;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Attributes
{
    public static class AttributesPanelOperations
    {
        public interface IAttributesPanel
        {
            void Fill(AttributeRealizationInfo[] attributeRealizations);
            void EnableApplyAttributesButton();
            void DisableApplyAttributesButton();
        }

        public static void Refresh(
            RepositorySpec repSpec,
            long objId,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel)
        {
            Run(repSpec, objId, progressControls, attributesPanel, null);
        }

        public static void ApplyAttribute(
            RepositorySpec repSpec,
            long objId,
            ApplyAttributeData data,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel)
        {
            if (!data.Result)
                return;

            Run(repSpec, objId, progressControls, attributesPanel,
                store => store.ApplyAttribute(repSpec, objId, data.AttributeName, data.AttributeValue));
        }

        static void Run(
            RepositorySpec repSpec,
            long objId,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel,
            Action<Store> change)
        {
            AttributeRealizationInfo[] result = null;

            attributesPanel.DisableApplyAttributesButton();

            AttributeOperation.Run(
                progressControls,
                () =>
                {
                    Store store = Store.Open();
                    change?.Invoke(store);
                    result = store.GetAttributeRealizations(repSpec, objId).ToArray();
                },
                () => attributesPanel.Fill(result),
                attributesPanel.EnableApplyAttributesButton);
        }
    }
}
