// Stand-in for PlasticGui's apply attribute dialog logic: the attributes of a repository, their values in use, and new attributes.
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.QueryViews.Attributes;

namespace PlasticGui.WorkspaceWindow.Attributes
{
    public static class ApplyAttributeDialogOperations
    {
        public interface IApplyAttributeDialog
        {
            void AddAttribute(AttributeInfo attrInfo);
            void FillAttributes(IList attributes);
            void FillValues(IList values);
        }

        public static void LoadAttributes(
            RepositorySpec repSpec,
            IProgressControls progressControls,
            IApplyAttributeDialog dialog)
        {
            List<AttributeInfo> result = null;

            AttributeOperation.Run(
                progressControls,
                () => result = Store.Open().GetAttributes(repSpec),
                () => dialog.FillAttributes(result));
        }

        public static void GetValuesForAttribute(
            RepositorySpec repSpec,
            string attributeName,
            IProgressControls progressControls,
            IApplyAttributeDialog dialog)
        {
            if (attributeName == null)
                return;

            List<string> result = null;

            AttributeOperation.Run(
                progressControls,
                () => result = Store.Open().GetAttributeValues(repSpec, attributeName),
                () => dialog.FillValues(result));
        }

        public static void CreateAttribute(
            AttributeData data,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progressControls,
            IApplyAttributeDialog dialog)
        {
            if (data == null || !data.Result)
                return;

            AttributeInfo result = null;

            AttributeOperation.Run(
                progressControls,
                () => result = Store.Open().CreateAttribute(data.RepSpec, data.Name, data.Comment),
                () =>
                {
                    dialog.AddAttribute(result);
                    workspaceWindow?.RefreshView(ViewType.Attributes);
                });
        }
    }

    public static class ApplyAttributeValidation
    {
        public static void Validation(
            ApplyAttributeData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(data.AttributeName))
            {
                progressControls.ShowError("Choose the attribute to apply, or create a new one.");
                return;
            }

            dialog.CloseDialog();
        }
    }
}
