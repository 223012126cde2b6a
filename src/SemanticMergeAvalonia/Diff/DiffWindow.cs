/*
 * Shows a two-sided file diff in an Avalonia window, built from a DiffController's tool info, and
 * adds a parsing-errors panel when the merge source reports errors. The constructor stores the
 * controller and hooks the Closing event through an EventExceptionsCatcher. It then runs
 * Initialize, which sets the icon and title, restores the window size, builds the grid, feeds the
 * DiffControl and adds any errors panel. On closing, the window saves its configuration and asks
 * about unsaved changes. Unless the close is cancelled, it then disposes itself, which unhooks the
 * Closing handler and disposes the child panels.
 */
using System.ComponentModel;
using System.Reactive.Disposables;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using PlasticGui.WorkspaceWindow.Diff;

using AppUiFramework;
using AppUiFramework.Exceptions;

using DiffAvalonia;
using PlasticAvalonia.Diff;

namespace SemanticMergeAvalonia.Diff
{
    internal class DiffWindow : PlasticWindowBase, ISearchActivator, ITextToolLauncher
    {
        internal DiffControl DiffControl { get { return mDiffControl; } }

        /// <summary>
        /// Wraps the Closing handler; Dispose must unset it through this same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal DiffWindow(
            DiffController diffController) : base(
                PlasticWindowBase.ZoomResizeBehaviour.None)
        {
            mController = diffController;

            mEventExceptionsCatcher.SetClosingEvent(this, DiffWindow_Closing);

            Initialize();
        }

        /// <summary>
        /// Runs from the Closing handler once a close goes ahead. mParsingErrorsPanel is disposed
        /// only when it exists, because it is created only if errors were found.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(
                this, DiffWindow_Closing);

            mDiffControl.Dispose();

            if (mParsingErrorsPanel != null)
                mParsingErrorsPanel.Dispose();
        }

        /// <summary>
        /// BuildComponents must run first: UpdateDiffPanel needs mDiffControl and SetErrors needs
        /// mMainGrid.
        /// </summary>
        void Initialize()
        {
            Icon = PlasticImages.GetApplicationWindowIcon();

            Title = mController.GenerateTitle();

            // The 1024x768 defaults and the section key go to WindowConfiguration; the Closing
            // handler saves to the same settings file and section.
            WindowConfiguration.LoadWindowConfig(
                this,
                DEFAULT_WIDTH,
                DEFAULT_HEIGHT,
                ToolConfig.GetSemanticMergeSettingsConfigFileName(),
                SEMANTICDIFF_WINDOW_SECTION);

            BuildComponents();

            UpdateDiffPanel();

            SetErrors();
        }

        void ITextToolLauncher.LaunchTextTool()
        {
            mController.LaunchTextTool();
        }

        void UpdateDiffPanel()
        {
            // The built data is kept in mDiffInfo as well as shown.
            mDiffInfo = BuildDiffInfo(mController.ToolInfo);
            mDiffControl.ShowData(mDiffInfo);
        }

        /// <summary>
        /// An existing panel is always refreshed, even when no errors remain. A new panel is
        /// created only when HasErrors is true, and it goes into the Auto-height row 1, which takes
        /// no space while that row is empty.
        /// </summary>
        void SetErrors()
        {
            if (mParsingErrorsPanel != null)
            {
                mParsingErrorsPanel.UpdateErrors(mController.MergeSource.ErrorContainer);
                return;
            }

            if (!mController.MergeSource.HasErrors)
                return;

            mParsingErrorsPanel = new ParsingErrorsPanel(
                this,
                ErrorsType.DiffErrors,
                mController.MergeSource.ErrorContainer,
                this);
            Grid.SetRow(mParsingErrorsPanel, PARSING_ERRORS_PANEL_ROW);

            mMainGrid.Children.Add(mParsingErrorsPanel);
        }

        /// <summary>
        /// The window configuration is saved before the unsaved-changes prompt, so it is written
        /// even when the close is cancelled. The finally block disposes the window whenever Cancel
        /// is still false, even if saving or the prompt throws; the exception still propagates
        /// after that.
        /// </summary>
        void DiffWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                WindowConfiguration.SaveWindowConfig(
                    this, ToolConfig.GetSemanticMergeSettingsConfigFileName(), SEMANTICDIFF_WINDOW_SECTION);

                bool bCancel;
                // bCancel comes back true when the close must be stopped, and that keeps the
                // window and its controls alive.
                DiffUnsavedChangesHandler.HandleUnsavedChanges(
                    mDiffControl, out bCancel);

                if (bCancel)
                {
                    e.Cancel = true;
                    return;
                }
            }
            finally
            {
                if (!e.Cancel)
                    Dispose();
            }
        }

        /// <summary>
        /// Uses the first item contributor of the controller's ToolInfo, so at least one must
        /// exist. Its Src file info fills the left entry and its Dst file info fills the right
        /// entry.
        /// </summary>
        DiffViewerData BuildDiffInfo(
            SemanticToolInfo semanticToolInfo)
        {
            DiffViewerData data = new DiffViewerData();

            data.Left = new EntryData();
            data.Left.File = mController.ToolInfo.ItemContributors[0].Src.FileInfo.FileName;
            data.Left.Encoding = mController.ToolInfo.ItemContributors[0].Src.FileInfo.Encoding;
            data.Left.SymbolicName = mController.ToolInfo.ItemContributors[0].Src.FileInfo.SymbolicName;

            data.Right = new EntryData();
            data.Right.File = mController.ToolInfo.ItemContributors[0].Dst.FileInfo.FileName;
            data.Right.Encoding = mController.ToolInfo.ItemContributors[0].Dst.FileInfo.Encoding;
            data.Right.SymbolicName = mController.ToolInfo.ItemContributors[0].Dst.FileInfo.SymbolicName;

            // Edits made in the viewer target the right-hand (destination) file.
            data.PathForEdition = data.Right.File;

            return data;
        }

        void BuildComponents()
        {
            // Four rows: top message, errors, diff viewer and bottom message. Only the diff row is
            // star-sized, so it takes all the height the Auto rows leave.
            mMainGrid = new Grid();
            RowDefinition messageRowDef = new RowDefinition();
            RowDefinition erroRowDef = new RowDefinition();
            RowDefinition diffViewerRowDef = new RowDefinition();
            RowDefinition bottomMessageRowDef = new RowDefinition();

            messageRowDef.Height = GridLength.Auto;
            erroRowDef.Height = GridLength.Auto;
            diffViewerRowDef.Height = new GridLength(1, GridUnitType.Star);
            bottomMessageRowDef.Height = GridLength.Auto;

            mMainGrid.RowDefinitions.Add(messageRowDef);
            mMainGrid.RowDefinitions.Add(erroRowDef);
            mMainGrid.RowDefinitions.Add(diffViewerRowDef);
            mMainGrid.RowDefinitions.Add(bottomMessageRowDef);

            // Besides this window, the DiffControl receives only the external-tool comparison
            // method from ToolInfo and a final true flag; every other collaborator is null.
            mDiffControl = new DiffControl(
                this,
                null,
                null,
                mController.ToolInfo.GetComparisonMethodExternalTool(),
                null,
                null,
                null,
                null,
                null,
                true);

            mMessagePanel = new MessagePanel();
            mBottomMessagePanel = new BottomMessagePanel();

            Grid.SetRow(mMessagePanel, MESSAGE_PANEL_ROW);
            Grid.SetRow(mDiffControl, FILE_DIFF_PANEL_ROW);
            Grid.SetRow(mBottomMessagePanel, BOTTOM_MESSAGE_PANEL_ROW);

            mMainGrid.Children.Add(mMessagePanel);
            mMainGrid.Children.Add(mDiffControl);
            mMainGrid.Children.Add(mBottomMessagePanel);

            Content = mMainGrid;
        }

        Grid mMainGrid;
        MessagePanel mMessagePanel;
        /// <summary>
        /// Stays null until SetErrors first sees errors.
        /// </summary>
        ParsingErrorsPanel mParsingErrorsPanel;
        BottomMessagePanel mBottomMessagePanel;
        DiffControl mDiffControl;

        DiffController mController;
        DiffViewerData mDiffInfo;

        const string SEMANTICDIFF_WINDOW_SECTION = "semanticdiffwindow";

        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;

        /// <summary>
        /// These indices must match the order in which BuildComponents adds the RowDefinitions.
        /// </summary>
        const int MESSAGE_PANEL_ROW = 0;
        const int PARSING_ERRORS_PANEL_ROW = 1;
        const int FILE_DIFF_PANEL_ROW = 2;
        const int BOTTOM_MESSAGE_PANEL_ROW = 3;
    }
}
