/*
 * Shows one permission as a row: a text column with its name, its description and a hint, then
 * allow and deny columns that each hold a checkbox and an override toggle. A click on a checkbox
 * or toggle flips the matching flag on the shared PermissionData and hands it to
 * PermissionsViewLogic.ChangePermission. It then invalidates the logic and asks the owning
 * IPermissionsPanel to collapse every row before this one expands. RefreshState copies the data
 * back into the controls, with a flag that makes the click handlers return early. Up and Down keys
 * pass navigation to the owning panel, and Dispose unhooks every handler that was registered
 * through the EventExceptionsCatcher.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class PermissionPanel : DockPanel
    {
        /// <summary>
        /// These expose the override toggles, their check icons and the two column panels; each
        /// icon sits inside its column panel only while the matching toggle is checked.
        /// </summary>
        internal ToggleButton AllowOverrideButton { get { return mAllowOverrideButton; } }
        internal ToggleButton DenyOverrideButton { get { return mDenyOverrideButton; } }
        internal Image AllowOverrideIcon { get { return mAllowOverrideIcon; } }
        internal Image DenyOverrideIcon { get { return mDenyOverrideIcon; } }
        internal Panel AllowPanel { get { return mAllowPanel; } }
        internal Panel DenyPanel { get { return mDenyPanel; } }

        /// <summary>
        /// allowDenyColumnWidth becomes the fixed width of both the allow and the deny column, so
        /// rows built with the same value line their checkboxes up.
        /// </summary>
        internal PermissionPanel(
            PermissionData permissionData,
            bool showOverrides,
            PermissionsViewLogic permissionsViewLogic,
            IPermissionsPanel permissionsPanel,
            int allowDenyColumnWidth)
        {
            mPermissionsViewLogic = permissionsViewLogic;
            mPermissionData = permissionData;
            mShowOverrides = showOverrides;
            mPermissionsPanel = permissionsPanel;
            // BuildComponents must run first, because SetVisibilities and the key handlers use the
            // controls it creates.
            BuildComponents(allowDenyColumnWidth);

            // Every row starts collapsed at CELL_HEIGHT with the main background; only a click or
            // Expand selects it.
            SetVisibilities(false);
            // Without focusability, the Focus call in SetVisibilities has no effect and Up/Down
            // key presses never reach Panel_KeyDown.
            Focusable = true;
            mEventExceptionsCatcher.SetPointerReleasedEvent(this, Panel_ButtonRelease);
            mEventExceptionsCatcher.SetKeyDownEvent(this, Panel_KeyDown);
        }

        /// <summary>
        /// Removes each handler added in the constructor, CreateAllowArea and CreateDenyArea, so
        /// the panel and PermissionData are no longer reachable from those controls' events.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mAllowCheckBox, AllowCheckBox_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDenyCheckBox, DenyCheckBox_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAllowOverrideButton, AllowOverrideButton_Click);

            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mAllowOverrideButton, AllowOverrideButton_IsCheckedChanged);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDenyOverrideButton, DenyOverrideButton_Click);

            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mDenyOverrideButton, DenyOverrideButton_IsCheckedChanged);

            mEventExceptionsCatcher.UnsetPointerReleasedEvent(this, Panel_ButtonRelease);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Panel_KeyDown);
        }

        internal void Collapse()
        {
            SetVisibilities(false);
        }

        internal void Expand()
        {
            SetVisibilities(true);
        }

        /// <summary>
        /// Writes PermissionData into the controls; while mbRefreshing is true, any click handler
        /// that runs returns without touching the data or the view logic.
        /// </summary>
        internal void RefreshState()
        {
            mbRefreshing = true;

            SetState();

            mbRefreshing = false;
        }

        /// <summary>
        /// The new value is the negation of the stored flag, not the checkbox's IsChecked, so the
        /// data and the control must already agree; RefreshState keeps them in step.
        /// </summary>
        void AllowCheckBox_Click(object sender, EventArgs e)
        {
            if (mbRefreshing)
                return;

            mPermissionData.GrantedChecked = !mPermissionData.GrantedChecked;

            mPermissionsViewLogic.ChangePermission(
                mPermissionData,
                EnumPermissionType.Granted,
                mPermissionData.GrantedChecked);

            // Invalidate runs after ChangePermission so that the redraw sees the updated
            // permission.
            mPermissionsViewLogic.Invalidate();

            // Clicking a control in a collapsed row also selects that row, which expands it when
            // overrides are shown.
            CollapseAllPanelsAndExpandThisOne();
        }

        void DenyCheckBox_Click(object sender, EventArgs e)
        {
            if (mbRefreshing)
                return;

            mPermissionData.DeniedChecked = !mPermissionData.DeniedChecked;

            mPermissionsViewLogic.ChangePermission(
                mPermissionData,
                EnumPermissionType.Denied,
                mPermissionData.DeniedChecked);

            mPermissionsViewLogic.Invalidate();

            CollapseAllPanelsAndExpandThisOne();
        }

        void AllowOverrideButton_Click(object sender, EventArgs e)
        {
            if (mbRefreshing)
                return;

            mPermissionData.OverrideGrantedChecked = !mPermissionData.OverrideGrantedChecked;

            mPermissionsViewLogic.ChangePermission(
                mPermissionData,
                EnumPermissionType.OverrideGranted,
                mPermissionData.OverrideGrantedChecked);

            mPermissionsViewLogic.Invalidate();

            CollapseAllPanelsAndExpandThisOne();
        }

        /// <summary>
        /// This handler has no mbRefreshing guard, so when SetState sets IsChecked during a refresh
        /// the check icon still appears or disappears to match.
        /// </summary>
        void AllowOverrideButton_IsCheckedChanged(object sender, EventArgs e)
        {
            if (mAllowOverrideButton.IsChecked == true)
                ShowOverrideIcon(mAllowPanel, mAllowOverrideIcon);
            else
                HideOverrideIcon(mAllowPanel, mAllowOverrideIcon);
        }

        void DenyOverrideButton_IsCheckedChanged(object sender, EventArgs e)
        {
            if (mDenyOverrideButton.IsChecked == true)
                ShowOverrideIcon(mDenyPanel, mDenyOverrideIcon);
            else
                HideOverrideIcon(mDenyPanel, mDenyOverrideIcon);
        }

        void DenyOverrideButton_Click(object sender, EventArgs e)
        {
            if (mbRefreshing)
                return;

            mPermissionData.OverrideDeniedChecked = !mPermissionData.OverrideDeniedChecked;

            mPermissionsViewLogic.ChangePermission(
                mPermissionData,
                EnumPermissionType.OverrideDenied,
                mPermissionData.OverrideDeniedChecked);

            mPermissionsViewLogic.Invalidate();

            CollapseAllPanelsAndExpandThisOne();
        }

        /// <summary>
        /// Only Up and Down are marked handled, so other keys keep routing; the owning panel
        /// decides which row takes the selection.
        /// </summary>
        void Panel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                e.Handled = true;

                mPermissionsPanel.MoveToPrevious(this);
                return;
            }

            if (e.Key == Key.Down)
            {
                e.Handled = true;

                mPermissionsPanel.MoveToNext(this);
                return;
            }
        }

        /// <summary>
        /// Only a release of a press that started with the left button selects the row; right and
        /// middle clicks are ignored.
        /// </summary>
        void Panel_ButtonRelease(
            object sender,
            PointerReleasedEventArgs args)
        {
            if (!args.InitialPressMouseButton.Equals(MouseButton.Left))
                return;

            CollapseAllPanelsAndExpandThisOne();
        }

        /// <summary>
        /// isSelected controls the highlight and focus, and expansion also needs mShowOverrides.
        /// </summary>
        void SetVisibilities(bool isSelected)
        {
            // Example: with mShowOverrides false, a selected row gets the alert background and
            // focus but stays at 25 pixels with its description and override toggles hidden.
            bool bExpanded = mShowOverrides && isSelected;

            mName.FontWeight = bExpanded ?
                FontWeight.Bold : FontWeight.Normal;

            // NaN clears the fixed height so that layout sizes the expanded row to fit its
            // description, hint and toggles.
            Height = bExpanded ?
                double.NaN : CELL_HEIGHT;

            mDescription.IsVisible = bExpanded;
            mText.IsVisible = bExpanded;
            mAllowOverrideButton.IsVisible = bExpanded;
            mDenyOverrideButton.IsVisible = bExpanded;

            Background = isSelected ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.AlertBackground) :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.MainBackground);

            if (!isSelected)
                return;

            // Focus goes only to the selected row, so the next Up/Down press is handled by this
            // panel.
            Focus(NavigationMethod.Unspecified);
        }

        /// <summary>
        /// Checked state and enabled state come from the data for both checkboxes; the toggles only
        /// get their checked state and stay enabled.
        /// </summary>
        void SetState()
        {
            mAllowCheckBox.IsChecked = mPermissionData.GrantedChecked;
            mAllowCheckBox.IsEnabled = mPermissionData.GrantedEnabled;

            mAllowOverrideButton.IsChecked = mPermissionData.OverrideGrantedChecked;

            mDenyCheckBox.IsChecked = mPermissionData.DeniedChecked;
            mDenyCheckBox.IsEnabled = mPermissionData.DeniedEnabled;

            mDenyOverrideButton.IsChecked = mPermissionData.OverrideDeniedChecked;
        }

        /// <summary>
        /// Collapsing all rows first leaves at most one expanded, highlighted row, assuming
        /// CollapseAllPanels collapses this row too.
        /// </summary>
        void CollapseAllPanelsAndExpandThisOne()
        {
            mPermissionsPanel.CollapseAllPanels();
            SetVisibilities(true);
        }

        /// <summary>
        /// The Contains checks make hide and show idempotent, so repeated IsCheckedChanged events
        /// never remove a missing icon or add the same icon twice.
        /// </summary>
        void HideOverrideIcon(Panel panel, Image icon)
        {
            if (!panel.Children.Contains(icon))
                return;

            panel.Children.Remove(icon);
        }

        void ShowOverrideIcon(Panel panel, Image icon)
        {
            if (panel.Children.Contains(icon))
                return;

            panel.Children.Add(icon);
        }

        /// <summary>
        /// Both columns dock right in the order they are added, so the deny column ends up
        /// rightmost with allow to its left; the undocked text panel, added last, fills the
        /// remaining width.
        /// </summary>
        void BuildComponents(int allowDenyColumnWidth)
        {
            Panel textPanel =
                CreateTextArea();

            mAllowPanel = CreateAllowArea();
            mAllowPanel.Width = allowDenyColumnWidth;

            mDenyPanel = CreateDenyArea();
            mDenyPanel.Width = allowDenyColumnWidth;

            DockPanel.SetDock(mAllowPanel, Dock.Right);
            DockPanel.SetDock(mDenyPanel, Dock.Right);

            Children.Add(mDenyPanel);
            Children.Add(mAllowPanel);
            Children.Add(textPanel);
        }

        Panel CreateTextArea()
        {
            mName = TextBlocks.CreateTextBlock(mPermissionData.Name);

            mDescription = TextBlocks.CreateMultilineTextBlock(
                mPermissionData.Description);

            mText = TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.IncludePermissionCanCombineWith));

            mText.FontStyle = FontStyle.Italic;

            Panel result = EntriesPacker.CreateVPanel(
                new Control[] { mName, mDescription, mText });

            result.Margin = new Thickness(5);
            return result;
        }

        Panel CreateAllowArea()
        {
            mAllowCheckBox = Checkboxes.CreateCheckBox();
            mAllowCheckBox.Classes.Add("embeddedInControl");

            mEventExceptionsCatcher.SetClickEvent(
                mAllowCheckBox, AllowCheckBox_Click);

            mAllowCheckBox.Height = CELL_HEIGHT;
            mAllowCheckBox.MinHeight = CELL_HEIGHT;
            mAllowCheckBox.HorizontalAlignment = HorizontalAlignment.Center;

            mAllowOverrideButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Override));

            mAllowOverrideButton.Classes.Add(OVERRIDE_BUTTON_STYLE);

            mEventExceptionsCatcher.SetClickEvent(
                mAllowOverrideButton, AllowOverrideButton_Click);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mAllowOverrideButton, AllowOverrideButton_IsCheckedChanged);

            mAllowOverrideIcon = new Image();
            mAllowOverrideIcon.Source = PlasticImages.GetImage(PlasticImages.Name.IconCheck);
            mAllowOverrideIcon.Width = mAllowOverrideIcon.Height = 14;
            mAllowOverrideIcon.HorizontalAlignment = HorizontalAlignment.Right;

            return CreatePanel(mAllowCheckBox, mAllowOverrideButton, mAllowOverrideIcon);
        }

        Panel CreateDenyArea()
        {
            mDenyCheckBox = Checkboxes.CreateCheckBox();
            mDenyCheckBox.Classes.Add("embeddedInControl");

            mEventExceptionsCatcher.SetClickEvent(
                mDenyCheckBox, DenyCheckBox_Click);

            mDenyCheckBox.HorizontalAlignment = HorizontalAlignment.Center;
            mDenyCheckBox.Height = CELL_HEIGHT;
            mDenyCheckBox.MinHeight = CELL_HEIGHT;

            mDenyOverrideButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Override));

            mDenyOverrideButton.Classes.Add(OVERRIDE_BUTTON_STYLE);

            mEventExceptionsCatcher.SetClickEvent(
                mDenyOverrideButton,
                DenyOverrideButton_Click);

            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mDenyOverrideButton,
                DenyOverrideButton_IsCheckedChanged);

            mDenyOverrideIcon = new Image();
            mDenyOverrideIcon.Source = PlasticImages.GetImage(PlasticImages.Name.IconCheck);
            mDenyOverrideIcon.Width = mDenyOverrideIcon.Height = 14;
            mDenyOverrideIcon.HorizontalAlignment = HorizontalAlignment.Right;

            return CreatePanel(mDenyCheckBox, mDenyOverrideButton, mDenyOverrideIcon);
        }

        /// <summary>
        /// Builds three equal star columns and three rows: auto, a 5-pixel gap, auto. The checkbox
        /// sits in the middle cell of the top row and the override button spans the bottom row. The
        /// icon gets column 0 and the default row 0 but is not added here; ShowOverrideIcon inserts
        /// it at the top left when the toggle is checked.
        /// </summary>
        Panel CreatePanel(CheckBox checkBox, Button overrideButton, Image overrideIcon)
        {
            Grid result = new Grid();

            result.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            result.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            result.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            result.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Pixel) });
            result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(checkBox, 0);
            Grid.SetRow(overrideButton, 2);
            Grid.SetColumn(overrideButton, 0);

            Grid.SetColumn(checkBox, 1);
            Grid.SetColumn(overrideIcon, 0);
            Grid.SetColumnSpan(overrideButton, 3);

            result.Children.Add(overrideButton);
            result.Children.Add(checkBox);

            return result;
        }

        /// <summary>
        /// Set only for the duration of SetState inside RefreshState.
        /// </summary>
        bool mbRefreshing = false;

        Panel mAllowPanel;
        Panel mDenyPanel;

        Image mAllowOverrideIcon;
        Image mDenyOverrideIcon;

        TextBlock mName;
        TextBlock mDescription;
        TextBlock mText;
        CheckBox mAllowCheckBox;
        ToggleButton mAllowOverrideButton;
        CheckBox mDenyCheckBox;
        ToggleButton mDenyOverrideButton;

        readonly PermissionsViewLogic mPermissionsViewLogic;
        readonly PermissionData mPermissionData;
        readonly bool mShowOverrides;
        readonly IPermissionsPanel mPermissionsPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// Height of a collapsed row and of each checkbox, so a collapsed row is exactly one
        /// checkbox tall.
        /// </summary>
        internal const int CELL_HEIGHT = 25;
        /// <summary>
        /// Style class added to both override toggles.
        /// </summary>
        const string OVERRIDE_BUTTON_STYLE = "overridePermissions";
    }
}
