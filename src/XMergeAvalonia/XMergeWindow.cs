/*
 * Hosts a three-way text merge window: it takes the merge tool settings and the merge input,
 * computes the merge on a worker thread behind a modal waiter, then fills the source, base,
 * destination and result editors and lets the user walk through and resolve conflicts. The
 * toolbar, navigation, header, resolution and merge panels call back into this window through the
 * listener interfaces it implements, and the window passes each change on to the MergeCalculator,
 * the ConflictModifier and the panels. Edits typed into the result editor become line insertions
 * and removals that update the conflict mapping, and two flags switch that tracking off while the
 * code itself rewrites the result. Closing, saving and keeping a single contributor all share one
 * exit prompt and one save-path dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Input;

using AvaloniaEdit;
using AvaloniaEdit.Document;

using log4net;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Keys;
using PlasticGui;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Differences.Graphic;
using ImagesGui.ItemPreview.Readers;
using MergetoolGui;
using MergetoolGui.Merge;
using XDiffGui;
using XDiffGui.Drawing;
using XDiffGui.Options;

namespace XMergeAvalonia
{
    /// <summary>
    /// Main merge window, which is also the single listener behind every panel it builds. Callers
    /// construct it, then call Initialize; until Initialize has run, mMergeToolInfo and
    /// mMergeCalculator are null and most listener callbacks would fail.
    /// </summary>
    public class XMergeWindow :
        PlasticWindowBase,
        MergetoolGui.Merge.IConflictsNavigator,
        MergetoolGui.Merge.IConflictsSelector,
        IConflictResolutionPanelListener,
        IResultDrawingInfoChangeListener,
        ISavePanelListener,
        IComparisonMethodListener,
        ISyntaxHighlightListener,
        IEncodingListener,
        ISplitConflictBlocksListener,
        IMergeContextMenuListener,
        MergetoolGui.Merge.IConflictSolvedStatusProvider
    {
        internal MergetoolToolbar ToolbarPanel
        {
            get { return mToolbarPanel; }
        }

        internal NavigationPanel NavigationPanel
        {
            get { return mNavigationPanel; }
        }

        internal ContributorsHeaderPanel ContributorsHeaderPanel
        {
            get { return mContributorsHeaderPanel; }
        }

        internal ConflictResolutionPanel ConflictResolutionPanel
        {
            get { return mConflictResolutionPanel; }
        }

        internal MergeView MergeView
        {
            get { return mMergePanel.MergeView; }
        }

        /// <summary>
        /// The order matters: InitializeWindow restores size and hooks window events,
        /// BuildComponents creates the panels, and LoadTextEditorOptions pushes configuration into
        /// those panels, so it must come after them.
        /// </summary>
        public XMergeWindow() : base(
            PlasticWindowBase.ZoomResizeBehaviour.AutoZoom)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "xmerge window");

            InitializeWindow();

            BuildComponents();

            LoadTextEditorOptions();
        }

        /// <summary>
        /// Navigation callback for moving to a conflict. A null conflict is ignored, so stepping
        /// past the first or last conflict leaves the view unchanged. Otherwise the merge view is
        /// moved, the result button is refreshed and the resolution panel shows the solved state of
        /// that conflict.
        /// </summary>
        void MergetoolGui.Merge.IConflictsNavigator.SetCurrentConflict(
            ConflictManagerInfo conflict, bool scrollToConflict)
        {
            if (conflict == null)
                return;

            mMergePanel.SetCurrentConflict(conflict, scrollToConflict);

            mConflictResolutionPanel.UpdateResultButton(conflict);

            SetupConflictResolutionPanel(conflict);
        }

        /// <summary>
        /// Must run once after construction. It stores the tool settings, takes the initial save
        /// path from the result file (it may be empty, in which case saving asks for a path later),
        /// builds the calculator with the configured colours and starts the asynchronous merge.
        /// </summary>
        public void Initialize(
            MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            Title = MergeWindowTitle.GetWindowTitle(toolInfo);
            mMergeToolInfo = toolInfo;
            mContributorsHeaderPanel.SetNames();
            mSaveFileName = toolInfo.ResultFile;

            mMergeCalculator = new MergeCalculator(
                toolInfo, ColorConfiguration.Value);

            AsyncCalculateMerge(mergeInfo);
        }

        void MergetoolGui.Merge.IConflictsSelector.SelectConflict(
            ContributorTypes type)
        {
            SelectConflict(type);
        }

        /// <summary>
        /// Called when the result regions or the virtual-line mapping are recomputed. The new
        /// mapping is stored on the calculator first because OnLinesInserted, OnLinesRemoved and
        /// UpdateScroll read it from there. The drawing info gets an empty per-line inline-region
        /// dictionary, so the result pane shows only whole-region colours.
        /// </summary>
        void IResultDrawingInfoChangeListener.UpdateResultDrawingInfo(
            List<ColorTextRegion> resultRegions, MergeVirtualLinesMapping mapping)
        {
            TextBoxDrawingInfo textBoxDrawingInfo = new TextBoxDrawingInfo(
                resultRegions,
                new Dictionary<int, List<ColorInsideLineTextRegion>>(),
                mapping.Result);

            mMergeCalculator.MergeDrawingInfo.Mapping = mapping;

            mMergePanel.UpdateVirtualMapping(mapping);

            mMergePanel.UpdateResultDrawingInfo(textBoxDrawingInfo);

            // Re-applies the current conflict without scrolling, so its highlight follows the new
            // mapping and the user's scroll position is kept.
            mMergePanel.SetCurrentConflict(
                mNavigationPanel.GetCurrentConflict(),
                false);
        }

        /// <summary>
        /// The result is marked as changed even when the navigation panel reports nothing to
        /// update, so the exit prompt still warns about unsaved work.
        /// </summary>
        void IConflictResolutionPanelListener.OnConflictMarkedAsResolved()
        {
            mChanged = true;

            if (!mNavigationPanel.SolveConflict())
                return;

            UpdateConflictInfo();
        }

        /// <summary>
        /// Mirror of OnConflictMarkedAsResolved: the change flag is always set, and the views are
        /// redrawn only when the navigation panel actually moved the conflict back to unsolved.
        /// </summary>
        void IConflictResolutionPanelListener.OnConflictMarkedAsUnResolved()
        {
            mChanged = true;

            if (!mNavigationPanel.UnsolveConflict())
                return;

            UpdateConflictInfo();
        }

        /// <summary>
        /// When no conflict is left unsolved, the result is saved first; after that save clears
        /// mChanged, GetExitMessage returns null and AskForExit returns Exit without a prompt. With
        /// unsolved conflicts the user picks save, exit or cancel. A cancelled path dialog or a
        /// failed save stops the close.
        /// </summary>
        async void ISavePanelListener.OnSaveAndExitButtonClicked()
        {
            try
            {
                if (mNavigationPanel.NumNotSolvedConflicts == 0)
                {
                    if (!await AskForSaveFileNameIfNotSet())
                        return;

                    if (!SaveResult())
                        return;
                }

                ExitResultTypes exitResult = AskForExit();

                if (exitResult == ExitResultTypes.Cancel)
                    return;

                if (exitResult == ExitResultTypes.Save)
                {
                    if (!await AskForSaveFileNameIfNotSet())
                        return;

                    if (!SaveResult())
                        return;
                }

                // The flag lets the Closing handler skip its own prompt, so the user is not asked
                // twice.
                mbCloseWithoutConfirmation = true;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }            
        }

        /// <summary>
        /// The three Keep handlers replace the result file with one contributor file (left is
        /// source, right is destination) and close, without touching the result editor.
        /// </summary>
        void IMergeContextMenuListener.OnKeepSrcContributorMenuClicked()
        {
            KeepContributorAndClose(mMergeToolInfo.Left.FileName);
        }

        void IMergeContextMenuListener.OnKeepBaseContributorMenuClicked()
        {
            KeepContributorAndClose(mMergeToolInfo.Base.FileName);
        }

        void IMergeContextMenuListener.OnKeepDstContributorMenuClicked()
        {
            KeepContributorAndClose(mMergeToolInfo.Right.FileName);
        }

        /// <summary>
        /// Copies the chosen contributor file to the save path, asking for that path first when
        /// none is known. A cancelled dialog or a false return from SaveFileAs leaves the window
        /// open. Because the method is async void, exceptions are caught here; nothing else would
        /// see them.
        /// </summary>
        async void KeepContributorAndClose(string contributorFile)
        {
            try
            {
                if (!await AskForSaveFileNameIfNotSet())
                    return;

                if (!ContributorSaver.SaveFileAs(
                        contributorFile, mSaveFileName))
                    return;

                mbCloseWithoutConfirmation = true;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// A new comparison method means a new merge. The calculator recomputes, the choice is
        /// stored so the toolbar shows it, and SetConflictsInfo rebuilds the conflict modifier,
        /// replaces the result text with the recalculated one and resets navigation to the initial
        /// conflict.
        /// </summary>
        void IComparisonMethodListener.OnComparisonMethodChanged(
            ComparisonMethodTypes type)
        {
            mMergeCalculator.CalculateComparisonMethodChanged(type);

            mMergeToolInfo.ComparisonMethod = type;

            mToolbarPanel.SetInfo(mMergeToolInfo);

            SetConflictsInfo();
        }

        void ISyntaxHighlightListener.OnSyntaxHighlightChanged(string languageString)
        {
            Language language = LanguageString.FromString(languageString);

            mMergePanel.MergeView.SetSyntaxLanguage(language);
        }

        /// <summary>
        /// Always returns true. When the calculator reports no effective change, nothing is
        /// redrawn. Otherwise only the affected contributor pane is reloaded (UpdateTextBoxContent
        /// ignores any other contributor value), and SetConflictsInfo then rebuilds the conflicts
        /// and the result.
        /// </summary>
        bool IEncodingListener.OnEncodingChanged(
            TextBoxContributor contributor, System.Text.Encoding encoding)
        {
            if (!mMergeCalculator.CalculateEncodingChanged(contributor, encoding))
                return true;

            UpdateTextBoxContent(contributor);

            SetConflictsInfo();

            return true;
        }

        /// <summary>
        /// Splitting or joining conflict blocks changes how many conflicts there are, so the
        /// conflict state and result text are rebuilt the same way as after a comparison-method
        /// change.
        /// </summary>
        void ISplitConflictBlocksListener.OnSplitConflictBlocksChanged(
            bool splitConflictBlocks)
        {
            mMergeCalculator.CalculateSplitConflictBlocksChanged(
                splitConflictBlocks);

            SetConflictsInfo();
        }

        bool MergetoolGui.Merge.IConflictSolvedStatusProvider.IsConflictUnsolved(
            ConflictManagerInfo conflict)
        {
            return mNavigationPanel.IsConflictUnsolved(conflict);
        }

        // Se obtienen los eventos de cierre y de teclado de la ventana
        void InitializeWindow()
        {
            // Size and position come from the "xmergewindow" section of "mergetool.conf", falling
            // back to 1024x768 when not stored. The minimum size is set afterwards.
            Icon = PlasticImages.GetApplicationWindowIcon();

            WindowConfiguration.LoadWindowConfig(
                this, DEFAULT_WIDTH, DEFAULT_HEIGHT,
                "mergetool.conf", MERGE_WINDOW_SECTION);

            MinWidth = MIN_WINDOW_WIDTH;
            MinHeight = MIN_WINDOW_HEIGHT;

            // The handlers go through mEventExceptionsCatcher, and Dispose detaches them the same
            // way.
            mEventExceptionsCatcher.SetClosingEvent(
                this, XMergeWindow_Closing);
            mEventExceptionsCatcher.SetKeyDownEvent(
                this, XMergeWindow_KeyDown);
        }

        /// <summary>
        /// Detaches the result-editor handlers before the merge panel is disposed, so no document
        /// event can reach this window while its panels are being torn down.
        /// </summary>
        void Dispose()
        {
            mToolbarPanel.Dispose();

            UnsetTextChangeEvents(mMergePanel.MergeView.ResultTextBox);

            mMergePanel.Dispose();

            mEventExceptionsCatcher.UnsetClosingEvent(
                this, XMergeWindow_Closing);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                this, XMergeWindow_KeyDown);
        }

        /// <summary>
        /// The window configuration is saved on every close attempt, including cancelled ones. When
        /// mbCloseWithoutConfirmation is set, the close goes through without a prompt.
        /// </summary>
        async void XMergeWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                WindowConfiguration.SaveWindowConfig(
                    this, "mergetool.conf", MERGE_WINDOW_SECTION);

                if (mbCloseWithoutConfirmation)
                {
                    Dispose();
                    return;
                }

                var exitType = AskForExit();

                if (exitType == ExitResultTypes.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                // The close is cancelled before the await because an async void handler returns to
                // the caller at the first await; without this the window would close while the
                // save dialog is still open. After a successful save the flag is set and Close is
                // called again, and that second call takes the no-prompt path at the top.
                if (exitType == ExitResultTypes.Save)
                {
                    e.Cancel = true;

                    if (!await AskForSaveFileNameIfNotSet())
                        return;

                    if (!SaveResult())
                        return;

                    mbCloseWithoutConfirmation = true;
                    Close();
                }

                Dispose();
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here, so a failure during shutdown does not show a
                // dialog while the window is closing.
                ExceptionsHandler.LogException(ex);
            }
            finally
            {
                // Disposes whenever the close was not cancelled, including after an exception
                // thrown before e.Cancel was set.
                if (!e.Cancel)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Shortcuts are tried in a fixed order and the first match wins: it marks the key handled
        /// and returns, so one key press triggers at most one action. Keys that match no shortcut
        /// are left unhandled and keep their normal behaviour.
        /// </summary>
        void XMergeWindow_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (GetMergetoolShortcut.ForPreviousUnresolvedConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.PreviousUnsolvedConflict();
                return;
            }
            if (GetMergetoolShortcut.ForNextUnresolvedConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.NextUnsolvedConflict();
                return;
            }
            if (GetMergetoolShortcut.ForPreviousConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.PreviousConflict();
                return;
            }
            if (GetMergetoolShortcut.ForNextConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.NextConflict();
                return;
            }
            if (GetMergetoolShortcut.ForFirstConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.FirstConflict();
                return;
            }
            if (GetMergetoolShortcut.ForLastConflict().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                mNavigationPanel.LastConflict();
                return;
            }
            if (GetMergetoolShortcut.ForSelectSrcContributor().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                SelectConflict(ContributorTypes.Src);
                return;
            }
            if (GetMergetoolShortcut.ForSelectBaseContributor().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                SelectConflict(ContributorTypes.Base);
                return;
            }
            if (GetMergetoolShortcut.ForSelectDstContributor().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                SelectConflict(ContributorTypes.Dst);
                return;
            }
            if (GetMergetoolShortcut.ForSelectResultContributor().Matches(keyEvent))
            {
                keyEvent.Handled = true;
                SelectConflict(ContributorTypes.Result);
                return;
            }
        }

        /// <summary>
        /// With AutoSave set the window exits without asking. Otherwise a prompt is shown only when
        /// GetExitMessage has something to warn about.
        /// </summary>
        ExitResultTypes AskForExit()
        {
            if (mMergeToolInfo.AutoSave)
                return ExitResultTypes.Exit;

            string message = GetExitMessage();

            if (string.IsNullOrEmpty(message))
                return ExitResultTypes.Exit;

            return AskForExit(message);
        }

        /// <summary>
        /// The same editor configuration is sent to the toolbar, so its toggles show the current
        /// state, and to the merge panel, so the editors follow it. The font family is looked up by
        /// its configured name, with a named theme font as the fallback.
        /// </summary>
        void LoadTextEditorOptions()
        {
            PlasticGuiConfigData configData =
                PlasticGuiConfig.Get().Configuration;

            mToolbarPanel.SetTextEditorOptions(
                configData.EditorOptionsShowWhiteSpaces,
                configData.EditorOptionsConvertTabsToSpaces,
                configData.EditorOptionsShowEOL,
                configData.EditorOptionsTabSize,
                configData.EditorOptionsColumnGuides);

            mMergePanel.SetViewWhitespaces(
                configData.EditorOptionsShowWhiteSpaces);
            mMergePanel.SetConvertTabsToSpaces(
                configData.EditorOptionsConvertTabsToSpaces);
            mMergePanel.SetViewEOL(
                configData.EditorOptionsShowEOL);
            mMergePanel.SetTabSize(
                configData.EditorOptionsTabSize);
            mMergePanel.SetColumnGuides(
                configData.EditorOptionsColumnGuides);
            mMergePanel.SetFontFamily(
                AppUiFramework.Theme.ThemeFontFamilies.GetFromName(
                    configData.TextEditorFontFamily,
                    AppUiFramework.Theme.ThemeFontFamilies.Name.Two));
        }

        /// <summary>
        /// Toggles one contributor of the current conflict. mbIsSelectingConflict stays true for
        /// the whole call, so result-document changes made by the ConflictModifier are not counted
        /// as user edits; the finally clears it even on an early return or an exception.
        /// </summary>
        void SelectConflict(
            ContributorTypes type)
        {
            mbIsSelectingConflict = true;

            try
            {
                ConflictManagerInfo info = mNavigationPanel.GetCurrentConflict();

                if (info == null)
                    return;

                // The Result contributor can be toggled only in binary-file conflicts; for any
                // other conflict type that request does nothing.
                if (info.Conflict.Type != FileConflictTypes.BinaryFile
                    && type == ContributorTypes.Result)
                    return;

                int selectedPosition = info.VirtualInitialPosition;

                foreach (ContributorManagerInfo contributor in info.Contributors)
                {
                    if (contributor.Type.Equals(type))
                    {
                        // The checkbox is set to the opposite of the current selection before the
                        // modifier runs, so it shows the state the toggle is about to produce.
                        mMergePanel.MergeView.SetContributorSelectionBarCheckBoxState(
                            contributor,
                            !contributor.Selected);

                        bool bOldSelectedContributor = contributor.Selected;

                        if (contributor.Selected)
                        {
                            mConflictModifier.SelectContributor(
                                false, contributor, info);
                        }
                        else
                        {
                            mConflictModifier.SelectContributor(
                                true, contributor, info);
                        }

                        if (contributor.Selected)
                        {
                            selectedPosition = contributor.VirtualInitialPosition;
                        }

                        // The conflict is counted as solved only when the modifier actually
                        // changed the selection. For example, if a contributor is selected before
                        // the call and the modifier leaves it selected, no solve or change flag is
                        // recorded.
                        if (bOldSelectedContributor != contributor.Selected)
                        {
                            mNavigationPanel.SolveConflict();

                            UpdateConflictInfo();

                            mChanged = true;
                        }

                        break;
                    }
                }

                UpdateScroll();

                mNavigationPanel.SetConflictInfo(
                    info);

                mConflictResolutionPanel.UpdateResultButton(info);

                mMergePanel.SetCurrentConflict(info, false);
            }
            finally
            {
                mbIsSelectingConflict = false;
            }
        }

        /// <summary>
        /// Unsolved conflicts take priority: with three left, the count is formatted into the
        /// confirmation text. Next comes a warning about unsaved changes. Null means nothing to
        /// warn about. Because mChanged starts true, a freshly opened window warns even before any
        /// edit, until the first successful save.
        /// </summary>
        string GetExitMessage()
        {
            if (mNavigationPanel.NumNotSolvedConflicts > 0)
                return string.Format(
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.MergeExitConfirmationMessage),
                    mNavigationPanel.NumNotSolvedConflicts);

            if (mChanged)
                return MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.MergeExitWithoutSaveMessage);

            return null;
        }

        /// <summary>
        /// The three buttons map to save-and-exit, exit and cancel. Any response other than the
        /// three known buttons counts as Cancel, so an unexpected answer never discards or saves
        /// work.
        /// </summary>
        ExitResultTypes AskForExit(string message)
        {
            GuiMessage.GuiMessageResponseButton result = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.Warning),
                message,
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.MergeSaveAndExitButton),
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.MergeExitButton),
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.MergeCancelButton));

            switch (result)
            {
                case GuiMessage.GuiMessageResponseButton.Positive:
                    return ExitResultTypes.Save;
                case GuiMessage.GuiMessageResponseButton.Negative:
                    return ExitResultTypes.Cancel;
                case GuiMessage.GuiMessageResponseButton.Neutral:
                    return ExitResultTypes.Exit;
                default:
                    return ExitResultTypes.Cancel;
            }
        }

        /// <summary>
        /// The first delegate runs on the waiter's worker thread and the second runs after it
        /// finishes. Results cross between them through the captured locals and the calculator's
        /// properties.
        /// </summary>
        void AsyncCalculateMerge(MergeInfo mergeInfo)
        {
            string srcProperties = null;
            string baseProperties = null;
            string dstProperties = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter(
                TIMER_INTERVAL);

            waiter.Execute(
                () =>
                {
                    // Merge calculation and file-property reads are done off the UI thread, as the
                    // existing comment requires for the reads.
                    mMergeCalculator.CalculateMerge(mergeInfo);

                    // Esta lectura debe estar en un thread
                    srcProperties = mPropReader.GetFileSystemEntryProperties(
                        mMergeToolInfo.Left.FileName, false);

                    baseProperties = mPropReader.GetFileSystemEntryProperties(
                        mMergeToolInfo.Base.FileName, false);

                    dstProperties = mPropReader.GetFileSystemEntryProperties(
                        mMergeToolInfo.Right.FileName, false);
                },
                () =>
                {
                    mToolbarPanel.SetInfo(mMergeToolInfo);

                    // The result-editor handlers are detached before the editors are filled, so
                    // loading the merged text is not taken for user edits.
                    UnsetTextChangeEvents(mMergePanel.MergeView.ResultTextBox);

                    mMergePanel.SetSrcTextBoxContent(
                        mMergeCalculator.SrcText);

                    mMergePanel.SetBaseTextBoxContent(
                        mMergeCalculator.BaseText);

                    mMergePanel.SetDstTextBoxContent(
                        mMergeCalculator.DstText);

                    mMergePanel.SetResultTextBoxContent(
                        mMergeCalculator.ResultText);

                    mContributorsHeaderPanel.SetProperties(
                        mMergeToolInfo.Left.SymbolicName,
                        mMergeToolInfo.Base.SymbolicName,
                        mMergeToolInfo.Right.SymbolicName,
                        srcProperties,
                        baseProperties,
                        dstProperties);

                    mMergePanel.SetInfo(mMergeToolInfo);

                    // Conflict state and the edit handlers are installed only after a successful
                    // calculation. After a failure the exception is shown, and the editors keep
                    // whatever the calculator left in them.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                    }
                    else
                    {
                        SetConflictsInfo();

                        SetTextChangeEvents(mMergePanel.MergeView.ResultTextBox);
                    }
                });
        }

        /// <summary>
        /// Removals are handled in the Changing event and insertions in the Changed event: removed
        /// text still exists in the document only before the change, and inserted text exists only
        /// after it.
        /// </summary>
        void SetTextChangeEvents(TextEditor resultTextBox)
        {
            mEventExceptionsCatcher.SetDocumentChangingEvent(
                resultTextBox.Document, ResultTextEditor_DocumentChanging);

            mEventExceptionsCatcher.SetDocumentChangedEvent(
                resultTextBox.Document, ResultTextEditor_DocumentChanged);
        }

        void UnsetTextChangeEvents(TextEditor resultTextBox)
        {
            mEventExceptionsCatcher.UnsetDocumentChangingEvent(
                resultTextBox.Document, ResultTextEditor_DocumentChanging);

            mEventExceptionsCatcher.UnsetDocumentChangedEvent(
                resultTextBox.Document, ResultTextEditor_DocumentChanged);
        }

        /// <summary>
        /// Writes the result editor's document to the save path in the calculator's result
        /// encoding, passing along the calculator's removed result lines. mChanged is cleared only
        /// on success. A failure is reported and false is returned, so every caller stops before
        /// closing.
        /// </summary>
        bool SaveResult()
        {
            try
            {
                ResultContent.SaveAs(
                    mMergePanel.MergeView.ResultTextBox.Document,
                    mSaveFileName,
                    mMergeCalculator.ResultEncoding,
                    mMergeCalculator.MergeDrawingInfo.RemovedResultLines);

                mChanged = false;

                return true;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException("Mergetool", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true at once when a save path is already known. Otherwise the user is asked. An
        /// empty answer means the dialog was cancelled and returns false. A chosen path is stored
        /// both here and in the tool info, so later saves reuse it without asking.
        /// </summary>
        async Task<bool> AskForSaveFileNameIfNotSet()
        {
            if (!string.IsNullOrEmpty(mSaveFileName))
                return true;

            try
            {
                string filename = await FileSystemOperation.GetSaveDestinationPath(this,
                    MergetoolLocalization.GetString(
                        MergetoolLocalization.Name.SaveMergetoolResultFileCaption),
                    mSaveFileName);

                if (string.IsNullOrEmpty(filename))
                    return false;

                mSaveFileName = filename;

                mMergeToolInfo.ResultFile = filename;

                return true;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        void ResultTextEditor_DocumentChanging(object sender, DocumentChangeEventArgs e)
        {
            if (mbIsSettingResultContent)
                return;

            if (mbIsSelectingConflict)
                return;

            mChanged = true;

            TextDocument document = sender as TextDocument;

            if (e.RemovalLength > 0)
            {
                int realFirstLine =
                    document.GetLineByOffset(e.Offset).LineNumber - 1;

                int realLastLine =
                    document.GetLineByOffset(e.Offset + e.RemovalLength).LineNumber - 1;

                OnLinesRemoved(
                    realFirstLine,
                    realLastLine - realFirstLine);
            }
        }

        void ResultTextEditor_DocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (mbIsSettingResultContent)
                return;

            if (mbIsSelectingConflict)
                return;

            mChanged = true;

            TextDocument document = sender as TextDocument;

            if (e.InsertionLength > 0)
            {
                int realFirstLine = document.GetLineByOffset(e.Offset).LineNumber - 1;

                int realLastLine = document.GetLineByOffset(
                    e.Offset + e.InsertionLength).LineNumber - 1;

                OnLinesInserted(
                    realFirstLine,
                    realLastLine - realFirstLine);
            }

            mMergePanel.RedrawContributorSelectionBars();
        }

        /// <summary>
        /// Any edit first marks the conflict at the edited line as solved, using the one-based
        /// line. Edits within a single line stop there. Otherwise the line is located in the result
        /// mapping, and lines are added to it through the ConflictModifier starting at that index
        /// plus one.
        /// </summary>
        void OnLinesInserted(int realLine, int numLines)
        {
            MarkAsSolved(realLine + 1);

            if (numLines == 0)
                return;

            int resultFirstLine = mMergeCalculator.MergeDrawingInfo.Mapping.Result.IndexOf(realLine) + 1;

            mConflictModifier.AddLinesInResult(resultFirstLine, numLines, realLine + 1);

            UpdateScroll();

            ConflictManagerInfo currentConflict = mNavigationPanel.GetCurrentConflict();

            mMergePanel.SetCurrentConflict(currentConflict, false);
        }

        /// <summary>
        /// Removal counterpart of OnLinesInserted: it marks the edited line's conflict as solved,
        /// returns when no whole line was removed, and otherwise removes the lines from the mapping
        /// starting just after the edited line's index, then refreshes scrolling and the current
        /// conflict.
        /// </summary>
        void OnLinesRemoved(int realLine, int numLines)
        {
            MarkAsSolved(realLine + 1);

            if (numLines == 0)
                return;

            int resultFirstLine = mMergeCalculator.MergeDrawingInfo.Mapping.Result.IndexOf(realLine) + 1;

            mConflictModifier.RemoveLinesInResult(resultFirstLine, numLines);

            UpdateScroll();

            ConflictManagerInfo currentConflict = mNavigationPanel.GetCurrentConflict();

            mMergePanel.SetCurrentConflict(currentConflict, false);
        }

        /// <summary>
        /// The navigation panel decides what the edited line means. Changed means a conflict's
        /// solved state changed, so colours, the summary and the panel are fully updated. Selected
        /// means the edit only moved the current conflict, so just the view and the resolution
        /// panel follow it. Any other result does nothing.
        /// </summary>
        void MarkAsSolved(int lineChanged)
        {
            MarkAsSolvedResult result = mNavigationPanel.SolveConflict(lineChanged);

            if (result == MarkAsSolvedResult.Changed)
            {
                UpdateConflictInfo();
            }
            else if (result == MarkAsSolvedResult.Selected)
            {
                ConflictManagerInfo currentConflict = mNavigationPanel.GetCurrentConflict();

                mMergePanel.SetCurrentConflict(
                    currentConflict,
                    false);

                SetupConflictResolutionPanel(currentConflict);
            }
        }

        /// <summary>
        /// Rebuilds all conflict state from the calculator's latest output. The ConflictModifier is
        /// created anew each time because it holds the current conflicts, mapping, files and result
        /// regions; an old instance would edit a stale mapping.
        /// </summary>
        void SetConflictsInfo()
        {
            mConflictModifier = new ConflictModifier(
                mMergeCalculator.MergeDrawingInfo.Conflicts,
                mMergeCalculator.MergeDrawingInfo.Mapping,
                mMergeCalculator.SrcFile,
                mMergeCalculator.BaseFile,
                mMergeCalculator.DstFile,
                new ResultTextBoxModifier(mMergePanel.MergeView.ResultTextBox),
                this,
                mMergeCalculator.MergeDrawingInfo.MergeRegions.Result,
                mMergeCalculator.MergeDrawingInfo.RemovedResultLines);

            // Replacing the result text fires document events; this flag makes both handlers
            // ignore them, and the finally clears it even when setting the content throws.
            mbIsSettingResultContent = true;

            try
            {
                mMergePanel.SetResultTextBoxContent(mMergeCalculator.ResultText);
            }
            finally
            {
                mbIsSettingResultContent = false;
            }

            mNavigationPanel.UpdateConflicts(
                mMergeCalculator.MergeDrawingInfo.Conflicts,
                mMergeCalculator.MergeDrawingInfo.UnSolvedConflictsIndexes);

            mMergePanel.SetMergeDrawingInfo(
                mMergeCalculator.MergeDrawingInfo,
                mMergeCalculator.MergeDrawingInfo.Conflicts);

            mNavigationPanel.SetInitialConflict();

            // The resolution panel is shown only when the merge produced at least one conflict.
            mConflictResolutionPanel.IsVisible =
                mMergeCalculator.MergeDrawingInfo.Conflicts.Count > 0;
        }

        /// <summary>
        /// Redraws after the current conflict's solved state changes: navigation counts, region
        /// colours for solved or unsolved, the conflict summary and the resolution panel.
        /// </summary>
        void UpdateConflictInfo()
        {
            ConflictManagerInfo modifiedInfo =
                mNavigationPanel.GetCurrentConflict();

            mNavigationPanel.UpdateNonAutomaticConflictsInfo(
                modifiedInfo);

            mMergePanel.MergeView.UpdateRegionsColor(
                modifiedInfo,
                mMergeCalculator.MergeDrawingInfo.MergeRegions,
                mMergeCalculator.MergeDrawingInfo.SplitterRegions,
                mNavigationPanel.IsConflictUnsolved(modifiedInfo));

            // The source mapping's line count is passed as the summary's total line count.
            mMergePanel.UpdateConflictSummary(
                mMergeCalculator.MergeDrawingInfo.Conflicts,
                mMergeCalculator.MergeDrawingInfo.Mapping.Src.Count,
                this);

            SetupConflictResolutionPanel(modifiedInfo);
        }

        /// <summary>
        /// Only conflicts of type File are resolved by hand, so only they show solved or unsolved
        /// buttons; every other conflict type shows the automatic-resolution view.
        /// </summary>
        void SetupConflictResolutionPanel(ConflictManagerInfo conflict)
        {
            if (conflict.Conflict.Type != FileConflictTypes.File)
            {
                mConflictResolutionPanel.ShowAutomaticConflictResolution();
            }
            else
            {
                if (mNavigationPanel.IsConflictUnsolved(conflict))
                    mConflictResolutionPanel.ShowConflictAsUnsolved();
                else
                    mConflictResolutionPanel.ShowConflictAsSolved();
            }
        }

        /// <summary>
        /// Called after the mapping changes size, so the scroll mapping and the conflict summary
        /// match the new line layout.
        /// </summary>
        void UpdateScroll()
        {
            mMergePanel.UpdateVirtualMapping(
                mMergeCalculator.MergeDrawingInfo.Mapping);

            mMergePanel.UpdateConflictSummary(
                mMergeCalculator.MergeDrawingInfo.Conflicts,
                mMergeCalculator.MergeDrawingInfo.Mapping.Src.Count,
                this);
        }

        /// <summary>
        /// Reloads one contributor pane from the calculator. Any other contributor value, such as
        /// the result, does nothing here.
        /// </summary>
        void UpdateTextBoxContent(TextBoxContributor contributor)
        {
            if (contributor == TextBoxContributor.Src)
            {
                mMergePanel.SetSrcTextBoxContent(mMergeCalculator.SrcText);
                return;
            }
            if (contributor == TextBoxContributor.Base)
            {
                mMergePanel.SetBaseTextBoxContent(mMergeCalculator.BaseText);
                return;
            }
            if (contributor == TextBoxContributor.Dst)
            {
                mMergePanel.SetDstTextBoxContent(mMergeCalculator.DstText);
                return;
            }
        }

        /// <summary>
        /// BuildTopPanel has to run first because it creates mNavigationPanel and
        /// mContributorsHeaderPanel, which the merge panel and the header wiring below take as
        /// arguments.
        /// </summary>
        void BuildComponents()
        {
            StackPanel topPanel = BuildTopPanel();

            mConflictResolutionPanel = new ConflictResolutionPanel(
                this, this);

            mMergePanel = new MergePanel(this, mNavigationPanel, this, this);

            mMergePanel.MergeView.SetConflictResolutionPanel(
                mConflictResolutionPanel);

            mMergePanel.MergeView.SetContributorHeaderPanels(
                mContributorsHeaderPanel.SrcHeader,
                mContributorsHeaderPanel.BaseHeader,
                mContributorsHeaderPanel.DstHeader);

            DockPanel content = new DockPanel();
            content.AddChildren(
                topPanel,
                null,
                mMergePanel.GetPanel(),
                null,
                null);

            Content = content;
        }

        StackPanel BuildTopPanel()
        {
            // The window is passed eight times, once as each kind of listener the toolbar
            // notifies. The navigation panel belongs to the toolbar and is only referenced here.
            mToolbarPanel = new MergetoolToolbar(
                this, this, this, this, this, this, this, this);

            mNavigationPanel = mToolbarPanel.NavigationPanel;

            mContributorsHeaderPanel = new ContributorsHeaderPanel();

            StackPanel topPanel = new StackPanel();
            topPanel.Children.Add(mToolbarPanel);
            topPanel.Children.Add(ControlBuilder.Separators.CreateHorizontalSeparator());
            topPanel.Children.Add(mContributorsHeaderPanel);
            return topPanel;
        }

        MergeToolInfo mMergeToolInfo;
        MergeCalculator mMergeCalculator;

        ConflictModifier mConflictModifier;

        MergetoolToolbar mToolbarPanel;
        NavigationPanel mNavigationPanel;
        ContributorsHeaderPanel mContributorsHeaderPanel;
        ConflictResolutionPanel mConflictResolutionPanel;
        MergePanel mMergePanel;

        /// <summary>
        /// Starts true, so the exit prompt warns about unsaved work until the first successful
        /// save.
        /// </summary>
        bool mChanged = true;
        /// <summary>
        /// Set just before a deliberate Close so that the Closing handler skips its prompt.
        /// </summary>
        bool mbCloseWithoutConfirmation = false;
        /// <summary>
        /// True while SetConflictsInfo replaces the result text; both document handlers then ignore
        /// the change.
        /// </summary>
        bool mbIsSettingResultContent = false;
        /// <summary>
        /// True while SelectConflict runs, so edits made by the ConflictModifier are not counted as
        /// typing.
        /// </summary>
        bool mbIsSelectingConflict = false;

        /// <summary>
        /// Destination of the merged result. Empty or null means AskForSaveFileNameIfNotSet shows a
        /// dialog before any save.
        /// </summary>
        string mSaveFileName;

        /// <summary>
        /// Reads size, modification date and permissions for each contributor file shown in the
        /// header panel.
        /// </summary>
        readonly FilePropertiesReader mPropReader =
            new FilePropertiesReader(
                FileProperties.Size |
                FileProperties.ModificationDate |
                FileProperties.Permissions);

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;
        const int MIN_WINDOW_WIDTH = 700;
        const int MIN_WINDOW_HEIGHT = 400;
        /// <summary>
        /// Interval given to the modal waiter used for the merge calculation.
        /// </summary>
        const int TIMER_INTERVAL = 10;
        const string MERGE_WINDOW_SECTION = "xmergewindow";
    }
}
