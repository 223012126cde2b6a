/*
 * Opens a standalone window that shows an image diff between two files. Show constructs the
 * window, which loads its saved configuration from the GUI config section with 1024×768 defaults
 * and sets an 800×300 minimum size. It then builds a toolbar over an ImageDiffViewer that starts
 * loading the images at once. On closing, the window saves its configuration, then disposes the
 * viewer and toolbar and unhooks its own closing handler.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Exceptions;
using ImagesAvalonia.ItemPreview.Factories;
using PlasticAvalonia.Ui;
using PlasticGui;
using ImagesGui;

namespace ImagesAvalonia.ImageDiff
{
    internal class ImageDiffWindow : PlasticWindowBase
    {
        /// <summary>
        /// The window is not returned; its lifetime ends through the closing handler.
        /// </summary>
        internal static void Show(
            string titlePath, string leftFile, string rightFile,
            string leftSymbolicName, string rightSymbolicName,
            Codice.CM.Client.Differences.ComparisonMethodTypes comparisonMethod)
        {
            ImageDiffWindow window = new ImageDiffWindow(
                titlePath, leftFile, rightFile,
                leftSymbolicName, rightSymbolicName, comparisonMethod);

            window.Show();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(
                this, ImageDiffWindow_Closing);

            mDiffViewer.Dispose();
            mToolBar.Dispose();
        }

        void ImageDiffWindow_Closing(object sender, EventArgs args)
        {
            // The configuration is saved first, and only then are the child views released.
            WindowConfiguration.SaveWindowConfig(
                this, PlasticGuiConfig.GetConfigFile(), IMAGE_DIFF_WINDOW_SECTION);

            Dispose();
        }

        ImageDiffWindow(
            string titlePath, string leftFile, string rightFile,
            string leftSymbolicName, string rightSymbolicName,
            Codice.CM.Client.Differences.ComparisonMethodTypes comparisonMethod)
            : base(ZoomResizeBehaviour.ShowPlasticWindowZoomOptionsControl)
        {
            InitializeWindow(titlePath);
            BuildComponents(titlePath, leftFile, rightFile, leftSymbolicName,
                rightSymbolicName, comparisonMethod);
        }

        void InitializeWindow(string titlePath)
        {
            Icon = PlasticImages.GetApplicationWindowIcon();
            Title = ImageWindowTitle.GetWindowTitle(titlePath);

            // Reads the imagediffwindow section of the config file and passes 1024×768 as the
            // default size.
            WindowConfiguration.LoadWindowConfig(this, DEFAULT_WIDTH, DEFAULT_HEIGHT,
                PlasticGuiConfig.GetConfigFile(), IMAGE_DIFF_WINDOW_SECTION);

            MinWidth = MIN_WINDOW_WIDTH;
            MinHeight = MIN_WINDOW_HEIGHT;

            mEventExceptionsCatcher.SetClosingEvent(
                this, ImageDiffWindow_Closing);
        }

        void BuildComponents(
            string titlePath, string leftFile, string rightFile,
            string leftSymbolicName, string rightSymbolicName,
            Codice.CM.Client.Differences.ComparisonMethodTypes comparisonMethod)
        {
            // SetInfo runs before the toolbar exists, so loading starts while the rest of the
            // window is built.
            mDiffViewer = new ImageDiffViewer(
                this, PreviewGeneratorFactory.Get());
            mDiffViewer.SetInfo(leftFile, rightFile,
                leftSymbolicName, rightSymbolicName, comparisonMethod);

            // The viewer acts as both the view-mode listener and the properties listener. No
            // container is passed, so this toolbar has no close button.
            mToolBar = new ImageDiffToolbar(mDiffViewer, mDiffViewer);
            // The viewer also gets a reference to the toolbar's mode switcher.
            mDiffViewer.SetImageDiffToolbar(mToolBar.ImageModeSwitcher);

            Avalonia.Controls.Panel separator =
                ControlBuilder.Separators.CreateHorizontalSeparator();

            mStatusBar = WindowStatusBar.CreateForRegularWindow();

            DockPanel containerPanel = new DockPanel();

            DockPanel.SetDock(mToolBar, Dock.Top);
            DockPanel.SetDock(separator, Dock.Top);
            DockPanel.SetDock(mStatusBar, Dock.Bottom);

            // The fill child is added last. The status bar docks at the bottom, the toolbar and
            // separator stack at the top in that order, and the viewer takes the remaining space.
            containerPanel.Children.Add(mStatusBar);
            containerPanel.Children.Add(mToolBar);
            containerPanel.Children.Add(separator);
            containerPanel.Children.Add(mDiffViewer);

            Content = containerPanel;
        }

        private ImageDiffToolbar mToolBar;
        private ImageDiffViewer mDiffViewer;
        private WindowStatusBar mStatusBar;

        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const string IMAGE_DIFF_WINDOW_SECTION = "imagediffwindow";
        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;
        const int MIN_WINDOW_WIDTH = 800;
        const int MIN_WINDOW_HEIGHT = 300;
    }
}
