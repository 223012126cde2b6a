/*
 * An ICommand that jumps to moved code. Depending on which constructor built it, it either scrolls
 * to a line position or navigates a file navigator to a declaration on the left or right side.
 * CanExecute is always true, and CanExecuteChanged discards subscribers because the state never
 * changes.
 */
using System;
using System.Windows.Input;

using Codice.Tree;

using SemanticMergeAvalonia.Scroll;

namespace SemanticMergeAvalonia.Merge.Commands
{
    internal class GoToMovedCodeCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public GoToMovedCodeCommand(IScrollNavigator scrollNavigator, int targetPosition)
        {
            mScrollNavigator = scrollNavigator;
            mTargetPosition = targetPosition;
        }

        public GoToMovedCodeCommand(
            IFileNavigator fileNavigator,
            Declaration targetBaseDeclaration,
            Declaration targetDeclaration)
        {
            mFileNavigator = fileNavigator;
            mTargetBaseDeclaration = targetBaseDeclaration;
            mTargetDeclaration = targetDeclaration;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The scroll navigator wins when set. Otherwise a non-null base declaration is shown on
        /// the left, and failing that the target declaration is shown on the right.
        /// </summary>
        public void Execute(object parameter)
        {
            if (mScrollNavigator != null)
            {
                mScrollNavigator.GoToLine(mTargetPosition);
                return;
            }

            if (mTargetBaseDeclaration != null)
            {
                mFileNavigator.GoToDeclarationOnLeft(mTargetBaseDeclaration);
                return;
            }

            mFileNavigator.GoToDeclarationOnRight(mTargetDeclaration);
        }

        IScrollNavigator mScrollNavigator;
        IFileNavigator mFileNavigator;
        Declaration mTargetBaseDeclaration;
        Declaration mTargetDeclaration;
        int mTargetPosition;
    }
}
