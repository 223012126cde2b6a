// Stand-in for the XDiffGui library: who is told when the user asks for the differences of big files.
namespace XDiffGui
{
    public interface IBigFilePanelListener
    {
        void OnCalculateDifferencesButtonClick();
    }
}
