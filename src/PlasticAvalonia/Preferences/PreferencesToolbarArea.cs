/*
 * Builds the preferences sidebar as a tab strip with one item per options view, where each item's
 * Tag holds the view instance it shows. BuildComponents creates every view up front, adds the
 * Dynamic Workspace view only on Windows, and always places Other Options last. Whenever a tab
 * becomes selected, either initially or through the user, ProcessSelectedView has the owning
 * PreferencesWindow show that view, register it for saving and retitle itself. The owner must call
 * Dispose to release the views and detach the selection handler.
 */
namespace PlasticAvalonia.Preferences
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Templates;
    using Avalonia.Layout;

    using Codice.Client.Common.WebApi;
    using PlasticGui;
    using AppUiFramework.Exceptions;
    using AppUiFramework.Theme;
    using AppUiFramework;
    using Codice.Utils;

    /// <summary>
    /// Holds only the sidebar tab strip; the selected view is displayed by PreferencesWindow in its
    /// own content area, not inside this panel.
    /// </summary>
    public class PreferencesToolbarArea : Avalonia.Controls.Panel
    {
        /// <summary>
        /// Gives other code in the assembly access to the sidebar control and its selection.
        /// </summary>
        internal TabStrip InnerTabStrip { get { return mTabStrip; } }

        internal PreferencesToolbarArea(
            IPlasticWebRestApi restApi,
            PreferencesWindow window,
            PlasticFlavor plasticFlavor,
            TabItem tabToSelect,
            Preferences.IssueTrackers.IssueTrackersView.IIssueTrackerExtensionListener
                issueTrackerExtensionListener)
        {
            // Stored before BuildComponents runs, because building already selects the initial
            // tab, and that calls back into the window.
            mPreferencesWindow = window;

            BuildComponents(
                restApi,
                plasticFlavor,
                tabToSelect,
                issueTrackerExtensionListener);
        }

        /// <summary>
        /// Releases the views and detaches TabStrip_SelectionChanged. The null-conditional calls
        /// cover mDynamicWorkspaceView, which is never created off Windows.
        /// </summary>
        internal void Dispose()
        {
            mUserProfileOptionsView?.Dispose();
            mDiffToolsView?.Dispose();
            mMergeToolsView?.Dispose();
            mOtherOptionsView?.Dispose();
            mDynamicWorkspaceView?.Dispose();
            mIssueTrackersView?.Dispose();
            mCodeEditorView?.Dispose();
            mCommentsOptionsView?.Dispose();

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTabStrip, TabStrip_SelectionChanged);
        }

        /// <summary>
        /// Maps a TabItem value to the view instance built for it. DynamicWorkspace yields null
        /// when not on Windows, and any value outside the listed cases falls through to null.
        /// </summary>
        private Panel GetViewFromTab(TabItem view)
        {
            switch (view)
            {
                case TabItem.DiffAndMerge:
                    return mDiffAndMergeView;
                case TabItem.DiffTools:
                    return mDiffToolsView;
                case TabItem.MergeTools:
                    return mMergeToolsView;
                case TabItem.CommentsOptions:
                    return mCommentsOptionsView;
                case TabItem.ShelvesOptions:
                    return mShelveAndSwitchOptionsView;
                case TabItem.UserProfileOptions:
                    return mUserProfileOptionsView;
                case TabItem.IssueTrackers:
                    return mIssueTrackersView;
                case TabItem.CodeEditor:
                    return mCodeEditorView;
                case TabItem.DynamicWorkspace:
                    return mDynamicWorkspaceView;
                case TabItem.OtherOptions:
                    return mOtherOptionsView;
            }

            return null;
        }

        /// <summary>
        /// Creates every view, wraps each in a sidebar item, selects the requested tab, and only
        /// then subscribes to selection changes.
        /// </summary>
        private void BuildComponents(
            IPlasticWebRestApi restApi,
            PlasticFlavor plasticFlavor,
            TabItem tabToSelect,
            Preferences.IssueTrackers.IssueTrackersView.IIssueTrackerExtensionListener
                issueTrackerExtensionListener)
        {
            mDiffAndMergeView = new DiffAndMergePanel(plasticFlavor);
            mDiffToolsView = new ToolsView(
                    mPreferencesWindow, PlasticGui.PreferencesWindow.ToolsViewType.Diff);
            mMergeToolsView = new ToolsView(
                    mPreferencesWindow, PlasticGui.PreferencesWindow.ToolsViewType.Merge);
            mCommentsOptionsView = new Comments.CommentsOptionsView(plasticFlavor);
            mShelveAndSwitchOptionsView = new ShelveAndSwitchOptionsView();
            mOtherOptionsView = new OtherOptionsView(mPreferencesWindow);
            mUserProfileOptionsView = new UserProfile.UserProfileOptionsView(restApi);
            // The issue trackers view receives the workspace info read from configuration at the
            // moment the sidebar is built.
            mIssueTrackersView = new IssueTrackers.IssueTrackersView(
                PlasticGui.Configuration.GetCurrentWorkspace.InfoFromConfig(),
                issueTrackerExtensionListener);
            mCodeEditorView = new CodeEditor.CodeEditorView();

            // Item order here is the order shown in the sidebar and differs from the TabItem enum
            // order; selection relies on each item's Tag, never on its position.
            var tabItems = new List<TabStripItem>
            {
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DiffAndMergeTitle),
                    PlasticImages.GetImage(PlasticImages.Name.DiffAndMerge),
                    mDiffAndMergeView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DiffToolsSectionTitle),
                    PlasticImages.GetImage(PlasticImages.Name.DiffTools),
                    mDiffToolsView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeToolsSectionTitle),
                    PlasticImages.GetImage(PlasticImages.Name.MergeTools),
                    mMergeToolsView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentsOptions),
                    PlasticImages.GetImage(PlasticImages.Name.CodeReview),
                    mCommentsOptionsView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SwitchOnShelveTitle),
                    PlasticImages.GetImage(PlasticImages.Name.ShelveAndSwitch),
                    mShelveAndSwitchOptionsView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UserProfileTitle),
                    PlasticImages.GetImage(PlasticImages.Name.UserProfile),
                    mUserProfileOptionsView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackersTitle),
                    PlasticImages.GetImage(PlasticImages.Name.IssueTrackerPreferences),
                    mIssueTrackersView),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditor),
                    PlasticImages.GetImage(PlasticImages.Name.CodeEditor),
                    mCodeEditorView),
            };

            // Dynamic workspaces are offered only on Windows; elsewhere the field stays null and
            // no item is added.
            if (PlatformIdentifier.IsWindows())
            {
                mDynamicWorkspaceView = new DynamicWorkspaceView();
                tabItems.Add(CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DynamicWorkspaceTitle),
                    PlasticImages.GetImage(PlasticImages.Name.DynamicWorkspace),
                    mDynamicWorkspaceView));
            }

            // Added after the optional Dynamic Workspace item, so Other Options is the last entry
            // on every platform.
            tabItems.Add(CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherOptions),
                    PlasticImages.GetImage(PlasticImages.Name.OtherOptions),
                    mOtherOptionsView));

            mTabStrip = CreateTabStrip(tabItems.ToArray());
            // Matching uses the view reference stored in each Tag. For example, tabToSelect =
            // MergeTools gives mMergeToolsView, and Find returns the third item, whose Tag is that
            // same instance.
            Panel viewToSelect = GetViewFromTab(tabToSelect);
            mTabStrip.SelectedItem = tabItems.Find(item => item.Tag.Equals(viewToSelect));

            // Subscribed after SelectedItem is set, so the initial selection is not routed through
            // the handler; the explicit call below does that work exactly once.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTabStrip, TabStrip_SelectionChanged);

            ProcessSelectedView(viewToSelect);

            // Only the tab strip becomes a child of this panel.
            this.Children.Add(mTabStrip);
        }

        /// <summary>
        /// Handles user tab changes by taking the first newly selected TabStripItem and forwarding
        /// its Tag view. Changes with no added items, such as a pure deselection, are ignored, and
        /// so are items whose Tag is not a Panel.
        /// </summary>
        private void TabStrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabStripItem tabItem =
                e.AddedItems.OfType<TabStripItem>().FirstOrDefault();

            if (tabItem == null)
                return;

            Panel panel = tabItem.Tag as Panel;

            if (panel == null)
                return;

            ProcessSelectedView(panel);
        }

        /// <summary>
        /// Pushes the chosen view to the window in a fixed order: show it, register it for saving,
        /// then set the caption. Because registration happens here, only tabs that have been opened
        /// at least once take part in saving.
        /// </summary>
        private void ProcessSelectedView(Panel view)
        {
            // The title is chosen by reference comparison against each field. A view that matches
            // none of them leaves title null when the caption is formatted.
            string title = null;

            if (view == mDiffAndMergeView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.DiffAndMergeTitle);
            }
            else if (view == mDiffToolsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.DiffToolsSectionTitle);
            }
            else if (view == mMergeToolsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.MergeToolsSectionTitle);
            }
            else if (view == mCommentsOptionsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.CommentsOptions);
            }
            else if (view == mShelveAndSwitchOptionsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.SwitchOnShelveTitle);
            }
            else if (view == mOtherOptionsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.OtherOptions);
            }
            else if (view == mUserProfileOptionsView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.UserProfileTitle);
            }
            else if (view == mDynamicWorkspaceView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.DynamicWorkspaceTitle);
            }
            else if (view == mIssueTrackersView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackersTitle);
            }
            else if (view == mCodeEditorView)
            {
                title = PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditor);
            }
            // SetActiveView swaps the window's content area to this view before the view is
            // recorded for saving.
            mPreferencesWindow.SetActiveView(view);
            mPreferencesWindow.AddPreferencesToSave(view);

            // PreferencesCaption is formatted with the section title, so the window caption
            // follows the selected tab.
            mPreferencesWindow.Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.PreferencesCaption, title);
        }

        /// <summary>
        /// Builds the sidebar with a vertical WrapPanel as its items panel. BeginInit and EndInit
        /// bracket the ItemsSource assignment so the items are applied as one initialization batch,
        /// and the array is copied into a new list.
        /// </summary>
        TabStrip CreateTabStrip(params TabStripItem[] items)
        {
            TabStrip result = ControlBuilder.SideBar.CreateSideBar();

            result.ItemsPanel = new FuncTemplate<Panel>(
                () => new WrapPanel
                {
                    Orientation = Orientation.Vertical,
                });

            result.BeginInit();
            result.ItemsSource = new List<TabStripItem>(items);
            result.EndInit();

            return result;
        }

        /// <summary>
        /// Builds one sidebar entry: an icon followed by the label in a horizontal StackPanel. The
        /// content panel is stored in Tag, which both the initial Find and
        /// TabStrip_SelectionChanged read back.
        /// </summary>
        TabStripItem CreateTabStripItemContent(
            string text,
            Avalonia.Media.IImage image,
            Panel content)
        {
            StackPanel content_panel = new StackPanel()
            {
                Margin = new Thickness(5, 2),
                Orientation = Avalonia.Layout.Orientation.Horizontal,
            };

            Image image_element = ControlBuilder.Images.CreateImage(image);
            // The width is fixed to the image's own width, so each icon keeps its natural size
            // within the row.
            image_element.Width = image.Size.Width;

            DockPanel.SetDock(image_element, Dock.Left);
            content_panel.Children.Add(image_element);

            TextBlock text_element = ControlBuilder.TextBlocks.CreateTextBlock(text);
            text_element.HorizontalAlignment = HorizontalAlignment.Right;
            text_element.VerticalAlignment = VerticalAlignment.Center;
            text_element.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.M);
            text_element.Margin = new Thickness(10);
            content_panel.Children.Add(text_element);

            TabStripItem result =
                ControlBuilder.SideBar.CreateDialogSideBarItem();

            result.Content = content_panel;
            result.Background = Avalonia.Media.Brushes.Transparent;
            result.Tag = content;

            return result;
        }

        /// <summary>
        /// Identifies which section opens first, and GetViewFromTab maps each value to its view.
        /// ShelvesOptions corresponds to the shelve-and-switch view.
        /// </summary>
        public enum TabItem
        {
            DiffAndMerge,
            DiffTools,
            MergeTools,
            CommentsOptions,
            ShelvesOptions,
            UserProfileOptions,
            IssueTrackers,
            CodeEditor,
            DynamicWorkspace,
            OtherOptions
        }

        /// <summary>
        /// One instance per section is created once in BuildComponents, and that same instance is
        /// shown again whenever its tab is reselected.
        /// </summary>
        Comments.CommentsOptionsView mCommentsOptionsView;
        ShelveAndSwitchOptionsView mShelveAndSwitchOptionsView;
        DiffAndMergePanel mDiffAndMergeView;
        /// <summary>
        /// Null when not running on Windows.
        /// </summary>
        DynamicWorkspaceView mDynamicWorkspaceView;
        ToolsView mDiffToolsView;
        CodeEditor.CodeEditorView mCodeEditorView;
        OtherOptionsView mOtherOptionsView;
        ToolsView mMergeToolsView;
        IssueTrackers.IssueTrackersView mIssueTrackersView;
        UserProfile.UserProfileOptionsView mUserProfileOptionsView;
        TabStrip mTabStrip;
        /// <summary>
        /// The owning window, which receives the active view, the views to save and the caption
        /// updates.
        /// </summary>
        private readonly PreferencesWindow mPreferencesWindow;
        /// <summary>
        /// Attaches and detaches the selection handler; the same instance is used for both steps.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
