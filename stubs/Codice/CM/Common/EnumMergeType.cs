// Stand-in for the Codice model: the kind of merge a merge view runs.
namespace Codice.CM.Common
{
    public enum EnumMergeType
    {
        ShelveMerge
    }
}
