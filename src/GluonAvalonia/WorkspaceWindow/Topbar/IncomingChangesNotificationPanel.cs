/*
 * Shows a slim notification bar reporting incoming changes for the current workspace. The bar has
 * an icon, a single-line text trimmed with an ellipsis, and a button that opens the incoming
 * changes view. It is shown and hidden by sliding: a render-transform transition animates between
 * an upward offset of 38 pixels and zero, so the bar keeps its layout slot and only its drawn
 * position moves. Show and Hide calls from IUpdateIncomingChanges are ignored unless their
 * workspace equals the one last passed to SetWorkspace. Dispose detaches the click handler that
 * construction attaches.
 */
using System;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;

namespace GluonAvalonia.WorkspaceWindow.Topbar
{
    internal class IncomingChangesNotificationPanel : Border, IUpdateIncomingChanges
    {
        /// <summary>
        /// Hide runs before SetupVisibilityAnimation, so the starting hidden offset is applied
        /// while no transition exists and the bar does not visibly slide away on creation.
        /// </summary>
        internal IncomingChangesNotificationPanel(IGluonViewSwitcher switcher)
        {
            mSwitcher = switcher;

            BuildComponents();
            Hide();
            SetupVisibilityAnimation();
        }

        /// <summary>
        /// Detaches Button_Click through the same catcher instance that attached it in
        /// BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mButton, Button_Click);
        }

        /// <summary>
        /// Changing workspace hides any notification raised for the previous one. SetWorkspace must
        /// be called before the interface methods, since they call Equals on mWkInfo.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;

            Hide();
        }

        void IUpdateIncomingChanges.Show(
            WorkspaceInfo wkInfo,
            string infoText,
            string actionText,
            string tooltipText,
            Severity severity)
        {
            // A notification raised for a different workspace than the one shown here is dropped
            // without changing the bar.
            if (!mWkInfo.Equals(wkInfo)) return;

            // Icon, texts and colours are updated before the offset changes, so the bar slides in
            // already showing the new content.
            SetImage(severity);
            SetTexts(infoText, actionText, tooltipText);
            SetColors(severity);

            RenderTransform = mVisibleRenderTransform;
        }

        void IUpdateIncomingChanges.Hide(WorkspaceInfo wkInfo)
        {
            if (!mWkInfo.Equals(wkInfo)) return;

            Hide();
        }

        void Button_Click(object sender, EventArgs e)
        {
            // Opens the incoming changes for whichever workspace was last set, not the one the
            // notification originally carried.
            ShowIncomingChanges.FromNotificationBar(mWkInfo, mSwitcher);
        }

        void Hide()
        {
            RenderTransform = mHiddenRenderTransform;
        }

        void SetTexts(string infoText, string actionText, string tooltipText)
        {
            mTextField.Text = infoText;
            ToolTip.SetTip(mTextField, tooltipText);

            mButton.Content = actionText;
            ToolTip.SetTip(mButton, tooltipText);
        }

        void SetImage(Severity severity)
        {
            // Any severity other than Warning, for example an info severity, gets the info icon.
            mImage.Source = severity == Severity.Warning ?
                PlasticImages.GetImage(
                    PlasticImages.Name.NotificationBarWarning,
                    ThemeBrushes.Name.NotificationBarWarningIcon) :
                PlasticImages.GetImage(
                    PlasticImages.Name.NotificationBarInfo,
                    ThemeBrushes.Name.NotificationBarInfoIcon);
        }

        void SetColors(Severity severity)
        {
            // Border and background follow the same two-way choice as the icon: Warning brushes,
            // otherwise Info brushes.
            BorderBrush = severity == Severity.Warning ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationBarWarningBorder) :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationBarInfoBorder);

            Background = severity == Severity.Warning ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationBarWarningBackground) :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationBarInfoBackground);
        }

        void BuildComponents()
        {
            BorderThickness = new Thickness(1);
            Margin = new Thickness(0, 5, 0, 5);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.NotificationBar);
            Padding = new Thickness(5, 0, 5, 0);

            DockPanel dockPanel = new DockPanel();

            // The image starts without a source; SetImage fills it on the first Show.
            mImage = ControlBuilder.Images.CreateImage(null, 15);
            mImage.Margin = new Thickness(5, 0, 0, 0);

            mTextField = ControlBuilder.TextBlocks.CreateTextBlock();
            mTextField.FontWeight = FontWeight.DemiBold;
            mTextField.TextTrimming = TextTrimming.CharacterEllipsis;
            mTextField.VerticalAlignment = VerticalAlignment.Center;
            mTextField.Margin = new Thickness(5, 0, 0, 0);

            // The label starts empty and receives actionText on each Show.
            mButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mButton.VerticalAlignment = VerticalAlignment.Center;
            mButton.MinHeight = 0;
            mButton.Padding = new Thickness(15, 2, 15, 2);
            mButton.Margin = new Thickness(10, 3, 0, 3);
            mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

            dockPanel.AddChildren(
                null,
                mImage,
                mTextField,
                mButton,
                null);

            Child = dockPanel;
        }

        void SetupVisibilityAnimation()
        {
            // The transition covers only RenderTransformProperty, lasting 600 ms with exponential
            // ease-out, so both the slide in and the slide out decelerate into place.
            var transistion = new TransformOperationsTransition();
            transistion.Duration = TimeSpan.FromMilliseconds(600);
            transistion.Property = Visual.RenderTransformProperty;
            transistion.Easing = new Avalonia.Animation.Easings.ExponentialEaseOut();

            Transitions = new Transitions();
            Transitions.Add(transistion);
        }

        /// <summary>
        /// Static and shared by every instance; the two offsets are the only values RenderTransform
        /// is ever set to.
        /// </summary>
        static TransformOperations mHiddenRenderTransform = TransformOperations.Parse("translateY(-38px)");
        static TransformOperations mVisibleRenderTransform = TransformOperations.Parse("translateY(0px)");

        Image mImage;
        TextBlock mTextField;
        Button mButton;
        WorkspaceInfo mWkInfo;

        readonly IGluonViewSwitcher mSwitcher;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
