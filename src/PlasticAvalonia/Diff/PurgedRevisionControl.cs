/*
 * Shows a diff entry when one or both revisions are purged. A message panel docked at the top
 * lists each purged side. Below it the surviving file is shown as an image, or in a text editor if
 * image loading fails. Only one of those two views is attached at a time, swapped by ReplaceView.
 * Save and discard requests arriving through ISaveChangesListener go to the text editor, and only
 * count as unsaved changes while the editor is the attached view.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using PlasticGui;

using DiffAvalonia;
using ImagesAvalonia.ItemPreview.Factories;
using XDiffGui;

namespace PlasticAvalonia.Diff
{
    internal class PurgedRevisionControl : DockPanel, ISaveChangesListener
    {
        internal PurgedRevisionControl(
            Window parentWindow,
            IGetPreviewGenerator getPreviewGenerator,
            RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            BuildComponents(parentWindow, getPreviewGenerator);
        }

        internal void ShowData(DiffViewerData data)
        {
            // The previous image or text view is detached before loading starts, and stays
            // detached if no entry can be shown.
            mMessagePanel.HandleMessage(BuildPurgedMessage(data));
            ReplaceView(null);

            EntryData shownEntry = GetShownEntry(data);

            if (shownEntry == null)
                return;

            // Only the right entry gets the edit path; when the left entry is shown, the editor
            // receives null.
            string pathForEdition = shownEntry == data.Right ? data.PathForEdition : null;

            // Tries the image first. On error the same entry is shown as text, and the exception
            // itself is not used.
            mImageViewPanel.ShowImage(
                shownEntry.File,
                () => ReplaceView(mImageViewPanel),
                (ex) => ShowText(shownEntry, pathForEdition));
        }

        internal bool HasUnsavedChanges()
        {
            // Dirty text in an editor that is not attached does not count.
            return mCurrentView == mTextEditorPanel && mTextEditorPanel.IsTextDirty;
        }

        internal void SaveChanges()
        {
            mTextEditorPanel.SaveChanges(mAfterSaveChangesListener);
        }

        internal void SetAfterSaveChangesListener(IAfterSaveChangesListener listener)
        {
            mAfterSaveChangesListener = listener;
        }

        internal void Dispose()
        {
            mTextEditorPanel.Dispose();
            mImageViewPanel.Dispose();
        }

        void ISaveChangesListener.OnSaveChanges()
        {
            // Guard so a save request does nothing when the editor is not shown or has no edits.
            if (!HasUnsavedChanges())
                return;

            SaveChanges();
        }

        void ISaveChangesListener.OnDiscardChanges()
        {
            mTextEditorPanel.DiscardChanges();
        }

        void ShowText(EntryData entry, string pathForEdition)
        {
            mTextEditorPanel.ShowFileContent(entry.File, entry.Encoding, pathForEdition);
            ReplaceView(mTextEditorPanel);
        }

        string BuildPurgedMessage(DiffViewerData data)
        {
            List<string> lines = new List<string>();

            // Left comes before right, so when both are purged the left line is first, joined to
            // the right one by Environment.NewLine. With neither side purged, the result is an
            // empty string.
            foreach (EntryData entry in new EntryData[] { data.Left, data.Right })
            {
                if (entry != null && entry.IsPurged)
                    lines.Add(PlasticLocalization.GetString(
                        PlasticLocalization.Name.HistoryPurgedTooltip, entry.SymbolicName, mRepSpec));
            }

            return string.Join(Environment.NewLine, lines);
        }

        static EntryData GetShownEntry(DiffViewerData data)
        {
            // Right is preferred; left is used only when right is null, purged, or has no file.
            foreach (EntryData entry in new EntryData[] { data.Right, data.Left })
            {
                if (entry != null && !entry.IsPurged && !string.IsNullOrEmpty(entry.File))
                    return entry;
            }

            return null;
        }

        /// <summary>
        /// Passing the current view is a no-op, and null removes the current view. The added view
        /// becomes the last child of the DockPanel, so it fills the space left under the docked
        /// message panel.
        /// </summary>
        void ReplaceView(Control view)
        {
            if (mCurrentView == view)
                return;

            if (mCurrentView != null)
                Children.Remove(mCurrentView);

            if (view != null)
                Children.Add(view);

            mCurrentView = view;
        }

        void BuildComponents(Window parentWindow, IGetPreviewGenerator getPreviewGenerator)
        {
            // The message panel is the only permanent child; the image and text panels are created
            // here but attached only through ReplaceView.
            mMessagePanel = new MessagePanel();
            DockPanel.SetDock(mMessagePanel, Dock.Top);
            Children.Add(mMessagePanel);

            mImageViewPanel = new ImageViewPanel(getPreviewGenerator);
            mTextEditorPanel = new TextEditorPanel(parentWindow, this);
        }

        MessagePanel mMessagePanel;
        ImageViewPanel mImageViewPanel;
        TextEditorPanel mTextEditorPanel;
        Control mCurrentView;
        IAfterSaveChangesListener mAfterSaveChangesListener;

        readonly RepositorySpec mRepSpec;
    }
}
