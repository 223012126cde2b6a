/*
 * Hosts the semantic diff or merge drawing. It is a themed ScrollViewer whose content is a
 * ZoomPanControl wrapping a VisualDiffCanvas, with a vertical zoom-in/zoom-out button pair at the
 * bottom right. A three-segment unchanged-code selector appears at the top only when a listener is
 * given. Each diff or merge load empties the canvas, detaches the previous drawing links, adds
 * titles, trees and links, and then asks the ScrollViewer to re-measure. Zoom requests from the
 * buttons, the wheel or callers all go to the shared ZoomPanControl, which also drives the canvas
 * transforms, and Dispose unhooks the handlers registered here.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using Codice.CM.SemanticMerge.Gui;
using DiffAvalonia.Semantic.Visual.DrawingObjects;
using PlasticGui;

namespace DiffAvalonia.Semantic.Visual.Controls
{
    internal class VisualDiffControl : UserControl
    {
        /// <summary>
        /// The handler is registered for the tunnelling phase, so a wheel event reaches this
        /// control on its way down, before the ScrollViewer inside it. When ZoomPanControl zooms on
        /// Ctrl/Cmd+wheel it marks the event handled, which keeps the ScrollViewer from also
        /// scrolling. The final false means events already marked handled are not delivered here.
        /// </summary>
        static VisualDiffControl()
        {
            PointerWheelChangedEvent.AddClassHandler<VisualDiffControl>(
            (x, e) => x.OnMyEvent(e), RoutingStrategies.Tunnel, false);
        }

        /// <summary>
        /// Forwards every wheel event; ZoomPanControl decides whether it is a zoom gesture.
        /// </summary>
        private void OnMyEvent(PointerWheelEventArgs e)
        {
            mZoomPanControl.HandlePointerWheelChanged(e);
        }

        internal VisualDiffCanvas VisualDiffCanvas { get { return mCanvas; } }
        internal ScrollViewer ScrollViewer { get { return mScrollViewer; } }

        /// <summary>
        /// A null listener is allowed: BuildComponents then creates no unchanged-code selector and
        /// gives the ScrollViewer no top margin. The listener is stored first because
        /// BuildComponents tests it.
        /// </summary>
        internal VisualDiffControl(IUnchangedListener unchangedListener)
        {
            mUnchangedListener = unchangedListener;
            BuildComponents();
        }

        /// <summary>
        /// Handlers are removed through the same catcher instance that added them. The selector
        /// exists only when a listener was given, hence the null check.
        /// </summary>
        internal void Dispose()
        {
            mZoomPanControl.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomInButton,
                ZoomInButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomOutButton,
                ZoomOutButton_Click);

            if (mUnchangedButtonGroup != null)
            {
                mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                    mUnchangedButtonGroup,
                    UnchangedButtonGroup_SelectedSegmentChanged);

                mUnchangedButtonGroup.Dispose();
            }
        }

        /// <summary>
        /// Loads a two-sided diff: only base and destination parts and only the destination links
        /// are shown. BeginInit/EndInit bracket the child changes, with EndInit in finally so the
        /// canvas leaves init mode even if a step throws.
        /// </summary>
        internal void SetVisualDiffTree(VisualDiffTrees tree)
        {
            mCanvas.BeginInit();
            try
            {
                // Clear already takes the old links off the canvas, but DisposeDrawingLinks is
                // still needed to detach them and empty the tracking list.
                mCanvas.Children.Clear();

                mCanvas.Children.Add(tree.BaseTitle);
                mCanvas.Children.Add(tree.DstTitle);

                mCanvas.Children.Add(tree.BaseTree);
                mCanvas.Children.Add(tree.DstTree);

                DisposeDrawingLinks();
                // Links are added after the trees, so they follow them in child order and by
                // default draw over them.
                AddDrawingLinks(tree.DstDrawingLinks);

                // Only the diff view resets scrolling to the top-left; the merge view keeps the
                // current position.
                mScrollViewer.ScrollToHome();
            }
            finally
            {
                mCanvas.EndInit();
            }

            // Queued just below Render priority, so it runs after work already queued at Render
            // priority; the ScrollViewer then reads extent and viewport again from the
            // ZoomPanControl.
            PlasticDispatcher.Post(() =>
            {
                mZoomPanControl.RaiseScrollInvalidated(EventArgs.Empty);
            },
            DispatcherPriority.Render - 1);
        }

        /// <summary>
        /// Loads a three-way merge: source, base and destination titles and trees, then links for
        /// both the source side and the destination side. Either link collection may be null, in
        /// which case AddDrawingLinks skips it.
        /// </summary>
        internal void SetVisualMergeTree(VisualDiffTrees tree)
        {
            mCanvas.BeginInit();
            try
            {
                mCanvas.Children.Clear();

                mCanvas.Children.Add(tree.SrcTitle);
                mCanvas.Children.Add(tree.BaseTitle);
                mCanvas.Children.Add(tree.DstTitle);

                mCanvas.Children.Add(tree.SrcTree);
                mCanvas.Children.Add(tree.BaseTree);
                mCanvas.Children.Add(tree.DstTree);

                DisposeDrawingLinks();
                AddDrawingLinks(tree.SrcDrawingLinks);
                AddDrawingLinks(tree.DstDrawingLinks);
            }
            finally
            {
                mCanvas.EndInit();
            }

            PlasticDispatcher.Post(() =>
            {
                mZoomPanControl.RaiseScrollInvalidated(EventArgs.Empty);
            },
            DispatcherPriority.Render - 1);
        }

        /// <summary>
        /// Detaches every link added since the last load and forgets them, so a later load starts
        /// with an empty list.
        /// </summary>
        internal void DisposeDrawingLinks()
        {
            foreach (DrawingLink link in mCurrentLinks)
            {
                link.Unattatch();
            }

            mCurrentLinks.Clear();
        }

        internal void ZoomIn()
        {
            mZoomPanControl.ZoomIn();
        }

        internal void ZoomOut()
        {
            mZoomPanControl.ZoomOut();
        }

        /// <summary>
        /// Selects segment 0, the Hide segment. This needs a listener at construction; without one
        /// the selector is never created.
        /// </summary>
        internal void SelectUnchangedView()
        {
            mUnchangedButtonGroup.SelectedSegment = 0;
        }

        internal interface IUnchangedListener
        {
            void Show();
            void Hide();
            void Group();
        }

        void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        /// <summary>
        /// Segment indexes follow the order passed to AddSegments in BuildComponents: 0 hide, 1
        /// show, 2 group. Any other index does nothing.
        /// </summary>
        void UnchangedButtonGroup_SelectedSegmentChanged(
            object sender,
            EventArgs args)
        {
            if (mUnchangedListener == null)
                return;

            switch (mUnchangedButtonGroup.SelectedSegment)
            {
                case 0:
                    mUnchangedListener.Hide();
                    break;
                case 1:
                    mUnchangedListener.Show();
                    break;
                case 2:
                    mUnchangedListener.Group();
                    break;
            }
        }

        /// <summary>
        /// Links are recorded in mCurrentLinks so the next load can detach them. Each link is then
        /// given the canvas as its container and added as a child, and a null collection adds
        /// nothing.
        /// </summary>
        void AddDrawingLinks(ICollection<DrawingLink> links)
        {
            if (links == null)
                return;

            mCurrentLinks.AddRange(links);

            foreach (DrawingLink link in links)
            {
                link.SetContainer(mCanvas);
                mCanvas.Children.Add(link);
            }
        }

        /// <summary>
        /// Builds the tree panel → ScrollViewer → ZoomPanControl → canvas, with the zoom buttons in
        /// a separate panel placed by CreatePanelWithZoomControls.
        /// </summary>
        void BuildComponents()
        {
            mScrollViewer = new ScrollViewer();
            mScrollViewer.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
            mScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            mScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            mScaleTransform = new ScaleTransform();

            // The TransformGroup applies its children in order. The canvas is first shifted by
            // this translation, which ZoomPanControl sets to the negated scroll offset, and then
            // scaled by mScaleTransform about the origin ZoomPanControl chooses.
            TranslateTransform targetPointZoomOrigin = new TranslateTransform();

            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(targetPointZoomOrigin);
            transformGroup.Children.Add(mScaleTransform);

            mCanvas = new VisualDiffCanvas();
            mCanvas.HorizontalAlignment = HorizontalAlignment.Center;
            mCanvas.RenderTransform = transformGroup;

            mZoomPanControl = new ZoomPanControl(
                mScrollViewer, mScaleTransform, targetPointZoomOrigin, mCanvas);

            mZoomPanControl.HorizontalAlignment = HorizontalAlignment.Center;
            // ZoomPanControl is the ScrollViewer's content and implements ILogicalScrollable, so
            // the ScrollViewer takes extent, offset and viewport from it instead of measuring the
            // canvas directly.
            mZoomPanControl.Children.Add(mCanvas);

            mScrollViewer.Content = mZoomPanControl;

            mZoomInButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IconZoomIn),
                PlasticLocalization.GetString(PlasticLocalization.Name.ControlZoomIn),
                18);

            mZoomInButton.Padding = new Thickness(7, 6);

            // Click handlers are attached through mEventExceptionsCatcher so that Dispose can
            // detach them with the same object.
            mEventExceptionsCatcher.SetClickEvent(
                mZoomInButton,
                ZoomInButton_Click);

            mZoomOutButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IconZoomOut),
                PlasticLocalization.GetString(PlasticLocalization.Name.ControlZoomOut),
                18);

            mZoomOutButton.Padding = new Thickness(7, 6);

            mEventExceptionsCatcher.SetClickEvent(
                mZoomOutButton,
                ZoomOutButton_Click);

            StackPanel downRightPanel = new StackPanel();
            downRightPanel.Orientation = Orientation.Vertical;
            downRightPanel.Children.Add(
                AppUiFramework.Controls.GroupedButtonPanel.CreateGroupedButtonPanel(
                    new List<Button>()
                    {
                        mZoomInButton,
                        mZoomOutButton
                    },
                    Orientation.Vertical));
            downRightPanel.HorizontalAlignment = HorizontalAlignment.Right;
            downRightPanel.VerticalAlignment = VerticalAlignment.Bottom;
            // Bottom and right margins keep the zoom buttons off the edges of the view.
            downRightPanel.Margin = new Thickness(0, 0, 40, 30);

            Panel panel = new Panel();
            panel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);
            panel.Children.Add(mScrollViewer);

            if (mUnchangedListener != null)
            {
                // The 60-unit top margin leaves a strip above the scroll area for the selector,
                // which is centred with a 10-unit top margin.
                mScrollViewer.Margin = new Thickness(0, 60, 0, 0);

                mUnchangedButtonGroup = AppUiFramework.ControlBuilder.ButtonGroups.CreateButtonGroup();
                mUnchangedButtonGroup.AddSegments(
                    SemanticLocalization.GetString(
                        SemanticLocalization.Name.UnchangedCode_Hide),
                    SemanticLocalization.GetString(
                        SemanticLocalization.Name.UnchangedCode_Show),
                    SemanticLocalization.GetString(
                        SemanticLocalization.Name.UnchangedCode_Group));

                mUnchangedButtonGroup.Margin = new Thickness(0, 10, 0, 0);
                mUnchangedButtonGroup.HorizontalAlignment = HorizontalAlignment.Center;
                mUnchangedButtonGroup.VerticalAlignment = VerticalAlignment.Top;

                mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                    mUnchangedButtonGroup,
                    UnchangedButtonGroup_SelectedSegmentChanged);

                panel.Children.Add(mUnchangedButtonGroup);
            }

            Content = AppUiFramework.ControlBuilder.Panels.CreatePanelWithZoomControls(
                panel, downRightPanel);
        }

        /// <summary>
        /// Null unless a listener was passed to the constructor.
        /// </summary>
        AppUiFramework.Controls.ButtonGroup mUnchangedButtonGroup;

        ScrollViewer mScrollViewer;
        VisualDiffCanvas mCanvas;
        Button mZoomInButton;
        Button mZoomOutButton;

        /// <summary>
        /// Links currently on the canvas, kept so the next load or DisposeDrawingLinks can detach
        /// them.
        /// </summary>
        List<DrawingObjects.DrawingLink> mCurrentLinks = new List<DrawingObjects.DrawingLink>();

        ScaleTransform mScaleTransform;
        ZoomPanControl mZoomPanControl;

        readonly IUnchangedListener mUnchangedListener;
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
