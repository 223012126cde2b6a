// Stand-in for PlasticGui's attribute operations: runs a local store call off the UI thread, showing progress and errors.
using System;

using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Attributes
{
    internal static class AttributeOperation
    {
        internal static void Run(
            IProgressControls progressControls,
            PlasticThreadDelegate operation,
            Action onSuccess,
            Action afterOperation = null)
        {
            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(operation, () =>
            {
                progressControls.HideProgress();
                afterOperation?.Invoke();

                if (waiter.Exception != null)
                {
                    progressControls.ShowError(waiter.Exception.Message);
                    return;
                }

                onSuccess();
            });
        }
    }
}
