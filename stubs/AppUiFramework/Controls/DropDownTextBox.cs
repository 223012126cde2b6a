// Stand-in for the AppUiFramework UI toolkit: a text entry with a drop-down of values to pick, pasting as one line.
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;

namespace AppUiFramework.Controls
{
    public class DropDownTextBox : TextBox
    {
        public int SelectedIndex
        {
            set { Text = value < 0 || value >= mItems.Length ? string.Empty : mItems[value]; }
        }

        public ContextMenu DropDown { get { return mMenu; } }

        public DropDownTextBox(ContextMenu menu)
        {
            mMenu = menu;

            Button dropDownButton = ControlBuilder.Buttons.CreateFlatButton("\u25BE");
            dropDownButton.Click += (sender, args) => mMenu.Open(dropDownButton);
            InnerRightContent = dropDownButton;

            PastingFromClipboard += SanitizePaste;
        }

        public void FillItems(string[] items)
        {
            mItems = items;
            mMenu.ItemsSource = items.Select(BuildMenuItem).ToList();
        }

        public void FillItemsAndSelectAsync(string[] items, string itemToSelect)
        {
            FillItems(items);
            Text = itemToSelect ?? (items.Length > 0 ? items[0] : string.Empty);
        }

        public int IndexOfItem(string item)
        {
            return Array.IndexOf(mItems, item);
        }

        internal void RemovePasteSanitizer()
        {
            PastingFromClipboard -= SanitizePaste;
        }

        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        MenuItem BuildMenuItem(string item)
        {
            MenuItem result = new MenuItem { Header = item };
            result.Click += (sender, args) => Text = item;
            return result;
        }

        async void SanitizePaste(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            string text = clipboard == null ? null : await clipboard.GetTextAsync();

            if (!string.IsNullOrEmpty(text))
                SelectedText = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\t', ' ');
        }

        string[] mItems = new string[0];

        readonly ContextMenu mMenu;
    }
}
