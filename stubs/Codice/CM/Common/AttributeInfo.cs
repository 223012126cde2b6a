// Stand-in for the Codice attribute model: attributes of a repository and the values applied to its objects.
namespace Codice.CM.Common
{
    public class AttributeInfo : ObjectInfo
    {
    }

    public class AttributeRealizationInfo
    {
        public long Id { get; set; }
        public long ObjectId { get; set; }
        public string AttributeName { get; set; }
        public string Value { get; set; }
    }
}
