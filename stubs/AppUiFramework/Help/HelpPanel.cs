// Stand-in for the AppUiFramework UI toolkit: the panel beside a view where its contextual help shows, its text and a
// button for each action the view offers.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;

namespace AppUiFramework.Help
{
    public class HelpPanel : Border, IHelpPanel
    {
        public static HelpPanel BuildForGluon(
            ViewType viewType, Dictionary<HelpAction, Action> actions, string title)
        {
            HelpPanel result = new HelpPanel();
            result.IsVisible = false;
            result.AddHelpActions(viewType, actions);
            return result;
        }

        public void Dispose()
        {
            mActions.Clear();
            Child = null;
        }

        void IHelpPanel.Show(ViewType viewType, string title, string text)
        {
            Show(viewType, title, text);
        }

        public void AddHelpActions(ViewType viewType, Dictionary<HelpAction, Action> actions)
        {
            mActions[viewType] = actions;
        }

        public void Show(ViewType viewType, string title, string text)
        {
            StackPanel content = new StackPanel();
            content.Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(title));
            content.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });

            Dictionary<HelpAction, Action> actions;
            if (mActions.TryGetValue(viewType, out actions))
            {
                foreach (KeyValuePair<HelpAction, Action> action in actions)
                {
                    Button button = ControlBuilder.Buttons.CreateButton(TextFromName.Build(action.Key.ToString()));
                    button.Click += (sender, args) => action.Value();
                    content.Children.Add(button);
                }
            }

            Child = content;
            IsVisible = true;
        }


        readonly Dictionary<ViewType, Dictionary<HelpAction, Action>> mActions =
            new Dictionary<ViewType, Dictionary<HelpAction, Action>>();
    }
}
