/*
 * An ICommand that resolves one conflict through an IConflictResolver using a fixed
 * ResolveConflictAction. Rename first asks for a new name in a dialog owned by the parent window
 * and passes that name as the only argument. Every other action resolves at once with an empty
 * argument array. Resolution runs through a ThreadWaiter, whose completion callback displays any
 * exception from the work; other exceptions are caught in Execute.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Avalonia.Controls;
using Codice.Client.Common.Threading;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Merge;

namespace SemanticMergeAvalonia.Merge.Commands
{
    internal class ResolveConflictCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public ResolveConflictCommand(
            Window parentWindow,
            Conflict conflict,
            ResolveConflictAction action,
            IConflictResolver conflictResolver)
        {
            mParentWindow = parentWindow;
            mConflict = conflict;
            mAction = action;
            mConflictResolver = conflictResolver;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// async void because ICommand.Execute returns void. The try/catch covers exceptions from
        /// the awaited rename dialog and from starting the waiter, which would otherwise escape the
        /// command.
        /// </summary>
        public async void Execute(object parameter)
        {
            try
            {
                if (mAction == ResolveConflictAction.Rename)
                {
                    await LaunchRenameAction();
                    return;
                }

                // The first lambda does the resolution; the second runs after it and reports
                // waiter.Exception if the work failed.
                IThreadWaiter waiter = ThreadWaiter.GetWaiter();
                waiter.Execute(
                    () =>
                    {
                        mConflictResolver.ResolveConflict(
                            mConflict, mAction, new string[] { });
                    },
                    () =>
                    {
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                        }
                    });
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        async Task LaunchRenameAction()
        {
            // The dialog is seeded with the destination declaration's current identifier.
            string newName = await RenameDeclarationDialog.RenameDeclarationAsync(
                mParentWindow, mConflict.DstDiff.Declaration.Identifier);

            // A null or empty result means the dialog was dismissed, so nothing is resolved.
            if (string.IsNullOrEmpty(newName))
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    // The new name travels as the single element of the arguments array.
                    mConflictResolver.ResolveConflict(
                        mConflict, mAction, new string[] { newName });
                },
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                    }
                });
        }

        Conflict mConflict;
        ResolveConflictAction mAction;

        IConflictResolver mConflictResolver;
        Window mParentWindow;
    }
}
