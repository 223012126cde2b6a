// Stand-in for the XDiffGui library: the semantic diff hooks a diff viewer takes, where it gets the semantic diff
// info of the files it shows, and the lines its text editor collapses.
using Codice.CM.SemanticMerge;

namespace XDiffGui
{
    public interface IMultiFileSemanticDiffInfoUpdater
    {
        SemanticDiffInfo GetSemanticDiffInfo();
        void UpdateSemanticDiffInfo(SemanticDiffInfo semanticDiffInfo);
    }

    public interface ISemanticDifferencesNavigator
    {
        void GoToDifference(Difference difference, string fileIdentifier);
    }

    public interface ICollapsedLinesProvider
    {
        int GetCollapsedLineNumber(int line);
    }
}
