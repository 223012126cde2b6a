/*
 * Holds the values for the synced declaration header: both sides' diff icons, the declaration icon
 * and text, and the resolution text.
 */
using Avalonia.Media;

using Codice.CM.SemanticMerge;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class SyncedDeclarationPanelInfo
    {
        internal DiffIcon SrcDiffIcon;
        internal DiffIcon DstDiffIcon;

        internal IImage DeclarationIcon;
        internal string DeclarationText;

        internal string ResolutionTypeText;
    }
}
