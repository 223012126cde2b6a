// Stand-in for the Codice GUI settings: the text inserted at the head of a new check-in comment.
namespace Codice.CM.Client.Gui
{
    public enum HeaderCommentMode
    {
        None,
        UserDate,
        DateUser,
        BranchName,
        Custom
    }
}
