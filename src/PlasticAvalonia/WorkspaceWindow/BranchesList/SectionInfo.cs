/*
 * Holds the section name that SectionPanel shows as its heading.
 */
namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class SectionInfo
    {
        public required string SectionName { get; set; }
    }
}
