// Stand-in for the AppUiFramework UI toolkit: a text followed by a link that runs an action.
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common;

namespace AppUiFramework.Controls
{
    public static class MultiLinkLabel
    {
        public static Control BuildForMessageBox(MultiLinkLabelData data)
        {
            if (data == null)
                return null;

            Button link = ControlBuilder.Buttons.CreateLinkLabel(data.LinkText);
            link.Click += (sender, args) => data.LinkAction?.Invoke();

            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 4;
            result.Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(data.Text));
            result.Children.Add(link);
            return result;
        }
    }
}
