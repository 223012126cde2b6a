/*
 * Hosts an interactive three-way semantic merge in one window and keeps its panels in step with a
 * MergeController. The constructor builds the layout and then starts a background merge
 * calculation. When that finishes, the outline and options are filled, and a second background
 * pass computes the drawing data before the merge panel, texts, conflicts and navigation are
 * shown. Panels call back into the window through the listener interfaces it implements. Each
 * callback changes the controller first and then refreshes the outline, result and navigation.
 * Closing asks the user whether to save, unless a save-and-exit is already running.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Reactive;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.Threading;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using log4net;

using XDiffGui.Semantic;
using XDiffGui.Options;

using MergetoolGui;
using XMergeAvalonia;

using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.ToolBar;
using SemanticMergeAvalonia.Options;
using SemanticMergeAvalonia.Outline;
using SemanticMergeAvalonia.Scroll;
using SemanticMergeAvalonia.Preferences;

using Codice.CM.Common;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.VisualDiff;
using Codice.CM.SemanticMerge.Options;

using Codice.Tree;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using Codice.Utils;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

using PlasticGui;
using PlasticGui.EventTracking;

using GetMergetoolShortcut = MergetoolGui.Merge.GetMergetoolShortcut;
using Language = XDiffGui.Options.Language;
using OptionsContextMenuButton = SemanticMergeAvalonia.Options.OptionsContextMenuButton;

namespace SemanticMergeAvalonia.Merge
{
    public class MergeWindow : PlasticWindowBase,
        IConflictResolver, 
        IConfigurationSaver, 
        IComparisonMethodListener, 
        ISyntaxHighlightListener, 
        IEncodingListener, 
        IFontFamilyChangeListener, 
        IExplanationUpdater, 
        IConflictsNavigator, 
        IDiffMatcher, 
        ITextToolLauncher, 
        IMultiFileUpdater, 
        IFileNavigator,
        IProcessAllMerges,
        OptionsContextMenuButton.IMergeWindowActions,
        AppTheme.IChangeListener
    {
        /// <summary>
        /// Set while a save-and-exit chosen in the exit prompt is pending. It lets the next Close
        /// pass the closing handler without asking again, and DelayedSave clears it in its finally
        /// block.
        /// </summary>
        bool mSavingBeforeClose = false;

        /// <summary>
        /// Internal read-only accessors expose the components that BuildComponents and the merge
        /// steps create.
        /// </summary>
        internal OptionsContextMenuButton TestingOptionsMenu
        {
            get { return mOptionsContextMenuButton; }
        }

        internal SemanticMergeAvalonia.ToolBar.NavigationPanel NavigationPanel
        {
            get { return mNavigationPanel; }
        }

        internal Button SaveAndExitButton
        {
            get { return mSaveAndExitButton; }
        }

        internal VisualDiffWindow VisualDiffWindow
        {
            get { return mVisualDiffWindow; }
        }

        internal OutlinePanel OutlinePanel
        {
            get { return mOutlinePanel; }
        }

        internal ParsingErrorsPanel TestingParsingErrorsPanel
        {
            get { return mParsingErrorsPanel; }
        }

        internal MergeController MergeController
        {
            get { return mController; }
        }

        internal MergePanel MergePanel
        {
            get { return mMergePanel; }
        }

        /// <summary>
        /// Wraps the click and closing handlers registered below. The same catcher unregisters them
        /// in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// Order matters here. The controller is stored before Initialize, because Initialize uses
        /// it for the title and to build the panels. Animations stay off until the first drawing
        /// pass has finished.
        /// </summary>
        public MergeWindow(MergeController mergeController)
            : base(PlasticWindowBase.ZoomResizeBehaviour.Default)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "semanticmerge window");

            mController = mergeController;

            mEventExceptionsCatcher.SetClosingEvent(this,
                MergeWindow_Closing);

            AnimationPreference.IsEnabled = false;

            // Save-and-exit runs through this runner with a delay of 250, so the save starts after
            // the closing handler has cancelled the current close.
            mDelayedSave = new DelayedActionRunner(
                250, DelayedSave);

            Initialize();

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Runs the controller's ProcessAllMerges on the waiter. Only if it reports that all merges
        /// finished are the pending-conflict outline and conflict views refreshed, with a conflict
        /// selected again.
        /// </summary>
        public void ProcessAllMerges()
        {
            bool hasAllMergesFinished = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(() =>
                {
                    hasAllMergesFinished = mController.ProcessAllMerges();
                },
                () =>
                {
                    if (!hasAllMergesFinished)
                        return;

                    FillOutlinePendingConflicts();
                    SetConflictsInfo(true);
                });
        }

        /// <summary>
        /// Called from the closing handler. The parsing errors panel exists only after SetErrors
        /// has found errors, so it is disposed with a null check. Preferences are saved last.
        /// </summary>
        public void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mNavigationPanel.Dispose();
            mMergePanel.Dispose();
            mOutlinePanel.Dispose();
            mParsingErrorsPanel?.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveAndExitButton,
                SaveAndExitButton_Click);

            mOptionsContextMenuButton.Dispose();

            mEventExceptionsCatcher.UnsetClosingEvent(this,
                MergeWindow_Closing);

            SaveSettings();            
        }

        /// <summary>
        /// Window size comes from the stored config, with 1024x768 as the defaults passed in, and
        /// the minimum size is applied after it. Components must exist before AsyncCalculateMerge
        /// starts, because its completion callbacks write into the panels.
        /// </summary>
        void Initialize()
        {
            Icon = PlasticImages.GetApplicationWindowIcon();
            Title = mController.GenerateTitle();

            WindowConfiguration.LoadWindowConfig(
                this, 
                DEFAULT_WIDTH,
                DEFAULT_HEIGHT,
                ToolConfig.GetSemanticMergeSettingsConfigFileName(),
                SEMANTICMERGE_WINDOW_SECTION);

            MinWidth = MIN_WINDOW_WIDTH;
            MinHeight = MIN_WINDOW_HEIGHT;

            BuildComponents();
            InitializeInputBindings();

            AsyncCalculateMerge();
        }

        void InitializeInputBindings()
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Shortcuts are checked in a fixed order, and the first match moves the navigation panel
        /// and returns without calling the base handler. Keys that match no merge shortcut go to
        /// the base window.
        /// </summary>
        protected override void OnKeyDown(
            KeyEventArgs keyEvent)
        {
            if (GetMergetoolShortcut.ForPreviousUnresolvedConflict().Matches(
                    keyEvent))
            {
                mNavigationPanel.PreviousUnsolvedConflict();
                return;
            }

            if (GetMergetoolShortcut.ForNextUnresolvedConflict().Matches(
                    keyEvent))
            {
                mNavigationPanel.NextUnsolvedConflict();
                return;
            }

            if (GetMergetoolShortcut.ForPreviousConflict().Matches(
                    keyEvent))
            {
                mNavigationPanel.PreviousConflict();
                return;
            }

            if (GetMergetoolShortcut.ForNextConflict().Matches(
                    keyEvent))
            {
                mNavigationPanel.NextConflict();
                return;
            }

            if (GetMergetoolShortcut.ForFirstConflict().Matches(keyEvent))
            {
                mNavigationPanel.FirstConflict();
                return;
            }

            if (GetMergetoolShortcut.ForLastConflict().Matches(keyEvent))
            {
                mNavigationPanel.LastConflict();
                return;
            }

            base.OnKeyDown(keyEvent);
        }

        void SaveSettings()
        {
            PreferencesStorer.Save();
        }

        /// <summary>
        /// Runs again whenever the comparison method or a contributor encoding changes.
        /// Save-and-exit is disabled until the drawing pass completes. Source and destination diffs
        /// are always rebuilt, but CalculateMerge and the result file are skipped while the
        /// controller still holds a MergeResult. On failure the button stays disabled and the error
        /// is shown.
        /// </summary>
        void AsyncCalculateMerge()
        {
            DisableSaveAndExitButton();
            ShowWaitingAnimation();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(() =>
                {
                    mController.BuildSrcDiffs();
                    mController.BuildDstDiffs();

                    if (IsMergeCalculated())
                        return;

                    mController.CalculateMerge();

                    PrintSemanticMergeResult.ToFile(
                        mController.ToolInfo.MergeInfoOutput,
                        mController.MergeResult);
                },
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        HideWaitingAnimation();
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    AfterMergeCalculated();
                });
        }

        /// <summary>
        /// Runs on completion of the merge calculation. The options menu gets the tool info, the
        /// outline is filled from the new merge, and then the drawing pass and the parsing error
        /// display start.
        /// </summary>
        async Task AfterMergeCalculated()
        {
            mOptionsContextMenuButton.SetInfo(mController.ToolInfo);

            FillOutlinePendingConflicts();
            FillOutlineDifferences();

            AsyncCalculateMergeDrawing();
            SetErrors();
        }

        /// <summary>
        /// Only the first entry of ItemContributors is used. The syntax language is chosen on the
        /// calling thread from the largest of the three contributor files and the destination
        /// file's extension, and it is applied once the drawing data exists.
        /// </summary>
        void AsyncCalculateMergeDrawing()
        {
            ItemContributors contributors =
                mController.ToolInfo.ItemContributors[0];

            Language language = SyntaxLanguageFactory.GetSyntaxLanguage(
                FileSizeCalculator.GetMaxFileSize(new string[]
                    {
                        contributors.Src.FileInfo.FileName,
                        contributors.Base.FileInfo.FileName,
                        contributors.Dst.FileInfo.FileName
                    }),
                Path.GetExtension(contributors.Dst.FileInfo.FileName));

            ShowWaitingAnimation();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(() =>
            {
                mController.CalculateMergeDrawing();
            },
            () =>
            {
                // The merge panel, editor options, language and contributor texts are set before
                // the exception is checked.
                InitMergePanel();
                EnableSaveAndExitButton();

                LoadTextEditorOptions();
                mMergePanel.SetSyntaxLanguage(language);

                SetContributorsInfo();

                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }

                SetConflictsInfo(true);
                // Animations switch on only after the first successful drawing pass; the
                // constructor turned them off.
                AnimationPreference.IsEnabled = true;

                // When the tool info asks for it, all merges are processed right after the first
                // display.
                if (!mController.ToolInfo.ProcessAllMerges)
                    return;

                ProcessAllMerges();
            });
        }

        void FillOutlinePendingConflicts()
        {
            mOutlinePanel.FillPendingConflicts(
                mController.GetConflictContainersForCurrentFile());
        }

        /// <summary>
        /// Cleared before refilling, because this runs again after every match, unmatch, file
        /// switch and restart.
        /// </summary>
        void FillOutlineDifferences()
        {
            mOutlinePanel.ClearDifferences();
            mOutlinePanel.FillDifferences(
                mController.GetContributors(),
                mController.GetSrcDiffInfo(),
                mController.GetDstDiffInfo(),
                mController.SolvedConflicts);
        }

        /// <summary>
        /// Pushes the trees, file names and the source, base and destination texts into the merge
        /// panel. The title is regenerated, since switching files changes the current contributors.
        /// </summary>
        void SetContributorsInfo()
        {
            mMergePanel.SetFileTrees(
                mController.MergeSource.Trees,
                mController.GetFileTrees());

            mMergePanel.ContributorsHeaderPanel.SetFileNames(
                mController.GetContributors());

            mMergePanel.SetSrcTextBoxText(mController.SrcText);
            mMergePanel.SetBaseTextBoxText(mController.BaseText);
            mMergePanel.SetDstTextBoxText(mController.DstText);

            Title = mController.GenerateTitle();
        }

        /// <summary>
        /// The result box is made editable only once no unsolved conflicts remain, and nothing here
        /// makes it read-only again.
        /// </summary>
        void SetResultInfo()
        {
            mMergePanel.SetFileTrees(
                mController.MergeSource.Trees,
                mController.GetFileTrees());

            if (mController.NumUnsolvedConflicts == 0)
                mMergePanel.SetResultTextBoxEditable();

            mMergePanel.SetResultTextBoxText(mController.GetResultText());
        }

        /// <summary>
        /// Refreshes the result, drawing data, synced declarations and navigation from the
        /// controller, and logs the elapsed ticks. When selectConflict is true, the selection is
        /// queued one step below render priority, so it follows the pending render work of the
        /// panels just updated.
        /// </summary>
        void SetConflictsInfo(bool selectConflict)
        {
            int start = Environment.TickCount;

            SetResultInfo();

            mMergePanel.SetDrawingInfo(mController.DrawingInfo);
            mMergePanel.UpdateInfoForSyncedDeclaration(
                 mController.GetConflictsForCurrentFile(),
                 mController.GetSrcDiffsForCurrentFile(),
                 mController.GetDstDiffsForCurrentFile());

            mNavigationPanel.UpdateConflicts(
                mController.GetConflictContainers(),
                mController.NumUnsolvedConflicts,
                mController.DrawingInfo.Mapping,
                mController.GetResultTree());

            if (selectConflict)
            {
                PlasticDispatcher.InvokeAsync(
                    () => { mNavigationPanel.SelectConflict(); },
                    DispatcherPriority.Render-1);
            }

            mLog.DebugFormat("SetConflictsInfo time {0} ms",
                Environment.TickCount - start);
        }

        /// <summary>
        /// The panel is created only the first time errors appear, in row 2. After that, every call
        /// updates the existing panel with the current error container, even when it is now empty.
        /// </summary>
        void SetErrors()
        {
            if (mParsingErrorsPanel != null)
            {
                mParsingErrorsPanel.UpdateErrors(
                    mController.MergeSource.ErrorContainer);
                return;
            }

            if (!mController.MergeSource.HasErrors)
                return;

            mParsingErrorsPanel = new ParsingErrorsPanel(
                this,
                ErrorsType.MergeErrors,
                mController.MergeSource.ErrorContainer,
                this);

            Grid.SetRow(mParsingErrorsPanel, PARSING_ERRORS_PANEL_ROW);
            mMainGrid.Children.Add(mParsingErrorsPanel);
        }

        #region AppTheme.IChangeListener
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mMergePanel.OnAppThemeChanged(theme);
        }
        #endregion

        #region IMultiFileUpdater

        /// <summary>
        /// The file to show is taken from the first conflict in the container.
        /// </summary>
        void IMultiFileUpdater.UpdateFile(ConflictContainer currentConflict)
        {
            string fileName = MultiFileController.GetReferenceFileName(
                currentConflict.ConflictList[0]);

            UpdateFile(fileName);
        }

        /// <summary>
        /// When the controller reports that it did not switch to the file, nothing is refreshed.
        /// Otherwise the outline, drawing info, texts and conflicts are rebuilt, but no conflict is
        /// reselected, so the navigation keeps its position.
        /// </summary>
        void UpdateFile(string currentFile)
        {
            if (!mController.UpdateFile(currentFile))
                return;

            FillOutlinePendingConflicts();
            FillOutlineDifferences();

            mController.CalculateDrawingInfo();
            SetContributorsInfo();
            SetConflictsInfo(false);
        }

        #endregion

        #region IConflictsNavigator

        /// <summary>
        /// Marks the conflict in both views. The merge panel also learns whether the container
        /// still has unsolved conflicts.
        /// </summary>
        void IConflictsNavigator.SetCurrentConflict(
            ConflictContainer conflict,
            CurrentConflictContributorDeclarationRanges contributorRanges,
            DeclarationRange resultRange)
        {
            mMergePanel.SetCurrentConflict(
                contributorRanges,
                resultRange,
                conflict.HasUnsolvedConflicts());

            mOutlinePanel.SetCurrentConflict(conflict);
        }

        #endregion

        #region IConfigurationSaver

        void IConfigurationSaver.SaveConfiguration(
            SemanticToolInfo newConfiguration)
        {
            SaveConfiguration(newConfiguration);
        }

        #endregion

        #region IConflictResolver

        /// <summary>
        /// The refresh is queued on the dispatcher, and Wait blocks the caller until the outline
        /// and conflict views show the resolution.
        /// </summary>
        void IConflictResolver.ResolveConflict(
            Conflict conflict,
            ResolveConflictAction action,
            params string[] renameParams)
        {
            mController.ResolveConflict(
                conflict,
                action,
                renameParams);

            PlasticDispatcher.InvokeAsync(
                () =>
                {
                    FillOutlinePendingConflicts();
                    SetConflictsInfo(true);
                }).Wait();
        }

        #endregion

        #region IDiffMatcher

        /// <summary>
        /// Match and UnMatch follow the same pattern: change the controller's pairing, rebuild both
        /// outline lists, then refresh the conflicts and select one.
        /// </summary>
        void IDiffMatcher.Match(
            Contributor contributor,
            Difference source,
            Difference target)
        {
            mController.Match(contributor, source, target);

            FillOutlinePendingConflicts();
            FillOutlineDifferences();

            SetConflictsInfo(true);
        }

        void IDiffMatcher.UnMatch(
            Contributor contributor,
            DiffChanged diff)
        {
            mController.Unmatch(contributor, diff);

            FillOutlinePendingConflicts();
            FillOutlineDifferences();
            SetConflictsInfo(true);
        }

        #endregion

        /// <summary>
        /// The next-conflict message needs the unsolved count. With zero unsolved conflicts the
        /// current explanation is left unchanged instead of being replaced.
        /// </summary>
        void IExplanationUpdater.UpdateExplanation(
            GUIOption option)
        {
            if (option == GUIOption.NextConflictToResolveMessage)
            {
                if (mController.NumUnsolvedConflicts > 0)
                    mBottomMessagePanel.SetExplanation(
                        OptionDescriptionBuilder.GetDescription(option,
                            mController.NumUnsolvedConflicts));

                return;
            }

            mBottomMessagePanel.SetExplanation(
                OptionDescriptionBuilder.GetDescription(option));
        }

        /// <summary>
        /// The new configuration is written to the config file before anything is asked. When a
        /// restart is needed and the user declines, the file stays saved but the controller keeps
        /// its old settings. When no restart is needed, the changes are applied without a prompt.
        /// </summary>
        void SaveConfiguration(SemanticToolInfo newConfiguration)
        {
            SemanticConfigFile configFile = new SemanticConfigFile(
                ToolConfig.GetSemanticMergeConfigFileName());

            configFile.Save(newConfiguration);

            bool bShouldRestartMerge = mController
                .IsRestartNeededAfterConfigurationChanges(
                    newConfiguration);

            bool bConfirmedMergeRestart = 
                bShouldRestartMerge &&
                ConfirmRestartMergeWithConfigChanges();

            if (bShouldRestartMerge && !bConfirmedMergeRestart)
                return;

            mController.ApplyConfigurationChanges(newConfiguration);

            if (bShouldRestartMerge)
                RestartMerge();
        }

        void IExplanationUpdater.RestoreExplanation()
        {
            mBottomMessagePanel.SetExplanation(string.Empty);
        }

        /// <summary>
        /// The chosen method is persisted and the merge is recalculated. If the controller still
        /// holds a result, only the diffs are rebuilt.
        /// </summary>
        void IComparisonMethodListener.OnComparisonMethodChanged(
            ComparisonMethodTypes type)
        {
            ComparisonMethodConfiguration.Save(type);
            AsyncCalculateMerge();
        }

        void ITextToolLauncher.LaunchTextTool()
        {
            RunTextMerge();
        }

        void ISyntaxHighlightListener.OnSyntaxHighlightChanged(
            string languageString)
        {
            Language language = LanguageString.FromString(languageString);
            mMergePanel.SetSyntaxLanguage(language);
        }

        /// <summary>
        /// Returns true in every case. A change to the result encoding goes through a cloned tool
        /// info and SaveConfiguration, so it is persisted and may prompt for a restart. A
        /// contributor encoding is set directly on the first item's file info, and then the merge
        /// is recalculated. A contributor value the switch does not handle still triggers the
        /// recalculation.
        /// </summary>
        bool IEncodingListener.OnEncodingChanged(
            TextBoxContributor contributor,
            Encoding encoding)
        {
            if (contributor == TextBoxContributor.Result)
            {
                SemanticToolInfo info = mController.ToolInfo.Clone();

                info.UserResultEncoding = encoding;

                SaveConfiguration(info);
                return true;
            }

            ItemContributors itemContributors = mController.ToolInfo.
                ItemContributors[0];

            switch (contributor)
            {
                case TextBoxContributor.BasePlasticResult:
                    itemContributors.Base.FileInfo.Encoding = encoding;
                    break;
                case TextBoxContributor.SrcPlasticResult:
                    itemContributors.Src.FileInfo.Encoding = encoding;
                    break;
                case TextBoxContributor.DstPlasticResult:
                    itemContributors.Dst.FileInfo.Encoding = encoding;
                    break;
            }

            AsyncCalculateMerge();
            return true;
        }

        /// <summary>
        /// The font is resolved as a text editor font, applied to the merge panel, and its name is
        /// saved in the shared GUI configuration.
        /// </summary>
        void IFontFamilyChangeListener.OnFontFamilyChanged(
            string newFontFamily)
        {
            FontFamily fontFamily = ThemeFontFamilies.GetFromName(
                newFontFamily,
                ThemeFontFamilies.Name.TextEditor);

            mMergePanel.SetFontFamily(fontFamily);

            PlasticGuiConfig.Get().Configuration.TextEditorFontFamily =
                fontFamily.Name;
            PlasticGuiConfig.Get().Save();
        }

        /// <summary>
        /// The same five editor settings feed both the options menu and the merge panel, so the
        /// menu's checked state matches what the editors show.
        /// </summary>
        void LoadTextEditorOptions()
        {
            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            mOptionsContextMenuButton.OptionsSubMenu.TextEditorOptionsMenu.SetOptions(
                config.EditorOptionsShowWhiteSpaces,
                config.EditorOptionsConvertTabsToSpaces,
                config.EditorOptionsShowEOL,
                config.EditorOptionsTabSize,
                config.EditorOptionsColumnGuides);

            mMergePanel.SetTextEditorOptions(
                config.EditorOptionsShowWhiteSpaces,
                config.EditorOptionsConvertTabsToSpaces,
                config.EditorOptionsShowEOL,
                config.EditorOptionsTabSize,
                config.EditorOptionsColumnGuides);
        }

        void IFileNavigator.GoToDeclarationOnLeft(Declaration declaration)
        {
            GoToDeclaration(declaration);
        }

        void IFileNavigator.GoToDeclarationOnRight(Declaration declaration)
        {
            GoToDeclaration(declaration);
        }

        /// <summary>
        /// The start line is read before UpdateFile, which may switch the displayed file. The side
        /// is then chosen against the trees of the now-current file. The current conflict is
        /// reselected only if the declaration belongs to it.
        /// </summary>
        void GoToDeclaration(Declaration declaration)
        {
            int linenoSrc = declaration.LocationSpan.StartLine;

            UpdateFile(declaration.FileName);

            SyncDeclarationFrom from =
                GetSyncDeclarationFrom(declaration,
                    mController.GetFileTrees());

            mMergePanel.SyncDeclaration(from, linenoSrc);

            if (ShouldBeUpdateCurrentConflict(declaration))
                mNavigationPanel.CurrentConflict();
        }

        /// <summary>
        /// When the user cancels in the exit prompt, or chooses to save first, the close is
        /// cancelled. A pending save-and-exit skips the prompt. Otherwise the window layout is
        /// saved and the window is disposed.
        /// </summary>
        void MergeWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!mSavingBeforeClose && !AskForExit())
            {
                e.Cancel = true;
                return;
            }

            WindowConfiguration.SaveWindowConfig(
                this,
                ToolConfig.GetSemanticMergeSettingsConfigFileName(),
                SEMANTICMERGE_WINDOW_SECTION);

            Dispose();
        }

        /// <summary>
        /// Hovering the save-and-exit button shows its own explanation, and any other source shows
        /// the generic one.
        /// </summary>
        void Control_PointerEntered(
            object sender,
            PointerEventArgs args)
        {
            object source = args.Source;
            GUIOption option = GUIOption.ExplanationToShow;

            if (source == mSaveAndExitButton)
                option = GUIOption.SaveResult;

            ((IExplanationUpdater)this).UpdateExplanation(option);
        }

        void Control_PointerExited(
            object sender,
            PointerEventArgs args)
        {
            ((IExplanationUpdater)this).RestoreExplanation();
        }

        /// <summary>
        /// With unsolved conflicts left, this only calls Close, which goes through the exit prompt.
        /// With none left, the result is saved first, and the window closes only if the save went
        /// through.
        /// </summary>
        async void SaveAndExitButton_Click(
            object sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                if (mController.NumUnsolvedConflicts != 0)
                {
                    Close();
                    return;
                }

                if (!await SaveResult())
                    return;

                Close();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Every call creates a new visual diff window from the current trees and diffs, and the
        /// field keeps only the latest one.
        /// </summary>
        void OptionsContextMenuButton.IMergeWindowActions.ShowVisualMerge()
        {
            mVisualDiffWindow = new VisualDiffWindow(
                mController.ToolInfo,
                mController.HeaderPrinter,
                mController.MergeSource.SrcTree,
                mController.MergeSource.DstTree,
                mController.MergeSource.BaseTree,
                mController.SrcDiffs,
                mController.DstDiffs,
                mController.DifferencesExecutor);

            mVisualDiffWindow.Show();
        }

        /// <summary>
        /// Close is queued on the dispatcher, so this also works when the menu action runs it
        /// inside the waiter's work delegate.
        /// </summary>
        void RunTextMerge()
        {
            if (!mController.ExecuteExternalMergeTool())
                return;

            PlasticDispatcher.InvokeAsync(this.Close);
        }

        void OptionsContextMenuButton.IMergeWindowActions.RunTextMerge()
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
            () =>
            {
                RunTextMerge();
            },
            () =>
            {
                if (waiter.Exception == null)
                    return;

                ExceptionsHandler.HandleException(waiter.Exception);
            });
        }

        void OptionsContextMenuButton.IMergeWindowActions.RestartMerge()
        {
            if (!ConfirmRestartMerge(string.Empty))
                return;

            RestartMerge();
        }

        /// <summary>
        /// A null message from the controller means the window can close without asking. Choosing
        /// save-and-exit cancels this close and starts the delayed save, which closes the window
        /// again after a successful save.
        /// </summary>
        bool AskForExit()
        {
            string message = mController.GetAskForExitMessage();

            if (message == null)
                return true;

            ExitResultTypes result = AskForExit(message);

            if (result == ExitResultTypes.CancelExit)
                return false;

            if (result == ExitResultTypes.SaveAndExit)
            {
                mSavingBeforeClose = true;
                mDelayedSave.Run();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the result checker reports a null result. Otherwise manual edits from
        /// the result editor are handed to the controller before the result is saved, so typed
        /// changes reach the saved output.
        /// </summary>
        async Task<bool> SaveResult()
        {
            if (await ResultFileChecker.IsNullResult(
                    mController,
                    false,
                    new GetResultFileDialog(this)))
            {
                return false;
            }

            mController.SaveResultFileManualEdition(
                mMergePanel.GetResultContent());
            mController.SaveResult();

            return true;
        }

        /// <summary>
        /// The merge source is read on the calling thread before the restart runs on the waiter.
        /// After success, every view is rebuilt in the same order as the first display, including
        /// the parsing errors.
        /// </summary>
        void RestartMerge()
        {
            SemanticMergeSource mergeSource = mController.
                GetSemanticMergeSource();

            ShowWaitingAnimation();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(() =>
            {
                mController.RestartMerge(mergeSource);
            },
            () =>
            {
                HideWaitingAnimation();

                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }

                SetContributorsInfo();
                FillOutlinePendingConflicts();
                FillOutlineDifferences();
                SetConflictsInfo(true);
                SetErrors();
            });
        }

        /// <summary>
        /// Cancel maps to CancelExit and No maps to ExitWithoutSaving. Any other response, such as
        /// Yes, maps to SaveAndExit.
        /// </summary>
        ExitResultTypes AskForExit(string message)
        {
            GuiMessage.GuiMessageResponseButton result = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmExitTitle),
                message,
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.SaveAndExitButton),
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.DontSaveButton),
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.CancelButton));

            if (result == GuiMessage.GuiMessageResponseButton.Cancel)
                return ExitResultTypes.CancelExit;

            if (result == GuiMessage.GuiMessageResponseButton.No)
                return ExitResultTypes.ExitWithoutSaving;

            return ExitResultTypes.SaveAndExit;
        }

        bool ConfirmRestartMergeWithConfigChanges()
        {
            string headerMessage = SemanticLocalization.GetString(
                SemanticLocalization.Name.ConfigurationHasChangedMessage);

            return ConfirmRestartMerge(headerMessage);
        }

        /// <summary>
        /// A null message from the controller means no confirmation is needed. The header is
        /// prefixed to the message without a separator; RestartMerge passes an empty header.
        /// </summary>
        bool ConfirmRestartMerge(string headerMessage)
        {
            string message = mController.GetRestartAskForConfirmationMessage();

            if (message == null)
                return true;

            return GuiMessage.ShowYesNoQuestion(
                SemanticLocalization.GetString(
                    SemanticLocalization.Name.RestartMergeQuestionTitle),
                headerMessage + message);
        }

        /// <summary>
        /// True only when a current conflict exists, the outline contains it, and one of its
        /// conflicts has this declaration on the source or destination side (compared with ==).
        /// </summary>
        bool ShouldBeUpdateCurrentConflict(Declaration declaration)
        {
            ConflictContainer conflict = mNavigationPanel.GetCurrentConflict();

            if (conflict == null)
                return false;

            if (!mOutlinePanel.ContainsConflict(conflict))
                return false;

            foreach (Conflict currentConflict in conflict.ConflictList)
            {
                if (currentConflict.SrcDiff.Declaration == declaration ||
                    currentConflict.DstDiff.Declaration == declaration)
                {
                    return true;
                }
            }

            return false;
        }

        bool IsMergeCalculated()
        {
            return mController.MergeResult != null;
        }

        void ShowWaitingAnimation()
        {
        }

        void HideWaitingAnimation()
        {
        }

        /// <summary>
        /// Runs after every drawing pass. The Contains check makes sure the merge panel is added to
        /// body column 2 only once.
        /// </summary>
        void InitMergePanel()
        {
            HideWaitingAnimation();

            Panel mergePanel = mMergePanel.GetPanel();

            if (!mBodyPanel.Children.Contains(mergePanel))
            {
                Grid.SetColumn(mergePanel, BODY_PANEL_COLUMN);
                mBodyPanel.Children.Add(mergePanel);
            }

            mOutlinePanel.SetDiffCodeSelectors();
        }

        void DisableSaveAndExitButton()
        {
            mSaveAndExitButton.IsEnabled = false;
        }

        void EnableSaveAndExitButton()
        {
            mSaveAndExitButton.IsEnabled = true;
        }

        bool IsCurrentBodyPanel(Panel panel)
        {
            return panel.Parent != null;
        }

        /// <summary>
        /// Rows are added in this order: contributor errors, toolbar, comparison errors, body,
        /// notification, extra info, visual diff name, option info. So the toolbar is at index 1,
        /// the parsing errors at 2, the body at 3, and the bottom message panel at 7, the last row.
        /// Only the body row is star-sized and takes the remaining height.
        /// </summary>
        void BuildComponents()
        {
            int start = Environment.TickCount;

            mMainGrid = new Grid();

            RowDefinition toolbarRow = new RowDefinition();
            RowDefinition errorsContributor = new RowDefinition();
            RowDefinition errorsComparisonMethodRow = new RowDefinition();
            RowDefinition bodyRow = new RowDefinition();
            RowDefinition notificationMessageRow = new RowDefinition();
            mExtraInfoRow = new RowDefinition();
            RowDefinition visualDiffNameRow = new RowDefinition();
            RowDefinition optionInfoRow = new RowDefinition();

            toolbarRow.Height = GridLength.Auto;
            errorsContributor.Height = GridLength.Auto;
            errorsComparisonMethodRow.Height = GridLength.Auto;
            bodyRow.Height = new GridLength(1, GridUnitType.Star);
            notificationMessageRow.Height = GridLength.Auto;
            mExtraInfoRow.Height = GridLength.Auto;
            visualDiffNameRow.Height = GridLength.Auto;
            optionInfoRow.Height = GridLength.Auto;

            mMainGrid.RowDefinitions.Add(errorsContributor);
            mMainGrid.RowDefinitions.Add(toolbarRow);
            mMainGrid.RowDefinitions.Add(errorsComparisonMethodRow);
            mMainGrid.RowDefinitions.Add(bodyRow);
            mMainGrid.RowDefinitions.Add(notificationMessageRow);
            mMainGrid.RowDefinitions.Add(mExtraInfoRow);
            mMainGrid.RowDefinitions.Add(visualDiffNameRow);
            mMainGrid.RowDefinitions.Add(optionInfoRow);

            mToolbarPanel = BuildToolbarPanel();
            // The body panel must be built after the toolbar panel, because BuildBodyPanel uses
            // the outline panel created in BuildToolbarPanel.
            mBodyPanel = BuildBodyPanel();
            mBottomMessagePanel = new BottomMessagePanel();

            Grid.SetRow(mToolbarPanel, TOOLBAR_PANEL_ROW);
            Grid.SetRow(mBodyPanel, BODY_PANEL_ROW);

            Grid.SetRow(mBottomMessagePanel,
                NOTIFICATION_MESSAGE_PANEL_ROW);

            mMainGrid.Children.Add(mToolbarPanel);
            mMainGrid.Children.Add(mBodyPanel);
            mMainGrid.Children.Add(mBottomMessagePanel);

            Content = mMainGrid;

            mLog.DebugFormat("BuildComponents time {0} ms",
                Environment.TickCount - start);
        }

        /// <summary>
        /// The source file name is checked first. For example, if the source and destination trees
        /// both name Foo.cs, a declaration in Foo.cs maps to Src. A name matching neither tree
        /// gives Other.
        /// </summary>
        static SyncDeclarationFrom GetSyncDeclarationFrom(
            Declaration declaration,
            Codice.CM.SemanticMerge.SemanticMergeSource.FileTrees fileTrees)
        {
            if (declaration.FileName == fileTrees.Src.Declaration.FileName)
                return SyncDeclarationFrom.Src;

            if (declaration.FileName == fileTrees.Dst.Declaration.FileName)
                return SyncDeclarationFrom.Dst;

            return SyncDeclarationFrom.Other;
        }

        Panel BuildToolbarPanel()
        {
            StackPanel toolbarPanel = new StackPanel();
            toolbarPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Toolbar);
            toolbarPanel.Orientation = Orientation.Vertical;

            DockPanel toolbarDockPanel = new DockPanel();
            toolbarDockPanel.Margin = ControlBuilder.Margin.DefaultAll;

            // Creation order matters: the merge and outline panels take the navigation panel, and
            // the outline panel also takes the merge panel. The navigation panel gets the merge
            // panel as its synchronizer only after both exist.
            mNavigationPanel = new SemanticMergeAvalonia.ToolBar.NavigationPanel(
                this,
                this);

            mMergePanel = new MergePanel(
                this,
                mNavigationPanel,
                this,
                mController.HeaderPrinter,
                DiffAvalonia.Semantic.IconPrinters.IconPrinterFactory.CreateIconPrinter(
                    mController.ToolInfo.FileLanguage),
                this,
                mController,
                mController.ToolInfo,
                mController.DifferencesExecutor,
                this);

            mNavigationPanel.SetDeclarationSynchronizer(mMergePanel);

            mOutlinePanel = new OutlinePanel(
                this,
                this,
                mController.HeaderPrinter,
                mController.ToolInfo,
                mController.DifferencesExecutor,
                this,
                mNavigationPanel,
                mMergePanel,
                this,
                this);

            mOptionsContextMenuButton = new OptionsContextMenuButton(
                this,
                this,
                this,
                this,
                this,
                this,
                mController.ToolInfo);

            StackPanel toolbarLeftPanel = new StackPanel();
            toolbarLeftPanel.Orientation = Orientation.Horizontal;

            mSaveAndExitButton = ControlBuilder.Buttons.CreatePrimaryButton(
                 SemanticLocalization.GetString(
                     SemanticLocalization.Name.SaveAndExitButton));
            mSaveAndExitButton.Margin = new Thickness(2, 0, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(mSaveAndExitButton,
                SaveAndExitButton_Click);

            Panel verticalSeparator =
                ControlBuilder.Separators.CreateVerticalSeparator();

            verticalSeparator.Margin = new Thickness(15, 3);

            toolbarLeftPanel.Children.Add(mSaveAndExitButton);
            toolbarLeftPanel.Children.Add(verticalSeparator);

            toolbarLeftPanel.Children.Add(mNavigationPanel);

            Panel toolbarRightButtonsPanel = BuildRightButtonsPanel();

            toolbarDockPanel.AddChildren(null,
                new StackPanel[]
                    {
                        toolbarLeftPanel,
                    },
                null,
                new Control[]
                    {
                        toolbarRightButtonsPanel,
                        mOptionsContextMenuButton.GetButton()
                    });

            toolbarPanel.Children.Add(toolbarDockPanel);
            toolbarPanel.Children.Add(
                ControlBuilder.Separators.CreateHorizontalSeparator());

            return toolbarPanel;
        }

        /// <summary>
        /// The outline column starts at zero width, and the outline panel receives that column, the
        /// splitter column and the splitter so it can size them itself. The merge panel column has
        /// the default star width and stays empty until InitMergePanel adds the merge panel.
        /// </summary>
        Grid BuildBodyPanel()
        {
            Grid bodyPanel = new Grid();
            ColumnDefinition outlinePanelColumn = new ColumnDefinition();
            ColumnDefinition gridSplitterColumn = new ColumnDefinition();
            
            ColumnDefinition mergePanelColumn = new ColumnDefinition();

            outlinePanelColumn.Width = new GridLength(0);
            gridSplitterColumn.Width = GridLength.Auto;
            
            bodyPanel.ColumnDefinitions.Add(outlinePanelColumn);
            bodyPanel.ColumnDefinitions.Add(gridSplitterColumn);
            bodyPanel.ColumnDefinitions.Add(mergePanelColumn);

            GridSplitter verticalSplitter =
               ControlBuilder.Splitters.CreateVerticalSplitter();

            verticalSplitter.IsVisible = true;

            mOutlinePanel.BuildComponents(
                outlinePanelColumn,
                gridSplitterColumn,
                verticalSplitter);

            Grid.SetColumn(mOutlinePanel, 0);
            Grid.SetColumn(verticalSplitter, 1);

            bodyPanel.Children.Add(mOutlinePanel);
            bodyPanel.Children.Add(verticalSplitter);           

            return bodyPanel;
        }

        Panel BuildRightButtonsPanel()
        {
            DockPanel rightButtonsDockPanel = new DockPanel();

            StackPanel rightButtonsPanel = new StackPanel();

            rightButtonsPanel.Spacing = 5.0;
            rightButtonsPanel.Orientation = Orientation.Horizontal;
            rightButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            rightButtonsDockPanel.AddChildren(
                 null,
                 null,
                 null,
                 rightButtonsPanel);

            return rightButtonsDockPanel;
        }

        Grid BuildExtraInfoGrid()
        {
            Grid grid = new Grid();

            RowDefinition closeButtonRow = new RowDefinition();
            closeButtonRow.Height = new GridLength(28, GridUnitType.Pixel);

            RowDefinition headerPanelRow = new RowDefinition();
            headerPanelRow.Height = new GridLength(1, GridUnitType.Star);

            Button closeMergeInfoButton = BuildCloseMergeInfoButton();
            Grid.SetRow(closeMergeInfoButton, 0);

            grid.RowDefinitions.Add(closeButtonRow);
            grid.RowDefinitions.Add(headerPanelRow);

            grid.Children.Add(closeMergeInfoButton);

            return grid;
        }

        Button BuildCloseMergeInfoButton()
        {
            mCloseMergeInfoButton = ControlBuilder.Buttons.CreateButton("X");
            mCloseMergeInfoButton.Width = CLOSE_MERGE_INFO_BUTTON_WIDTH;
            mCloseMergeInfoButton.Height = CLOSE_MERGE_INFO_BUTTON_HEIGHT;

            mCloseMergeInfoButton.Margin = new Thickness(
                0,
                CLOSE_MERGE_INFO_BUTTON_MARGIN_TOP,
                0,
                CLOSE_MERGE_INFO_BUTTON_MARGIN_BOTTOM);

            mCloseMergeInfoButton.HorizontalAlignment = HorizontalAlignment.Right;
            DockPanel.SetDock(mCloseMergeInfoButton, Dock.Right);

            return mCloseMergeInfoButton;
        }

        /// <summary>
        /// Runs from the delayed runner after the exit prompt. A successful save closes the window
        /// while the flag is still set, so the closing handler does not prompt again. The flag is
        /// reset in every case, including a failed or declined save.
        /// </summary>
        async void DelayedSave()
        {
            try
            {
                if (!await SaveResult())
                    return;

                Close();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
            finally
            {
                mSavingBeforeClose = false;
            }
        }

        static void WriteFileOnActivateForTesting(string file)
        {
            File.WriteAllText(file, "activated");
        }

        Grid mMainGrid;
        /// <summary>
        /// Null until SetErrors finds parsing errors.
        /// </summary>
        ParsingErrorsPanel mParsingErrorsPanel;
        Panel mToolbarPanel;
        BottomMessagePanel mBottomMessagePanel;
        Button mSaveAndExitButton;
        OptionsContextMenuButton mOptionsContextMenuButton;
        SemanticMergeAvalonia.ToolBar.NavigationPanel mNavigationPanel;
        OutlinePanel mOutlinePanel;
        Grid mBodyPanel;
        MergePanel mMergePanel;
        Button mCloseMergeInfoButton;
        RowDefinition mExtraInfoRow;
        VisualDiffWindow mVisualDiffWindow;

        readonly MergeController mController;

        readonly DelayedActionRunner mDelayedSave;

        const int TOOLBAR_LEFT_MARGIN = 2;
        const double CLOSE_MERGE_INFO_BUTTON_WIDTH = 22;
        const double CLOSE_MERGE_INFO_BUTTON_HEIGHT = 22;
        const double CLOSE_MERGE_INFO_BUTTON_MARGIN_TOP = 2;
        const double CLOSE_MERGE_INFO_BUTTON_MARGIN_BOTTOM = 4;
        /// <summary>
        /// Row and column indices into the grids built by BuildComponents and BuildBodyPanel. They
        /// must match the order in which those methods add the definitions.
        /// </summary>
        const int TOOLBAR_PANEL_ROW = 1;
        const int PARSING_ERRORS_PANEL_ROW = 2;
        const int BODY_PANEL_ROW = 3;
        const int NOTIFICATION_MESSAGE_PANEL_ROW = 7;
        const int BODY_PANEL_COLUMN = 2;
        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;
        const int MIN_WINDOW_WIDTH = 700;
        const int MIN_WINDOW_HEIGHT = 400;
        const string SEMANTICMERGE_WINDOW_SECTION = "semanticmergewindow";
        static readonly ILog mLog = LogManager.GetLogger("MergeWindow");
    }
}
