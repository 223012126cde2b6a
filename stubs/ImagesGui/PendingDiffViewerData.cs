// Stand-in for the diff viewer data of Codice.CM.Client.Differences.Graphic: the two files a diff shows and their names.
// Temporary: the text diff part brings the full type; delete this file when both parts are merged.
namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffViewerData
    {
        public EntryData Left { get; set; } = new EntryData();
        public EntryData Right { get; set; } = new EntryData();
    }

    public class EntryData
    {
        public string File { get; set; }
        public string SymbolicName { get; set; }
    }
}
