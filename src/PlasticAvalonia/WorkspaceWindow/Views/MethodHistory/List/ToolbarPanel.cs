/*
 * Builds the method history toolbar: a Load more button, a filter entry tied to the list's
 * IFilterableTable, and an options drop-down holding two check items that both start checked.
 * Every click handler is registered through an EventExceptionsCatcher. Each handler calls back
 * into IRevisionLoader: Load more disables itself and asks for more revisions, and toggling a
 * check item flips its state and asks for the list to be rebuilt. IsContainsMethodChecked and
 * IsMethodDiffChecked expose the two check states to other code. Dispose detaches the four click
 * handlers and disposes the filter entry.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    internal class ToolbarPanel : DockPanel
    {
        /// <summary>
        /// Implemented by the owner of the history view: LoadRevisions is called from Load more,
        /// and UpdateRevisionsList is called after either option is toggled.
        /// </summary>
        internal interface IRevisionLoader
        {
            void LoadRevisions();
            void UpdateRevisionsList();
        }

        internal Button LoadMoreButton { get { return mLoadMoreButton; } }
        internal Button OptionsButton { get { return mOptionsButton; } }

        internal ToolbarPanel(
            IFilterableTable filterableTable,
            Control methodHistoryPanel,
            IRevisionLoader revisionLoader)
        {
            mRevisionLoader = revisionLoader;

            BuildComponents(filterableTable, methodHistoryPanel);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mLoadMoreButton, LoadMore_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOptionsButton, OptionsMenu_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mContainsMethodMenuItem.MenuItem, ContainsMethodMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMethodDiffMenuItem.MenuItem, MethodDiffMenuItem_Click);
            mFilterEntry.Dispose();
        }

        internal bool IsContainsMethodChecked()
        {
            return mContainsMethodMenuItem.IsChecked;
        }

        internal bool IsMethodDiffChecked()
        {
            return mMethodDiffMenuItem.IsChecked;
        }

        private void LoadMore_Click(object sender, System.EventArgs e)
        {
            // The button is disabled before the load starts. Nothing in this class enables it
            // again; other code can reach it through LoadMoreButton.
            mLoadMoreButton.IsEnabled = false;
            mRevisionLoader.LoadRevisions();
        }

        private void OptionsMenu_Click(object sender, System.EventArgs e)
        {
            // Opens the options menu anchored to the options button.
            mMenu.ContextMenu.Open(mOptionsButton);
        }

        private void ContainsMethodMenuItem_Click(object sender, System.EventArgs e)
        {
            // The state is flipped before UpdateRevisionsList, so anything that reads
            // IsContainsMethodChecked during the update sees the new value.
            mContainsMethodMenuItem.IsChecked = !mContainsMethodMenuItem.IsChecked;
            mRevisionLoader.UpdateRevisionsList();
        }

        private void MethodDiffMenuItem_Click(object sender, System.EventArgs e)
        {
            // Same order as the contains-method toggle: flip the state first, then ask for the
            // update.
            mMethodDiffMenuItem.IsChecked = !mMethodDiffMenuItem.IsChecked;
            mRevisionLoader.UpdateRevisionsList();
        }

        void BuildComponents(
            IFilterableTable filterableTable, Control methodHistoryPanel)
        {
            // The content row is followed by a horizontal separator that sets the toolbar apart
            // from the list.
            this.AddChildren(null, null, BuildContentPanel(filterableTable, methodHistoryPanel), null,
                Separators.CreateHorizontalSeparator());
        }

        Control BuildContentPanel(
            IFilterableTable filterableTable, Control methodHistoryPanel)
        {
            DockPanel contentPanel = new DockPanel
            {
                Margin = new Thickness(5, 5, 0, 5)
            };

            mLoadMoreButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.LoadMoreChangesets));
            mEventExceptionsCatcher.SetClickEvent(mLoadMoreButton, LoadMore_Click);

            // BuildMenu has to run before the options button is created, because the button is
            // built with mMenu.
            BuildMenu();

            mOptionsButton = Buttons.CreateFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.IconSettings), mMenu);
            mOptionsButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mOptionsButton, OptionsMenu_Click);

            // The filter entry receives the list as its IFilterableTable, so typing calls the
            // list's ApplyFilter.
            mFilterEntry = new FilterEntry(filterableTable, methodHistoryPanel);

            // Load more sits in one group, and the filter entry and options button sit together in
            // another.
            contentPanel.AddChildren(
                null,
                new Control[] { mLoadMoreButton },
                null,
                new Control[] { mFilterEntry, mOptionsButton },
                null);

            return contentPanel;
        }

        void BuildMenu()
        {
            mContainsMethodMenuItem = MenuBuilder.BuildCheckMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ContainsMethodFilterMenuItem));
            // Both options start checked, so the contains-method and method-diff filtering are on
            // before the user changes anything.
            mContainsMethodMenuItem.IsChecked = true;
            mEventExceptionsCatcher.SetClickEvent(
                mContainsMethodMenuItem.MenuItem, ContainsMethodMenuItem_Click);

            mMethodDiffMenuItem = MenuBuilder.BuildCheckMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MethodDiffFilterMenuItem));
            mMethodDiffMenuItem.IsChecked = true;
            mEventExceptionsCatcher.SetClickEvent(
                mMethodDiffMenuItem.MenuItem, MethodDiffMenuItem_Click);

            mMenu = MenuBuilder.BuildMenu(
                mContainsMethodMenuItem.MenuItem,
                mMethodDiffMenuItem.MenuItem);
        }

        /// <summary>
        /// These check items hold the option states that the two Is...Checked methods return.
        /// </summary>
        AppUiFramework.Menu.CheckMenuItem mContainsMethodMenuItem;
        AppUiFramework.Menu.CheckMenuItem mMethodDiffMenuItem;

        ContextMenu mMenu;
        Button mOptionsButton;
        Button mLoadMoreButton;
        FilterEntry mFilterEntry;

        readonly IRevisionLoader mRevisionLoader;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

    }
}
