/*
 * Loads a file or a string into an AvaloniaEdit editor with TextMate highlighting, tracks unsaved
 * edits, and can save them or reload from disk. The dirty state comes from the undo stack: every
 * load clears the stack and marks it original, and a save marks the current state original.
 * DirtyStateChanged fires false on each load and then whenever the stack's IsOriginalFile flag
 * changes. A file opens as editable only when a path for edition is given, and that path is where
 * saves are written.
 */
using System;
using System.IO;
using System.Text;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using AvaloniaEdit;
using AvaloniaEdit.TextMate;

using AppUiFramework.Theme;

using Codice.Client.Common;

using PlasticGui;

using DiffAvalonia.SyntaxHighlight;
using XDiffGui;
using XDiffGui.Options;

namespace DiffAvalonia
{
    internal class TextEditorPanel : DockPanel
    {
        internal event Action<bool> DirtyStateChanged;

        internal TextEditor TextEditor { get { return mTextEditor; } }
        internal TextEditorScroll TextEditorScroll { get { return mTextEditorScroll; } }
        internal Language CurrentLanguage { get { return mLanguage; } }
        /// <summary>
        /// This becomes true once edits move the undo stack away from the point marked as original,
        /// and becomes false again when the edits are undone back to it.
        /// </summary>
        internal bool IsTextDirty { get { return !mTextEditor.Document.UndoStack.IsOriginalFile; } }

        internal ScrollBarVisibility HorizontalScrollBarVisibility
        {
            set { mTextEditor.HorizontalScrollBarVisibility = value; }
        }

        internal ScrollBarVisibility VerticalScrollBarVisibility
        {
            set { mTextEditor.VerticalScrollBarVisibility = value; }
        }

        internal TextEditorPanel(Window parentWindow, ISaveChangesListener saveChangesListener)
        {
            BuildComponents(parentWindow, saveChangesListener);
        }

        internal void ShowFileContent(string file, Encoding encoding, string pathForEdition)
        {
            // Both paths are stored before reading so that DiscardChanges can reload from the same
            // source.
            mFile = file;
            mPathForEdition = pathForEdition;

            // The given encoding, or UTF-8 without BOM when none is given, is the fallback. The
            // true argument lets a byte order mark in the file override it. After the read,
            // CurrentEncoding holds the encoding actually used, and SaveChanges writes back with
            // it.
            using (StreamReader reader = new StreamReader(file, encoding ?? EncodingManager.UTF8WithoutBOM, true))
            {
                string text = reader.ReadToEnd();
                mEncoding = reader.CurrentEncoding;
                ShowContent(text, TextMateSupportedLanguages.FromFile(file), pathForEdition != null);
            }
        }

        internal void ShowContent(string content, Language language, bool bIsEditable)
        {
            // The handler is detached while the text is replaced and the undo history reset, so
            // those steps raise no dirty-state events. A single false is raised explicitly at the
            // end instead.
            mTextEditor.Document.UndoStack.PropertyChanged -= UndoStack_PropertyChanged;

            // Null content is shown as an empty document.
            mTextEditor.Text = content ?? string.Empty;
            mTextEditor.IsReadOnly = !bIsEditable;
            mTextEditor.Document.UndoStack.ClearAll();
            mTextEditor.Document.UndoStack.MarkAsOriginalFile();
            mTextEditor.Document.UndoStack.PropertyChanged += UndoStack_PropertyChanged;

            SetLanguage(language);
            DirtyStateChanged?.Invoke(false);
        }

        internal void SetLanguage(Language language)
        {
            mLanguage = language;
            mTextMateInstallation.SetLanguage(language);
        }

        internal void SaveChanges(IAfterSaveChangesListener afterSaveChangesListener)
        {
            // The text is written to the edit path, not to mFile. Marking the stack as original
            // then clears the dirty state through the undo-stack handler, before the listener is
            // notified.
            File.WriteAllText(mPathForEdition, mTextEditor.Text, mEncoding ?? EncodingManager.UTF8WithoutBOM);
            mTextEditor.Document.UndoStack.MarkAsOriginalFile();

            afterSaveChangesListener?.AfterSaveChanges(mPathForEdition);
        }

        internal void DiscardChanges()
        {
            // Reloads from the edit path when there is one and from the original file otherwise,
            // using the encoding found at the last load. This also resets the undo history and the
            // dirty state.
            ShowFileContent(mPathForEdition ?? mFile, mEncoding, mPathForEdition);
        }

        internal void OnAppThemeChanged(AppTheme.Name theme)
        {
            mTextMateInstallation.OnAppThemeChanged(theme);
        }

        internal void Dispose()
        {
            mTextEditor.Document.UndoStack.PropertyChanged -= UndoStack_PropertyChanged;
            mTextMateInstallation.Dispose();
        }

        void UndoStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the IsOriginalFile flag affects dirtiness; other undo-stack property changes
            // are ignored.
            if (e.PropertyName == nameof(AvaloniaEdit.Document.UndoStack.IsOriginalFile))
                DirtyStateChanged?.Invoke(IsTextDirty);
        }

        void BuildComponents(Window parentWindow, ISaveChangesListener saveChangesListener)
        {
            mTextEditor = new TextEditor();
            mTextEditor.ShowLineNumbers = true;
            mTextEditor.FontFamily = ThemeFontFamilies.GetFromName(
                PlasticGuiConfig.Get().Configuration.TextEditorFontFamily, ThemeFontFamilies.Name.CodeFont);
            // The context menu attaches itself to the editor in its constructor, so no reference
            // to it is kept here.
            new DiffTextViewContextMenu(parentWindow, mTextEditor);

            TextEditorSaveKeyBinding.InitForEditor(mTextEditor, saveChangesListener);
            mTextMateInstallation = mTextEditor.InstallTextMate();

            // The editor is placed inside a TextEditorScroll, which can later dock a code review
            // icons bar beside it.
            mTextEditorScroll = new TextEditorScroll();
            mTextEditorScroll.Children.Add(mTextEditor);

            Children.Add(mTextEditorScroll);
        }

        TextEditor mTextEditor;
        TextEditorScroll mTextEditorScroll;
        TextMate.Installation mTextMateInstallation;
        Language mLanguage;
        string mFile;
        string mPathForEdition;
        Encoding mEncoding;
    }
}
