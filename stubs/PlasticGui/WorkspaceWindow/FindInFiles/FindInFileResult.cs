// Stand-in for PlasticGui's find in files: a line of a searched revision that holds the search term.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.FindInFiles
{
    public enum FindResultType
    {
        SourceChange,
        DestinationChange,
        Left = SourceChange
    }

    public class FindInFileMatch
    {
        public int Line { get; set; }
        public int StartColumn { get; set; }
        public int EndColumn { get; set; }
    }

    public class FindInFileResult
    {
        public DiffViewEntry Entry { get; set; }
        public string Path { get; set; }
        public FindResultType Type { get; set; }
        public FindInFileMatch Match { get; set; }
        public string Line { get; set; }

        public string DisplayLineNumber
        {
            get { return Match.Line.ToString(); }
        }

        public string DisplayColumnNumber
        {
            get { return (Match.StartColumn + 1).ToString(); }
        }
    }

    public class CodeReviewFindResults
    {
        public List<FindInFileResult> SourceFindResults { get; } = new List<FindInFileResult>();
        public List<FindInFileResult> DestinationFindResults { get; } = new List<FindInFileResult>();
    }
}
