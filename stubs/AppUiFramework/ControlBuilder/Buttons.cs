// Stand-in for the AppUiFramework UI toolkit: builds the buttons of the UI (text, image, toggle and drop-down buttons).
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.Controls.DropDownButton;
using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Buttons
    {
        public static Button CreateButton(string text = null)
        {
            Button result = new Button();
            result.Content = text;
            result.MinWidth = text == null ? 0 : BUTTON_MIN_WIDTH;
            result.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            result.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static Button CreatePrimaryButton(string text)
        {
            Button result = CreateButton(text);
            result.Classes.Add("accent");
            return result;
        }

        public static Button CreatePrimaryButton(string text, IImage image)
        {
            Button result = CreateImageAndTextButton(image, text, SMALL_IMAGE_SIZE);
            result.Classes.Add("accent");
            return result;
        }

        public static Button CreateDangerButton(string text)
        {
            Button result = CreateButton(text);
            result.Classes.Add("danger");
            result.Foreground = Brushes.White;
            result.Background = Brushes.Firebrick;
            return result;
        }

        public static Button CreateSmallPrimaryButton(IImage image, string tooltip)
        {
            Button result = CreateButton(image, tooltip, SMALL_IMAGE_SIZE);
            result.Classes.Add("accent");
            return result;
        }

        public static SplitButton CreateSplitFlatButton(IImage image, string text)
        {
            StackPanel content = new StackPanel();
            content.Orientation = Avalonia.Layout.Orientation.Horizontal;
            content.Spacing = IMAGE_AND_TEXT_SPACING;
            content.Children.Add(Images.CreateImage(image, SMALL_IMAGE_SIZE));
            content.Children.Add(new TextBlock { Text = text });

            return new SplitButton { Content = content, Background = Brushes.Transparent };
        }

        public static Button CreateComboBoxItemButton()
        {
            Button result = CreateFlatButton();
            result.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            result.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            return result;
        }

        public static Button CreateFlyoutButton(Flyout flyout)
        {
            Button result = CreateButton();
            result.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            result.Flyout = flyout;
            return result;
        }

        public static Button CreateButton(IImage image, string tooltip, double imageSize)
        {
            Button result = CreateButton();
            result.Content = Images.CreateImage(image, imageSize);
            ToolTip.SetTip(result, tooltip);
            return result;
        }

        public static Button CreateButton(IImage image, double imageSize)
        {
            Button result = CreateButton();
            result.Content = Images.CreateImage(image, imageSize);
            return result;
        }

        public static Button CreateImageAndTextButton(IImage image, string text, double imageSize)
        {
            StackPanel content = new StackPanel();
            content.Orientation = Avalonia.Layout.Orientation.Horizontal;
            content.Spacing = IMAGE_AND_TEXT_SPACING;
            content.Children.Add(Images.CreateImage(image, imageSize));
            content.Children.Add(new TextBlock { Text = text });

            Button result = CreateButton();
            result.Content = content;
            return result;
        }

        public static Button CreateImageAndTextButton(IImage image, string text, double imageSize, bool bIsFlat)
        {
            Button result = CreateImageAndTextButton(image, text, imageSize);

            if (bIsFlat)
            {
                result.Background = Brushes.Transparent;
                result.BorderThickness = new Thickness(0);
            }

            return result;
        }

        public static Image CreateButtonImage(IImage image, double imageSize)
        {
            return Images.CreateImage(image, imageSize);
        }

        public static Button CreateFlatButton()
        {
            Button result = CreateButton();
            result.Background = Brushes.Transparent;
            result.BorderThickness = new Thickness(0);
            return result;
        }

        public static Button CreateFlatButton(string text)
        {
            Button result = CreateFlatButton();
            result.Content = text;
            return result;
        }

        public static Button CreateFlatButton(IImage image)
        {
            Button result = CreateFlatButton();
            result.Content = CreateButtonImage(image, SMALL_IMAGE_SIZE);
            return result;
        }

        public static Button CreateFlatButton(IImage image, string tooltip)
        {
            Button result = CreateFlatButton(image);
            ToolTip.SetTip(result, tooltip);
            return result;
        }

        public static Button CreateSmallLinkButton(IImage image, string tooltip)
        {
            Button result = CreateSmallFlatButton(image, tooltip);
            result.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
            return result;
        }

        public static void SetLinkLabelStyle(Button button)
        {
            button.Background = Brushes.Transparent;
            button.BorderThickness = new Thickness(0);
            button.Padding = new Thickness(0);
            button.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Active);
        }

        public static Button CreateSmallFlatButton(IImage image, string tooltip = null)
        {
            Button result = CreateButton(image, tooltip, SMALL_IMAGE_SIZE);
            result.Background = Brushes.Transparent;
            result.BorderThickness = new Thickness(0);
            return result;
        }

        public static RadioButton CreateRadioButton(string text)
        {
            return new RadioButton { Content = text };
        }

        public static ToggleButton CreateToggleButton(string text)
        {
            ToggleButton result = new ToggleButton();
            result.Content = text;
            result.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            result.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static ToggleButton CreateToggleButton(IImage image, string tooltip)
        {
            ToggleButton result = new ToggleButton();
            result.Content = CreateButtonImage(image, SMALL_IMAGE_SIZE);
            ToolTip.SetTip(result, tooltip);
            return result;
        }

        public static IImage GetImageForToggleButton(bool bIsChecked, PlasticImages.Name image)
        {
            return PlasticImages.GetImage(
                image, bIsChecked ? ThemeBrushes.Name.AccentIconControl : ThemeBrushes.Name.ButtonsForeground);
        }

        public static void UpdateImageBrush(ToggleButton button, PlasticImages.Name image)
        {
            button.Content = CreateButtonImage(
                GetImageForToggleButton(button.IsChecked == true, image), SMALL_IMAGE_SIZE);
        }

        public static Button CreateFlatDropDownButton(IImage image, ContextMenu menu)
        {
            Button result = CreateSmallFlatButton(image, null);
            result.Content = new TextBlock { Text = "\u2630" };
            result.ContextMenu = menu;
            return result;
        }

        public static Button CreateDropDownButton(string text, IDropDownMenu dropDownMenu)
        {
            Button result = CreateButton(text + " \u25BE");
            result.Click += (sender, args) => ShowDropDownMenu(result, dropDownMenu);
            return result;
        }

        public static Button CreateTextBoxEmbeddedDropDownButton(
            IImage image, double imageSize, IDropDownMenu dropDownMenu)
        {
            Button result = CreateFlatButton(image);
            result.Content = CreateButtonImage(image, imageSize);
            result.Click += (sender, args) => ShowDropDownMenu(result, dropDownMenu);
            return result;
        }

        public static Button CreateDropDownButton(string text, ContextMenu menu)
        {
            Button result = CreateButton(text);
            result.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            result.Click += (sender, args) => menu.Open(result);
            return result;
        }

        public static RadioButtonGroup CreateRadioButtonGroup(
            string groupName, List<string> texts, List<string> tooltips = null)
        {
            return new RadioButtonGroup(groupName, texts, tooltips);
        }

        public static RadioButtonGroup CreateRadioButtonGroup(
            string groupName, List<string> texts, TextTrimming textTrimming)
        {
            RadioButtonGroup result = new RadioButtonGroup(groupName, texts, null);
            result.RadioButtons[0].IsChecked = true;
            return result;
        }

        public static SplitButton CreateSplitButton(string text)
        {
            SplitButton result = new SplitButton();
            result.Content = text;
            return result;
        }

        public static Button CreateLinkLabel(string text)
        {
            Button result = new Button();
            result.Content = text;
            SetLinkLabelStyle(result);
            result.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
            return result;
        }

        public static Button CreateUnderlineLinkLabel(string text)
        {
            Button result = CreateLinkLabel(string.Empty);
            result.Content = new TextBlock { Text = text, TextDecorations = TextDecorations.Underline };
            return result;
        }

        public static void SetTextAltBrushForeground(Button button)
        {
            button.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationText);
        }

        public static void UnsetTextAltBrushForeground(Button button)
        {
            button.ClearValue(Button.ForegroundProperty);
        }

        public static void SetSignInWithProviderStyle(Button button)
        {
            SetSignInStyle(button, ThemeBrushes.Name.ButtonBorder);
        }

        public static void SetSignInWithUnityStyle(Button button)
        {
            SetSignInStyle(button, ThemeBrushes.Name.UnityIcon);
        }

        public static void SetSignInWithGoogleStyle(Button button)
        {
            SetSignInStyle(button, ThemeBrushes.Name.ButtonBorder);
        }

        public static void SetSignInWithEmailStyle(Button button)
        {
            SetSignInStyle(button, ThemeBrushes.Name.ButtonBorder);
        }

        static void ShowDropDownMenu(Button button, IDropDownMenu dropDownMenu)
        {
            List<Control> items = dropDownMenu.GetItems();

            foreach (MenuItem item in items.OfType<MenuItem>())
                item.Click += (sender, args) => dropDownMenu.OnClick(item.Tag as string);

            ContextMenu menu = new ContextMenu { ItemsSource = items };
            menu.Open(button);
        }

        static void SetSignInStyle(Button button, ThemeBrushes.Name border)
        {
            button.BorderBrush = ThemeBrushes.GetBrush(border);
            button.BorderThickness = new Thickness(1);
            button.MinHeight = SIGN_IN_BUTTON_HEIGHT;
        }

        const int BUTTON_MIN_WIDTH = 80;
        const int SIGN_IN_BUTTON_HEIGHT = 40;
        const double SMALL_IMAGE_SIZE = 16;
        const double IMAGE_AND_TEXT_SPACING = 4;
    }
}
