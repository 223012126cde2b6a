// Stand-in for the version control model: the kinds of merge a merge view runs.
namespace Codice.CM.Common
{
    public enum EnumMergeType
    {
        ShelveMerge
    }
}
