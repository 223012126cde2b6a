// Stand-in for the Codice partial workspace status: the status of a loaded item on disk, changed or not, and whether
// it is locked or retained (the local store keeps no locks, so neither).
namespace Codice.Client.GameUI.Status
{
    public class LocalConfigurationNodeStatus
    {
        public bool IsChanged { get; }
        public bool IsLocked { get; }
        public bool IsRetained { get; }

        public LocalConfigurationNodeStatus(bool bIsChanged)
        {
            IsChanged = bIsChanged;
        }
    }
}
