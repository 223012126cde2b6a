/*
 * Avalonia panel that shows one expandable PermissionPanel per permission, under a Grant all /
 * Deny all button row and an Allowed/Denied header, inside a scrollable list. PermissionsViewLogic
 * is created with this view and drives it. Dialog and users/groups callbacks are forwarded to the
 * logic, and the logic calls back FillPermissions, Invalidate, SetupButtonsState and the
 * activate/deactivate methods to rebuild or refresh the panels and buttons. mShowOverrides is set
 * before the logic is initialized, and panels built afterwards read it. The panels call back
 * through IPermissionsPanel to collapse everything or to step to a neighbouring panel and scroll
 * it into view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;
using Codice.CM.Common;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class PermissionsView : DockPanel,
        PermissionsDialogLogic.IPermissionsView,
        UsersGroupsViewLogic.IPermissionsView,
        PermissionsViewLogic.IPermissionsView,
        IPermissionsPanel
    {
        internal List<PermissionPanel> PermissionPanels { get { return mPermissionPanels; } }

        internal PermissionsView(bool showSecuredPathsView)
        {
            // The controls are built before the logic is created, so the buttons and panel area
            // already exist if the logic calls back into the view.
            BuildComponents();

            mPermissionsViewLogic = new PermissionsViewLogic(this);
        }

        internal void ChangeOwner(SEID seid)
        {
            mPermissionsViewLogic.ChangeOwner(seid);
        }

        /// <summary>
        /// Detaches the click handlers that CreateButtonsArea registered through
        /// mEventExceptionsCatcher.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mAllowAllButton, PushButtonAll_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDenyAllButton, PushButtonAll_Click);
        }

        void PermissionsDialogLogic.IPermissionsView.FillPermissionsInfo(
            ObjectInfo objectInfo,
            PermissionsTable permissionTable,
            IList applicablePermissions,
            SEID owner,
            PermissionsDialogLogic permissionsDialogLogic)
        {
            // Overrides are shown only for a concrete object. A null objectInfo or a
            // RepositoryServerInfo gives false, and any other ObjectInfo gives true.
            mShowOverrides = objectInfo != null && !(objectInfo is RepositoryServerInfo);

            mPermissionsViewLogic.Initialize(
                permissionTable,
                applicablePermissions,
                owner,
                permissionsDialogLogic);
        }

        void PermissionsDialogLogic.IPermissionsView.Disable()
        {
            // Hides both bulk buttons, then disposes and removes every panel, which leaves an
            // empty list.
            mAllowAllButton.IsVisible = false;
            mDenyAllButton.IsVisible = false;

            Clear(mPermissionPanels, mPermissionsArea);
        }

        void UsersGroupsViewLogic.IPermissionsView.SetSelectedSeid(SEID seid)
        {
            mPermissionsViewLogic.SetSelectedSeid(seid);
        }

        void PermissionsViewLogic.IPermissionsView.FillPermissions(
            List<PermissionData> permissionsData)
        {
            // Old panels are disposed before new ones are built, so each call replaces the whole
            // list. An empty permissionsData leaves an empty area.
            Clear(mPermissionPanels, mPermissionsArea);

            foreach (PermissionData permissionData in permissionsData)
            {
                mPermissionPanels.Add(new PermissionPanel(
                    permissionData,
                    mShowOverrides,
                    mPermissionsViewLogic,
                    this,
                    ALLOWED_DENIED_COLUMN_WIDTH));
            }

            // The visual children follow the order of mPermissionPanels, and the index arithmetic
            // in MoveToPrevious, MoveToNext and ScrollToPanel depends on that.
            mPermissionsArea.Children.AddRange(mPermissionPanels);
        }

        void PermissionsViewLogic.IPermissionsView.ActivateInPanel()
        {
            mDenyAllButton.IsVisible = true;
            mAllowAllButton.IsVisible = true;
        }

        void PermissionsViewLogic.IPermissionsView.DeactivateInPanel()
        {
            mDenyAllButton.IsVisible = false;
            mAllowAllButton.IsVisible = false;
        }

        void PermissionsViewLogic.IPermissionsView.Invalidate()
        {
            // Refreshes the existing panels in place instead of rebuilding them.
            foreach (PermissionPanel panel in mPermissionPanels)
                panel.RefreshState();
        }

        void PermissionsViewLogic.IPermissionsView.SetupButtonsState(
            bool grantAllEnabled,
            bool denyAllEnabled)
        {
            mAllowAllButton.IsEnabled = grantAllEnabled;
            mDenyAllButton.IsEnabled = denyAllEnabled;
        }

        void PermissionsViewLogic.IPermissionsView.UpdateGrantAllPushButtonState(bool areAllGrantedOn)
        {
        }

        void PermissionsViewLogic.IPermissionsView.UpdateDenyAllPushButtonState(bool areAllDeniedOn)
        {
        }

        void IPermissionsPanel.CollapseAllPanels()
        {
            foreach (PermissionPanel panel in mPermissionPanels)
                panel.Collapse();
        }

        void IPermissionsPanel.MoveToPrevious(PermissionPanel permissionPanel)
        {
            // For the first panel the index is -1, and the call returns without collapsing it. For
            // example, the panel at index 3 collapses and the one at index 2 expands.
            int index = mPermissionPanels.IndexOf(permissionPanel) - 1;
            if (index == -1)
                return;

            permissionPanel.Collapse();

            mPermissionPanels[index].Expand();

            ScrollToPanel(mPermissionPanels[index], index, mScrollViewer);
        }

        void IPermissionsPanel.MoveToNext(PermissionPanel permissionPanel)
        {
            // For the last panel the index equals Count, and the call returns. For example, with 5
            // panels the panel at index 4 gives 5 and nothing changes.
            int index = mPermissionPanels.IndexOf(permissionPanel) + 1;
            if (index == mPermissionPanels.Count)
                return;

            permissionPanel.Collapse();

            mPermissionPanels[index].Expand();

            ScrollToPanel(mPermissionPanels[index], index, mScrollViewer);
        }

        void PushButtonAll_Click(object sender, RoutedEventArgs args)
        {
            // Both buttons share this handler, and the sender decides the action: true for the
            // Grant all button and false for the Deny all button.
            mPermissionsViewLogic.UpdateAll(mAllowAllButton.Equals(sender));
        }

        void BuildComponents()
        {
            this.AddChildren(
                CreateButtonsArea(),
                null,
                CreatePermissionsArea());
        }

        Panel CreateButtonsArea()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.HorizontalAlignment = HorizontalAlignment.Right;
            // The row height comes from the ButtonMinHeight resource, or 0 when that resource is
            // not found.
            result.Height = GetButtonMinHeight();

            mAllowAllButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GrantAll));
            mEventExceptionsCatcher.SetClickEvent(mAllowAllButton, PushButtonAll_Click);

            mDenyAllButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DenyAll));
            mEventExceptionsCatcher.SetClickEvent(mDenyAllButton, PushButtonAll_Click);
            // Only the deny button gets a margin, which puts 5 units between the two buttons and 5
            // units after the deny button.
            mDenyAllButton.Margin = new Thickness(5, 0, 5, 0);

            result.Children.Add(mAllowAllButton);
            result.Children.Add(mDenyAllButton);

            return result;
        }

        DockPanel CreatePermissionsArea()
        {
            DockPanel result = new DockPanel();

            mPermissionsArea = new StackPanel();

            mScrollViewer = new ScrollViewer();
            mScrollViewer.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Secondary);
            // The vertical scrollbar appears only when the stacked panels are taller than the
            // viewport.
            mScrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            mScrollViewer.Content = mPermissionsArea;

            // There is no left border edge, only top, right and bottom.
            Border border = Borders.CreateBorder(
                mScrollViewer,
                new Thickness(0, 1, 1, 1));

            result.AddChildren(
                CreateHeaderArea(),
                null,
                border);

            return result;
        }

        Control CreateHeaderArea()
        {
            DockPanel allowDeniedCellArea = new DockPanel();
            // HEADER_HEIGHT is also the per-panel step that ScrollToPanel uses to place a panel.
            allowDeniedCellArea.Height = HEADER_HEIGHT;
            allowDeniedCellArea.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Secondary);

            TextBlock permissionTitle = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Permissions));
            permissionTitle.VerticalAlignment = VerticalAlignment.Center;
            permissionTitle.Margin = new Thickness(5, 0, 0, 0);

            TextBlock deniedTitle = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Denied));
            deniedTitle.VerticalAlignment = VerticalAlignment.Center;
            deniedTitle.HorizontalAlignment = HorizontalAlignment.Center;
            Border deniedBorder = Borders.CreateBorder(
                deniedTitle,
                new Thickness(1, 0, 0, 0));
            deniedBorder.Width = ALLOWED_DENIED_COLUMN_WIDTH;

            TextBlock allowedTitle = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Allowed));
            allowedTitle.VerticalAlignment = VerticalAlignment.Center;
            allowedTitle.HorizontalAlignment = HorizontalAlignment.Center;
            Border allowedBorder = Borders.CreateBorder(
                allowedTitle,
                new Thickness(1, 0, 0, 0));
            allowedBorder.Width = ALLOWED_DENIED_COLUMN_WIDTH;

            // Both columns dock Right, so the first one added (Denied) is rightmost and Allowed
            // sits to its left. permissionTitle, added last, takes the remaining width.
            DockPanel.SetDock(deniedBorder, Dock.Right);
            DockPanel.SetDock(allowedBorder, Dock.Right);

            allowDeniedCellArea.Children.Add(deniedBorder);
            allowDeniedCellArea.Children.Add(allowedBorder);
            allowDeniedCellArea.Children.Add(permissionTitle);

            Border result = Borders.CreateBorder(
                allowDeniedCellArea,
                new Thickness(0, 1, 1, 0));

            result.Margin = new Thickness(0, 5, 0, 0);

            return result;
        }

        static void Clear(
            List<PermissionPanel> permissionPanels,
            Panel permissionsArea)
        {
            // Each panel is disposed before it is dropped, and both the list and the visual
            // children are cleared so they stay in step.
            foreach (PermissionPanel permissionPanel in permissionPanels)
                permissionPanel.Dispose();

            permissionPanels.Clear();
            permissionsArea.Children.Clear();
        }

        static void ScrollToPanel(
            PermissionPanel panel,
            int panelIndex,
            ScrollViewer scroll)
        {
            // Deferred at Background priority so it runs after higher-priority dispatcher work
            // such as layout, and panel.Bounds can include the new expanded height. panelTop
            // treats every earlier panel as HEADER_HEIGHT tall. Example: index 4 gives top 100.
            // With a height of 200 the bottom is 300, and a 250-tall viewport at offset 0 scrolls
            // to 50. If the offset were 150 instead, which is greater than 100, it scrolls to 100.
            PlasticDispatcher.InvokeAsync(() =>
            {
                int currentScrollOffset = (int)scroll.Offset.Y;
                int panelTop = panelIndex * HEADER_HEIGHT;
                int panelBottom = panelTop + (int)panel.Bounds.Height;

                if (currentScrollOffset + scroll.Bounds.Height < panelBottom)
                {
                    scroll.Offset = new Vector(0, panelBottom - scroll.Bounds.Height);

                    return;
                }

                if (currentScrollOffset > panelTop)
                    scroll.Offset = new Vector(0, panelTop);
            },
            DispatcherPriority.Background);
        }

        static double GetButtonMinHeight()
        {
            Application.Current.TryFindResource(
            "ButtonMinHeight",
            out object value);

            // A missing resource leaves value null, and GetValueOrDefault turns that into 0.
            return ((double?)value).GetValueOrDefault();
        }

        /// <summary>
        /// The same width is passed to every panel and used for the header cells, so the Allowed
        /// and Denied columns line up.
        /// </summary>
        const int ALLOWED_DENIED_COLUMN_WIDTH = 100;
        const int HEADER_HEIGHT = 25;

        Panel mPermissionsArea;
        ScrollViewer mScrollViewer;
        Button mAllowAllButton;
        Button mDenyAllButton;
        bool mShowOverrides;

        readonly PermissionsViewLogic mPermissionsViewLogic;

        readonly List<PermissionPanel> mPermissionPanels = 
            new List<PermissionPanel>();

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
