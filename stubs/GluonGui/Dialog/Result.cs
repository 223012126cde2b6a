// Stand-in for GluonGui's dialogs: how the user closed a dialog.
namespace GluonGui.Dialog
{
    public enum Result
    {
        Ok,
        Cancel
    }
}
