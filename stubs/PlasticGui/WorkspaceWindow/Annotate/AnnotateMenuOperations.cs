// Stand-in for PlasticGui's annotate view: the texts of an annotated line's changeset, branch and merge, the menu
// operations on the line, and which of them the line allows.
using Codice.Client.Commands;
using Codice.CM.SemanticMerge;
using Codice.Tree;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public interface IAnnotateViewMenuOperations
    {
        void DiffBranch(IRefreshView refreshView);
        void DiffChangeset(IRefreshView refreshView);
        void AnnotateParentRevision();
        void AnnotateParentChangeset();
        void ShowSemanticHistory();
    }

    public static class AnnotatedLineData
    {
        public static string GetChangesetString(AnnotatedLine line)
        {
            return line.AnnotateInfo.Rev.ChangeSet.ToString();
        }

        public static string GetLineChangedInMergeString(AnnotatedLine line)
        {
            return PlasticLocalization.GetString(line.ChangedInMerge ?
                PlasticLocalization.Name.YesButton : PlasticLocalization.Name.No);
        }
    }

    public static class AnnotateBranchName
    {
        public static string GetBranchName(AnnotatedLine line)
        {
            return line == null ? string.Empty : line.Branch;
        }
    }

    public static class AnnotateMenuOperations
    {
        public static string GetChangesetName(AnnotatedLine line)
        {
            return line == null ? string.Empty : AnnotatedLineData.GetChangesetString(line);
        }

        public static bool IsDiffMenuEnabled(AnnotatedLine line)
        {
            return line != null;
        }

        public static bool IsAnnotateParentChangesetMenuEnabled(AnnotatedLine line)
        {
            return line != null && line.AnnotateInfo.Rev.ParentRevisionId != -1;
        }

        public static bool IsShowSemanticHistoryMenuEnabled(AnnotatedLine line, string cmPath)
        {
            return line != null && LanguageInfo.GetLanguageInfo(cmPath).Language == Language.CSharp;
        }
    }
}
