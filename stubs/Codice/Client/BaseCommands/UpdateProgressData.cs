// Stand-in for the Codice client update: what an update of the workspace reports as it runs (its status, how far it
// is in percent, and the item it is on).
namespace Codice.Client.BaseCommands
{
    public class UpdateProgressData
    {
        public string Status { get; }
        public int ProgressValue { get; }
        public string Details { get; }

        public UpdateProgressData(string status, int progressValue, string details)
        {
            Status = status;
            ProgressValue = progressValue;
            Details = details;
        }
    }
}
