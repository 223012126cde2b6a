/*
 * Read-only, borderless, non-wrapping multiline text box that PreviewPanel fills through SetText
 * with properties or explanation text.
 */
using Avalonia;
using Avalonia.Controls;
using AppUiFramework;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    internal class PropertiesPanel : DockPanel
    {
        internal TextBox TextBox { get { return mTextBox; } }

        internal PropertiesPanel()
        {
            BuildComponents();
        }

        /// <summary>
        /// Replaces the whole text; PreviewPanel clears it by passing an empty string.
        /// </summary>
        internal void SetText(string text)
        {
            mTextBox.Text = text;
        }

        void BuildComponents()
        {
            mTextBox = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mTextBox.BorderThickness = new Thickness(0);
            mTextBox.CornerRadius = new CornerRadius(0);
            mTextBox.TextWrapping = Avalonia.Media.TextWrapping.NoWrap;
            mTextBox.IsReadOnly = true;
            Children.Add(mTextBox);
        }

        TextBox mTextBox;
    }
}
