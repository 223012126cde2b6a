// Stand-in for the AppUiFramework UI toolkit: a group of radio buttons of which one is checked, read by index or text.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AppUiFramework.Controls
{
    public class RadioButtonGroup
    {
        public List<RadioButton> RadioButtons { get { return mRadioButtons; } }

        public bool IsEnabled
        {
            set
            {
                foreach (RadioButton radioButton in mRadioButtons)
                    radioButton.IsEnabled = value;
            }
        }

        public RadioButtonGroup(string groupName, List<string> texts, List<string> tooltips)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                RadioButton radioButton = new RadioButton { GroupName = groupName, Content = texts[i] };

                if (tooltips != null && i < tooltips.Count)
                    ToolTip.SetTip(radioButton, tooltips[i]);

                mRadioButtons.Add(radioButton);
            }
        }

        public int GetCheckedRadioButtonIndex()
        {
            return mRadioButtons.FindIndex(radioButton => radioButton.IsChecked == true);
        }

        public string GetCheckedRadioButtonText()
        {
            int index = GetCheckedRadioButtonIndex();
            return index < 0 ? null : (string)mRadioButtons[index].Content;
        }

        public void CheckRadioButton(string text)
        {
            RadioButton radioButton = mRadioButtons.Find(button => (string)button.Content == text);

            if (radioButton != null)
                radioButton.IsChecked = true;
        }

        public void AddClickEvent(EventHandler<RoutedEventArgs> handler)
        {
            mClickHandlers.Add(handler);

            foreach (RadioButton radioButton in mRadioButtons)
                radioButton.Click += handler;
        }

        public void Dispose()
        {
            foreach (EventHandler<RoutedEventArgs> handler in mClickHandlers)
            {
                foreach (RadioButton radioButton in mRadioButtons)
                    radioButton.Click -= handler;
            }

            mClickHandlers.Clear();
        }

        readonly List<RadioButton> mRadioButtons = new List<RadioButton>();
        readonly List<EventHandler<RoutedEventArgs>> mClickHandlers = new List<EventHandler<RoutedEventArgs>>();
    }
}
