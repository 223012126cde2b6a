// Stand-in for the XDiffGui options: which side of a diff an option is for, and who is told when the user picks a
// syntax highlight or an encoding.
using System.Text;

namespace XDiffGui.Options
{
    public enum TextBoxContributor
    {
        Left,
        Right
    }

    public interface ISyntaxHighlightListener
    {
        void OnSyntaxHighlightChanged(string languageString);
    }

    public interface IEncodingListener
    {
        bool OnEncodingChanged(TextBoxContributor contributor, Encoding encoding);
    }
}
