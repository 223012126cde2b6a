/*
 * Attaches a save shortcut to an AvaloniaEdit editor: pressing the gesture from
 * GetPlasticShortcut.ForSave runs a SaveChangesCommand built from the editor and listener. Every
 * call adds another binding.
 */
using Avalonia.Input;

using AvaloniaEdit;

using PlasticAvalonia.Ui;

using XDiffGui;

namespace DiffAvalonia
{
    internal static class TextEditorSaveKeyBinding
    {
        internal static void InitForEditor(
            TextEditor textEditor, 
            ISaveChangesListener listener)
        {
            KeyBinding instance = new KeyBinding();
            instance.Command = new SaveChangesCommand(textEditor, listener as ISaveChangesListener);
            instance.Gesture = GetPlasticShortcut.ForSave();

            textEditor.KeyBindings.Add(instance);
        }
    }
}
