// Stand-in for the client library's cancel token: an operation running off the UI thread asks it whether the user
// cancelled it.
namespace Codice.Client.Common
{
    public class CancelToken
    {
        public bool IsCancelled { get { return mbCancelled; } }

        public void Cancel()
        {
            mbCancelled = true;
        }

        volatile bool mbCancelled;
    }
}
