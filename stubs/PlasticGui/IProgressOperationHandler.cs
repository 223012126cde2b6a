// Stand-in for PlasticGui's progress operation handler: tells whether a workspace operation is running, warning the user when one is.
namespace PlasticGui
{
    public interface IProgressOperationHandler
    {
        bool CheckOperationInProgress();
    }
}
