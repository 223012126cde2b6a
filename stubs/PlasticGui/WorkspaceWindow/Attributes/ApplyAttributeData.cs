// Stand-in for PlasticGui's apply attribute data: the attribute and value a user chose, and whether they applied it.
namespace PlasticGui.WorkspaceWindow.Attributes
{
    public struct ApplyAttributeData
    {
        public ApplyAttributeData(string attributeName, string attributeValue)
        {
            AttributeName = attributeName;
            AttributeValue = attributeValue;
            Result = false;
        }

        public string AttributeName { get; }
        public string AttributeValue { get; }
        public bool Result { get; set; }
    }
}
