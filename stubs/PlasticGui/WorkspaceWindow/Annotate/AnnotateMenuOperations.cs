// Stand-in for PlasticGui's annotate view: the texts of an annotated line's changeset, branch and merge, the menu
// operations on the line (diff its branch or changeset, annotate the parent revision or changeset), and which of them
// the line allows.
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;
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

        public static void DiffBranch(
            IAnnotateDiffLauncher launcher, RepositorySpec repSpec, AnnotatedLine line, IRefreshView refreshView)
        {
            launcher.LaunchBranchDiffs(
                repSpec, BranchInfoCache.GetBranch(repSpec, line.AnnotateInfo.Rev.BranchId), refreshView);
        }

        public static void DiffChangeset(
            IAnnotateDiffLauncher launcher, RepositorySpec repSpec, AnnotatedLine line, IRefreshView refreshView)
        {
            launcher.LaunchChangesetDiffs(
                repSpec, Store.Open().GetChangeset(repSpec, line.AnnotateInfo.Rev.ChangeSet), refreshView);
        }

        public static void AnnotateParentRevision(
            AnnotateViewOperations.IAnnotateView view, AnnotateViewParams viewParams, GuiMessage.IGuiMessage guiMessage)
        {
            AnnotateRevision(view, viewParams, FindRevision(viewParams, viewParams.RevInfo.ParentId), guiMessage);
        }

        public static void AnnotateParentChangeset(
            AnnotateViewOperations.IAnnotateView view,
            AnnotateViewParams viewParams,
            AnnotatedLine line,
            GuiMessage.IGuiMessage guiMessage)
        {
            AnnotateRevision(
                view, viewParams, FindRevision(viewParams, line.AnnotateInfo.Rev.ParentRevisionId), guiMessage);
        }

        static RevisionInfo FindRevision(AnnotateViewParams viewParams, long revisionId)
        {
            return Store.Open().GetObjects(viewParams.RepSpec, new long[] { revisionId })
                .OfType<RevisionInfo>().FirstOrDefault();
        }

        static void AnnotateRevision(
            AnnotateViewOperations.IAnnotateView view,
            AnnotateViewParams viewParams,
            RevisionInfo revInfo,
            GuiMessage.IGuiMessage guiMessage)
        {
            if (revInfo == null)
            {
                guiMessage.ShowError(PlasticLocalization.GetString(PlasticLocalization.Name.NoParentRevision));
                return;
            }

            view.Refresh(new AnnotateViewParams(
                viewParams.RepSpec, revInfo, viewParams.CmPath, viewParams.LocalPath), true);
        }
    }
}
