/*
 * Provides the list/tree toggle shown above the branches view, as a two-segment button group. The
 * constructor reads the saved BranchesViewAsATree preference, selects the matching segment and
 * attaches the change handler. When the user picks a segment, the handler updates mViewMode, asks
 * the ISwitchViewMode owner to switch, and saves the choice to the config. The caller then passes
 * the tree to OnViewModeChanged to recolor the icons and show or hide expanders. Dispose detaches
 * the handler.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal class BranchesViewModePanel : Panel
    {
        internal FillBranchesView.ViewMode ViewMode { get { return mViewMode; } }
        internal ButtonGroup ViewModeButtonGroup { get { return mViewModeButtonGroup; } }

        internal BranchesViewModePanel(ISwitchViewMode switchViewMode)
        {
            mSwitchViewMode = switchViewMode;

            // A true BranchesViewAsATree flag maps to Tree and false maps to List.
            mViewMode = PlasticGuiConfig.Get().Configuration.
                BranchesViewAsATree ?
                    FillBranchesView.ViewMode.Tree : 
                    FillBranchesView.ViewMode.List;

            BuildComponents(
                mViewMode,
                out mViewModeButtonGroup,
                out mListModeImage,
                out mTreeModeImage);
        }

        /// <summary>
        /// Tints only the active mode's icon with OptionSelected and the other with Text, and shows
        /// tree expanders only in Tree mode; nothing in this class calls it after a segment change.
        /// </summary>
        internal void OnViewModeChanged(TreeDataGrid tree)
        {
            mListModeImage.Source = PlasticImages.GetImage(
                PlasticImages.Name.ListView,
                mViewMode == FillBranchesView.ViewMode.List ?
                    ThemeBrushes.Name.OptionSelected :
                    ThemeBrushes.Name.Text);

            mTreeModeImage.Source = PlasticImages.GetImage(
                PlasticImages.Name.TreeView,
                mViewMode == FillBranchesView.ViewMode.Tree ?
                    ThemeBrushes.Name.OptionSelected :
                    ThemeBrushes.Name.Text);

            TreeDataGridProperties.SetAreExpandersVisible(
                tree,
                mViewMode == FillBranchesView.ViewMode.Tree);
        }

        /// <summary>
        /// Detaches the handler attached in BuildComponents, so later segment changes no longer
        /// switch the view or write the config.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mViewModeButtonGroup,
                ViewModeButtonGroup_SelectedSegmentChanged);
        }

        void ViewModeButtonGroup_SelectedSegmentChanged(object sender, System.EventArgs e)
        {
            // Segment 0 is the list button and segment 1 the tree button, following the
            // AddSegments order; any index other than 0 is treated as Tree.
            mViewMode = mViewModeButtonGroup.SelectedSegment == 0 ?
                FillBranchesView.ViewMode.List : FillBranchesView.ViewMode.Tree;

            // The owner is notified first; the flag is then persisted so a panel built later
            // starts in the same mode.
            mSwitchViewMode.To(mViewMode);

            PlasticGuiConfig.Get().Configuration.BranchesViewAsATree =
                mViewMode == FillBranchesView.ViewMode.Tree;

            PlasticGuiConfig.Get().Save();
        }

        void BuildComponents(
            FillBranchesView.ViewMode viewMode,
            out ButtonGroup viewModeButtonGroup, 
            out Image listModeImage, out Image treeModeImage)
        {
            viewModeButtonGroup = CreateViewModeButtonGroup(
                out listModeImage, out treeModeImage);

            // Set before the handler is attached, so the initial selection cannot run the handler
            // or rewrite the config.
            viewModeButtonGroup.SelectedSegment = viewMode == FillBranchesView.ViewMode.List ? 0 : 1;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                viewModeButtonGroup,
                ViewModeButtonGroup_SelectedSegmentChanged);

            Children.Add(viewModeButtonGroup);
        }

        static ButtonGroup CreateViewModeButtonGroup(
            out Image listModeImage, out Image treeModeImage)
        {
            ButtonGroup result = ButtonGroups.CreateButtonGroup();

            // Both icons are forced to a 16 by 16 square.
            const int MODE_IMAGE_WIDTH = 16;
            // Icons start with the default image; OnViewModeChanged applies the selected or text
            // tint later.
            listModeImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ListView));
            listModeImage.Height = listModeImage.Width = MODE_IMAGE_WIDTH;

            treeModeImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.TreeView));
            treeModeImage.Height = treeModeImage.Width = MODE_IMAGE_WIDTH;

            Panel listButton = CreateButtonPanel(
                listModeImage,
                PlasticLocalization.Name.ListView);

            Panel treeButton = CreateButtonPanel(
                treeModeImage,
                PlasticLocalization.Name.TreeView);

            result.HorizontalAlignment = HorizontalAlignment.Center;
            // The segment order defines the indices read in the handler: list is 0, tree is 1.
            result.AddSegments(listButton, treeButton);

            return result;
        }

        static Panel CreateButtonPanel(Image image, PlasticLocalization.Name localizationKey)
        {
            string label = PlasticLocalization.GetString(localizationKey);

            TextBlock textBlock = TextBlocks.CreateTextBlock(label);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            StackPanel result = new StackPanel();
            // The icon and label sit side by side with a 5-unit gap, with the label centered
            // vertically against the icon.
            result.Spacing = 5;
            result.Orientation = Orientation.Horizontal;
            result.Children.Add(image);
            result.Children.Add(textBlock);

            return result;
        }

        /// <summary>
        /// Callback the panel uses to ask its owner to change mode; the panel itself only records
        /// and saves the choice.
        /// </summary>
        internal interface ISwitchViewMode
        {
            void To(FillBranchesView.ViewMode mode);
        }

        /// <summary>
        /// The only mutable state, changed solely by the segment handler and read for tinting and
        /// expander visibility.
        /// </summary>
        FillBranchesView.ViewMode mViewMode;

        readonly Image mListModeImage;
        readonly Image mTreeModeImage;
        readonly ButtonGroup mViewModeButtonGroup;
        readonly ISwitchViewMode mSwitchViewMode;
        /// <summary>
        /// The same instance both attaches and detaches the segment handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
