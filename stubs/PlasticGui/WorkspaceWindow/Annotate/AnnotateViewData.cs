// Stand-in for PlasticGui's annotate view data: what the annotate view is asked to show (the revision and its paths)
// and what it shows (the text, its annotated lines and the metadata column).
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public class AnnotateViewParams
    {
        public RepositorySpec RepSpec { get; }
        public RevisionInfo RevInfo { get; }
        public string CmPath { get; }
        public string LocalPath { get; }

        public AnnotateViewParams(RepositorySpec repSpec, RevisionInfo revInfo, string cmPath, string localPath)
        {
            RepSpec = repSpec;
            RevInfo = revInfo;
            CmPath = cmPath;
            LocalPath = localPath;
        }
    }

    public class AnnotateViewData
    {
        public string Content { get; set; }
        public List<AnnotatedLine> AnnotatedLines { get; set; }
        public AnnotateMetadata Metadata { get; set; }
    }

    public class AnnotateMetadata
    {
        public string Content { get; set; }
        public string LongestLineContent { get; set; }
        public List<ColorTextRegion> Regions { get; set; }
    }

    public interface IAnnotateDiffLauncher
    {
        void LaunchBranchDiffs(RepositorySpec repSpec, BranchInfo branchInfo, IRefreshView refreshView);
        void LaunchChangesetDiffs(RepositorySpec repSpec, ChangesetInfo changesetInfo, IRefreshView refreshView);
    }
}
