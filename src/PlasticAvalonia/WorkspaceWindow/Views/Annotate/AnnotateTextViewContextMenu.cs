/*
 * Builds and drives the right-click menu of the annotate text view: diff and annotate actions for
 * the annotated line, diff-selection actions, an annotate options submenu, and the usual copy,
 * go-to-line, find and select-all entries. The menu is built once in the constructor with
 * placeholder headers. Callers then pass the current line and path to UpdateAnnotatedLine, and
 * Popup refreshes labels and enabled states from that line and the editor state before it opens
 * the menu. The editor's key-down handler and the click handlers are attached through one
 * EventExceptionsCatcher, and Dispose detaches them through the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AvaloniaEdit;

using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using Codice.Client.Commands;
using Codice.CM.Client.Differences;

using DiffAvalonia;

using MergetoolGui;

using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal class AnnotateTextViewContextMenu
    {
        /// <summary>
        /// Opening the menu directly through this property skips UpdateMenuItems, so headers and
        /// enabled states keep whatever values they were last given.
        /// </summary>
        internal Avalonia.Controls.ContextMenu Menu { get { return mMenu; } }

        internal AnnotateTextViewContextMenu(
            Avalonia.Controls.Window parent,
            AvaloniaEdit.TextEditor textEditor,
            AvaloniaEdit.TextEditor dataTextEditor,
            AnnotateMetadataOptions options,
            IAnnotateViewMenuOperations annotateViewMenuOperations,
            IAnnotateMetadataOptionsListener metadataOptionsListener,
            ITextEditorOperations textEditorOperations,
            IRefreshView refreshView)
        {
            mTextEditor = textEditor;
            mAnnotateViewMenuOperations = annotateViewMenuOperations;
            // The options helper must exist before BuildComponents runs, because
            // CreateAnnotateOptionsSubmenu reads mOptionsSubMenu to fill the submenu.
            mOptionsSubMenu = new AnnotateMetadataOptionsMenu(metadataOptionsListener);
            mTextEditorOperations = textEditorOperations;
            mRefreshView = refreshView;

            // Two separate helpers are needed: copy, go-to-line and select-all act on textEditor,
            // while Find acts on dataTextEditor.
            mTextEditorMenuOperations = new TextEditorMenuOperations(parent, textEditor);
            mDataTextEditorMenuOperations = new TextEditorMenuOperations(parent, dataTextEditor);

            BuildComponents(options);
            // Key presses in the editor are matched against the menu's shortcuts, so entries can
            // be triggered from the keyboard without opening the menu.
            mEventExceptionsCatcher.SetKeyDownEvent(
                mTextEditor, TextEditor_KeyDown);
        }

        /// <summary>
        /// Records the line and repository path that the next Popup uses for headers and enabled
        /// states; until this is called, both are null.
        /// </summary>
        internal void UpdateAnnotatedLine(AnnotatedLine line, string cmPath)
        {
            mAnnotatedLine = line;
            mCmPath = cmPath;
        }

        internal void Popup(Avalonia.Controls.Control control, Point position)
        {
            // Headers and enabled states are refreshed on every opening, because the annotated
            // line and the text selection can change between openings.
            UpdateMenuItems();

            // A 1x1 placement rectangle at the given point anchors the menu at that position
            // relative to control, rather than to the control's whole bounds.
            mMenu.PlacementRect = new Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        internal void Dispose()
        {
            // Each Set call in the constructor and BuildComponents has a matching Unset here, made
            // through the same catcher instance.
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mTextEditor, TextEditor_KeyDown);

            mEventExceptionsCatcher.UnsetClickEvent(mDiffBranchMenuItem, DiffBranchMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAnnotateParentRevisionMenuItem, AnnotateParentRevisionMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAnnotateParentChangesetMenuItem, AnnotateParentChangesetMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowSemanticHistoryMenuItem, ShowSemanticHistoryMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAddDiffSelectionMenuItem, AddDiffSelectionMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWithPreviousSelectionMenuItem, DiffWithPreviousSelectionMenuItem_Click);

            // The options submenu item has no click handler of its own; its child items are
            // released by the helper that built them.
            mOptionsSubMenu.DisposeMenuItems();

            mEventExceptionsCatcher.UnsetClickEvent(mCopyMenuItem, CopyMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mGoToLineMenuItem, GoToLineMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mFindMenuItem, FindMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSelectAllMenuItem, SelectAllMenuItem_Click);
        }

        void UpdateMenuItems()
        {
            // The headers were built with an empty placeholder argument; here they get the current
            // line's changeset name and branch name, so the diff-changeset entry shows that line's
            // changeset.
            string changesetNumber = AnnotateMenuOperations.GetChangesetName(mAnnotatedLine);
            string branchName = AnnotateBranchName.GetBranchName(mAnnotatedLine);

            mDiffBranchMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateDiffBranchMenu, branchName);
            mDiffChangesetMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateDiffChangesetMenu, changesetNumber);
            mAnnotateParentChangesetMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateParentChangesetMenu, changesetNumber);

            bool bExistsSelection = mTextEditorOperations.HasSelectedText();
            bool bExistsPreviousSelection = mTextEditorOperations.ExistsPreviousSelection();

            mDiffBranchMenuItem.IsEnabled = AnnotateMenuOperations.IsDiffMenuEnabled(mAnnotatedLine);
            mDiffChangesetMenuItem.IsEnabled = AnnotateMenuOperations.IsDiffMenuEnabled(mAnnotatedLine);
            mAnnotateParentChangesetMenuItem.IsEnabled = AnnotateMenuOperations.IsAnnotateParentChangesetMenuEnabled(mAnnotatedLine);
            // Semantic history also depends on the repository path stored by UpdateAnnotatedLine.
            mShowSemanticHistoryMenuItem.IsEnabled =
                AnnotateMenuOperations.IsShowSemanticHistoryMenuEnabled(mAnnotatedLine, mCmPath);
            mAddDiffSelectionMenuItem.IsEnabled = bExistsSelection;
            // Diffing against a previous selection needs both a stored previous selection and a
            // current one; with only a current selection, just the add-to-diff-selection entry is
            // enabled.
            mDiffWithPreviousSelectionMenuItem.IsEnabled = bExistsPreviousSelection && bExistsSelection;

            mCopyMenuItem.IsEnabled = mTextEditor.CanCopy;
            // Go to line is enabled unconditionally; the annotate-parent-revision entry is not
            // touched here and keeps the state it was built with.
            mGoToLineMenuItem.IsEnabled = true;
            // Find's enabled state comes from the main editor, even though the click runs Find on
            // the data editor.
            mFindMenuItem.IsEnabled = mTextEditor.CanSearch;
            mSelectAllMenuItem.IsEnabled = mTextEditor.CanSelectAll;
        }

        void DiffBranchMenuItem_Click(object sender, EventArgs e)
        {
            // Both diff actions receive the refresh callback; the other annotate actions take no
            // arguments.
            mAnnotateViewMenuOperations.DiffBranch(mRefreshView);
        }

        void DiffChangesetMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.DiffChangeset(mRefreshView);
        }

        void AnnotateParentRevisionMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.AnnotateParentRevision();
        }

        void AnnotateParentChangesetMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.AnnotateParentChangeset();
        }

        void ShowSemanticHistoryMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.ShowSemanticHistory();
        }

        void AddDiffSelectionMenuItem_Click(object sender, EventArgs e)
        {
            mTextEditorOperations.AddSelectedTextToDiffSelection();
        }

        void DiffWithPreviousSelectionMenuItem_Click(object sender, EventArgs e)
        {
            // A new SaveGuiClientConfig is created for each diff request instead of being kept in
            // a field.
            mTextEditorOperations.DiffSelectedTextWithPreviousSelection(new PlasticGui.SaveGuiClientConfig());
        }

        void CopyMenuItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mTextEditorMenuOperations.Copy();
        }

        void GoToLineMenuItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mTextEditorMenuOperations.GoToLine();
        }

        void FindMenuItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Find goes through the data editor's helper, unlike the other editor entries, which
            // use the main editor's helper.
            mDataTextEditorMenuOperations.Find();
        }

        void SelectAllMenuItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mTextEditorMenuOperations.SelectAll();
        }

        void TextEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled takes the result of the shortcut lookup, so a key that the lookup does not
            // claim stays unhandled and goes on to the editor.
            e.Handled = ProcessMenuShortcut.ForKeyEvent(mMenu, e);
        }

        void BuildComponents(AnnotateMetadataOptions options)
        {
            // The diff and annotate-parent-changeset headers take a format argument that is empty
            // here and is filled in by UpdateMenuItems before each popup.
            mDiffBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateDiffBranchMenu, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffBranchMenuItem, DiffBranchMenuItem_Click);

            mDiffChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateDiffChangesetMenu, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);

            mAnnotateParentRevisionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateParentRevisionMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mAnnotateParentRevisionMenuItem, AnnotateParentRevisionMenuItem_Click);

            mAnnotateParentChangesetMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AnnotateParentChangesetMenu, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(
                mAnnotateParentChangesetMenuItem, AnnotateParentChangesetMenuItem_Click);

            mShowSemanticHistoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateShowSemanticHistoryMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mShowSemanticHistoryMenuItem, ShowSemanticHistoryMenuItem_Click);

            mAddDiffSelectionMenuItem = MenuBuilder.BuildMenuItem(
                MergetoolGui.MergetoolLocalization.GetString(
                    MergetoolGui.MergetoolLocalization.Name.AnnotateAddDiffSelectionMenuLabel));
            mEventExceptionsCatcher.SetClickEvent(
                mAddDiffSelectionMenuItem, AddDiffSelectionMenuItem_Click);

            mDiffWithPreviousSelectionMenuItem = MenuBuilder.BuildMenuItem(
                MergetoolGui.MergetoolLocalization.GetString(
                    MergetoolGui.MergetoolLocalization.Name.AnnotateDiffWithPreviousSelectionMenuLabel));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffWithPreviousSelectionMenuItem, DiffWithPreviousSelectionMenuItem_Click);

            mCopyMenuItem = TextEditorContextMenu.BuildCopyMenuItem();
            mEventExceptionsCatcher.SetClickEvent(
                mCopyMenuItem, CopyMenuItem_Click);

            mGoToLineMenuItem = TextEditorContextMenu.BuildGoToLineMenuItem();
            mEventExceptionsCatcher.SetClickEvent(
                mGoToLineMenuItem, GoToLineMenuItem_Click);

            mFindMenuItem = TextEditorContextMenu.BuildFindMenuItem();
            mEventExceptionsCatcher.SetClickEvent(
                mFindMenuItem, FindMenuItem_Click);

            mSelectAllMenuItem = TextEditorContextMenu.BuildSelectAllMenuItem();
            mEventExceptionsCatcher.SetClickEvent(
                mSelectAllMenuItem, SelectAllMenuItem_Click);

            // The order of this list is the order on screen; separators split it into groups: line
            // diffs, parent annotation and semantic history, diff selection, annotate options,
            // copy, navigation and find, and select all.
            var menuControls = new List<Avalonia.Controls.Control>();
            menuControls.Add(mDiffBranchMenuItem);
            menuControls.Add(mDiffChangesetMenuItem);
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(mAnnotateParentRevisionMenuItem);
            menuControls.Add(mAnnotateParentChangesetMenuItem);
            menuControls.Add(mShowSemanticHistoryMenuItem);
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(mAddDiffSelectionMenuItem);
            menuControls.Add(mDiffWithPreviousSelectionMenuItem);
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(CreateAnnotateOptionsSubmenu(options));
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(mCopyMenuItem);
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(mGoToLineMenuItem);
            menuControls.Add(mFindMenuItem);
            menuControls.Add(new Avalonia.Controls.Separator());
            menuControls.Add(mSelectAllMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuControls);
        }

        MenuItem CreateAnnotateOptionsSubmenu(AnnotateMetadataOptions options)
        {
            // Also stores the submenu item in a field; its children come from the options helper,
            // built from the options passed to the constructor.
            mAnnotateOptionsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.FilePropertiesAnnotateOptions));

            mAnnotateOptionsMenuItem.ItemsSource = mOptionsSubMenu.BuildMenuItems(options);
            return mAnnotateOptionsMenuItem;
        }

        /// <summary>
        /// Created by BuildComponents; Popup opens it, and the key handler matches shortcuts
        /// against it.
        /// </summary>
        private Avalonia.Controls.ContextMenu mMenu;

        private MenuItem mDiffBranchMenuItem;
        private MenuItem mDiffChangesetMenuItem;
        private MenuItem mAnnotateParentRevisionMenuItem;
        private MenuItem mAnnotateParentChangesetMenuItem;
        private MenuItem mShowSemanticHistoryMenuItem;
        private MenuItem mAddDiffSelectionMenuItem;
        private MenuItem mDiffWithPreviousSelectionMenuItem;
        private MenuItem mAnnotateOptionsMenuItem;
        private AnnotateMetadataOptionsMenu mOptionsSubMenu;
        private MenuItem mCopyMenuItem;
        private MenuItem mGoToLineMenuItem;
        private MenuItem mFindMenuItem;
        private MenuItem mSelectAllMenuItem;

        /// <summary>
        /// Set by UpdateAnnotatedLine and read by UpdateMenuItems on each popup.
        /// </summary>
        private AnnotatedLine mAnnotatedLine;
        private string mCmPath;

        readonly TextEditorMenuOperations mTextEditorMenuOperations;
        readonly TextEditorMenuOperations mDataTextEditorMenuOperations;
        /// <summary>
        /// Every event subscription in this class goes through this catcher, and Dispose relies on
        /// it to detach what it attached.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly AvaloniaEdit.TextEditor mTextEditor;
        readonly IAnnotateViewMenuOperations mAnnotateViewMenuOperations;
        readonly ITextEditorOperations mTextEditorOperations;
        readonly IRefreshView mRefreshView;
    }
}
