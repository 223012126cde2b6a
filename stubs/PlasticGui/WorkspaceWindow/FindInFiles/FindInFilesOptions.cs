// Stand-in for PlasticGui's find in files: what to search for (term, case) and in which files and revisions.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.FindInFiles
{
    public enum EnumTargetFiles
    {
        All,
        AlreadyTracked,
        OnlyLocallyChanged
    }

    public enum EnumTargetRevision
    {
        OnlyRevisionsInCurrentView,
        OnlyRevisionsNotInCurrentView,
        AllRevisions
    }

    public class FindInFilesOptions
    {
        public string SearchTerm { get; set; }
        public bool IsMatchCase { get; set; }
        public EnumTargetFiles TargetFiles { get; set; }
        public EnumTargetRevision TargetRevision { get; set; }
        public List<string> Extensions { get; set; }

        public bool HasExtensionFilter
        {
            get { return Extensions != null && Extensions.Count > 0; }
        }
    }
}
