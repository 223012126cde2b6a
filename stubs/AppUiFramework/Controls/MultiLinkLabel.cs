// Stand-in for the AppUiFramework UI toolkit: a text followed by links that run actions.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common;

namespace AppUiFramework.Controls
{
    public class MultiLinkLabel : StackPanel
    {
        public MultiLinkLabel(string text, List<string> linkTexts, List<Action> linkActions)
        {
            Orientation = Orientation.Vertical;
            Spacing = 4;
            Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(text));

            for (int i = 0; i < linkTexts.Count; i++)
                Children.Add(BuildLink(linkTexts[i], linkActions[i]));
        }

        public static Control BuildForMessageBox(MultiLinkLabelData data)
        {
            if (data == null)
                return null;

            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 4;
            result.Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(data.Text));
            result.Children.Add(BuildLink(data.LinkText, data.LinkAction));
            return result;
        }

        static Button BuildLink(string text, Action action)
        {
            Button result = ControlBuilder.Buttons.CreateLinkLabel(text);
            result.Click += (sender, args) => action?.Invoke();
            return result;
        }
    }
}
