// Stand-in for PlasticGui's comments panel operations: a changeset's or branch's edited comment saved in the local
// store off the UI thread, then the listener told.
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class CommentsPanelOperations
    {
        public interface IUpdateCommentListener
        {
            void CommentUpdated(RepositorySpec repSpec, RepObjectInfo repObject);
        }

        public static void SaveComments(
            RepositorySpec repSpec, RepObjectInfo repObject, IUpdateCommentListener listener, string comment)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { Store.Open().UpdateComment(repSpec, repObject.Id, comment); },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    repObject.Comment = comment;
                    listener.CommentUpdated(repSpec, repObject);
                });
        }
    }
}
