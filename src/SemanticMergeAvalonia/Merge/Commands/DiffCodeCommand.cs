/*
 * Wraps a base declaration and a second declaration as an ICommand that opens the conflict
 * differences between them through ConflictDiffToolExecutor. The constructor stores the two
 * declarations together with the tool settings, header printer and diff executor. Execute passes
 * those five values on unchanged.
 */
using System;
using System.Windows.Input;

using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui;
using Codice.Tree;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge.Commands
{
    internal class DiffCodeCommand : ICommand
    {
        /// <summary>
        /// Add and remove ignore every handler, so CanExecuteChanged never fires. Since all fields
        /// are readonly, the answer from CanExecute cannot change after construction anyway.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        internal DiffCodeCommand(
            Declaration baseDeclaration,
            Declaration declaration,
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            IDifferencesExecutor diffExecutor)
        {
            mBaseDeclaration = baseDeclaration;
            mDeclaration = declaration;
            mToolInfo = toolInfo;
            mHeaderPrinter = headerPrinter;
            mDiffExecutor = diffExecutor;
        }

        public bool CanExecute(object parameter)
        {
            // Both declarations must be present before the diff tool can be opened.
            return mBaseDeclaration != null && mDeclaration != null;
        }

        public void Execute(object parameter)
        {
            ConflictDiffToolExecutor.ShowConflictDifferences(
                mBaseDeclaration, mDeclaration, mToolInfo, mHeaderPrinter, mDiffExecutor);
        }

        readonly Declaration mBaseDeclaration;
        readonly Declaration mDeclaration;
        readonly SemanticToolInfo mToolInfo;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IDifferencesExecutor mDiffExecutor;
    }
}
