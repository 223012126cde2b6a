/*
 * Shows a side-by-side diff of two file versions in its own desktop window, hosted in a single
 * DiffControl. The constructor restores saved window bounds, hooks the closing event and builds
 * the control with most collaborators left null. Initialize must then be called to set the title
 * and hand the data to the control. On closing, the window deletes any temporary files flagged in
 * that data, saves its bounds under the diffwindow section, disposes the control and unhooks its
 * handler. If Initialize was never called, the null data makes the deletion throw, and the catch
 * absorbs it.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.Client.Gui;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using DiffAvalonia;

using MergetoolGui;

using PlasticGui;

using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;

using SemanticMergeAvalonia.Merge;

using XDiffGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

namespace XMergeAvalonia
{
    public class XDiffWindow : PlasticWindowBase
    {
        internal DiffControl DiffControl { get { return mDiffControl; } }

        /// <summary>
        /// Zoom resizing is turned off through the base constructor. openChangesetAction defaults
        /// to null and goes straight to DiffControl unchanged.
        /// </summary>
        internal XDiffWindow(
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver,
            Action<long> openChangesetAction = null)
            : base(PlasticWindowBase.ZoomResizeBehaviour.Disabled)
        {
            InitializeWindow();
            BuildComponents(
                comparisonMethod,
                comparisonMethodSaver,
                openChangesetAction);
        }

        /// <summary>
        /// Replaces the generic title set in InitializeWindow with one built from both sides'
        /// symbolic names, and keeps the data so closing can find the files to delete.
        /// </summary>
        internal void Initialize(DiffViewerData diffViewerData)
        {
            Title = DiffWindowTitle.GetWindowTitle(
                diffViewerData.Left.SymbolicName,
                diffViewerData.Right.SymbolicName);

            this.mDiffViewerData = diffViewerData;
            this.mDiffControl.ShowData(diffViewerData);
        }

        /// <summary>
        /// Order matters: files are deleted first, then the window bounds are saved, and only then
        /// does Dispose release the control and unhook this handler.
        /// </summary>
        void DiffWindow_Closing(object sender, System.EventArgs args)
        {
            try
            {
                DeletePendingFiles(mDiffViewerData);
            }
            catch
            {
                // if something goes wrong we don't mind as the files only
                // take some disk spaces that will be eventually freed
            }

            WindowConfiguration.SaveWindowConfig(this,
                PlasticGuiConfig.GetConfigFile(), DIFF_WINDOW_SECTION);

            Dispose();
        }

        void Dispose()
        {
            mDiffControl.Dispose();
            mEventExceptionsCatcher.UnsetClosingEvent(
                this, DiffWindow_Closing);
        }

        void InitializeWindow()
        {
            Icon = PlasticImages.GetApplicationWindowIcon();
            Title = MergetoolLocalization.GetString(MergetoolLocalization.Name.DiffWindowTitle);

            // Restores the last saved bounds from the shared GUI config file, passing 1024 by 768
            // as the default size.
            WindowConfiguration.LoadWindowConfig(
                this,
                DEFAULT_WIDTH, DEFAULT_HEIGHT,
                PlasticGuiConfig.GetConfigFile(), DIFF_WINDOW_SECTION);

            MinWidth = 700;
            MinHeight = 400;

            mEventExceptionsCatcher.SetClosingEvent(
                this, DiffWindow_Closing);
        }

        void BuildComponents(
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver,
            Action<long> openChangesetAction)
        {
            Padding = new Avalonia.Thickness(0, 0, 0, 1);

            // Only the owner window, the comparison method settings and the changeset action are
            // supplied; every other collaborator is null and the flag is false.
            mDiffControl = new DiffControl(
                this,
                null, // workspaceInfo,
                null, // selectedDiffViewEntryProvider,
                comparisonMethod,
                comparisonMethodSaver,
                null, // codeReviewListener,
                null,
                null, // multiFileSemanticDiffInfoCalculator,
                null, // fileNavigator,
                false,
                null,
                openChangesetAction);

            Content = mDiffControl;
        }

        /// <summary>
        /// Each side is deleted only when its own flag is set, so unflagged files stay on disk.
        /// </summary>
        static void DeletePendingFiles(DiffViewerData diffViewerData)
        {
            if (diffViewerData.DeleteLeftFile)
                DeleteFile(diffViewerData.Left.File);

            if (diffViewerData.DeleteRightFile)
                DeleteFile(diffViewerData.Right.File);
        }

        static void DeleteFile(string path)
        {
            // A file that is already gone is skipped instead of being passed to Delete.
            if (!System.IO.File.Exists(path))
                return;

            System.IO.File.Delete(path);
        }

        DiffControl mDiffControl;
        DiffViewerData mDiffViewerData;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;
        const string DIFF_WINDOW_SECTION = "diffwindow";
    }
}
