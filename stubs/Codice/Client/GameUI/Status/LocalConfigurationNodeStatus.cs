// Stand-in for the Codice partial workspace status: whether a loaded item is locked by another user, or its lock is
// retained by this user.
namespace Codice.Client.GameUI.Status
{
    public class LocalConfigurationNodeStatus
    {
        public bool IsLocked { get; }
        public bool IsRetained { get; }

        public LocalConfigurationNodeStatus(bool bIsLocked, bool bIsRetained)
        {
            IsLocked = bIsLocked;
            IsRetained = bIsRetained;
        }
    }
}
