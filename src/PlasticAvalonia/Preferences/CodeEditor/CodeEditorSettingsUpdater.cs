/*
 * Broadcasts code editor setting changes to every registered listener through one process-wide
 * static list. Callers register an IChangeListener with AddChangeListener. Each Change method then
 * calls the matching callback on every listener, in registration order, with the new value, and
 * stores nothing itself. A listener stays referenced by the list until RemoveChangeListener is
 * called, so an owner that goes away should unregister first.
 */
using System.Collections.Generic;

namespace PlasticAvalonia.Preferences.CodeEditor
{
    internal static class CodeEditorSettingsUpdater
    {
        /// <summary>
        /// Callbacks receive only the new value; there is no previous value and no sender to
        /// compare against.
        /// </summary>
        internal interface IChangeListener
        {
            void OnFontFamilyChanged(string font);
            void OnTabSizeChanged(int tabSize);
            void OnColumnGuidesChanged(IEnumerable<int> columnGuides);
            void OnConvertTabsToWhitespacesChanged(bool value);
            void OnViewWhitespacesChanged(bool value);
            void OnViewEOLChanged(bool value);
        }

        /// <summary>
        /// Null is ignored, and a listener already in the list is not added again, so it gets one
        /// callback per change even if registered twice.
        /// </summary>
        internal static void AddChangeListener(IChangeListener listener)
        {
            if (listener == null)
                return;

            if (mCodeEditorChangedListeners.Contains(listener))
                return;

            mCodeEditorChangedListeners.Add(listener);
        }

        /// <summary>
        /// Removing null or a listener that was never added does nothing.
        /// </summary>
        internal static void RemoveChangeListener(IChangeListener listener)
        {
            if (listener == null)
                return;

            if (!mCodeEditorChangedListeners.Contains(listener))
                return;

            mCodeEditorChangedListeners.Remove(listener);
        }

        internal static void ChangeFontFamily(string font)
        {
            // The list is enumerated directly, so a listener that adds or removes listeners from
            // inside its callback makes List enumeration throw InvalidOperationException.
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnFontFamilyChanged(font);
        }

        internal static void ChangeTabSize(int tabSize)
        {
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnTabSizeChanged(tabSize);
        }

        internal static void ChangeColumnGuides(IEnumerable<int> columnGuides)
        {
            // The same sequence instance is handed to every listener, so a listener that keeps it
            // sees any later change the caller makes to it.
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnColumnGuidesChanged(columnGuides);
        }

        internal static void ChangeConvertTabsToWhitespaces(bool value)
        {
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnConvertTabsToWhitespacesChanged(value);
        }

        internal static void ChangeViewWhitespaces(bool value)
        {
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnViewWhitespacesChanged(value);
        }

        internal static void ChangeViewEOL(bool value)
        {
            foreach (IChangeListener codeEditorChangedListener in mCodeEditorChangedListeners)
                codeEditorChangedListener.OnViewEOLChanged(value);
        }

        /// <summary>
        /// Shared by all callers for the life of the process; the order of entries is the order in
        /// which callbacks run.
        /// </summary>
        static List<IChangeListener> mCodeEditorChangedListeners =
            new List<IChangeListener>();
    }
}
