// Stand-in for PlasticGui's annotate view: the fields shown beside each annotated line, how branch names are shown,
// and who is told when the user changes them.
using System;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    [Flags]
    public enum AnnotateFields
    {
        None = 0,
        Author = 1,
        Branch = 2,
        ChangesetNumber = 4,
        Date = 8,
        ChangedInMerge = 16,
        Comment = 32
    }

    public enum AnnotateBranchNameMode
    {
        Short,
        Full
    }

    public class AnnotateMetadataOptions
    {
        public AnnotateFields Fields { get; set; }
        public AnnotateBranchNameMode BranchNameMode { get; set; }
    }

    public interface IAnnotateMetadataOptionsListener
    {
        void OnMetadataOptionsChanged(AnnotateMetadataOptions options);
    }
}
