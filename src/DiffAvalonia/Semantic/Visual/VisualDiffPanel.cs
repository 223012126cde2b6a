/*
 * Hosts a semantic two-way diff view, with a message panel, a toolbar and a file-name bar above a
 * diff control. SetInfo stores the semantic diff data and builds the executor run on adorner
 * selection. It then fills in file names and messages and asks the control to select its unchanged
 * view. The control is built with this panel as its IUnchangedListener, and each callback rebuilds
 * the trees through ShowView in the matching mode. Closing is reported to the close listener, and
 * Dispose detaches the handlers attached during construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences;
using Codice.CM.SemanticMerge;
using Codice.Tree;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using DiffAvalonia.Semantic.Visual.Controls;
using DiffAvalonia.Semantic.Visual.DrawingObjects;
using DiffAvalonia.Semantic.Visual.Drawing;
using DiffAvalonia.Semantic.Visual.Layout;

using MergetoolGui;

using XDiffGui;
using XDiffGui.Options;

namespace DiffAvalonia.Semantic.Visual
{
    internal class VisualDiffPanel : DockPanel,
        VisualDiffControl.IUnchangedListener
    {
        internal Button VisualDiffButton { get { return mVisualDiffButton; } }
        internal Button CloseButton { get { return mCloseButton; } }

        internal VisualDiffPanel(
            ICloseListener closeListener,
            XDiffGui.Options.IDiffModeListener diffModeListener)
        {
            // Listeners are stored before BuildComponents because the close button's initial
            // visibility depends on mCloseListener.
            mCloseListener = closeListener;
            mDiffModeListener = diffModeListener;

            BuildComponents();
            // Theme backgrounds can only be applied once the panels they colour exist.
            InitializeTheme();
        }

        internal void Dispose()
        {
            // Every handler attached in BuildComponents, BuildToolbar and BuildFileNamesPanel is
            // detached here, and the owned control and button group are disposed.
            mVisualDiffControl.VisualDiffCanvas.AdornerSelected -=
                DiffFromAdornerSelected;
            mVisualDiffControl.Dispose();

            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mDiffModeButtonGroup, DiffModeButtonGroup_SelectedSegmentChanged);
            mDiffModeButtonGroup.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mVisualDiffButton, VisualDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseButton_Click);
        }

        internal void SetInfoForMultiFile(
            SemanticDiffInfo multiFileDiffInfo,
            IComparisonMethodListener comparisonMethodListener)
        {
            // Multi-file mode has no per-file viewer data, so SetInfo takes the extension from the
            // language and hides the file-name bar.
            SetInfo(null, multiFileDiffInfo, comparisonMethodListener);
        }

        internal void SetInfo(
            DiffViewerData diffInfo,
            SemanticDiffInfo semanticDiffInfo,
            IComparisonMethodListener comparisonMethodListener)
        {
            // Compared by reference: passing the same info object again does nothing, even if
            // diffInfo or the listener differ.
            if (mSemanticDiffInfo == semanticDiffInfo)
                return;

            mSemanticDiffInfo = semanticDiffInfo;

            string fileExtension = diffInfo == null ?
                semanticDiffInfo.Language.GetFileExtension() :
                diffInfo.Extension;

            // A new executor is built for each new info and bound to its source and destination
            // trees, so adorner selections act on the current comparison.
            mDiffCodeExecutor = new DiffCodeFromAdornerExecutor(
                semanticDiffInfo.SrcTree,
                semanticDiffInfo.DstTree,
                semanticDiffInfo.Language,
                fileExtension,
                comparisonMethodListener);

            SetFileNames(diffInfo);
            SetMessage(diffInfo);

            // The trees are not drawn here; ShowView runs only when the control reports a mode
            // through the IUnchangedListener callbacks.
            mVisualDiffControl.SelectUnchangedView();
        }

        internal void SetClosable(bool closable)
        {
            // Close, visual-diff and mode controls are shown or hidden together, and Escape
            // follows the close button's visibility.
            mCloseButton.IsVisible = closable;
            mVisualDiffButton.IsVisible = closable;
            mDiffModeButtonGroup.IsVisible = closable;
        }

        void VisualDiffControl.IUnchangedListener.Show()
        {
            ShowView(VisualMode.ShowUnchanged);
        }

        void VisualDiffControl.IUnchangedListener.Hide()
        {
            ShowView(VisualMode.HideUnchanged);
        }

        void VisualDiffControl.IUnchangedListener.Group()
        {
            ShowView(VisualMode.GroupUnchanged);
        }

        void SetMessage(DiffViewerData diffInfo)
        {
            if (diffInfo == null)
                return;

            // The flag passed along tells whether the semantic diff found any differences.
            mMessagePanel.HandleMessage(DiffMessageBuilder.AppendContentRelatedMessages(diffInfo,
                mSemanticDiffInfo.DiffResult.Differences.Count > 0));
        }

        void DiffModeButtonGroup_SelectedSegmentChanged(object sender, System.EventArgs args)
        {
            // Segment 0 is the first segment added (the unchanged label); choosing it reports a
            // mode change and closes the panel. Other segments are ignored, so ShowView selecting
            // segment 1 has no side effect here.
            if (mDiffModeButtonGroup.SelectedSegment == 0)
            {
                mDiffModeListener.OnDiffModeChanged(false);
                mCloseListener?.OnCloseButtonClicked();
            }
        }

        void ShowView(VisualMode mode)
        {
            // Each mode switch rebuilds the trees from scratch from the stored semantic info, so
            // SetInfo must have run first.
            DrawingAdapter drawingAdapter = DrawingAdapterFactory.GetDrawingAdapter(
                mode,
                new System.Collections.Generic.List<Difference>(),
                mSemanticDiffInfo.DiffResult.Differences,
                mSemanticDiffInfo.Language);

            VisualDiffTrees tree = new VisualDiffTrees
            {
                BaseTree = drawingAdapter.AdaptBaseTree(mSemanticDiffInfo.SrcTree),
                DstTree = drawingAdapter.AdaptDstTree(mSemanticDiffInfo.DstTree),
                BaseTitle = drawingAdapter.BaseTitle,
                DstTitle = drawingAdapter.DstTitle,
                DstDrawingLinks = drawingAdapter.DstDrawingLinks
            };

            // The base title gets a localized read-only label and a tooltip; the destination title
            // keeps the adapter's text and only gets the same 15 top margin.
            tree.BaseTitle.Margin = new Thickness(0, 15, 0, 0);
            tree.BaseTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ReadOnly);

            ToolTip.SetTip(tree.BaseTitle, PlasticLocalization.GetString(
                PlasticLocalization.Name.BaseContributorToolTip));

            tree.DstTitle.Margin = new Thickness(0, 15, 0, 0);

            DrawingCustomizer drawCustomizer = new DrawingCustomizer(
                DrawingProperties.GetByDefault(),
                mSemanticDiffInfo.Language);

            // Trees and links are customised before the layout pass, and only the laid-out tree is
            // handed to the control.
            drawCustomizer.Customize(tree.BaseTree);
            drawCustomizer.Customize(tree.DstTree);
            drawCustomizer.Customize(tree.DstDrawingLinks);

            LayoutCalculator layoutCalculator = new DiffLayoutCalculator();
            layoutCalculator.PerformLayout(tree);

            mVisualDiffControl.SetVisualDiffTree(tree);

            // Keeps the mode selector on its second segment after each rebuild; the change handler
            // ignores this value.
            mDiffModeButtonGroup.SelectedSegment = 1;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Escape)
            {
                // Escape closes only when the panel is closable, matching the visible close
                // button.
                if (!mCloseButton.IsVisible)
                    return;

                mCloseListener?.OnCloseButtonClicked();
            }
        }

        void DiffFromAdornerSelected(
            SelectedAdornersDrawingTree selectedAdornersDrawingTree,
            KeyModifiers keyModifiers)
        {
            // Failures while running the diff for a selected adorner go to the exception handler
            // instead of escaping the canvas event.
            try
            {
                mDiffCodeExecutor.Execute(selectedAdornersDrawingTree);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void VisualDiffButton_Click(object sender, RoutedEventArgs e)
        {
            mCloseListener?.OnCloseButtonClicked();
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mCloseListener?.OnCloseButtonClicked();
        }

        void SetFileNames(DiffViewerData diffInfo)
        {
            // With no viewer data (multi-file mode), the bar is hidden and its text cleared.
            if (diffInfo == null)
            {
                mFileNames.Text = string.Empty;
                mFileNamesPanel.IsVisible = false;
                return;
            }

            mFileNames.Text = string.Format("{0} vs {1}",
                diffInfo.Left.SymbolicName,
                diffInfo.Right.SymbolicName);
            mFileNamesPanel.IsVisible = true;
        }

        void InitializeTheme()
        {
            mToolbarPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowBackground);
            mFileNamesPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowBackground);
        }

        void BuildComponents()
        {
            mToolbarPanel = BuildToolbar();
            mFileNamesPanel = BuildFileNamesPanel();

            mMessagePanel = new MessagePanel();

            mVisualDiffControl = new VisualDiffControl(
                this);

            mVisualDiffControl.VisualDiffCanvas.AdornerSelected +=
                DiffFromAdornerSelected;

            this.AddChildren(
                new Control[] { mMessagePanel, mToolbarPanel, mFileNamesPanel },
                null,
                mVisualDiffControl);
        }

        Panel BuildToolbar()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            DockPanel buttonsDockPanel = new DockPanel();
            buttonsDockPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            // LastChildFill is off so the last button keeps its own width instead of stretching
            // across the row.
            buttonsDockPanel.LastChildFill = false;

            mDiffModeButtonGroup = ButtonGroups.CreateButtonGroup();
            // Segment order matters: index 0 is the unchanged label, which the change handler
            // treats as a close request.
            mDiffModeButtonGroup.AddSegments(
                XDiffLocalization.GetString(XDiffLocalization.Name.UnchangedButton),
                XDiffLocalization.GetString(XDiffLocalization.Name.GroupedButton));
            mDiffModeButtonGroup.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            // Registered through the shared exceptions catcher, which Dispose uses to unset the
            // same handler.
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mDiffModeButtonGroup, DiffModeButtonGroup_SelectedSegmentChanged);

            mVisualDiffButton = Buttons.CreatePrimaryButton(
                XDiffLocalization.GetString(XDiffLocalization.Name.VisualDiffButton));
            mVisualDiffButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            mEventExceptionsCatcher.SetClickEvent(
                mVisualDiffButton, VisualDiffButton_Click);

            buttonsDockPanel.AddChildren(
                (Control)null,
                new Control[] { mDiffModeButtonGroup, mVisualDiffButton },
                null);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();

            stackPanel.Children.Add(buttonsDockPanel);
            stackPanel.Children.Add(horizontalSeparator);

            return stackPanel;
        }

        Panel BuildFileNamesPanel()
        {
            DockPanel dockPanel = new DockPanel();
            dockPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 2;

            mFileNames = TextBlocks.CreateTextBlock();
            // Long names are cut with an ellipsis rather than widening the bar.
            mFileNames.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            mFileNames.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            mFileNames.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            mCloseButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.IconClean),
                PlasticLocalization.GetString(PlasticLocalization.Name.Close));
            mCloseButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            // Hidden when the panel has no close listener; SetClosable can change this later.
            mCloseButton.IsVisible = mCloseListener != null;

            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Click);

            dockPanel.AddChildren(
                null,
                null,
                mFileNames,
                mCloseButton);

            return dockPanel;
        }

        /// <summary>
        /// Notified by the close button, the visual-diff button, Escape and the first mode segment.
        /// </summary>
        internal interface ICloseListener
        {
            void OnCloseButtonClicked();
        }

        Button mVisualDiffButton;
        Button mCloseButton;

        TextBlock mFileNames;
        ButtonGroup mDiffModeButtonGroup;
        VisualDiffControl mVisualDiffControl;
        MessagePanel mMessagePanel;
        Panel mToolbarPanel;

        readonly IDiffModeListener mDiffModeListener;
        Panel mFileNamesPanel;

        /// <summary>
        /// Holds the last info passed to SetInfo; ShowView and SetMessage read it.
        /// </summary>
        SemanticDiffInfo mSemanticDiffInfo;
        /// <summary>
        /// Replaced by each SetInfo call that brings new info.
        /// </summary>
        DiffCodeFromAdornerExecutor mDiffCodeExecutor;

        readonly ICloseListener mCloseListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
