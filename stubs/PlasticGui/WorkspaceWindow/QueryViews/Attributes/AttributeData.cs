// Stand-in for PlasticGui's attribute data: the name and comment of an attribute a user creates or edits, and its check.
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Attributes;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public class AttributeData
    {
        public AttributeData(RepositorySpec repSpec, AttributeInfo attributeInfo, string name, string comment)
        {
            RepSpec = repSpec;
            AttributeInfo = attributeInfo;
            Name = name;
            Comment = comment;
        }

        public RepositorySpec RepSpec { get; }
        public AttributeInfo AttributeInfo { get; }
        public string Name { get; }
        public string Comment { get; }
        public bool Result { get; set; }
    }

    public static class AttributeDataValidation
    {
        public static void AsyncValidation(
            AttributeData data,
            IPlasticDialogCloser dialog,
            IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                progressControls.ShowError("The attribute name cannot be empty.");
                return;
            }

            bool bExists = false;

            AttributeOperation.Run(
                progressControls,
                () => bExists = Store.Open().GetAttributes(data.RepSpec).Any(
                    attribute => attribute.Name == data.Name && !attribute.Equals(data.AttributeInfo)),
                () => CloseIfNew(bExists, data.Name, dialog, progressControls));
        }

        static void CloseIfNew(
            bool bExists, string name, IPlasticDialogCloser dialog, IProgressControls progressControls)
        {
            if (bExists)
            {
                progressControls.ShowError(string.Format("The attribute '{0}' already exists.", name));
                return;
            }

            dialog.CloseDialog();
        }
    }
}
