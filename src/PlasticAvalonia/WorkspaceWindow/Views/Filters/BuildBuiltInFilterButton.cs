/*
 * Creates a flat button for a built-in filter. The button shows the given text, stretches across
 * its container and keeps its content left-aligned.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    internal static class BuildBuiltInFilterButton
    {
        internal static Button Build(string text)
        {
            Button result = Buttons.CreateFlatButton();
            result.Content = text;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.HorizontalContentAlignment = HorizontalAlignment.Left;
            return result;
        }
    }
}
