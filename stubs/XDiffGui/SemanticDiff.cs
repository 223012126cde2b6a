// Stand-in for the XDiffGui library: the semantic diff hooks a diff viewer takes (semantic diff is not part of the
// text diff; these are the types its callers pass).
namespace XDiffGui
{
    public interface IMultiFileSemanticDiffInfoUpdater
    {
    }

    public interface ICollapsedLinesProvider
    {
        int GetCollapsedLineNumber(int line);
    }
}
