/*
 * Creates an empty flat button for a saved filter. It stretches horizontally, keeps its content
 * left-aligned and is at least 28 units tall, and the caller fills in its content.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    internal static class BuildSavedFilterButton
    {
        internal static Button Build()
        {
            Button result = Buttons.CreateFlatButton();
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.HorizontalContentAlignment = HorizontalAlignment.Left;
            result.MinHeight = 28;
            return result;
        }
    }
}
