// Stand-in for the Codice differences library: what a diff viewer shows, the two sides (a file or a text each, its
// name and encoding, whether its content was purged), a message, the file where edits of the right side are saved,
// which files are temporary, the files' extension and whether only a text diff is wanted.
using System.Text;

using Codice.CM.Client.Differences.Merge;

namespace Codice.CM.Client.Differences.Graphic
{
    public class EntryData
    {
        public string File { get; set; }
        public string SymbolicName { get; set; }
        public Encoding Encoding { get; set; }
        public string Content { get; set; }
        public bool IsPurged { get; set; }
    }

    public class DiffViewerData
    {
        public EntryData Left { get; set; } = new EntryData();
        public EntryData Right { get; set; } = new EntryData();
        public string Message { get; set; }
        public string PathForEdition { get; set; }
        public bool DeleteLeftFile { get; set; }
        public bool DeleteRightFile { get; set; }
        public string Extension { get; set; }
        public bool IsTextModeOnlyDiff { get; set; }
        public System.Func<string> GetCloudOrganization { get; set; }

        public static DiffViewerData From(MergeToolInfo mergeToolInfo)
        {
            return new DiffViewerData
            {
                Left = BuildEntry(mergeToolInfo.Left),
                Right = BuildEntry(mergeToolInfo.Right),
                PathForEdition = mergeToolInfo.IsReadOnly ? null : mergeToolInfo.Right.FileName
            };
        }

        static EntryData BuildEntry(MergeFileInfo contributor)
        {
            return new EntryData
            {
                File = contributor.FileName,
                SymbolicName = string.IsNullOrEmpty(contributor.SymbolicName) ?
                    System.IO.Path.GetFileName(contributor.FileName) : contributor.SymbolicName,
                Encoding = contributor.Encoding
            };
        }
    }
}
