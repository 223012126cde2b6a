// Stand-in for the AppUiFramework help panel: shows a view's help text with a button for each action the view offers.
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;

namespace AppUiFramework.Help
{
    public class HelpPanel : StackPanel, IHelpPanel
    {
        public void AddHelpActions(ViewType viewType, Dictionary<HelpAction, Action> actions)
        {
            mActions[viewType] = actions;
        }

        void IHelpPanel.Show(ViewType viewType, string title, string text)
        {
            Children.Clear();
            Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(title));
            Children.Add(new TextBlock { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap });

            Dictionary<HelpAction, Action> actions;
            if (!mActions.TryGetValue(viewType, out actions))
                return;

            foreach (KeyValuePair<HelpAction, Action> action in actions)
            {
                Button button = ControlBuilder.Buttons.CreateButton(TextFromName.Build(action.Key.ToString()));
                button.Click += (sender, args) => action.Value();
                Children.Add(button);
            }
        }

        readonly Dictionary<ViewType, Dictionary<HelpAction, Action>> mActions =
            new Dictionary<ViewType, Dictionary<HelpAction, Action>>();
    }
}
