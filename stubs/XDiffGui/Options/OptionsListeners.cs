// Stand-in for the XDiffGui options: which side of a diff an option is for, and who is told when the user picks a
// syntax highlight, an encoding, to split a merge's conflict blocks or to leave a semantic visual diff for the text one.
using System.Text;

namespace XDiffGui.Options
{
    public enum TextBoxContributor
    {
        Left,
        Right,
        Src,
        Base,
        Dst,
        Result,
        BasePlasticResult,
        SrcPlasticResult,
        DstPlasticResult
    }

    public interface ISyntaxHighlightListener
    {
        void OnSyntaxHighlightChanged(string languageString);
    }

    public interface IEncodingListener
    {
        bool OnEncodingChanged(TextBoxContributor contributor, Encoding encoding);
    }

    public interface ISplitConflictBlocksListener
    {
        void OnSplitConflictBlocksChanged(bool splitConflictBlocks);
    }

    public interface IDiffModeListener
    {
        void OnDiffModeChanged(bool isVisualMode);
    }
}
