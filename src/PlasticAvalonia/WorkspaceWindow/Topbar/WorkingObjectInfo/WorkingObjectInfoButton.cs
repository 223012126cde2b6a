/*
 * Shows the workspace's current working object as a drop-down button: a type icon, a shortened
 * name@repository@server line with a copy button and a tooltip holding the full spec, and a
 * description line below it. Callers put it in a loading state with SetLoading, fill it with
 * SetData, and supply the description through SetComment. Pending-changes notifications swap the
 * icon for a version with an overlay. Clicking opens a flyout holding a branch list panel, which
 * is refreshed on each click and has its filter cleared when the flyout closes.
 */
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow;
using PlasticGui;

using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo
{
    internal class WorkingObjectInfoButton :
        DropDownButton,
        IUpdatePendingChanges
    {
        internal BranchesList.BranchesListPopupPanel BranchesListPopupPanel
        {
            get { return mBranchesListPopupPanel; }
        }

        internal TextBlock ObjectTextBlock { get { return mObjectNameTextBlock; } }

        internal WorkingObjectInfoButton(BranchesList.BranchesListPopupPanel.IOperations branchesListOperations)
        {
            BuildComponents(branchesListOperations);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mBranchesListPopupPanel.SetWorkspace(wkInfo);
        }

        internal void SetLoading()
        {
            // Disabling the button stops clicks from opening the flyout while data loads, and the
            // tooltip is cleared so the previous object's full spec is not shown over the loading
            // text.
            IsEnabled = false;

            mObjectNameTextBlock.Text = mDescriptionTextBlock.Text =
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingData);

            ToolTip.SetTip(mObjectNameTextBlock, null);
        }

        internal void SetData(
            string objectType,
            string objectName,
            string repository,
            string server)
        {
            IsEnabled = true;

            // The resolved server is used for the text, the tooltip and the clipboard, but
            // UpdateWorkingBranch below still receives the original server argument.
            string resolvedServer = ResolveServer.ToDisplayString(server);

            // Example: with objectName X, repository R and resolved server S, the tooltip and
            // clipboard get X@R@S. The visible text keeps the same three-part form with a
            // shortened name and server, and is cut with an ellipsis when it is wider than the
            // 450-unit panel.
            mObjectNameTextBlock.Text = string.Format("{0}@{1}@{2}",
                GetShorten.ObjectName(objectName, objectType),
                repository,
                GetShorten.ServerName(resolvedServer));

            mFullObjectSpec = string.Format("{0}@{1}@{2}",
                objectName,
                repository,
                resolvedServer);

            mCopyToClipboardButton.SetTextToCopy(mFullObjectSpec);

            ToolTip.SetTip(mObjectNameTextBlock, mFullObjectSpec);

            // Kept so the pending-changes callbacks can rebuild the icon without another SetData
            // call.
            mObjectType = objectType;

            mImage.Source = GetImage(objectType, mbShowPendingChanges);
            mImage.IsVisible = true;

            // Only fills an empty description, so a comment already set by SetComment is not
            // overwritten by the loading text.
            if (string.IsNullOrEmpty(mDescriptionTextBlock.Text))
            {
                mDescriptionTextBlock.Text = PlasticLocalization.GetString(PlasticLocalization.Name.LoadingData);
            }

            mBranchesListPopupPanel.UpdateWorkingBranch(
                objectType, objectName, repository, server);
        }

        internal void SetComment(string comment, bool bFailed)
        {
            // Empty or failed comments are shown in italic: an empty one shows the localized
            // no-description text, while a failed call that still passes text shows that text in
            // italic.
            bool bShowAsItalic = string.IsNullOrEmpty(comment) || bFailed;

            mDescriptionTextBlock.Text = string.IsNullOrEmpty(comment) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.NoDescription) : comment;

            mDescriptionTextBlock.FontStyle = bShowAsItalic ? FontStyle.Italic : FontStyle.Normal;
        }

        internal void HideFlyout()
        {
            mFilterFlyout.Hide();
        }

        internal void Dispose()
        {
            mCopyToClipboardButton.Dispose();
            mBranchesListPopupPanel.Dispose();
        }

        protected override void OnClick()
        {
            base.OnClick();

            // Refreshes the branch list on every click, so the flyout shows current data instead
            // of what was loaded when the panel was built.
            mBranchesListPopupPanel.Refresh();
        }

        protected override void OnFlyoutClosed()
        {
            base.OnFlyoutClosed();

            // Clearing the filter on close means the next opening starts with the unfiltered list.
            mBranchesListPopupPanel.ClearFilter();
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // The control template must contain a Panel named PART_RightArrowShape; a new arrow
            // control is added to it each time the template is applied.
            Panel rightArrowShapeContainerPanel = e.NameScope.Get<Panel>("PART_RightArrowShape");

            mRightArrowShapeContentControl = new RightArrowShapeContentControl();

            rightArrowShapeContainerPanel.Children.Add(mRightArrowShapeContentControl);
        }

        void IUpdatePendingChanges.Show(
            WorkspaceInfo wkInfo,
            PendingChangesStatus pendingChangesStatus)
        {
            // Both callbacks only set the flag and rebuild the icon from mObjectType; the image
            // stays hidden until SetData makes it visible, and SetData then uses the stored flag.
            mbShowPendingChanges = true;
            mImage.Source = GetImage(mObjectType, mbShowPendingChanges);
        }

        void IUpdatePendingChanges.Hide(WorkspaceInfo wkInfo)
        {
            mbShowPendingChanges = false;
            mImage.Source = GetImage(mObjectType, mbShowPendingChanges);
        }

        void BuildComponents(BranchesList.BranchesListPopupPanel.IOperations branchesListOperations)
        {
            Classes.Add("switchWorkspace");
            Classes.Add("dropDown");

            PseudoClassToSetWhenMenuIsOpened = ":checked";

            Background = Brushes.Transparent;
            VerticalAlignment = VerticalAlignment.Center;

            StackPanel panel = new StackPanel();
            panel.MaxWidth = 450;
            panel.VerticalAlignment = VerticalAlignment.Center;
            panel.Orientation = Orientation.Vertical;

            DockPanel objectInfoPanel = new DockPanel();

            mImage = AppUiFramework.ControlBuilder.Images.CreateImage(null);
            mImage.IsVisible = false;
            mImage.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mImage.Width = 12;
            mImage.Height = 12;

            mObjectNameTextBlock = TextBlocks.CreateTextBlock();
            mObjectNameTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            mObjectNameTextBlock.FontWeight = FontWeight.DemiBold;
            mObjectNameTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.DarkGrayForeground);

            // The copy button is given this button; the text it copies is set for each object in
            // SetData.
            mCopyToClipboardButton = new CopyToClipboardButton(this);

            mDescriptionTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mDescriptionTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            mDescriptionTextBlock.Margin = new Avalonia.Thickness(0, 3, 0, 0);
            TextBlocks.AddDescriptionClass(mDescriptionTextBlock);
            mDescriptionTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Gray80Foreground);

            DockPanel objectTextPanel = new DockPanel();
            objectTextPanel.AddChildren(
                null, null,
                mObjectNameTextBlock, mCopyToClipboardButton,
                null);

            objectInfoPanel.AddChildren(
                null, mImage,
                objectTextPanel,
                null, null);

            panel.Children.Add(objectInfoPanel);
            panel.Children.Add(mDescriptionTextBlock);

            // Created once and reused; SetWorkspace, SetData, clicks and the flyout closing all
            // forward to this same panel.
            mBranchesListPopupPanel = new BranchesList.BranchesListPopupPanel(branchesListOperations);

            mFilterFlyout = new ScrollLessFlyout();
            mFilterFlyout.CornerRadius = new Avalonia.CornerRadius(0);
            mFilterFlyout.Content = mBranchesListPopupPanel;
            mFilterFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            Content = panel;

            Flyout = mFilterFlyout;
        }

        static IImage GetImage(string objectType, bool showPendingChanges)
        {
            IImage image = GetImage(objectType);

            // The overlay is added only when a base icon exists; an unknown type yields null
            // whatever the flag is.
            return image == null || !showPendingChanges ?
                image : PlasticImages.GetPendingChangesOverlayIcon(image);
        }

        static IImage GetImage(string objectType)
        {
            // Matches against the localized type names, so objectType must be the display string
            // in the current language; changeset, label, branch and main are tried in that order,
            // and anything unmatched returns null.
            if (objectType == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetObjectName))
                return PlasticImages.GetImage(PlasticImages.Name.Changeset, ThemeBrushes.Name.DarkGrayForeground);

            if (objectType == PlasticLocalization.GetString(PlasticLocalization.Name.LabelObjectName))
                return PlasticImages.GetImage(PlasticImages.Name.Label, ThemeBrushes.Name.DarkGrayForeground);

            if (objectType == PlasticLocalization.GetString(PlasticLocalization.Name.BranchObjectName))
                return PlasticImages.GetImage(PlasticImages.Name.Branch, ThemeBrushes.Name.DarkGrayForeground);

            if (objectType == PlasticLocalization.GetString(PlasticLocalization.Name.MainObjectName))
                return PlasticImages.GetImage(PlasticImages.Name.Main, ThemeBrushes.Name.DarkGrayForeground);

            return null;
        }

        Image mImage;
        TextBlock mObjectNameTextBlock;
        TextBlock mDescriptionTextBlock;
        CopyToClipboardButton mCopyToClipboardButton;
        RightArrowShapeContentControl mRightArrowShapeContentControl;
        ScrollLessFlyout mFilterFlyout;
        BranchesList.BranchesListPopupPanel mBranchesListPopupPanel;

        /// <summary>
        /// Kept across SetData calls, so a newly shown object keeps the overlay until Hide is
        /// called.
        /// </summary>
        bool mbShowPendingChanges;

        string mObjectType;
        string mFullObjectSpec;
    }
}
