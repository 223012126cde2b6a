// Stand-in for the AppUiFramework UI toolkit: builds the text entries of the UI.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class TextBoxes
    {
        public static TextBox CreateTextBox()
        {
            TextBox result = new TextBox();
            result.Text = string.Empty;
            result.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static TextBox CreateTextBox(string text, string watermark)
        {
            TextBox result = CreateTextBox();
            result.Text = text;
            result.Watermark = watermark;
            return result;
        }

        public static TextBox CreateSearchTextBox()
        {
            TextBox result = CreateTextBox();
            result.Classes.Add(CLEAR_BUTTON_CLASS);
            return result;
        }

        public static TextBox CreateTextBoxMultiline(string watermark)
        {
            TextBox result = CreateTextBox();
            result.Watermark = watermark;
            result.AcceptsReturn = true;
            result.TextWrapping = TextWrapping.Wrap;
            result.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Top;
            return result;
        }

        public static void AddSquareCornersClass(this TextBox textBox)
        {
            textBox.CornerRadius = new CornerRadius(0);
        }

        public static DropDownTextBox CreateDropDownTextBox(string text, ContextMenu menu)
        {
            DropDownTextBox result = new DropDownTextBox(menu);
            result.Text = text;
            return result;
        }

        public static void RemovePasteSanitizer(DropDownTextBox textBox)
        {
            textBox.RemovePasteSanitizer();
        }

        public static TextBox CreatePasswordTextBox()
        {
            TextBox result = CreateTextBox();
            result.PasswordChar = PASSWORD_CHAR;
            return result;
        }

        public static TextBox CreateSelectableLabel()
        {
            TextBox result = new TextBox();
            result.IsReadOnly = true;
            result.Background = Brushes.Transparent;
            result.BorderThickness = new Thickness(0);
            return result;
        }

        public static TextBox CreateSelectableLabel(string text)
        {
            TextBox result = CreateSelectableLabel();
            result.Text = text;
            return result;
        }

        public static TextBox CreateSelectableMultilineLabel()
        {
            TextBox result = new TextBox();
            result.IsReadOnly = true;
            result.TextWrapping = TextWrapping.Wrap;
            result.AcceptsReturn = true;
            result.Background = Brushes.Transparent;
            result.BorderThickness = new Thickness(0);
            return result;
        }

        const char PASSWORD_CHAR = '*';
        const string CLEAR_BUTTON_CLASS = "clearButton";
    }
}
