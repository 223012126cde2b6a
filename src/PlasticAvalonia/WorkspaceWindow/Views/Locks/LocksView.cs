/*
 * Builds a side view for locks with a header, action buttons, a filter entry, and a content panel.
 * The content panel shows exactly one of three things: the lock list, an empty-state panel or an
 * error panel. Refresh hands the repository spec, the list and the progress controls to
 * FillLocksTable, which fills the list and calls back through IShowContentView to pick the panel.
 * Selection changes in the list and the context menu both derive enabled operations from the
 * selected locks' statuses via LockMenuUpdater. Buttons and menu items route through
 * ILockMenuOperations to LockOperations. The constructor builds every control and then refreshes
 * immediately; Dispose detaches handlers, unregisters the view and disposes the header, list and
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Menu;
using Avalonia;
using Avalonia.Interactivity;

using Codice.CM.Common;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow.Locks;
using PlasticGui.WorkspaceWindow.QueryViews;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Layout;


namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LocksView :
        DockPanel,
        IRefreshableView,
        FillLocksTable.IShowContentView,
        LocksList.ISelectionChangedListener,
        ILockMenuOperations,
        IHelpView,
        IGetFilter,
        IDisposable
    {
        internal Panel ContentPanel { get { return mContentPanel; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal ErrorPanel ErrorPanel { get { return mErrorPanel; } }
        internal LocksList LocksList { get { return mLocksList; } }
        internal Button CloseButton { get { return mHeader.CloseButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal ContextMenu Menu { get { return mLocksViewMenu.Menu; } }
        internal Button HelpButton { get { return mHelpButton; } }
        internal HelpPanel HelpPanel { get { return mHelpPanel; } }

        /// <summary>
        /// Exposes this view through its interface so callers can reach the explicitly implemented
        /// lock operations.
        /// </summary>
        internal ILockMenuOperations Operations { get { return this; } }

        /// <summary>
        /// The menu and FillLocksTable are created before BuildComponents because the menu is
        /// passed straight into the new LocksList, and the list's callback uses mFillLocksTable.
        /// Refresh comes last because it needs mLocksList and mProgressControls to be built.
        /// </summary>
        internal LocksView(
            RepositorySpec repSpec,
            NotifyStatusBar notifyStatusBar,
            IRefreshView refreshView,
            Action onOpenAction,
            Action onCloseAction,
            Action<LocksView> unregisterViewAction,
            HelpPanel helpPanel,
            bool showTopSeparator)
        {
            mRepSpec = repSpec;
            mRefreshView = refreshView;
            mOnOpenAction = onOpenAction;
            mOnCloseAction = onCloseAction;
            mUnregisterViewAction = unregisterViewAction;
            mHelpPanel = helpPanel;
            mLocksViewMenu = new LocksViewMenu(this);
            mGuiHelp = GuiHelp.ForPlastic();
            mFillLocksTable = new FillLocksTable(this, this);

            BuildComponents(
                repSpec,
                notifyStatusBar,
                showTopSeparator);

            Refresh();
        }

        /// <summary>
        /// The help button handler is detached only when the button exists, which happens only when
        /// a help panel was supplied.
        /// </summary>
        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mConfigureLockRulesButton, ConfigureLockRulesButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mReleaseLocksButton, ReleaseLocksButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveLocksButton, RemoveLocksButton_Click);

            mUnregisterViewAction?.Invoke(this);

            if (mHelpButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);

            mHeader.Dispose();
            mLocksList.Dispose();
            mLocksViewMenu.Dispose();
        }

        public void Refresh()
        {
            mFillLocksTable.FillTable(mRepSpec, mLocksList, mProgressControls);
        }

        /// <summary>
        /// The current unregister action runs first, so the view is removed under the old spec
        /// before the new action replaces it. The list's spec is then updated and the table is
        /// filled again.
        /// </summary>
        internal void UpdateRepSpec(
            RepositorySpec repSpec, Action<LocksView> unregisterViewAction)
        {
            mUnregisterViewAction?.Invoke(this);
            mRepSpec = repSpec;
            mUnregisterViewAction = unregisterViewAction;

            mLocksList.UpdateRepSpec(mRepSpec);

            Refresh();
        }

        /// <summary>
        /// Created lazily on first use and reused afterwards; only its explanation text changes per
        /// call.
        /// </summary>
        void FillLocksTable.IShowContentView.ShowEmptyStatePanel(
            string explanationText)
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = new EmptyStatePanel(
                    PlasticImages.GetImage(PlasticImages.Name.EmptyState));

            mEmptyStatePanel.SetExplanationText(explanationText);

            ReplaceContentView(mEmptyStatePanel);
        }

        /// <summary>
        /// Like the empty-state panel, this panel is created once and keeps its instance while its
        /// text is replaced.
        /// </summary>
        void FillLocksTable.IShowContentView.ShowErrorPanel(
            string errorText)
        {
            if (mErrorPanel == null)
                mErrorPanel = new ErrorPanel();

            mErrorPanel.SetErrorText(errorText);

            ReplaceContentView(mErrorPanel);
        }

        void FillLocksTable.IShowContentView.ShowContentPanel()
        {
            ReplaceContentView(mLocksList);
        }

        /// <summary>
        /// Both buttons start disabled in CreateButtonsArea and stay that way until the first
        /// selection change runs this method.
        /// </summary>
        void LocksList.ISelectionChangedListener.OnSelectionChanged()
        {
            LockMenuOperations selectedOperations = LockMenuUpdater.GetAvailableMenuOperations(
                Operations.GetSelectedLocksStatus());

            mReleaseLocksButton.IsEnabled = selectedOperations.HasFlag(
                LockMenuOperations.ReleaseLocks);
            mRemoveLocksButton.IsEnabled = selectedOperations.HasFlag(
                LockMenuOperations.RemoveLocks);
        }

        /// <summary>
        /// Produces one status per selected lock. LockMenuUpdater turns this list into the set of
        /// allowed operations.
        /// </summary>
        List<LockInfo.LockStatus> ILockMenuOperations.GetSelectedLocksStatus()
        {
            return mLocksList.GetSelectedLocks().Select(
                locks => locks.Status).ToList();
        }

        /// <summary>
        /// The toolbar button and the context-menu item both end up here and act on whatever is
        /// selected at call time.
        /// </summary>
        void ILockMenuOperations.ReleaseLocks()
        {
            LockOperations.ReleaseLocks(
                mRepSpec,
                mLocksList.GetSelectedLocks(),
                this, mRefreshView, mProgressControls, null);
        }

        /// <summary>
        /// Uses the same selection and refresh path as ReleaseLocks, but calls
        /// LockOperations.RemoveLocks.
        /// </summary>
        void ILockMenuOperations.RemoveLocks()
        {
            LockOperations.RemoveLocks(
                mRepSpec,
                mLocksList.GetSelectedLocks(),
                this, mRefreshView, mProgressControls, null);
        }

        /// <summary>
        /// Whether the repository's server is a cloud server decides which locks help is shown.
        /// </summary>
        void IHelpView.ShowHelp()
        {
            ShowHelp.ForLocks(
                mGuiHelp,
                mHelpPanel,
                Plastic.API.IsCloud(mRepSpec.Server),
                true);
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        void HelpButton_Click(object sender, System.EventArgs args)
        {
            ((IHelpView)this).ShowHelp();
        }

        void ConfigureLockRulesButton_Click(object sender, System.EventArgs args)
        {
            OpenConfigureLockRulesPage.Run(mRepSpec.Server);
        }

        void ReleaseLocksButton_Click(object sender, System.EventArgs args)
        {
            ((ILockMenuOperations)this).ReleaseLocks();
        }

        void RemoveLocksButton_Click(object sender, System.EventArgs args)
        {
            ((ILockMenuOperations)this).RemoveLocks();
        }

        /// <summary>
        /// Returns early when the control is already shown, so repeated fills do not rebuild the
        /// panel. Otherwise the panel is left holding only newContent.
        /// </summary>
        void ReplaceContentView(Control newContent)
        {
            if (mContentPanel.Children.Contains(newContent))
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(newContent);
        }

        void BuildComponents(
            RepositorySpec repSpec,
            NotifyStatusBar notifyStatusBar,
            bool showTopSeparator)
        {
            // The separator is added before any other child, so it docks topmost.
            if (showTopSeparator)
            {
                Control topSeparator = Separators.CreateHorizontalSeparator();
                DockPanel.SetDock(topSeparator, Dock.Top);
                Children.Add(topSeparator);
            }

            // The callback reads mFillLocksTable when it runs, after each fill or filter, and
            // decides whether the list or the empty state is shown.
            mLocksList = new LocksList(repSpec, mLocksViewMenu, this,
                (locks) => mFillLocksTable.ShowContentOrEmptyStatePanel(locks));

            // Without a help panel, mHelpButton stays null and null is passed to the header.
            if (mHelpPanel != null)
            {
                mHelpButton = Buttons.CreateFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.Help));
                mHelpButton.Margin = new Thickness(0, 0, 5, 0);
                mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);
            }

            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.LocksTabTitle),
                mOnCloseAction, null, mHelpButton, false);

            Control buttonsArea = CreateButtonsArea();
            Control filterArea = CreateFilterArea(mLocksList);

            mContentPanel = new Panel();
            mContentPanel.Children.Add(mLocksList);

            this.AddChildren(
                new Control[] { mHeader, buttonsArea, filterArea },
                null,
                mContentPanel);

            // The progress controls receive the list's overlay and the filter area.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar, mLocksList.OverlayProgressControl,
                filterArea);

            // Registers the help actions built below under the locks view type; skipped when there
            // is no help panel.
            mHelpPanel?.AddHelpActions(
                ViewType.LocksView, BuildHelpActions());
        }

        /// <summary>
        /// The FilterEntry receives the list as the IFilterableTable it filters, so typed filters
        /// reach LocksList.ApplyFilter. This view is passed as well.
        /// </summary>
        Control CreateFilterArea(IFilterableTable filterableTable)
        {
            StackPanel result = new StackPanel();

            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            mFilterEntry.EnableDynamicWidth();

            result.Children.Add(mFilterEntry);
            result.Children.Add(Separators.CreateHorizontalSeparator());

            return result;
        }

        Control CreateButtonsArea()
        {
            DockPanel panel = new DockPanel();
            // LastChildFill is turned off so the last button is not stretched to fill the
            // remaining width.
            panel.LastChildFill = false;
            panel.Margin = new Thickness(5, 5, 5, 0);

            mReleaseLocksButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseLocksButton));
            ToolTip.SetTip(
                mReleaseLocksButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseLocksButtonTooltip));
            mEventExceptionsCatcher.SetClickEvent(
                mReleaseLocksButton, ReleaseLocksButton_Click);
            // Disabled until a selection change enables it from the allowed operations.
            mReleaseLocksButton.IsEnabled = false;

            mRemoveLocksButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveLocksButton));
            ToolTip.SetTip(
                mRemoveLocksButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveLocksButtonTooltip));
            mEventExceptionsCatcher.SetClickEvent(
                mRemoveLocksButton, RemoveLocksButton_Click);
            mRemoveLocksButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            mRemoveLocksButton.IsEnabled = false;

            mConfigureLockRulesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfigureLockRulesButton));
            mEventExceptionsCatcher.SetClickEvent(
                mConfigureLockRulesButton, ConfigureLockRulesButton_Click);

            // Release and Remove form one group and Configure Lock Rules another.
            panel.AddChildren(
                null,
                new Control[] { mReleaseLocksButton, mRemoveLocksButton },
                null,
                new Control[] { mConfigureLockRulesButton });

            return panel;
        }

        /// <summary>
        /// Maps each help action to the same behavior as its matching UI control: open the lock
        /// rules page for the current server, or close the view.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.OpenConfigureLockRules, () => OpenConfigureLockRulesPage.Run(mRepSpec.Server) },
                { HelpAction.CloseView, () => mOnCloseAction() }
            };
        }

        Button mHelpButton;
        Button mConfigureLockRulesButton;
        Button mReleaseLocksButton;
        Button mRemoveLocksButton;

        DetailsViewHeader mHeader;
        FilterEntry mFilterEntry;
        Panel mContentPanel;
        LocksList mLocksList;
        EmptyStatePanel mEmptyStatePanel;
        ErrorPanel mErrorPanel;
        LocksViewMenu mLocksViewMenu;
        ProgressControlsForViews mProgressControls;

        /// <summary>
        /// Not readonly because UpdateRepSpec swaps in a new unregister action; mRepSpec is mutable
        /// for the same reason.
        /// </summary>
        Action<LocksView> mUnregisterViewAction;

        readonly FillLocksTable mFillLocksTable;
        readonly GuiHelp mGuiHelp;
        readonly HelpPanel mHelpPanel;
        readonly Action mOnCloseAction;
        readonly Action mOnOpenAction;
        readonly IRefreshView mRefreshView;
        RepositorySpec mRepSpec;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
