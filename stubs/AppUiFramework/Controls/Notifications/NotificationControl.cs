// Stand-in for the AppUiFramework UI toolkit: an in-panel notification, its content beside a close button that removes it and tells its owner.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls.Notifications
{
    public class NotificationControl : ContentControl
    {
        public NotificationControl(NotificationType type, Action onClose)
        {
            mOnClose = onClose;

            Background = ThemeBrushes.GetBrush(type == NotificationType.Information ?
                ThemeBrushes.Name.NotificationBarInfoBackground : ThemeBrushes.Name.NotificationBarWarningBackground);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            Template = new FuncControlTemplate<NotificationControl>(BuildTemplate);
        }

        void CloseButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            (Parent as Panel)?.Children.Remove(this);
            mOnClose();
        }

        Control BuildTemplate(NotificationControl control, INameScope scope)
        {
            Button closeButton = ControlBuilder.Buttons.CreateButton("\u2715");
            closeButton.VerticalAlignment = VerticalAlignment.Top;
            closeButton.Click += CloseButton_Click;
            DockPanel.SetDock(closeButton, Dock.Right);

            ContentPresenter content = new ContentPresenter();
            content.Name = "PART_ContentPresenter";
            content[!ContentPresenter.ContentProperty] = control[!ContentProperty];

            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(PADDING);
            panel.Children.Add(closeButton);
            panel.Children.Add(content);

            Border result = new Border();
            result[!Border.BackgroundProperty] = control[!BackgroundProperty];
            result[!Border.BorderBrushProperty] = control[!BorderBrushProperty];
            result[!Border.BorderThicknessProperty] = control[!BorderThicknessProperty];
            result.Child = panel;
            return result;
        }

        readonly Action mOnClose;

        const double PADDING = 8;
    }
}
