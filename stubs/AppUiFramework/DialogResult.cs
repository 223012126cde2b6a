// Stand-in for the AppUiFramework UI toolkit: the result a dialog closes with.
namespace AppUiFramework
{
    public enum DialogResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Shelved,
        Positive,
        Neutral,
        OK = Ok,
        Cancelled = Cancel,
        Close = Cancel,
        Button1 = Positive,
        Button2 = Neutral
    }
}
