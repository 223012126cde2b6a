// Stand-in for the AppUiFramework UI toolkit: lays out buttons joined in one group, in a row or a column.
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public static class GroupedButtonPanel
    {
        public static StackPanel CreateGroupedButtonPanel(List<Button> buttons, Orientation orientation)
        {
            StackPanel result = new StackPanel();
            result.Orientation = orientation;
            result.Children.AddRange(buttons);
            return result;
        }
    }
}
