/*
 * An ICommand bound to one conflict and one ConflictAction. Execute dispatches on the action: Diff
 * opens the source and destination declarations of the conflict through ConflictDiffToolExecutor,
 * and ExplainMove computes a move/move explanation and shows it in a VisualDiffWindow. Any other
 * action value does nothing. The other collaborators are captured at construction and passed
 * through unchanged to whichever helper runs.
 */
using System;
using System.Windows.Input;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.VisualDiff;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge.Commands
{
    internal class PerformConflictActionCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public PerformConflictActionCommand(
            Conflict conflict,
            ConflictAction action,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            mConflict = conflict;
            mAction = action;
            mMoveExplanationCalculator = moveExplanationCalculator;
            mHeaderPrinter = headerPrinter;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Only Diff and ExplainMove are handled; there is no default branch.
            switch (mAction)
            {
                case ConflictAction.Diff:
                    Diff(mConflict, mHeaderPrinter, mToolInfo, mDiffExecutor);
                    break;
                case ConflictAction.ExplainMove:
                    ExplainMove(mConflict, mMoveExplanationCalculator, mHeaderPrinter, mToolInfo, mDiffExecutor);
                    break;
            }
        }

        static void Diff(
            Conflict conflict,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // Compares the declaration from the conflict's SrcDiff with the one from its DstDiff.
            ConflictDiffToolExecutor.ShowConflictDifferences(
                conflict.SrcDiff.Declaration,
                conflict.DstDiff.Declaration,
                toolInfo,
                headerPrinter,
                diffExecutor);
        }

        static void ExplainMove(
            Conflict conflict,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // The explicit cast throws InvalidCastException unless the conflict is a
            // MovedMovedConflict, so only moved/moved conflicts should carry ExplainMove.
            MoveMoveExplanation explanation =
                moveExplanationCalculator.GetMoveMoveExplanation((MovedMovedConflict)conflict);

            var visualDiff = new VisualDiffWindow(
                toolInfo, headerPrinter, explanation, diffExecutor);

            // Show rather than ShowDialog, so Execute returns without waiting for the window to
            // close.
            visualDiff.Show();
        }

        readonly Conflict mConflict;
        readonly ConflictAction mAction;

        readonly IMoveExplanationCalculator mMoveExplanationCalculator;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;
    }
}
