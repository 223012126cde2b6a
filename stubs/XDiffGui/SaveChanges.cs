// Stand-in for the XDiffGui library: who saves or discards the edits of a diff side, who is told after a file is
// saved, and the save command bound to the editor's save shortcut.
using System;
using System.Windows.Input;

using AvaloniaEdit;

namespace XDiffGui
{
    public interface ISaveChangesListener
    {
        void OnSaveChanges();
        void OnDiscardChanges();
    }

    public interface IAfterSaveChangesListener
    {
        void AfterSaveChanges(string file);
    }

    public class SaveChangesCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public SaveChangesCommand(TextEditor textEditor, ISaveChangesListener listener)
        {
            mTextEditor = textEditor;
            mListener = listener;
        }

        public bool CanExecute(object parameter)
        {
            return !mTextEditor.IsReadOnly;
        }

        public void Execute(object parameter)
        {
            mListener.OnSaveChanges();
        }

        readonly TextEditor mTextEditor;
        readonly ISaveChangesListener mListener;
    }
}
