/*
 * Selection callbacks: one runs after a delayed change, and the other can veto a change through
 * cancel.
 */
namespace PlasticAvalonia.Ui
{
    internal interface IDelayedSelectionDidChangeListener
    {
        void OnDelayedSelectionDidChange();
    }

    internal interface IBeforeSelectionChangeListener
    {
        void OnBeforeSelectionChange(out bool cancel);
    }
}
