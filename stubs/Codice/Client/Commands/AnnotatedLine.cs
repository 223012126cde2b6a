// Stand-in for the Codice client commands: one annotated line of a file, with the revision that last changed it, its
// author and branch, and whether a merge changed it (the local store keeps no merges, so none did).
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class AnnotatedLine
    {
        public string Author { get; set; }
        public string Branch { get; set; }
        public bool ChangedInMerge { get; set; }
        public AnnotateInfo AnnotateInfo { get; set; }
    }

    public class AnnotateInfo
    {
        public HistoryRevision Rev { get; set; }
    }
}
