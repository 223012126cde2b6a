/*
 * Shows an annotate (blame) view of one file revision: a toolbar, a metadata text column, the file
 * text with line numbers, and a per-line properties pane below. The constructor builds every
 * control and hooks its events through one EventExceptionsCatcher, and Dispose undoes those hooks.
 * Refresh hands the current AnnotateViewParams to AnnotateViewOperations, which loads data in the
 * background and calls back into Fill and FillMetadata through IAnnotateView. The two editors are
 * kept in step in both directions: scrolling either one sets the other's vertical offset. Moving
 * the caret in either one selects an AnnotatedLine that drives the context menus, the highlight in
 * the metadata column and the properties pane.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.TextMate;
using AvaloniaEdit.Utils;
using Avalonia.Controls.Primitives;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using XDiffGui.Drawing;
using XDiffGui.Options;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;
using MergetoolGui;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using DiffAvalonia;
using DiffAvalonia.Options;
using DiffAvalonia.SyntaxHighlight;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// Besides being the view, this control is the listener for comparison-method and
    /// metadata-option changes, the diff launcher, and the menu-operation target that the context
    /// menus call back into.
    /// </summary>
    internal class AnnotateControl :
        DockPanel,
        AnnotateViewOperations.IAnnotateView,
        IComparisonMethodListener,
        IAnnotateMetadataOptionsListener,
        IDisposable,
        AppTheme.IChangeListener,
        IAnnotateDiffLauncher,
        IAnnotateViewMenuOperations
    {
        /// <summary>
        /// Context menu of the file-text editor, taken from its AnnotateTextViewContextMenu
        /// wrapper.
        /// </summary>
        internal Avalonia.Controls.ContextMenu DataMenu
        {
            get { return mDataContextMenu.Menu; }
        }

        /// <summary>
        /// The order here matters. Field initializers (mEventExceptionsCatcher and
        /// mNavigationHistory) run before this body, so the Create* helpers can hook events with
        /// them. The metadata options must be loaded before BuildComponents, because the context
        /// menus take them. The comparison menu must exist before InitComparisonMethod checks the
        /// saved method in it. No data is loaded here; a caller must call Refresh to fill the view.
        /// </summary>
        internal AnnotateControl(
            WorkspaceInfo wkInfo,
            Avalonia.Controls.Window window,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            OverlappedView overlappedView,
            OverlappedView annotateView,
            string cmPath,
            string localPath,
            NotifyStatusBar notifyStatusBar,
            IUpdateTitle updateTitle,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            // Records one use of the annotate feature against the repository each time a control
            // is built.
            TrackFeatureUseEvent.For(
                repSpec,
                "annotate");

            mWkInfo = wkInfo;
            mWindow = window;
            mUpdateTitle = updateTitle;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;

            mNotifyStatusBar = notifyStatusBar;   

            mOverlappedView = overlappedView;
            mAnnotateView = annotateView;

            // Bundles the revision being annotated; Refresh and the navigation handlers replace it
            // as the user moves between revisions.
            mViewParams = new AnnotateViewParams(repSpec, revInfo, cmPath, localPath);

            mGuiMessage = new PlasticGuiMessage(window);

            // Reads the persisted metadata options; OnMetadataOptionsChanged saves later edits
            // back.
            InitAnnotateMetadataOptions(out mAnnotateMetadataOptions);

            BuildComponents(
                mAnnotateMetadataOptions,
                refreshView,
                window,
                notifyStatusBar,
                out mNavigateBackButton,
                out mNavigateForwardButton,
                out mRefreshButton,
                out mComparisonMenu,
                out mDataTextView,
                out mTextMateInstallation,
                out mDataContextMenu,
                out mLineNumbersView,
                out mMetaDataTextView,
                out mMetadataSelectedLineBackgroundRenderer,
                out mMetaDataContextMenu,
                out mMetadataColumn,
                out mPropertiesView,
                out mProgressControls);

            InitComparisonMethod(
                mComparisonMenu,
                out mComparisonMethod);

            // Registers for theme changes so the syntax colouring follows the app theme; Dispose
            // removes this registration.
            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Hides the refresh and navigation buttons only; the options drop-down stays visible.
        /// </summary>
        public void HideToolbarButtons()
        {
            mRefreshButton.IsVisible = false;
            mNavigateBackButton.IsVisible = false;
            mNavigateForwardButton.IsVisible = false;
        }

        public AnnotateViewParams GetViewParams()
        {
            return mViewParams;
        }

        /// <summary>
        /// The title updater is optional; with a null one, title changes are ignored.
        /// </summary>
        public void UpdateTitle(string title)
        {
            if (mUpdateTitle == null)
                return;

            mUpdateTitle.UpdateTitle(title);
        }

        /// <summary>
        /// Enables back and forward from the navigation history, which the AnnotateViewOperations
        /// Refresh and Navigate calls keep up to date.
        /// </summary>
        public void UpdateNavigationButtons()
        {
            mNavigateBackButton.IsEnabled = mNavigationHistory.CanNavigateBack();
            mNavigateForwardButton.IsEnabled = mNavigationHistory.CanNavigateForward();
        }

        /// <summary>
        /// Reloads the revision currently shown, using the stored view params.
        /// </summary>
        public void Refresh(bool bAddRevToHistory = false)
        {
            Refresh(mViewParams, bAddRevToHistory);
        }

        /// <summary>
        /// The params are stored before the load starts, so Fill, the menus and later refreshes see
        /// the new CmPath and RevInfo. The comparison method goes as its enum name and the encoding
        /// comes from the GUI config. When bAddRevToHistory is true, the navigation history records
        /// the revision.
        /// </summary>
        public void Refresh(AnnotateViewParams viewParams, bool bAddRevToHistory)
        {
            mViewParams = viewParams;

            AnnotateViewOperations.Refresh(
                mWkInfo,
                mViewParams.RepSpec,
                mViewParams.RevInfo,
                mViewParams.CmPath,
                mViewParams.LocalPath,
                mComparisonMethod.ToString(),
                PlasticGuiConfig.Get().Configuration.Encoding,
                mAnnotateMetadataOptions,
                mProgressControls,
                this,
                mNavigationHistory,
                bAddRevToHistory);
        }

        /// <summary>
        /// Undoes the constructor in reverse. It stops listening to the theme, gives the overlapped
        /// host back its main view, and disposes TextMate and the line-number view. Each handler
        /// hooked in the Create* helpers is removed with the same catcher and delegate, because a
        /// mismatch would leave the handler attached. Last, it disposes the three menu wrappers.
        /// </summary>
        public void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mOverlappedView.ShowMainView();

            mTextMateInstallation.Dispose();
            mLineNumbersView.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mNavigateBackButton,
                NavigateBackButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mNavigateForwardButton, NavigateForwardButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click);

            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mDataTextView.TextArea.TextView,
                DataTextView_ScrollOffsetChanged);

            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mMetaDataTextView.TextArea.TextView,
                MetaDataTextView_ScrollOffsetChanged);

            mEventExceptionsCatcher.RemoveHandler(
                mDataTextView.TextArea,
                ContextRequestedEvent,
                DataTextView_ContextRequested);

            mEventExceptionsCatcher.UnsetCaretPositionChangedEvent(
                mDataTextView.TextArea,
                DataTextView_CaretPositionChanged);

            mEventExceptionsCatcher.RemoveHandler(
                mMetaDataTextView.TextArea,
                ContextRequestedEvent,
                MetaDataTextView_ContextRequested);

            mEventExceptionsCatcher.UnsetCaretPositionChangedEvent(
                mMetaDataTextView.TextArea,
                MetaDataTextView_CaretPositionChanged);

            mMetaDataContextMenu.Dispose();
            mDataContextMenu.Dispose();
            mComparisonMenu.Dispose();
        }

        /// <summary>
        /// Each change to Bounds recalculates the metadata column's MaxWidth. During construction
        /// Bounds is still empty, so the first real value is set here once layout gives the control
        /// a size.
        /// </summary>
        protected override void OnPropertyChanged(
            AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if(change.Property == Avalonia.Visual.BoundsProperty)
            {
                mMetadataColumn.MaxWidth = CalculateMetadataColumnMaxWidth();
            }
        }

        /// <summary>
        /// Forwards the new theme to TextMate so the file text is recoloured.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mTextMateInstallation.OnAppThemeChanged(theme);
        }

        /// <summary>
        /// Callback from AnnotateViewOperations with a loaded revision. The annotated lines are
        /// stored first because caret events index into them by line. The metadata text and column
        /// width come next, then the file text with its syntax language.
        /// </summary>
        void AnnotateViewOperations.IAnnotateView.Fill(AnnotateViewData data)
        {
            mAnnotatedLines = data.AnnotatedLines;

            ((AnnotateViewOperations.IAnnotateView)this).FillMetadata(
                data.Metadata);

            SetAnnotateText(
                data.Content,
                mDataTextView,
                mTextMateInstallation,
                mViewParams.CmPath);

            // The metadata editor's Tag carries the colour regions of the metadata text. Every
            // other region collection is empty because this view has no diff colouring.
            mMetaDataTextView.Tag = new TextBoxDrawingInfo(
                data.Metadata.Regions,
                new List<ColorTextRegion>(),
                new Dictionary<int, List<ColorInsideLineTextRegion>>(),
                new List<ColorTextRegion>(),
                new List<ColorTextRegion>(),
                new Dictionary<int, List<ColorInsideLineTextRegion>>(),
                new List<int>());
        }

        /// <summary>
        /// Measures the longest metadata line in the metadata editor's own font, so the column fits
        /// the widest entry. The Grid still clamps the result between MinWidth and MaxWidth.
        /// Example: text measured at 180 px gives 190 px, which the 250 px minimum raises to 250.
        /// </summary>
        void AnnotateViewOperations.IAnnotateView.FillMetadata(
            AnnotateMetadata metadata)
        {
            FormattedText ft = new FormattedText(
                metadata.LongestLineContent,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    mMetaDataTextView.FontFamily,
                    mMetaDataTextView.FontStyle,
                    mMetaDataTextView.FontWeight),
                mMetaDataTextView.FontSize,
                null);

            SetMetadataText(
                metadata.Content,
                mMetaDataTextView);

            mMetadataColumn.Width =
                new GridLength(ft.Width + 10, GridUnitType.Pixel);
        }

        /// <summary>
        /// The caret column and line are the AvaloniaEdit values, counted from 1. Callers that need
        /// zero-based values subtract 1, as ShowSemanticHistory does.
        /// </summary>
        int AnnotateViewOperations.IAnnotateView.GetCurrentColumn()
        {
            return mDataTextView.TextArea.Caret.Column;
        }

        int AnnotateViewOperations.IAnnotateView.GetCurrentLine()
        {
            return mDataTextView.TextArea.Caret.Line;
        }

        /// <summary>
        /// Applies the method picked in the options menu. It updates the check marks, persists the
        /// choice in the GUI config, and reloads the annotation without adding a history entry.
        /// </summary>
        void IComparisonMethodListener.OnComparisonMethodChanged(ComparisonMethodTypes comparisonMethod)
        {
            mComparisonMethod = comparisonMethod;
            mComparisonMenu.UpdateIsCheckedValueForMenuItems(comparisonMethod);

            PlasticGuiConfig.Get().Configuration.ComparisonMethod = comparisonMethod.ToString();
            PlasticGuiConfig.Get().Save();

            Refresh(false);
        }

        /// <summary>
        /// Persists the new options and rebuilds only the metadata column from the lines cached by
        /// the last Fill. The file text is not reloaded.
        /// </summary>
        void IAnnotateMetadataOptionsListener.OnMetadataOptionsChanged(
            AnnotateMetadataOptions newOptions)
        {
            mAnnotateMetadataOptions = newOptions;
            AnnotateViewOperations.Metadata.Options.Save(newOptions);
            AnnotateViewOperations.Metadata.Refresh(
                mAnnotatedLines, mAnnotateMetadataOptions, this);
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            Refresh(false);
        }

        /// <summary>
        /// Navigation goes through AnnotateViewOperations, which moves in mNavigationHistory and
        /// calls back into this view.
        /// </summary>
        void NavigateBackButton_Click(object sender, EventArgs e)
        {
            AnnotateViewOperations.NavigateBack(this, mViewParams, mNavigationHistory);
        }

        void NavigateForwardButton_Click(object sender, EventArgs e)
        {
            AnnotateViewOperations.NavigateForward(this, mViewParams, mNavigationHistory);
        }

        /// <summary>
        /// Opens the menu where the user asked for it. The bool result of TryGetPosition is not
        /// checked.
        /// </summary>
        void MetaDataTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            Control control = (Control)sender;
            e.TryGetPosition(control, out Point position);
            mMetaDataContextMenu.Popup(control, position);
        }

        void DataTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            Control control = (Control)sender;
            e.TryGetPosition(control, out Point position);
            mDataContextMenu.Popup(control, position);
        }

        /// <summary>
        /// Caret events raised while SelectLineOnMetadataTextBox is updating the highlight are
        /// skipped.
        /// </summary>
        void MetaDataTextView_CaretPositionChanged(object sender, EventArgs e)
        {
            if (mIsChangingMetadataSelection)
                return;

            // Caret lines are 1-based, so 1 is subtracted to get the index into mAnnotatedLines.
            OnCaretLineChanged(mMetaDataTextView.TextArea.Caret.Line - 1);
        }

        void DataTextView_CaretPositionChanged(object sender, EventArgs e)
        {
            OnCaretLineChanged(mDataTextView.TextArea.Caret.Line - 1);
        }

        /// <summary>
        /// Copies the metadata editor's vertical offset onto the file-text view and keeps that
        /// view's horizontal offset. The line numbers are repainted so they match the new scroll
        /// position.
        /// </summary>
        void MetaDataTextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            IScrollable view = mDataTextView.TextArea.TextView;
            view.Offset = new Avalonia.Vector(
                view.Offset.X,
                mMetaDataTextView.TextArea.TextView.ScrollOffset.Y);

            mLineNumbersView.InvalidateVisual();
        }

        /// <summary>
        /// The mirror of the handler above: the file text drives the metadata editor's vertical
        /// offset. Setting an offset that is already equal leaves the pair still, so the two
        /// handlers do not feed each other endlessly.
        /// </summary>
        void DataTextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            IScrollable view = mMetaDataTextView.TextArea.TextView;
            view.Offset = new Avalonia.Vector(
                view.Offset.X,
                mDataTextView.TextArea.TextView.ScrollOffset.Y);

            mLineNumbersView.InvalidateVisual();
        }

        void OnCaretLineChanged(int line)
        {
            if (line == -1)
                return;

            if (mAnnotatedLines == null)
                return;

            if (line >= mAnnotatedLines.Count)
                return;

            // Kept in a field because the diff and annotate-parent menu operations act on the line
            // last selected.
            mAnnotatedLine = mAnnotatedLines[line];

            mMetaDataContextMenu.UpdateAnnotatedLine(
                mAnnotatedLine, mViewParams.CmPath);

            mDataContextMenu.UpdateAnnotatedLine(
                mAnnotatedLine, mViewParams.CmPath);

            SelectLineOnMetadataTextBox(line);

            mPropertiesView.SetAnnotatedLine(mAnnotatedLine);
        }

        /// <summary>
        /// Only moves the highlight and repaints; the metadata caret is not moved. The flag is
        /// restored in finally even if the repaint throws.
        /// </summary>
        void SelectLineOnMetadataTextBox(int line)
        {
            mIsChangingMetadataSelection = true;

            try
            {
                mMetadataSelectedLineBackgroundRenderer.SelectedLine = line;
                mMetaDataTextView.TextArea.TextView.InvalidateVisual();
            }
            finally
            {
                mIsChangingMetadataSelection = false;
            }
        }

        /// <summary>
        /// The saved comparison method is parsed from its config string. The bool result is not
        /// checked, so a failed parse leaves whatever value TryGetTypeFromString assigns to the out
        /// parameter.
        /// </summary>
        static void InitComparisonMethod(
            ComparisonMethodMenu comparisonMenu, out ComparisonMethodTypes comparisonMethod)
        {
            ComparisonMethod.TryGetTypeFromString(
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                out comparisonMethod);

            comparisonMenu.SetComparisonMethod(comparisonMethod);
        }

        static void InitAnnotateMetadataOptions(out AnnotateMetadataOptions annotateMetadataOptions)
        {
            annotateMetadataOptions = AnnotateViewOperations.Metadata.Options.Load();
        }

        /// <summary>
        /// Replaces the whole document, then picks a TextMate grammar from the file extension of
        /// the repository path, together with a size derived from the text length.
        /// </summary>
        static void SetAnnotateText(
            string text,
            TextEditor textView,
            TextMate.Installation textMateInstallation,
            string fileName)
        {
            textView.Document = new AvaloniaEdit.Document.TextDocument(text);
            Language language = SyntaxLanguageFactory.GetSyntaxLanguage(text.Length * 2, System.IO.Path.GetExtension(fileName));
            textMateInstallation.SetLanguage(language);
        }

        static void SetMetadataText(
            string metadataContent,
            TextEditor textView)
        {
            textView.Text = metadataContent;
        }

        /// <summary>
        /// The metadata column may take at most 75% of this control's width. Example: 1200 px wide
        /// gives 900 px.
        /// </summary>
        double CalculateMetadataColumnMaxWidth()
        {
            return (Bounds.Width * METADATA_COLUMN_MAX_PROPORTION);
        }

        /// <summary>
        /// Builds the whole visual tree and returns every control that needs a field through out
        /// parameters, so the constructor can assign them to readonly fields. The toolbar panel and
        /// a separator go above, and the annotate area, wrapped in an overlay progress control,
        /// fills the rest.
        /// </summary>
        void BuildComponents(
            AnnotateMetadataOptions annotateMetadataOptions,
            IRefreshView refreshView,
            Avalonia.Controls.Window window,
            NotifyStatusBar notifyStatusBar,
            out Button navigateBackButton,
            out Button navigateForwardButton,
            out Button refreshButton,
            out ComparisonMethodMenu comparisonMenu,
            out TextEditor dataTextView,
            out TextMate.Installation textMateInstallation,
            out AnnotateTextViewContextMenu dataContextMenu,
            out LineNumbersView lineNumbersView,
            out TextEditor metadataTextView,
            out MetadataSelectedLineBackgroundRenderer metadataSelectedLineBackgroundRenderer,
            out AnnotateTextViewContextMenu metadataContextMenu,
            out ColumnDefinition metadataColumn,
            out AnnotateLinePropertiesView propertiesView,
            out IProgressControls progressControls)
        {
            Panel buttonsPanel = CreateButtonsArea(
                out navigateBackButton,
                out navigateForwardButton,
                out refreshButton,
                out comparisonMenu,
                out Button optionsButton);

            OverlayProgressControl overlayProgressControl = new (
                CreateAnnotateArea(
                    annotateMetadataOptions,
                    refreshView,
                    window,
                    out dataTextView,
                    out textMateInstallation,
                    out dataContextMenu,
                    out lineNumbersView,
                    out metadataTextView,
                    out metadataSelectedLineBackgroundRenderer,
                    out metadataContextMenu,
                    out metadataColumn,
                    out propertiesView));

            this.AddChildren<Panel>(
                new Panel[] { buttonsPanel, Separators.CreateHorizontalSeparator() },
                null,
                overlayProgressControl,
                null,
                null);

            // The progress controls get the status bar, the overlay and the four toolbar controls,
            // so a running operation can be reported and those controls handled together.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar,
                overlayProgressControl,
                new Control[] { navigateBackButton, navigateForwardButton, refreshButton, optionsButton});
        }

        /// <summary>
        /// Back and forward are icon-only buttons; refresh has an icon and a label. The options
        /// drop-down opens the comparison-method menu.
        /// </summary>
        Panel CreateButtonsArea(
            out Button navigateBackButton,
            out Button navigateForwardButton,
            out Button refreshButton,
            out ComparisonMethodMenu comparisonMenu,
            out Button optionsButton)
        {
            DockPanel buttonsDockPanel = new DockPanel();
            buttonsDockPanel.Margin = new Thickness(5);

            navigateBackButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowLeft),
                18);

            mEventExceptionsCatcher.SetClickEvent(
                navigateBackButton, NavigateBackButton_Click);

            navigateBackButton.Margin =  new Thickness(5, 0, 0, 0);
            navigateBackButton.OpacityMask =
                ThemeBrushes.GetBrush(ThemeBrushes.Name.ButtonsForeground);

            navigateForwardButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowRight),
                18);

            mEventExceptionsCatcher.SetClickEvent(
                navigateForwardButton, NavigateForwardButton_Click);

            navigateForwardButton.Margin =  new Thickness(5, 0, 0, 0);
            navigateForwardButton.OpacityMask =
                ThemeBrushes.GetBrush(ThemeBrushes.Name.ButtonsForeground);

            refreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuRefresh),
                18);

            mEventExceptionsCatcher.SetClickEvent(
                refreshButton, RefreshButton_Click);

            // The menu reports selections back through
            // IComparisonMethodListener.OnComparisonMethodChanged.
            comparisonMenu = ComparisonMethodMenu.BuildForContextMenu(this);

            optionsButton = Buttons.CreateDropDownButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.OptionsButton),
                comparisonMenu.ContextMenu);

            buttonsDockPanel.AddChildren<Control>(
                null,
                new Control[] { refreshButton, navigateBackButton, navigateForwardButton },
                null,
                new Control[] { optionsButton },
                null);

            return buttonsDockPanel;
        }

        /// <summary>
        /// Stacks the annotate grid over the properties pane with a draggable splitter. Row 0 takes
        /// the remaining height, row 1 is sized to the splitter, and row 2 is a pixel row that the
        /// Grid keeps at least 122 px tall.
        /// </summary>
        Panel CreateAnnotateArea(
            AnnotateMetadataOptions annotateMetadataOptions,
            IRefreshView refreshView,
            Avalonia.Controls.Window window,
            out TextEditor dataTextView,
            out TextMate.Installation textMateInstallation,
            out AnnotateTextViewContextMenu dataContextMenu,
            out LineNumbersView lineNumbersView,
            out TextEditor metadataTextView,
            out MetadataSelectedLineBackgroundRenderer metadataSelectedLineBackgroundRenderer,
            out AnnotateTextViewContextMenu metadataContextMenu,
            out ColumnDefinition metadataColumn,
            out AnnotateLinePropertiesView propertiesView)
        {
            Grid resultPanel = new();

            Panel annotatePanel = CreateAnnotateView(
                annotateMetadataOptions,
                refreshView,
                window,
                out dataTextView,
                out textMateInstallation,
                out dataContextMenu,
                out lineNumbersView,
                out metadataTextView,
                out metadataSelectedLineBackgroundRenderer,
                out metadataContextMenu,
                out metadataColumn);

            propertiesView = new AnnotateLinePropertiesView();

            GridSplitter splitter = Splitters.CreateHorizontalSplitter();

            resultPanel.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            resultPanel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            resultPanel.RowDefinitions.Add(new RowDefinition(82, GridUnitType.Pixel)
            {
                MinHeight = 122
            });

            Grid.SetRow(annotatePanel, 0);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(propertiesView, 2);

            resultPanel.Children.Add(annotatePanel);
            resultPanel.Children.Add(splitter);
            resultPanel.Children.Add(propertiesView);

            return resultPanel;
        }

        /// <summary>
        /// Lays out three columns: metadata, splitter, and file text. The file text is built first
        /// because the metadata view's context menu needs a reference to it.
        /// </summary>
        Panel CreateAnnotateView(
            AnnotateMetadataOptions annotateMetadataOptions,
            IRefreshView refreshView,
            Avalonia.Controls.Window window,
            out TextEditor dataTextView,
            out TextMate.Installation textMateInstallation,
            out AnnotateTextViewContextMenu dataContextMenu,
            out LineNumbersView lineNumbersView,
            out TextEditor metadataTextView,
            out MetadataSelectedLineBackgroundRenderer metadataSelectedLineBackgroundRenderer,
            out AnnotateTextViewContextMenu metadataContextMenu,
            out ColumnDefinition metadataColumn)
        {
            Grid resultControl = new();

            GridSplitter splitter = Splitters.CreateVerticalSplitter();

            Control dataView = CreateDataView(
                annotateMetadataOptions,
                refreshView,
                window,
                out dataTextView,
                out textMateInstallation,
                out dataContextMenu,
                out lineNumbersView);

            Control metadataView = CreateMetadataView(
                dataTextView,
                annotateMetadataOptions,
                refreshView,
                window,
                out metadataTextView,
                out metadataSelectedLineBackgroundRenderer,
                out metadataContextMenu);

            // The auto-sized metadata column is bounded by a 250 px minimum and a proportional
            // maximum. FillMetadata sets its width later, and OnPropertyChanged keeps the maximum
            // current.
            metadataColumn = new ColumnDefinition(GridLength.Auto)
            {
                MinWidth = METADATA_COLUMN_MIN_WIDTH,
                MaxWidth = CalculateMetadataColumnMaxWidth()
            };

            resultControl.ColumnDefinitions.Add(metadataColumn);
            resultControl.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            resultControl.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            Grid.SetColumn(metadataView, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(dataView, 2);

            resultControl.Children.Add(metadataView);
            resultControl.Children.Add(splitter);
            resultControl.Children.Add(dataView);

            return resultControl;
        }

        /// <summary>
        /// Builds the read-only metadata column. It has no scrolling past the end, so its extent
        /// matches the file text for scroll syncing, and no e-mail links. A background renderer
        /// draws the selected-line highlight.
        /// </summary>
        Control CreateMetadataView(
            TextEditor dataTextView,
            AnnotateMetadataOptions annotateMetadataOptions,
            IRefreshView refreshView,
            Avalonia.Controls.Window window,
            out TextEditor metadataTextView,
            out MetadataSelectedLineBackgroundRenderer metadataSelectedLineBackgroundRenderer,
            out AnnotateTextViewContextMenu metadataContextMenu)
        {
            metadataTextView = DiffTextViewBuilder.CreateTextEditor();
            metadataTextView.Options.AllowScrollBelowDocument = false;

            metadataTextView.TextArea.TextView.Options.EnableEmailHyperlinks = false;

            metadataSelectedLineBackgroundRenderer =
                new MetadataSelectedLineBackgroundRenderer();
            metadataTextView.TextArea.TextView.BackgroundRenderers.Add(metadataSelectedLineBackgroundRenderer);

            metadataTextView.HorizontalAlignment = HorizontalAlignment.Stretch;

            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                metadataTextView.TextArea.TextView, MetaDataTextView_ScrollOffsetChanged);

            // The metadata menu gets both editors, the metadata one as its own and the file-text
            // one as its partner, with this control as its operations and diff-launcher target.
            metadataContextMenu = new AnnotateTextViewContextMenu(
                window,
                metadataTextView,
                dataTextView,
                annotateMetadataOptions,
                this,
                this,
                new TextEditorDiffOperations(metadataTextView),
                refreshView);

            mEventExceptionsCatcher.AddHandler(
                metadataTextView.TextArea,
                ContextRequestedEvent,
                MetaDataTextView_ContextRequested);

            mEventExceptionsCatcher.SetCaretPositionChangedEvent(
                metadataTextView.TextArea, MetaDataTextView_CaretPositionChanged);

            return metadataTextView;
        }

        /// <summary>
        /// Builds the file-text editor with TextMate colouring and a line-number gutter docked to
        /// its left. Right-click moves the caret, so a context menu acts on the clicked line after
        /// the caret event has selected it.
        /// </summary>
        Control CreateDataView(
            AnnotateMetadataOptions annotateMetadataOptions,
            IRefreshView refreshView,
            Avalonia.Controls.Window window,
            out TextEditor dataTextView,
            out TextMate.Installation textMateInstallation,
            out AnnotateTextViewContextMenu dataContextMenu,
            out LineNumbersView lineNumbersView)
        {
            DockPanel resultPanel = new ();

            dataTextView = DiffTextViewBuilder.CreateTextEditor();
            dataTextView.Options.AllowScrollBelowDocument = false;
            dataTextView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            dataTextView.TextArea.RightClickMovesCaret = true;

            textMateInstallation = dataTextView.InstallTextMate();

            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                dataTextView.TextArea.TextView, DataTextView_ScrollOffsetChanged);

            // For the file-text menu, the same editor is passed as both the source editor and the
            // data editor.
            dataContextMenu = new AnnotateTextViewContextMenu(
                window,
                dataTextView,
                dataTextView,
                annotateMetadataOptions,
                this,
                this,
                new TextEditorDiffOperations(dataTextView),
                refreshView);

            mEventExceptionsCatcher.AddHandler(
                dataTextView.TextArea,
                ContextRequestedEvent,
                DataTextView_ContextRequested);

            mEventExceptionsCatcher.SetCaretPositionChangedEvent(
                dataTextView.TextArea, DataTextView_CaretPositionChanged);

            lineNumbersView = new LineNumbersView(dataTextView);
            DockPanel.SetDock(lineNumbersView, Dock.Left);

            resultPanel.Children.Add(lineNumbersView);
            resultPanel.Children.Add(dataTextView);

            return resultPanel;
        }

        /// <summary>
        /// Both launchers build diff parameters from the same workspace services and differ only in
        /// the branch or changeset they diff.
        /// </summary>
        void IAnnotateDiffLauncher.LaunchBranchDiffs(
            RepositorySpec repSpec, BranchInfo branchInfo, IRefreshView refreshView)
        {
            DiffWindowParameters diffWindowParams = DiffWindowParametersBuilder.Build(
                mWkInfo,
                repSpec,
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);

            DiffWindow.Diff(diffWindowParams, refreshView);
        }

        void IAnnotateDiffLauncher.LaunchChangesetDiffs(
            RepositorySpec repSpec, ChangesetInfo changesetInfo, IRefreshView refreshView)
        {
            DiffWindowParameters diffWindowParams = DiffWindowParametersBuilder.Build(
                mWkInfo,
                repSpec,
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetInfo);

            DiffWindow.Diff(diffWindowParams, refreshView);
        }

        /// <summary>
        /// The menu operations act on mAnnotatedLine, the line last picked with the caret. Before
        /// any valid caret move it is null.
        /// </summary>
        void IAnnotateViewMenuOperations.DiffBranch(IRefreshView refreshView)
        {
            AnnotateMenuOperations.DiffBranch(
                this, mViewParams.RepSpec, mAnnotatedLine, refreshView);
        }

        void IAnnotateViewMenuOperations.DiffChangeset(IRefreshView refreshView)
        {
            AnnotateMenuOperations.DiffChangeset(
                this, mViewParams.RepSpec, mAnnotatedLine, refreshView);
        }

        void IAnnotateViewMenuOperations.AnnotateParentRevision()
        {
            AnnotateMenuOperations.AnnotateParentRevision(
                this, mViewParams, mGuiMessage);
        }

        void IAnnotateViewMenuOperations.AnnotateParentChangeset()
        {
            AnnotateMenuOperations.AnnotateParentChangeset(
                this, mViewParams, mAnnotatedLine, mGuiMessage);
        }

        /// <summary>
        /// Opens method history at the caret position. The 1-based caret line and column are turned
        /// into 0-based values. The dedicated annotate host is used when one was given, otherwise
        /// the overlapped main view.
        /// </summary>
        void IAnnotateViewMenuOperations.ShowSemanticHistory()
        {
            DynamicViewHandler.ShowMethodHistoryDynamicView(
                mWkInfo,
                mViewParams.RepSpec,
                mWindow,
                mAnnotateView ?? mOverlappedView,
                mViewParams.RevInfo,
                mViewParams.CmPath,
                mViewParams.LocalPath,
                ((AnnotateViewOperations.IAnnotateView)this).GetCurrentLine() - 1,
                ((AnnotateViewOperations.IAnnotateView)this).GetCurrentColumn() - 1,
                mNotifyStatusBar,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow);
        }

        /// <summary>
        /// Lets a host receive title updates from AnnotateViewOperations; it may be omitted.
        /// </summary>
        internal interface IUpdateTitle
        {
            void UpdateTitle(string title);
        }

        /// <summary>
        /// Paints the highlight behind one line of the metadata editor. SelectedLine is zero-based
        /// and write-only, and the renderer only reads it on the next repaint.
        /// </summary>
        class MetadataSelectedLineBackgroundRenderer : IBackgroundRenderer
        {
            internal int SelectedLine
            {
                set
                {
                    mSelectedLine = value;
                }
            }

            KnownLayer IBackgroundRenderer.Layer
            {
                get
                {
                    return KnownLayer.Background;
                }
            }

            /// <summary>
            /// AvaloniaEdit line numbers are 1-based, hence the +1. When that line has no visual
            /// line at present, nothing is drawn. The rectangle spans the full view width at the
            /// line's height. Its top is turned from document to view coordinates: VisualTop 400
            /// with VerticalOffset 380 draws at y = 20.
            /// </summary>
            void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
            {
                VisualLine current = textView.GetVisualLine(mSelectedLine + 1);

                if (current == null)
                    return;

                Rect rect = new Rect(
                    0,
                    current.VisualTop - textView.VerticalOffset,
                    textView.Bounds.Width,
                    current.Height);

                drawingContext.DrawRectangle(
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.AnnotateHighlightSelectedLineBackground),
                    null,
                    rect);

                drawingContext.DrawRectangle(
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.SelectionBorder),
                    null,
                    rect);
            }

            /// <summary>
            /// Starts at -1, before any line has been selected.
            /// </summary>
            int mSelectedLine = -1;
        }

        /// <summary>
        /// True only while SelectLineOnMetadataTextBox runs; the metadata caret handler checks it.
        /// </summary>
        bool mIsChangingMetadataSelection;

        AnnotateViewParams mViewParams;

        /// <summary>
        /// Lines from the last Fill, indexed by zero-based line; null until the first load
        /// completes.
        /// </summary>
        List<AnnotatedLine> mAnnotatedLines;
        AnnotatedLine mAnnotatedLine;
        ComparisonMethodTypes mComparisonMethod;
        AnnotateMetadataOptions mAnnotateMetadataOptions;
        /// <summary>
        /// Revisions visited in this view; it drives the back and forward buttons.
        /// </summary>
        readonly NavigationList<RevisionInfo> mNavigationHistory = new();

        readonly Button mNavigateBackButton;
        readonly Button mNavigateForwardButton;
        readonly Button mRefreshButton;
        readonly ComparisonMethodMenu mComparisonMenu;

        readonly TextEditor mDataTextView;
        readonly TextMate.Installation mTextMateInstallation;
        readonly AnnotateTextViewContextMenu mDataContextMenu;
        readonly LineNumbersView mLineNumbersView;

        readonly TextEditor mMetaDataTextView;
        readonly MetadataSelectedLineBackgroundRenderer mMetadataSelectedLineBackgroundRenderer;
        readonly AnnotateTextViewContextMenu mMetaDataContextMenu;

        readonly ColumnDefinition mMetadataColumn;
        readonly AnnotateLinePropertiesView mPropertiesView;
        readonly IProgressControls mProgressControls;

        /// <summary>
        /// Hooks and unhooks every event handler here; Dispose must use this same instance to
        /// remove what the Create* helpers added.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new ();
        readonly IGuiMessage mGuiMessage;
        readonly Avalonia.Controls.Window mWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly IUpdateTitle mUpdateTitle;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;

        readonly NotifyStatusBar mNotifyStatusBar;

        readonly OverlappedView mOverlappedView;
        /// <summary>
        /// Optional separate host for the semantic history view; null makes ShowSemanticHistory
        /// fall back to mOverlappedView.
        /// </summary>
        readonly OverlappedView mAnnotateView;

        const int METADATA_COLUMN_MIN_WIDTH = 250;
        /// <summary>
        /// The metadata column's maximum width as a fraction of this control's width.
        /// </summary>
        const double METADATA_COLUMN_MAX_PROPORTION = 75d / 100d;
    }
}
