/*
 * Shows a topbar banner that tells the user shelved changes were found for the open workspace, and
 * offers to view or discard them. The banner is shown and hidden by sliding it vertically with an
 * animated render transform. An updater calls it through the IUpdateShelvedChangesNotification
 * interface, and it ignores calls for any workspace other than the one given to SetWorkspace.
 * Initialize must supply the collaborators before the buttons are used: the View Shelve button
 * opens a shelve merge through the merge view launcher, and the Discard menu item hands the
 * current shelve to ShelvedChangesNotificationPanelOperations.
 */
using System;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class ShelvedChangesNotificationPanel : Border, IUpdateShelvedChangesNotification
    {
        internal ShelvedChangesNotificationPanel()
        {
            BuildComponents(
                out mViewShelveButton,
                out mDiscardMenuItem);

            // Hide runs before SetupVisibilityAnimation, so the starting hidden position is
            // applied at once, with no slide-out animation on creation.
            Hide();

            SetupVisibilityAnimation();
        }

        internal void Initialize(
            IViewSwitcher viewSwitcher,
            IMergeViewLauncher mergeViewLauncher,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView)
        {
            mViewSwitcher = viewSwitcher;
            mMergeViewLauncher = mergeViewLauncher;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mRefreshView = refreshView;
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            // Switching workspace drops any notification left over from the previous workspace.
            mWkInfo = wkInfo;
            Hide();
        }

        internal void Dispose()
        {
            // Removes the click handlers that BuildComponents and CreateButtonMenu registered
            // through the same catcher.
            mEventExceptionsCatcher.UnsetClickEvent(
                mViewShelveButton, ViewShelveButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiscardMenuItem, DiscardMenuItem_Click);
        }

        void IUpdateShelvedChangesNotification.Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ChangesetInfo shelveInfo)
        {
            // Ignores notifications meant for a workspace other than the one set by SetWorkspace.
            if (!mWkInfo.Equals(wkInfo))
                return;

            mRepSpec = repSpec;
            mCurrentShelveInfo = shelveInfo;
            // Setting the visible transform starts the 600 ms transition from translateY(-38px) to
            // translateY(0px), so the banner slides into view.
            RenderTransform = mVisibleRenderTransform;
        }

        void IUpdateShelvedChangesNotification.Hide(
            WorkspaceInfo wkInfo)
        {
            if (!wkInfo.Equals(mWkInfo))
                return;

            Hide();
        }

        void ViewShelveButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no shelve is being shown (Hide clears it) or when Initialize has
            // not yet supplied a launcher.
            if (mCurrentShelveInfo == null || mMergeViewLauncher == null)
                return;

            mMergeViewLauncher.MergeFrom(
                mRepSpec, mCurrentShelveInfo, EnumMergeType.ShelveMerge, true);
        }

        void Hide()
        {
            // Clearing the shelve data makes a later View Shelve click a no-op until Show is
            // called again.
            mRepSpec = null;
            mCurrentShelveInfo = null;
            RenderTransform = mHiddenRenderTransform;
        }

        void DiscardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Passes this panel along with the updater, view switcher and refresh view, so the
            // discard operation can work with the notification and the views.
            ShelvedChangesNotificationPanelOperations.DiscardShelvedChanges(
                mWkInfo,
                mCurrentShelveInfo,
                this,
                mShelvedChangesUpdater,
                mViewSwitcher,
                mRefreshView);
        }

        void BuildComponents(
            out SplitButton viewShelveButton,
            out MenuItem discardMenuItem)
        {
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.UpdateMergeNotificationButtonBorder);
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.UpdateMergeNotificationButtonBg);
            BorderThickness = new Thickness(1);
            Margin = new Thickness(0, 5, 0, 5);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.SemiRound);
            Padding = new Thickness(5, 0, 5, 0);

            DockPanel content = new DockPanel();

            Image infoImage = Images.CreateImage(null, 15);
            infoImage.Margin = new Thickness(5, 0, 0, 0);
            infoImage.Source = PlasticImages.GetImage(
                PlasticImages.Name.NotificationInfo,
                ThemeBrushes.Name.NotificationIconFg);

            TextBlock notificationMessage = TextBlocks.CreateTextBlock();
            notificationMessage.FontWeight = FontWeight.SemiBold;
            notificationMessage.TextTrimming = TextTrimming.CharacterEllipsis;
            notificationMessage.VerticalAlignment = VerticalAlignment.Center;
            notificationMessage.Margin = new Thickness(5, 0, 0, 0);
            notificationMessage.Text = PlasticLocalization.GetString(PlasticLocalization.Name.ShelvedChangesDetectedNotification);
            ToolTip.SetTip(notificationMessage, PlasticLocalization.GetString(PlasticLocalization.Name.ShelvedChangesDetectedTooltip));

            viewShelveButton = Buttons.CreateSplitButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewShelve));

            viewShelveButton.VerticalAlignment = VerticalAlignment.Center;
            viewShelveButton.MinHeight = 0;
            viewShelveButton.Padding = new Thickness(15, 2, 15, 2);
            viewShelveButton.Margin = new Thickness(10, 3, 0, 3);

            viewShelveButton.Flyout = CreateButtonMenu(
                out discardMenuItem);

            ToolTip.SetTip(mViewShelveButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewShelveTooltip));

            // Registering through the exceptions catcher lets Dispose unregister the same handler
            // later.
            mEventExceptionsCatcher.SetClickEvent(viewShelveButton, ViewShelveButton_Click);

            DockPanel.SetDock(infoImage, Dock.Left);
            DockPanel.SetDock(mViewShelveButton, Dock.Right);

            content.Children.Add(infoImage);
            content.Children.Add(mViewShelveButton);
            content.Children.Add(notificationMessage);

            Child = content;
        }

        MenuFlyout CreateButtonMenu(out MenuItem discardMenuItem)
        {
            discardMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiscardShelve));

            mEventExceptionsCatcher.SetClickEvent(discardMenuItem, DiscardMenuItem_Click);

            return MenuBuilder.BuildMenuFlyout(new Control[] {
                discardMenuItem
            });
        }

        void SetupVisibilityAnimation()
        {
            // Animates RenderTransform changes over 600 ms with an exponential ease-out, so every
            // later assignment from Show or Hide slides the banner instead of jumping.
            TransformOperationsTransition transition = new TransformOperationsTransition();
            transition.Duration = TimeSpan.FromMilliseconds(600);
            transition.Property = Visual.RenderTransformProperty;
            transition.Easing = new ExponentialEaseOut();

            Transitions = new Transitions();
            Transitions.Add(transition);
        }

        /// <summary>
        /// Moves the banner 38 pixels up while hidden; translateY(0px) puts it back at its laid-out
        /// position.
        /// </summary>
        static readonly TransformOperations mHiddenRenderTransform =
            TransformOperations.Parse("translateY(-38px)");
        static readonly TransformOperations mVisibleRenderTransform =
            TransformOperations.Parse("translateY(0px)");

        readonly SplitButton mViewShelveButton;
        readonly MenuItem mDiscardMenuItem;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Set by SetWorkspace; Show, Hide and discard all compare against or use this value.
        /// </summary>
        WorkspaceInfo mWkInfo;
        IViewSwitcher mViewSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        IShelvedChangesUpdater mShelvedChangesUpdater;
        IRefreshView mRefreshView;
        /// <summary>
        /// Filled by Show and cleared by Hide, always together with mCurrentShelveInfo.
        /// </summary>
        RepositorySpec mRepSpec;
        ChangesetInfo mCurrentShelveInfo;
    }
}
